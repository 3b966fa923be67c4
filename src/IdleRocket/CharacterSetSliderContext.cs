/*
 * A resource entry for one tier marker on a character set's progress slider. It adds the tier it
 * stands for, its requirement, the slider maximum, whether it is the first or last marker, and a
 * Reached flag. Unless given, the amount passed to the base defaults to negative infinity and the
 * percent to -1.
 */
using Slash.Unity.DataBind.Core.Data;
using UnityEngine;

namespace IdleRocket
{
	public class CharacterSetSliderContext : ResourceContext
	{
		public CharacterManager.CharacterSet.Tier Type;

		private readonly BoolProperty isFirstProperty = new BoolProperty();
		private readonly BoolProperty isLastProperty = new BoolProperty();
		private readonly BoolProperty reachedProperty = new BoolProperty();
		private readonly IntProperty requirementProperty = new IntProperty();
		private readonly IntProperty maxProperty = new IntProperty();

		public CharacterSetSliderContext(CharacterManager.CharacterSet.Tier type, bool isFirst, bool isLast, int requirement, int max, string icon = "", string name = "", double amount = double.NegativeInfinity, double percent = -1, Color? color = null)
		: base(icon, name, amount, percent, color)
		{
			IsFirst = isFirst;
			IsLast = isLast;
			Requirement = requirement;
			Max = max;
			Type = type;
		}

		public bool IsFirst
		{
			get { return this.isFirstProperty.Value; }
			set { this.isFirstProperty.Value = value; }
		}

		public bool IsLast
		{
			get { return this.isLastProperty.Value; }
			set { this.isLastProperty.Value = value; }
		}

		public bool Reached
		{
			get { return this.reachedProperty.Value; }
			set { this.reachedProperty.Value = value; }
		}

		public int Requirement
		{
			get { return this.requirementProperty.Value; }
			set { this.requirementProperty.Value = value; }
		}

		public int Max
		{
			get { return this.maxProperty.Value; }
			set { this.maxProperty.Value = value; }
		}

		public void UpdateCurrentCompletionTier(CharacterManager.CharacterSet.Tier other)
		{
			// Exact match: this marker is reached only when its tier equals the current completion
			// tier, and any other tier clears the flag.
			this.Reached = other == this.Type;
		}

		public override void Update(float elapsed)
		{
		}
	}
}
