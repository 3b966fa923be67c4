/*
 * Binds rocket part contexts to spawned GameObjects under a LayoutGroup and hands each part to the
 * effect handler named by its context's effect string. It keeps siblings ordered by Position.z.
 * Every frame, Update reads the active component from the StructureContext above
 * DefaultPartHandler and tells every handler when it changes. It then places each part relative to
 * LayoutImage using the layout scale and the canvas scale factor, and reports the new position to
 * every handler. The handler table is built lazily from the serialized fields, and every entry
 * receives the state and position calls.
 */
#pragma warning disable 649
using Melnovia;
using Melnovia.UI;
using Slash.Unity.DataBind.Core.Presentation;
using Slash.Unity.DataBind.Core.Utils;
using Slash.Unity.DataBind.Foundation.Setters;
using UnityEngine;
using UnityEngine.UI;

namespace IdleRocket {
	using System.Collections.Generic;

	public class RocketPartPositionSetter : GameObjectItemsSetter<LayoutGroup> {
		[SerializeField]
		public RocketThrustPartScaleSetter RocketThrustPartScaleSetter;
		[SerializeField]
		public RocketFadeEffectHandler RocketFadeEffectHandler;
		[SerializeField]
		public RocketFloatEffectHandler RocketFloatEffectHandler;
		[SerializeField]
		public RocketDrillingEffectHandler RocketDrillingEffectHandler;
		[SerializeField]
		public RocketDrillingLeftUpEffectHandler RocketDrillingLeftUpEffectHandler;
		[SerializeField]
		public RocketDrillingLeftEffectHandler RocketDrillingLeftEffectHandler;
		[SerializeField]
		public RocketDrillingRightEffectHandler RocketDrillingRightEffectHandler;
		[SerializeField]
		public RocketManeuverEffectHandler RocketManeuverEffectHandler;
		[SerializeField]
		public RocketNavigationEffectHandler RocketNavigationEffectHandler;
		[SerializeField]
		public RocketScoopsUpEffectHandler RocketScoopsUpEffectHandler;
		[SerializeField]
		public RocketScoopsDownEffectHandler RocketScoopsDownEffectHandler;
		[SerializeField]
		public RocketConveyorFrontEffectHandler RocketConveyorFrontEffectHandler0;
		[SerializeField]
		public RocketConveyorBackEffectHandler RocketConveyorBackEffectHandler1;
		[SerializeField]
		public RocketConveyorFrontEffectHandler RocketConveyorBackEffectHandler2;
		[SerializeField]
		public RocketConveyorBackEffectHandler RocketConveyorBackEffectHandler3;
		[SerializeField]
		public RocketConveyorFrontEffectHandler RocketConveyorBackEffectHandler4;
		[SerializeField]
		public RocketConveyorBackEffectHandler RocketConveyorBackEffectHandler5;
		[SerializeField]
		public RocketSpriteAnimEffectHandler00 RocketDrillingSpriteAnimEffectHandler00;
		[SerializeField]
		public RocketSpriteAnimEffectHandler02 RocketDrillingSpriteAnimEffectHandler02;
		[SerializeField]
		public RocketSpriteAnimEffectHandler05 RocketDrillingSpriteAnimEffectHandler05;
		[SerializeField]
		public RocketSpriteAnimEffectHandler06 RocketDrillingSpriteAnimEffectHandler06;
		[SerializeField]
		public RocketSpriteAnimEffectHandler09 RocketDrillingSpriteAnimEffectHandler09;
		[SerializeField]
		public RocketPartEffectHandler DefaultPartHandler;
		public AspectImage LayoutImage;
		/// <summary>
		/// Starts empty, and a null ActiveComponent is coalesced to empty, so the first frame
		/// triggers no state change unless a component is already active.
		/// </summary>
		private string activeComponent = string.Empty;


		/// <summary>
		/// Cached ancestor named "AnimationNode", found by getScale.
		/// </summary>
		private RectTransform scaleTransform;

		/// <summary>
		/// Cached ContextHolder found above DefaultPartHandler on the first updatePartPositions
		/// call.
		/// </summary>
		private ContextHolder structureHolder;

