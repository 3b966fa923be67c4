/*
 * Data-bound bool setter that rebuilds the layout under this object's RectTransform one frame
 * after the value turns true. The first two true values always trigger this, and later ones only
 * when the value changes from false. ForceRebuild resets that state so a rebuild is scheduled
 * regardless. Each rebuild runs a second time with the object briefly deactivated and reactivated.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Slash.Unity.DataBind.Foundation.Setters;


public class TriggerLayoutGroupRebuilder : SingleSetter<bool>
{
	public Transform LayoutRoot;

	private int doneCount;

	private bool oldValue;

	protected override void OnValueChanged(bool newValue)
	{
		if(newValue)
		{
			if(doneCount < 2 || oldValue != newValue)
			{
				StartCoroutine(UpdateLayout());
				doneCount++;
			}
		}
		oldValue = newValue;
	}

	public void ForceRebuild()
	{
		doneCount = 0;
		oldValue = false;
		OnValueChanged(true);
	}

	IEnumerator UpdateLayout()
	{
		yield return 0;

		LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());

		bool active = gameObject.activeInHierarchy;
		if(active)
		{
			gameObject.SetActive(!active);
			LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
			gameObject.SetActive(active);
		}
	}
}
