/*
 * Scrolls scoop textures with a fixed 1×1 UV rect, subtracting speed times the model multiplier
 * from the y offset, without the base's aspect-scaled width.
 */
using UnityEngine;
using UnityEngine.UI;

namespace IdleRocket {

	public class RocketScoopsUpEffectHandler : RocketScrollEffectHandler {
		protected override void updateUV(RectTransform part, RawImage rawImage, float speed) {
			var rect = part.transform as RectTransform;
			var rectSize = rect.sizeDelta;
			var uvRect = rawImage.uvRect;
			uvRect.width = 1;
			uvRect.height = 1;
			uvRect.x = 0;
			uvRect.y -= speed * GetSpeedMultiplier();
			rawImage.uvRect = uvRect;
		}
	}
}
