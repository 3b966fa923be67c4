using UnityEngine;

namespace IdleRocket
{
	/// <summary>
	/// Marks a town view object that sits on its own canvas layer; required by TownViewCar.
	/// </summary>
	public class CanvasLayerSetter : MonoBehaviour
	{
	}
}
