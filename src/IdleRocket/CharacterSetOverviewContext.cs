using System.Collections.Generic;
using Melnovia;
using Slash.Unity.DataBind.Core.Data;

namespace IdleRocket
{
	/// <summary>
	/// Pages through the character sets: the collection shows them all at once, the set popup one
	/// at a time. Each set shows its members, how many are unlocked, its effect and a progress
	/// slider with a marker per tier.
	/// </summary>
	public class CharacterSetOverviewContext : UpdatedContext
	{
		/// <summary>
		/// One character set of the overview.
		/// </summary>
		public class CharacterSetContext : UpdatedContext
		{
			private readonly CharacterManager.CharacterSet set;

			private readonly Property<string> idProperty = new Property<string>();
			private readonly Property<string> boostedAttributeProperty = new Property<string>();
			private readonly IntProperty unlockedCountProperty = new IntProperty();
			private readonly IntProperty characterCountProperty = new IntProperty();
			private readonly DoubleProperty currentEffectProperty = new DoubleProperty();
			private readonly Property<Collection<ResourceContext>> charactersProperty = new Property<Collection<ResourceContext>>(new Collection<ResourceContext>());
			private readonly Property<Collection<CharacterSetSliderContext>> slidersProperty = new Property<Collection<CharacterSetSliderContext>>(new Collection<CharacterSetSliderContext>());

			public CharacterSetContext(CharacterManager.CharacterSet set)
			{
				this.set = set;
				Id = set.Id;
				BoostedAttribute = set.Definition.BoostedAttribute;
				CharacterCount = set.Characters.Length;

				// A member shows its icon and name key; Enough marks it unlocked.
				for (int i = 0; i < set.Characters.Length; i++)
				{
					Characters.Add(new ResourceContext(set.Characters[i].Definition.Icon, set.Characters[i].Id));
				}

				// One marker per tier, at the unlocked count the tier needs, showing the tier's effect.
				var tiers = new[] { CharacterManager.CharacterSet.Tier.Bronze, CharacterManager.CharacterSet.Tier.Silver, CharacterManager.CharacterSet.Tier.Gold };
				for (int i = 0; i < tiers.Length; i++)
				{
					int requirement = set.Definition.UnlockedCounts[tiers[i].ToString()];
					Sliders.Add(new CharacterSetSliderContext(tiers[i], i == 0, i == tiers.Length - 1, requirement, CharacterCount, "", tiers[i].ToString(), set.Definition.Effects[(int)tiers[i]], CharacterCount > 0 ? (double)requirement / CharacterCount : 0));
				}
				Update(0);
			}

			public string Id
			{
				get { return idProperty.Value; }
				set { idProperty.Value = value; }
			}

			public string BoostedAttribute
			{
				get { return boostedAttributeProperty.Value; }
				set { boostedAttributeProperty.Value = value; }
			}

			public int UnlockedCount
			{
				get { return unlockedCountProperty.Value; }
				set { unlockedCountProperty.Value = value; }
			}

			public int CharacterCount
			{
				get { return characterCountProperty.Value; }
				set { characterCountProperty.Value = value; }
			}

			/// <summary>
			/// The effect of the tier reached, 0 below Bronze.
			/// </summary>
			public double CurrentEffect
			{
				get { return currentEffectProperty.Value; }
				set { currentEffectProperty.Value = value; }
			}

			public Collection<ResourceContext> Characters
			{
				get { return charactersProperty.Value; }
			}

			public Collection<CharacterSetSliderContext> Sliders
			{
				get { return slidersProperty.Value; }
			}

			/// <summary>
			/// Reads the set's counts and tier, which the character manager keeps up to date.
			/// </summary>
			public override void Update(float elapsed)
			{
				UnlockedCount = set.UnlockedCount;
				CurrentEffect = set.CurrentEffect;
				for (int i = 0; i < set.Characters.Length; i++)
				{
					Characters[i].Enough = set.Characters[i].Unlocked;
				}
				foreach (var slider in Sliders)
				{
					slider.UpdateCurrentCompletionTier(set.CompletionTier);
				}
			}
		}

		private readonly Property<PageSelectionContext<CharacterSetContext>> characterSetsProperty = new Property<PageSelectionContext<CharacterSetContext>>();

		public CharacterSetOverviewContext(IdleRocketGameContext gameContext, int pageSize)
		{
			var sets = new List<CharacterSetContext>();
			foreach (var set in gameContext.Model.Characters.AllCharacterSets.Values)
			{
				sets.Add(new CharacterSetContext(set));
			}
			CharacterSets = new PageSelectionContext<CharacterSetContext>(sets, pageSize);
			CharacterSets.OnPageChanged = OnPageChanged;
			CharacterSets.UpdateList();
		}

		public PageSelectionContext<CharacterSetContext> CharacterSets
		{
			get { return characterSetsProperty.Value; }
			set { characterSetsProperty.Value = value; }
		}

		public void OnPageChanged()
		{
			Update(0);
		}

		/// <summary>
		/// Only the sets on the current page are refreshed.
		/// </summary>
		public override void Update(float elapsed)
		{
			foreach (var set in CharacterSets.SelectableObjects)
			{
				set.Update(elapsed);
			}
		}
	}
}