		private Dictionary<string, RocketPartEffectHandler> _handlerByEffect;
		/// <summary>
		/// Keys must match a part context's effect string exactly; an unknown effect makes the
		/// lookups in OnAfterItemCreated and OnItemDestroyed throw KeyNotFoundException.
		/// </summary>
		private Dictionary<string, RocketPartEffectHandler> handlerByEffect {
			get
			{
				if (_handlerByEffect == null) {
					_handlerByEffect = new Dictionary<string, RocketPartEffectHandler>();
					_handlerByEffect.Add("Thrust", RocketThrustPartScaleSetter);
					_handlerByEffect.Add("Fade", RocketFadeEffectHandler);
					_handlerByEffect.Add("Float", RocketFloatEffectHandler);
					_handlerByEffect.Add("Drilling", RocketDrillingEffectHandler);
					_handlerByEffect.Add("DrillingLeftUp", RocketDrillingLeftUpEffectHandler);
					_handlerByEffect.Add("DrillingLeft", RocketDrillingLeftEffectHandler);
					_handlerByEffect.Add("DrillingRight", RocketDrillingRightEffectHandler);
					_handlerByEffect.Add("ScoopsUp", RocketScoopsUpEffectHandler);
					_handlerByEffect.Add("ScoopsDown", RocketScoopsDownEffectHandler);
					_handlerByEffect.Add("ConveyorFront", RocketConveyorFrontEffectHandler0);
					_handlerByEffect.Add("ConveyorBack1", RocketConveyorBackEffectHandler1);
					_handlerByEffect.Add("ConveyorBack2", RocketConveyorBackEffectHandler2);
					_handlerByEffect.Add("ConveyorBack3", RocketConveyorBackEffectHandler3);
					_handlerByEffect.Add("ConveyorBack4", RocketConveyorBackEffectHandler4);
					_handlerByEffect.Add("ConveyorBack5", RocketConveyorBackEffectHandler5);
					_handlerByEffect.Add("ManeuverLines", RocketManeuverEffectHandler);
					_handlerByEffect.Add("Pulse", RocketNavigationEffectHandler);
					_handlerByEffect.Add("DrillingSprite00", RocketDrillingSpriteAnimEffectHandler00);
					_handlerByEffect.Add("DrillingSprite02", RocketDrillingSpriteAnimEffectHandler02);
					_handlerByEffect.Add("DrillingSprite05", RocketDrillingSpriteAnimEffectHandler05);
					_handlerByEffect.Add("DrillingSprite06", RocketDrillingSpriteAnimEffectHandler06);
					_handlerByEffect.Add("DrillingSprite09", RocketDrillingSpriteAnimEffectHandler09);
					_handlerByEffect.Add("Default", DefaultPartHandler);
				}
				
				return _handlerByEffect;
			}
		}

		/// <summary>
		/// Returns null when the holder's context is not a ComponentPartContext; the create,
		/// destroy and sibling-ordering paths dereference the result without a check.
		/// </summary>
		private RocketVisualComponentContext.ComponentPartContext getComponentContext(GameObject itemObject) {
			var holder = itemObject.GetComponent<ContextHolder>();
			return holder.Context as RocketVisualComponentContext.ComponentPartContext;
		}

		protected override void OnAfterItemCreated(object itemContext, GameObject itemObject) {
			base.OnAfterItemCreated(itemContext, itemObject);
			var partContext = getComponentContext(itemObject);
			var effect = partContext.effect;
			var state = partContext.state;
			var rect = itemObject.transform as RectTransform;
			// The part is registered before reordering, so the handler resets and shows it while
			// it is still the last sibling.
			handlerByEffect[effect].RegisterPart(rect, state, partContext.Image);

			// rearange siblings in correct order
			var childCount = rect.parent.childCount;
			// Moves the new part to the first sibling whose z is at least its own. Example:
			// siblings with z 1 and 3, and a new part with z 2 appended at index 2; index 1
			// matches, giving the order 1, 2, 3. The new part matches itself at worst, and on
			// equal z it lands before the existing siblings.
			for (var i = 0; i < childCount; i++) {
				var transform = rect.parent.GetChild(i);
				var childContext = getComponentContext(transform.gameObject);
				if (childContext.Position.z >= partContext.Position.z) {
					rect.SetSiblingIndex(i);
					break;
				}
			}
		}

