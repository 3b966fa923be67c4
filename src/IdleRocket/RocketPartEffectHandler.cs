/*
 * Base effect handler that groups part RectTransforms by state string and resets each part's Image
 * and child RawImage when it is added or removed. When a state becomes active, parts under that
 * state or under "All" are shown and all others are hidden. Subclasses override the virtual hooks.
 * They use GetSpeedMultiplier, which maps ModelType to a model-specific multiplier and returns 1
 * for None.
 */
using Melnovia;
using Slash.Unity.DataBind.Core.Presentation;
using Slash.Unity.DataBind.Core.Utils;
using Slash.Unity.DataBind.Foundation.Setters;
using UnityEngine;
using UnityEngine.UI;

namespace IdleRocket {
	using System.Collections.Generic;

	public class RocketPartEffectHandler : MonoBehaviour {

		public enum ModelTypes {
			None,
			Rocket,
			SpaceStation,
			SpaceBase
		}

		public ModelTypes ModelType;

		/// <summary>
		/// Keyed by state name; the same part added twice under one state appears twice in its
		/// list.
		/// </summary>
		protected Dictionary<string, List<RectTransform>> parts = new Dictionary<string, List<RectTransform>>();

		/// <summary>
		/// The base ignores effectSprite; it hides the part through resetPart, then shows it again
		/// only for the "All" state.
		/// </summary>
		public virtual void RegisterPart(RectTransform part, string state, string effectSprite="") {
			if (!parts.ContainsKey(state)) {
				parts.Add(state, new List<RectTransform>());
			}
			parts[state].Add(part);
			resetPart(part);
			if (state.Equals("All")) {
				part.gameObject.SetActive(true);
			}
		}

		public virtual void RemovePart(RectTransform part, string state) {
			// The state must already be a key, since the indexer throws KeyNotFoundException for
			// an unknown one.
			parts[state].Remove(part);
			resetPart(part);
		}

		/// <summary>
		/// Needs an Image on the part and a RawImage on it or a child, which may be inactive; the
		/// part is left inactive.
		/// </summary>
		protected void resetPart(RectTransform part) {
			var image = part.GetComponent<Image>();
			image.color = Color.white;
			image.material = DefaultMaterial;
			image.enabled = true;
			part.transform.localScale = Vector3.one;
			part.transform.rotation = Quaternion.identity;
			part.gameObject.SetActive(false);
			var childImage = part.GetComponentInChildren<RawImage>(true);
			childImage.gameObject.SetActive(false);
			childImage.color = Color.white;
			childImage.texture = null;
			childImage.uvRect = new Rect(0, 0, 1, 1);
		}

		public virtual void StateBecomesActive(string state) {
			foreach (var kvp in parts) {
				// "All" parts are switched on for every state change, including an empty state.
				var activateAll = kvp.Key.Equals(state) || kvp.Key.Equals("All");
				for (var i = 0; i < kvp.Value.Count; i++) {
					kvp.Value[i].gameObject.SetActive(activateAll);
				}
			}
		}

		public virtual void PositionUpdated(RectTransform rectTransform) {}

		protected float GetSpeedMultiplier() {
			switch (ModelType) {
			case ModelTypes.Rocket:
				return RocketModel.RocketSpeedMultiplier;
			case ModelTypes.SpaceStation:
				return SpaceStationModel.SpaceStationSpeedMultiplier;
			case ModelTypes.SpaceBase:
				return SpaceBaseModel.SpaceBaseSpeedMultiplier;
			}
			return 1f;
		}
		public Material DefaultMaterial;
	}
}
