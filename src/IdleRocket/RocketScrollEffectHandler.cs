/*
 * Shows each part as a tiling texture from Resources "TilingBGs/" + SpriteName in its child
 * RawImage, and scrolls it by moving the UV y offset. Each state keeps its own speed. Becoming
 * active seeds that state with at least Speed/10. Each FixedUpdate then multiplies the active
 * state's speed by Acceleration up to Speed, and divides the other states' speeds by it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace IdleRocket {
	using System.Collections.Generic;

	public class RocketScrollEffectHandler : RocketPartEffectHandler {
		public float Speed = 0.025f;
		public float Acceleration = 1.1f;
		/// <summary>
		/// Shared by all parts of this handler; the last registered part's sprite name wins.
		/// </summary>
		protected string effectSprite = string.Empty;
		private string activeState;
		private Dictionary<string, float> stateSpeeds = new Dictionary<string, float>();
		
		public virtual string SpriteName
		{
			get { return effectSprite; }
		}
		/// <summary>
		/// The part is shown in every state, because it is activated after the base reset and its
		/// image hidden in favour of the RawImage.
		/// </summary>
		public override void RegisterPart(RectTransform part, string state, string effectSprite="") {
			base.RegisterPart(part, state);
			// elements can unnecessarily have their neighbour's names appended
			this.effectSprite = effectSprite ?? string.Empty;
			if (!string.IsNullOrEmpty(effectSprite)) {
				// Strips everything up to and including the first '-'. Example: "A-B-C" becomes
				// "B-C", and a name without '-' is kept.
				var hunks = effectSprite.Split('-');
				if (hunks.Length > 1) {
					this.effectSprite = effectSprite.Remove(0, hunks[0].Length + 1);
				}
			}
			part.gameObject.SetActive(true);

			var image = part.GetComponent<Image>();
			var rawImage = part.GetComponentInChildren<RawImage>(true);
			image.enabled = false;
			rawImage.gameObject.SetActive(true);
			var tex = Resources.Load<Sprite>("TilingBGs/" + SpriteName);
			rawImage.texture = tex.texture;
			updateUV(part, rawImage, 0);
		}

		protected virtual void updateUV(RectTransform part, RawImage rawImage, float speed) {
			var rect = part.transform as RectTransform;
			var rectSize = rect.sizeDelta;
			var uvRect = rawImage.uvRect;
			// Width follows the rect's aspect so the texture tiles in square units; a 200×100 rect
			// gives width 2, so the texture repeats twice across.
			uvRect.width = rectSize.x / rectSize.y;
			uvRect.height = 1;
			uvRect.x = 0;
			uvRect.y -= speed * GetSpeedMultiplier();
			rawImage.uvRect = uvRect;
		}

		public override void StateBecomesActive(string state) {
			activeState = state;
			// A state's existing speed is kept if it is higher than the seed.
			var stateSpeed = stateSpeeds.ContainsKey(state) ? stateSpeeds[state] : 0;
			stateSpeeds[state] = Math.Max(stateSpeed, Speed / 10f);
		}

		public void FixedUpdate() {
			// Nothing scrolls until StateBecomesActive has been called once.
			if (activeState != null) {
				foreach (var kvp in parts) {
					var effectState = kvp.Key;
					for (var i = 0; i < kvp.Value.Count; i++) {
						var rawImage = kvp.Value[i].GetComponentInChildren<RawImage>();
						// The speed is read and written back per part, so a state with three parts
						// accelerates or decays three times per FixedUpdate.
						var speed = stateSpeeds.ContainsKey(effectState) ? stateSpeeds[effectState] : 0f;
						if (effectState.Equals(activeState)) {
							// With Speed 0.025 and Acceleration 1.1, the seed 0.0025 reaches the
							// cap after 25 steps, since 1.1^25 is about 10.8.
							speed = Math.Min(Speed, speed * Acceleration);
						}
						else {
							speed = Math.Max(0, speed / Acceleration);
						}
						stateSpeeds[effectState] = speed;
						updateUV(kvp.Value[i], rawImage, speed);
					}
				}
			}
		}
	}
}
