/*
 * Skill display text and icon, plus named numeric effects on flight attributes and skill boosts.
 */
using System.Collections.Generic;
using Melnovia;

namespace IdleRocket
{
	public class SkillDefinition
	{
		public string Icon;
		public string Title;
		public string Text;

		public Dictionary<string, double> FlightAttributeEffects;
		public Dictionary<string, double> SkillBoostEffect;
	}
}
