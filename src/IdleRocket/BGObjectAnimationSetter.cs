using Slash.Unity.DataBind.Foundation.Setters;
using UnityEngine;

namespace IdleRocket
{
	/// <summary>
	/// The view of a structure's background object, bound to its StructureBGObjectContext: it hands
	/// itself to the context as its AnimationSetter; Reset puts the object back where it started.
	/// </summary>
	public class BGObjectAnimationSetter : SingleSetter<StructureBGObjectContext>
	{
		private Vector3 startPosition;

		protected override void Awake()
		{
			base.Awake();
			startPosition = transform.localPosition;
		}

		protected override void OnValueChanged(StructureBGObjectContext newValue)
		{
			if (newValue != null)
			{
				newValue.AnimationSetter = this;
			}
		}

		public void Reset()
		{
			transform.localPosition = startPosition;
		}
	}
}
