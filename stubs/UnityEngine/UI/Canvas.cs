// Stand-in for Unity's UnityEngine.Canvas: marks the root of a UI; canvases aren't drawn here, so forcing their
// update has nothing to do.
namespace UnityEngine
{
	public class Canvas : Behaviour
	{
		public static void ForceUpdateCanvases()
		{
		}
	}
}
