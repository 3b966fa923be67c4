// Stand-in for Unity's UnityEngine.UI.ScrollRect, LayoutGroup, GridLayoutGroup and LayoutRebuilder: components that
// hold what the code sets; no layout is computed here, so a forced rebuild has nothing to do.
namespace UnityEngine.UI
{
	public class ScrollRect : MonoBehaviour
	{
	}

	public abstract class LayoutGroup : MonoBehaviour
	{
	}

	public class GridLayoutGroup : LayoutGroup
	{
		public int constraintCount { get; set; } = 2;
	}

	public static class LayoutRebuilder
	{
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
		{
		}
	}
}
