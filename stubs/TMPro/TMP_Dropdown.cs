// Stand-in for TextMeshPro's TMPro.TMP_Dropdown: holds its options and the chosen index; setting a new value
// (ignored while there are no options) invokes onValueChanged's listeners, as picking an entry does.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_Dropdown : Selectable
	{
		public class OptionData
		{
			public OptionData(string text)
			{
				this.text = text;
			}

			public string text { get; set; }
		}

		public class DropdownEvent : UnityEvent<int>
		{
		}

		private int selectedIndex;

		public List<OptionData> options { get; set; } = new List<OptionData>();

		public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

		public int value
		{
			get { return selectedIndex; }
			set
			{
				if (value == selectedIndex || options.Count == 0)
				{
					return;
				}
				selectedIndex = Mathf.Clamp(value, 0, options.Count - 1);
				onValueChanged.Invoke(selectedIndex);
			}
		}

		internal override Component CloneComponent()
		{
			// listeners added at run time stay with the original, as in Unity
			TMP_Dropdown copy = (TMP_Dropdown)base.CloneComponent();
			copy.options = new List<OptionData>(options);
			copy.onValueChanged = new DropdownEvent();
			return copy;
		}
	}
}
