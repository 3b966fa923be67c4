// Stand-in for Unity's UnityEngine.UI.Selectable, Button and Scrollbar: hold what the code sets and reads;
// Button.onClick invokes its listeners when invoked (as a tap does).
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Selectable : MonoBehaviour
	{
		public bool interactable { get; set; } = true;
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent
		{
		}

		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

		internal override Component CloneComponent()
		{
			// listeners added at run time stay with the original, as in Unity
			Button copy = (Button)base.CloneComponent();
			copy.onClick = new ButtonClickedEvent();
			return copy;
		}
	}

	public class Scrollbar : Selectable
	{
		public float value { get; set; }
	}
}
