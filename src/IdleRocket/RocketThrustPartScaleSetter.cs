/*
 * Animates thrust parts by scaling them with a smoothed random flicker kept per state. The active
 * state gets currentThrust 1 and the previous active state gets 0. Each FixedUpdate drifts yTarget
 * randomly around the thrust level and eases yFactor toward it. Parts are hidden while yFactor is
 * below 0.01 and otherwise scaled to 1.6 × yFactor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace IdleRocket {

	public class RocketThrustPartScaleSetter : RocketPartEffectHandler {
		public Material ThrustMaterial;
		
		private class ThrustInfo {
			public float currentThrust;
			public float yTarget;
			public float yFactor;
		}
		private const float OFFSET_CHANGE_FACTOR = 0.1f;
		private const float TARGET_CHANGE_FACTOR = 0.2f;
		
		private string activeState;
		private Dictionary<string, ThrustInfo> ThrustInfos = new Dictionary<string, ThrustInfo>();

		private void updateRectFromThrust(ThrustInfo thrustInfo, RectTransform part) {
			if (thrustInfo.yFactor < 0.01f) {
				part.gameObject.SetActive(false);
			}
			else {
				part.gameObject.SetActive(true);
				// The two-argument Vector3 leaves z at 0, so the z scale becomes 0.
				part.localScale = new Vector3(thrustInfo.yFactor, thrustInfo.yFactor) * 1.6f;
			}
		}

		public override void RegisterPart(RectTransform thrustPart, string state, string effectSprite="") {
			base.RegisterPart(thrustPart, state);
			// Each state with parts gets a ThrustInfo here, which FixedUpdate relies on when it
			// indexes ThrustInfos by every key of parts.
			if (!ThrustInfos.ContainsKey(state)) {
				ThrustInfos.Add(state, new ThrustInfo());
			}
			var image = thrustPart.GetComponent<Image>();
			image.material = ThrustMaterial;
		}

		public override void StateBecomesActive(string state) {
			if (!string.IsNullOrEmpty(activeState) && ThrustInfos.ContainsKey(activeState)) {
				ThrustInfos[activeState].currentThrust = 0;
			}
			activeState = state;
			if (!string.IsNullOrEmpty(activeState) && ThrustInfos.ContainsKey(activeState)) {
				ThrustInfos[activeState].currentThrust = 1;
			}
			// Runs one step immediately, so visibility follows the switch without waiting for the
			// next fixed step.
			FixedUpdate();
		}

		public void FixedUpdate() {
			foreach (var kvp in parts) {
				var thrustInfo = ThrustInfos[kvp.Key];
				if (thrustInfo.currentThrust > 0) {
					// With thrust 1, the random term spans [0.9 − y, 1.5 − y], and the expected
					// target settles at 0.6. At y = 0.6 the next y stays within 0.54 to 0.66,
					// which gives a scale near 0.96.
					thrustInfo.yTarget = thrustInfo.yTarget * 0.8f + UnityEngine.Random.Range(thrustInfo.currentThrust - OFFSET_CHANGE_FACTOR - thrustInfo.yTarget, thrustInfo.currentThrust + 0.5f - thrustInfo.yTarget) * TARGET_CHANGE_FACTOR;
				}
				else {
					thrustInfo.yTarget = 0;
				}
				// yFactor follows yTarget at 10% per step; once the target is 0, a factor of 1
				// drops below 0.01 after 44 steps, since 0.9^44 is about 0.0097.
				thrustInfo.yFactor = thrustInfo.yFactor * 0.9f + thrustInfo.yTarget * OFFSET_CHANGE_FACTOR;
				for (var i = 0; i < kvp.Value.Count; i++) {
					var part = kvp.Value[i];
					updateRectFromThrust(thrustInfo, part);
				}
			}
		}
	}
}
