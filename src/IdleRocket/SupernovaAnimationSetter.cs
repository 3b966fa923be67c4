using UnityEngine;

namespace IdleRocket
{
	/// <summary>
	/// The view of a structure's supernova animation, referenced from SupernovaContext.AnimationSetter.
	/// </summary>
	public class SupernovaAnimationSetter : MonoBehaviour
	{
	}
}
