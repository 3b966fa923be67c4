/*
 * Per-object switches and size factor read by TownViewScaler when rescaling.
 */
using UnityEngine;


namespace IdleRocket
{
	public class TownViewScaleObject : MonoBehaviour
	{
		public bool NoScaling;
		public bool NoMoving;

		public float ScaleMultiplier = 1;
	}
}
