// Stand-in for Unity's UnityEngine.EventSystems pointer click interface and PointerEventData (which button pressed).
namespace UnityEngine.EventSystems
{
	public interface IPointerClickHandler
	{
		void OnPointerClick(PointerEventData eventData);
	}

	public class PointerEventData
	{
		public enum InputButton
		{
			Left,
			Right,
			Middle
		}

		public InputButton button { get; set; }
	}
}
