/*
 * Extends Unity's UI Image so that layout sizes it by the sprite's pixel rectangle times a factor
 * set through SetScaleFactor. Without a sprite, the preferred size falls back to the base Image
 * values.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Melnovia.UI
{
	[ExecuteInEditMode]
	public class AspectImage : Image
	{
		/// <summary>
		/// Starts at 0, so a sprite prefers a size of 0 until SetScaleFactor runs; a 200 px wide
		/// sprite with factor 0.5 prefers 100.
		/// </summary>
		public float layoutScaleFactor {get; private set;}

		public void SetLayoutParams(float width, float originalWidth)
		{
		}
		public void SetScaleFactor(float factor)
		{
			layoutScaleFactor = factor;
		}

		private float width;
		private float height;

		public override float preferredWidth
		{
			get
			{
				if (sprite != null)
				{
					return sprite.rect.width * layoutScaleFactor;
				}
				else
					return width != 0 ? width : base.preferredWidth;
					
			}
		}

		public override float preferredHeight
		{
			get
			{
				if (sprite != null)
				{
					return sprite.rect.height * layoutScaleFactor;
				}
				else
					return height != 0 ? height : base.preferredHeight;
			}

		}
	}
}
