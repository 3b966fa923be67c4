/*
 * Scrolls a part's one-tile raw image mostly sideways: each updateUV call raises x by twice speed
 * and lowers y by a fifth of it, so speed 0.05 gives +0.1 and -0.01.
 */
using UnityEngine;
using UnityEngine.UI;

namespace IdleRocket
{
	public class RocketDrillingLeftUpEffectHandler : RocketScrollEffectHandler
	{
		protected override void updateUV(RectTransform part, RawImage rawImage, float speed)
		{
			Vector2 size = (part.transform as RectTransform).sizeDelta;

			Rect uvRect = rawImage.uvRect;
			uvRect.width = 1;
			uvRect.height = 1;

			uvRect.x += speed * 2;
			uvRect.y -= speed * 0.2f;

			rawImage.uvRect = uvRect;
		}
	}
}
