// Stand-in for Unity's UnityEngine.U2D.SpriteAtlas: an atlas asset holding sprites (none come with the stand-in).
namespace UnityEngine.U2D
{
	public class SpriteAtlas : Object
	{
		private readonly Sprite[] sprites = new Sprite[0];

		public int spriteCount
		{
			get { return sprites.Length; }
		}

		public int GetSprites(Sprite[] result)
		{
			int count = System.Math.Min(sprites.Length, result.Length);
			System.Array.Copy(sprites, result, count);
			return count;
		}
	}
}
