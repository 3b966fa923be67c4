using UnityEngine;

namespace IdleRocket
{
	/// <summary>
	/// The view of a structure's background object; Reset puts the object back where it started.
	/// </summary>
	public class BGObjectAnimationSetter : MonoBehaviour
	{
		private Vector3 startPosition;

		private void Awake()
		{
			startPosition = transform.localPosition;
		}

		public void Reset()
		{
			transform.localPosition = startPosition;
		}
	}
}
