// Stand-in for Unity's UnityEngine.UI.Graphic and MaskableGraphic: the base of drawn UI elements; holds the
// colour and material the code sets and reads (with no material set it answers its own default one, as Unity
// answers the default UI material).
namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : MonoBehaviour
	{
		private Color graphicColor = Color.white;
		private Material graphicMaterial;
		private Material defaultMaterial;

		public virtual Color color
		{
			get { return graphicColor; }
			set { graphicColor = value; }
		}

		public virtual Material material
		{
			get
			{
				if (graphicMaterial != null)
				{
					return graphicMaterial;
				}
				if (defaultMaterial == null)
				{
					defaultMaterial = new Material();
				}
				return defaultMaterial;
			}
			set { graphicMaterial = value; }
		}

		public RectTransform rectTransform
		{
			get { return transform as RectTransform; }
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
	}
}
