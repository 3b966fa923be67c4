/*
 * Scrolls a part's one-tile raw image diagonally: each updateUV call lowers x by speed and y by
 * half of that, so speed 0.02 gives 0.02 and 0.01.
 */
using UnityEngine;
using UnityEngine.UI;

namespace IdleRocket
{
	public class RocketDrillingLeftEffectHandler : RocketScrollEffectHandler
	{
		protected override void updateUV(RectTransform part, RawImage rawImage, float speed)
		{
			Vector2 size = (part.transform as RectTransform).sizeDelta;

			Rect uvRect = rawImage.uvRect;
			uvRect.width = 1;
			uvRect.height = 1;

			uvRect.x -= speed;
			uvRect.y -= speed * 0.5f;

			rawImage.uvRect = uvRect;
		}
	}
}
