using UnityEngine;
using UnityEngine.UI;

namespace IdleRocket
{
	/// <summary>
	/// The back belt of the conveyor: scrolls like the front belt, in the other direction.
	/// </summary>
	public class RocketConveyorBackEffectHandler : RocketScrollEffectHandler
	{
		protected override void updateUV(RectTransform part, RawImage rawImage, float speed)
		{
			Rect uvRect = rawImage.uvRect;
			uvRect.width = 1;
			uvRect.height = 1;
			uvRect.y = 0f;

			// The back side of the belt runs against the front, so x goes down.
			uvRect.x -= speed * GetSpeedMultiplier();

			rawImage.uvRect = uvRect;
		}
	}
}
