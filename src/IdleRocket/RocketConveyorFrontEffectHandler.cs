/*
 * Scrolls a part's raw image horizontally: the UV rect stays one tile in size, y is pinned to zero
 * and x advances by speed times GetSpeedMultiplier.
 */
using UnityEngine;
using UnityEngine.UI;

namespace IdleRocket
{
	public class RocketConveyorFrontEffectHandler : RocketScrollEffectHandler
	{
		protected override void updateUV(RectTransform part, RawImage rawImage, float speed)
		{
			Vector2 size = (part.transform as RectTransform).sizeDelta;

			Rect uvRect = rawImage.uvRect;
			uvRect.width = 1;
			uvRect.height = 1;
			uvRect.y = 0f;

			uvRect.x += speed * GetSpeedMultiplier();

			rawImage.uvRect = uvRect;
		}
	}
}
