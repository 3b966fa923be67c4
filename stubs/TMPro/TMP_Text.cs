// Stand-in for TextMeshPro's TMPro.TMP_Text and TextMeshProUGUI (with TMP_FontAsset and FontStyles): hold the text
// and the look the code sets and reads; alpha is the alpha of the colour.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_FontAsset : Object
	{
	}

	[System.Flags]
	public enum FontStyles
	{
		Normal = 0,
		Bold = 1,
		Italic = 2
	}

	public abstract class TMP_Text : MaskableGraphic
	{
		public string text { get; set; } = string.Empty;

		public float alpha
		{
			get { return color.a; }
			set
			{
				Color c = color;
				color = new Color(c.r, c.g, c.b, value);
			}
		}

		public TMP_FontAsset font { get; set; }

		public Material fontMaterial { get; set; }

		public float fontSize { get; set; } = 36f;

		public float fontSizeMin { get; set; } = 18f;

		public float fontSizeMax { get; set; } = 72f;

		public FontStyles fontStyle { get; set; }

		public bool autoSizeTextContainer { get; set; }

		public float lineSpacing { get; set; }

		public float lineSpacingAdjustment { get; set; }
	}

	public class TextMeshProUGUI : TMP_Text
	{
	}
}
