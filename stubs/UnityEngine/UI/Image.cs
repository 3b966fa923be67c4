// Stand-in for Unity's UnityEngine.UI.Image and RawImage: hold the sprite, texture and UV rect the code sets and
// reads; an Image's preferred size is its sprite's pixel size (0 without a sprite).
namespace UnityEngine.UI
{
	public class Image : MaskableGraphic
	{
		public Sprite sprite { get; set; }

		public virtual float preferredWidth
		{
			get { return sprite != null ? sprite.rect.width : 0f; }
		}

		public virtual float preferredHeight
		{
			get { return sprite != null ? sprite.rect.height : 0f; }
		}
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture { get; set; }

		public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);
	}
}
