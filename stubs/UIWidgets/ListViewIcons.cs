// Stand-in for the UIWidgets asset's ListViewIcons: a list view component holding the selected index the code sets.
using UnityEngine;

namespace UIWidgets
{
	public class ListViewIcons : MonoBehaviour
	{
		public int SelectedIndex { get; set; } = -1;
	}
}