		protected override void OnItemDestroyed(object itemContext, GameObject itemObject) {
			var partContext = getComponentContext(itemObject);
			var effect = partContext.effect;
			var state = partContext.state;

			var rect = itemObject.transform as RectTransform;
			// The handler removes and resets the part before the base class handles destruction.
			handlerByEffect[effect].RemovePart(rect, state);

			base.OnItemDestroyed(itemContext, itemObject);
		}

		public void LateUpdate() {
			// Runs after every Update, so the flag only reports LayoutImage transform changes made
			// since the previous frame's LateUpdate.
			LayoutImage.transform.hasChanged = false;
		}

		/// <summary>
		/// Searches upward from LayoutImage, including LayoutImage itself. If no "AnimationNode"
		/// exists, it returns Vector3.one and repeats the search on the next call.
		/// </summary>
		private Vector3 getScale() {
			if (scaleTransform == null) {
				var current = LayoutImage.rectTransform;
				while (current != null && scaleTransform == null) {
					if (current.name.Equals("AnimationNode")) {
						scaleTransform = current;
					}
					current = current.parent != null ? current.parent.transform as RectTransform : null;
				}
			}

			if (scaleTransform != null) {
				return scaleTransform.localScale;
			}
			return Vector3.one;
		}

		public void Update() {
			updatePartPositions();
		}

		private void changeActiveStates(string newActiveComponent) {
			// Every handler is told, even one with no parts in that state, so each one can clear
			// its own "All" parts or speeds.
			foreach (KeyValuePair<string, RocketPartEffectHandler> kvp in handlerByEffect) {
				kvp.Value.StateBecomesActive(newActiveComponent);
			}
			activeComponent = newActiveComponent;
		}

		private void updatePosition(RectTransform rectTransform) {
			foreach (KeyValuePair<string, RocketPartEffectHandler> kvp in handlerByEffect) {
				kvp.Value.PositionUpdated(rectTransform);
			}
		}

		private void updatePartPositions() {
			if (structureHolder == null) {
				structureHolder = DefaultPartHandler.GetComponentInParent<ContextHolder>();
			}
			// The ancestor's context is expected to be a StructureContext.
			var structureContext = structureHolder.Context as StructureContext;

			var newActiveComponent = structureContext.ActiveComponent ?? string.Empty;
			var changeActiveState = !activeComponent.Equals(newActiveComponent);
			if (changeActiveState) {
				changeActiveStates(newActiveComponent);
			}

			// Canvas scale factor, which converts layout-unit offsets to world units.
			var factor = DpCanvasScaler.CurrentScaleFactor;

			for (int i = 0; i < items.Count; i++) {
				var item = items[i].GameObject;

				var holder = item.GetComponent<ContextHolder>();
				// Items whose context is not a part context are skipped.
				var partContext = holder.Context as RocketVisualComponentContext.ComponentPartContext;

				if (partContext != null) {
					var layoutScale = LayoutImage.layoutScaleFactor;
					var imageScale = getScale();
					var itemTransform = item.transform as RectTransform;
					var pos = LayoutImage.transform.position;
					var aspectImage = item.GetComponent<AspectImage>();
					// The scale factor is set before the preferred size is read, so sizeDelta
					// reflects the current layout scale.
					aspectImage.SetScaleFactor(layoutScale);
					// Pivot and both anchors use the same point, so the position below refers to
					// that anchor point of the part.
					itemTransform.pivot = itemTransform.anchorMin = itemTransform.anchorMax = partContext.anchor;
					itemTransform.sizeDelta = new Vector2(aspectImage.preferredWidth, aspectImage.preferredHeight);
					// Example: Position (100, 50), layoutScale 0.5 and factor 2 give an offset of
					// (100, 50) from LayoutImage. Position.z is used only for sibling order.
					itemTransform.position = pos + new Vector3(partContext.Position.x * layoutScale * factor, partContext.Position.y * layoutScale * factor);
					// Handlers are notified after the size and position are final.
					updatePosition(itemTransform);
				}
			}
		}
	}
}
