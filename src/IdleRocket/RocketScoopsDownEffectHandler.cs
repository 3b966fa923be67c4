/*
 * Scrolls scoop textures with a fixed 1×1 UV rect, adding speed times the model multiplier to the
 * y offset, the opposite of RocketScoopsUpEffectHandler.
 */
using UnityEngine;
using UnityEngine.UI;

namespace IdleRocket {

	public class RocketScoopsDownEffectHandler : RocketScrollEffectHandler {
		protected override void updateUV(RectTransform part, RawImage rawImage, float speed) {
			var rect = part.transform as RectTransform;
			var rectSize = rect.sizeDelta;
			var uvRect = rawImage.uvRect;
			uvRect.width = 1;
			uvRect.height = 1;
			uvRect.x = 0;
			uvRect.y += speed * GetSpeedMultiplier();
			rawImage.uvRect = uvRect;
		}
	}
}
