/*
 * Adds nothing to RocketScrollEffectHandler, so it keeps all of its inherited behaviour unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

namespace IdleRocket
{
	public class RocketDrillingEffectHandler : RocketScrollEffectHandler
	{

	}
}
