/*
 * Wraps one achievement effect as a data-bound view model that shows its current level, the
 * threshold for the next level and the bonus that level grants. The constructor reads the level
 * from the effect, picks one of six achievement kinds by the effect's runtime type, loads the
 * matching definition from Definitions by title, and fills NextLevel, Result, Description and Icon
 * from arrays indexed by that level. Update polls the level on each call and rebuilds those values
 * only when the level differs from lastLevel. Before a rebuild overwrites them, it keeps the
 * previous NextLevel, Result and DestinationTier in the Old* properties. Each rebuild also asks
 * the rocket HUD to refresh its achievement influence info.
 */
namespace IdleRocket
{
	using System.Collections.Generic;
	using Melnovia;
	using Slash.Unity.DataBind.Core.Data;
	using Slash.Unity.DataBind.Core.Presentation;

	public class AchievementContext : UpdatedContext
	{
		/// <summary>
		/// Game context whose RocketHUD is told to refresh its achievement influence info after the
		/// display values are built or rebuilt.
		/// </summary>
		private IdleRocketGameContext gameContext;

		/// <summary>
		/// Effect whose GetCurrentAchievementValue supplies the level; Update polls it on every
		/// call.
		/// </summary>
		private AchievementEffectDefinition achievement;

		/// <summary>
		/// Only the definition matching the effect's runtime type is loaded in the constructor; the
		/// other five stay null, and the is* flags below record which one was set.
		/// </summary>
		private ResourceAchievementDefinition resourceAchievement;

		private ComponentTierAchievementDefinition tierAchievement;

		private DestinationAchievementDefinition destinationAchievement;

		private MissionsCompletedAchievementDefinition missionsCompletedAchievement;

		private CrewAmountAchievementDefinition crewAmountAchievement;

		private MaxCharacterLevelAchievementDefinition maxCharacterLevelAchievement;

		/// <summary>
		/// Each flag is set together with its definition field, and Update checks both before
		/// rebuilding that kind.
		/// </summary>
		private bool isResourceAchievement;

		private bool isTierAchievement;

		private bool isDestinationAchievement;

		private bool isMissionCompletedAchievement;

		private bool isCrewAmountAchievement;

		private bool isMaxCharacterLeveldAchievement;

		private BonusCategories bonusCategory;

		/// <summary>
		/// Level used by the last rebuild. It starts at 0, so an effect at level 0 causes no
		/// rebuild, while any higher level is rebuilt once by the constructor's own Update(0) call.
		/// </summary>
		private double lastLevel = 0;
        /// <summary>
        /// Builds the initial display values; the achievement must not be null, since its level and
        /// Title are read at once.
        /// </summary>
        public AchievementContext(IdleRocketGameContext gameContext, AchievementEffectDefinition achievement, BonusCategories bonusCategory)
		{
			this.gameContext = gameContext;
			this.achievement = achievement;

			// The level is a double but is cast and used as an array index. Index AchievementLevel
			// holds the threshold and effect of the next level, and index AchievementLevel - 1
			// holds the icon of the level already reached.
			this.AchievementLevel = achievement.GetCurrentAchievementValue();

			if (achievement is ResourceAchievementEffectDefinition)
			{
				this.resourceAchievement = Definitions.Instance.GetResourceAchievement(achievement.Title);
				// When the level has reached the array length, for example level 3 with a 3-entry
				// array, there is no next level, so NextLevel and Result are left empty.
				if (resourceAchievement.ResourceAmounts.Length > this.AchievementLevel)
				{
					this.NextLevel = LocaHelper.AsExponentialString(resourceAchievement.ResourceAmounts[(int)this.AchievementLevel]);
					// EffectValues are multipliers shown as a percentage: 1.25 gives (1.25 - 1) *
					// 100 = 25, shown as +25% after the resource's sprite tag.
					this.Result = "+<sprite name=\"UI-Resource" + resourceAchievement.Resource + "\">" + ((this.resourceAchievement.EffectValues[(int)this.AchievementLevel] - 1) * 100).ToString() + "%";
				}
				else
				{
					this.NextLevel = string.Empty;
					this.Result = string.Empty;
				}
				this.isResourceAchievement = true;
				this.Description = this.resourceAchievement.NextLevelText;

				// At level 0 no icon is picked here; Update sets the locked icon instead.
				if (this.AchievementLevel >= 1)
				{
					this.Icon = this.resourceAchievement.Icon[(int)this.AchievementLevel - 1];
				}
			}
			else if (achievement is ComponentTierEffectDefinition)
			{
				this.tierAchievement = Definitions.Instance.GetComponentTierAchievement(achievement.Title);
				// Besides the index check, the effect must expose a structure, because its
				// resource keys supply the stat icons appended to Result.
				if (this.tierAchievement.AverageTiers.Length > this.AchievementLevel && (achievement as ComponentTierEffectDefinition).GetStructure() != null)
				{
					this.NextLevel = this.tierAchievement.AverageTiers[(int)this.AchievementLevel].ToString();
					this.Result = "+" + ((this.tierAchievement.EffectValues[(int)this.AchievementLevel] - 1) * 100).ToString() + "% <size=+4>";
					// One StatIcon sprite tag is appended for each structure resource key, in the
					// dictionary's enumeration order.
					foreach (KeyValuePair<string, StructureResource> structureResources in (achievement as ComponentTierEffectDefinition).GetStructure().StructureResources)
					{
						this.Result += "<sprite name=\"UI-StatIcon";
						this.Result = this.Result + structureResources.Key + "\">";
					}
				}
				else
				{
					this.NextLevel = string.Empty;
					this.Result = string.Empty;
				}
				this.isTierAchievement = true;
				this.Description = this.tierAchievement.NextLevelText;

				if (this.AchievementLevel >= 1)
				{
					this.Icon = this.tierAchievement.Icon[(int)this.AchievementLevel - 1];
				}
			}
			else if (achievement is DestinationAchievementEffectDefinition)
			{
				this.destinationAchievement = Definitions.Instance.GetDestinationAchievement(achievement.Title);
				if (this.destinationAchievement.TransactionIds.Length > this.AchievementLevel)
				{
					// TransactionIds name the destination to reach for the next level. Its tier
					// becomes the prefix Tier + ": " and its title becomes NextLevel.
					DestinationDefinition destination = Definitions.GetDestinationDefinition(this.destinationAchievement.TransactionIds[(int)this.AchievementLevel]);
					this.DestinationTier = destination.Tier + ": ";
					this.NextLevel = destination.Title;
					// The sprite name drops the Global prefix from EffectIndex, so GlobalScience
					// becomes UI-ResourceScience.
					this.Result = "+" + ((this.destinationAchievement.EffectValues[(int)this.AchievementLevel] - 1) * 100).ToString() + "%<size=+4>" +
						"<sprite name=\"UI-Resource" + this.destinationAchievement.EffectIndex.Replace("Global", string.Empty) + "\">";
				}
				else
				{
					this.NextLevel = string.Empty;
					this.Result = string.Empty;
				}
				this.isDestinationAchievement = true;
				this.Description = this.destinationAchievement.NextLevelText;

				if (this.AchievementLevel >= 1)
				{
					this.Icon = this.destinationAchievement.Icon[(int)this.AchievementLevel - 1];
				}
			}
			else if (achievement is MissionsCompletedAchievementEffectDefinition)
			{
				this.missionsCompletedAchievement = Definitions.Instance.GetMissionCompletedAchievement(achievement.Title);
				if (this.missionsCompletedAchievement.MissionsCompleted.Length > this.AchievementLevel)
				{
					this.NextLevel = this.missionsCompletedAchievement.MissionsCompleted[(int)this.AchievementLevel].ToString();
					// Only GlobalScience selects the Science sprite; every other EffectIndex shows
					// Money.
					string resName = "Money";
					if (this.missionsCompletedAchievement.EffectIndex == "GlobalScience")
					{
						resName = "Science";
					}
					this.Result = "+" + ((this.missionsCompletedAchievement.EffectValues[(int)this.AchievementLevel] - 1) * 100).ToString() +
						"%<size=+4>" + "<sprite name=\"UI-Resource" + resName + "\">";
				}
				else
				{
					this.NextLevel = string.Empty;
					this.Result = string.Empty;
				}
				this.isMissionCompletedAchievement = true;
				this.Description = this.missionsCompletedAchievement.NextLevelText;

				if (this.AchievementLevel >= 1)
				{
					this.Icon = this.missionsCompletedAchievement.Icon[(int)this.AchievementLevel - 1];
				}
			}
			else if (achievement is CrewAmountAchievementEffectDefinition)
			{
				this.crewAmountAchievement = Definitions.Instance.GetCrewAmountAchievement(achievement.Title);
				if (this.crewAmountAchievement.CharacterAmounts.Length > this.AchievementLevel)
				{
					this.NextLevel = this.crewAmountAchievement.CharacterAmounts[(int)this.AchievementLevel].ToString();
					// Crew amount rewards show the translated result type of the next level's
					// transaction instead of a percentage.
					this.Result = Lean.LeanLocalization.GetTranslationText(MelnoviaMain.Instance.DataManager.GetTransactionDefinition(this.crewAmountAchievement.EffectTransactions[(int)this.AchievementLevel]).Result.Type, true);
				}
				else
				{
					this.NextLevel = string.Empty;
					this.Result = string.Empty;
				}
				this.isCrewAmountAchievement = true;
				this.Description = this.crewAmountAchievement.NextLevelText;

				if (this.AchievementLevel >= 1)
				{
					this.Icon = this.crewAmountAchievement.Icon[(int)this.AchievementLevel - 1];
				}
			}
			else if (achievement is MaxCharacterLevelAchievementEffectDefinition)
			{
				this.maxCharacterLevelAchievement = Definitions.Instance.GetMaxCharacterLevelAchievement(achievement.Title);
				if (this.maxCharacterLevelAchievement.MaxLevels.Length > this.AchievementLevel)
				{
					this.NextLevel = this.maxCharacterLevelAchievement.MaxLevels[(int)this.AchievementLevel].ToString();
					TransactionDefinition transaction = MelnoviaMain.Instance.DataManager.GetTransactionDefinition(this.maxCharacterLevelAchievement.EffectTransactions[(int)this.AchievementLevel]);
					// Max character level rewards show the transaction's amount, then the
					// translated result type.
					this.Result = transaction.Result.Amount + " " + Lean.LeanLocalization.GetTranslationText(transaction.Result.Type, true);
				}
				else
				{
					this.NextLevel = string.Empty;
					this.Result = string.Empty;
				}
				this.isMaxCharacterLeveldAchievement = true;
				this.Description = this.maxCharacterLevelAchievement.NextLevelText;

				if (this.AchievementLevel >= 1)
				{
					this.Icon = this.maxCharacterLevelAchievement.Icon[(int)this.AchievementLevel - 1];
				}
			}
			else
			{
				// An unrecognized effect type leaves every definition field null and every is*
				// flag false, so Update never rebuilds the kind-specific values for it.
				UnityEngine.Debug.LogError("AchievementContext: " + achievement.Title + " Achievement not valid.");
			}

			// The HUD is refreshed only after the display values are set, in the same order Update
			// uses.
			this.gameContext.RocketHUD.UpdateAchievementsInfluenceInfo();
			// Description is assigned only in the constructor; once no next level exists it is
			// cleared here or in Update and is not set again.
			if (this.NextLevel == null || this.NextLevel == string.Empty)
			{
				this.Description = string.Empty;
			}

			// Fills Name, IsUnlocked, the level text and the locked icon, which the constructor
			// does not set itself.
			this.Update(0);
		}

		private Property<string> nameProperty = new Property<string>();
		public string Name
		{
			get
			{
				return this.nameProperty.Value;
			}
			set
			{
				this.nameProperty.Value = value;
			}
		}

		private Property<string> descriptionProperty = new Property<string>();
		public string Description
		{
			get
			{
				return this.descriptionProperty.Value;
			}
			set
			{
				this.descriptionProperty.Value = value;
			}
		}

		private DoubleProperty achievementLevelProperty = new DoubleProperty();
		public double AchievementLevel
		{
			get
			{
				return this.achievementLevelProperty.Value;
			}
			set
			{
				this.achievementLevelProperty.Value = value;
			}
		}

		private Property<string> achievementLevelTextProperty = new Property<string>();
		public string AchievementLevelText
		{
			get
			{
				return this.achievementLevelTextProperty.Value;
			}
			set
			{
				this.achievementLevelTextProperty.Value = value;
			}
		}

		private Property<string> nextLevelProperty = new Property<string>();
		public string NextLevel
		{
			get
			{
				return this.nextLevelProperty.Value;
			}
			set
			{
				this.nextLevelProperty.Value = value;
			}
		}

		/// <summary>
		/// OldNextLevel, OldResult and OldDestinationTier hold the values shown before the latest
		/// rebuild; they are assigned only when a next level still exists.
		/// </summary>
		private Property<string> oldNextLevelProperty = new Property<string>();
		public string OldNextLevel
		{
			get
			{
				return this.oldNextLevelProperty.Value;
			}
			set
			{
				this.oldNextLevelProperty.Value = value;
			}
		}

		private BoolProperty isUnlockedProperty = new BoolProperty();
		public bool IsUnlocked
		{
			get
			{
				return this.isUnlockedProperty.Value;
			}
			set
			{
				this.isUnlockedProperty.Value = value;
			}
		}

		private Property<string> iconProperty = new Property<string>();
		public string Icon
		{
			get
			{
				return this.iconProperty.Value;
			}
			set
			{
				this.iconProperty.Value = value;
			}
		}

		private Property<string> resultProperty = new Property<string>();
		public string Result
		{
			get
			{
				return this.resultProperty.Value;
			}
			set
			{
				this.resultProperty.Value = value;
			}
		}

		private Property<string> oldResultProperty = new Property<string>();
		public string OldResult
		{
			get
			{
				return this.oldResultProperty.Value;
			}
			set
			{
				this.oldResultProperty.Value = value;
			}
		}

		private Property<string> destinationTierProperty = new Property<string>();
		public string DestinationTier
		{
			get
			{
				return this.destinationTierProperty.Value;
			}
			set
			{
				this.destinationTierProperty.Value = value;
			}
		}
		private Property<string> oldDestinationTierProperty = new Property<string>();
		public string OldDestinationTier
		{
			get
			{
				return this.oldDestinationTierProperty.Value;
			}
			set
			{
				this.oldDestinationTierProperty.Value = value;
			}
		}

		/// <summary>
		/// Polls the effect on every call but rebuilds the kind-specific text only when the level
		/// changes. Name, IsUnlocked, the locked icon and AchievementLevelText are refreshed on
		/// each call, and elapsed is not read.
		/// </summary>
		public override void Update(float elapsed)
		{
			this.AchievementLevel = this.achievement.GetCurrentAchievementValue();
			// Comparing against lastLevel keeps the definition lookups and string building out of
			// calls where the level has not changed.
			if (this.lastLevel != this.AchievementLevel)
			{
				if (this.isResourceAchievement && this.resourceAchievement != null)
				{
					if (this.resourceAchievement.ResourceAmounts.Length > this.AchievementLevel)
					{
						// The previous values are saved only when a next level exists. On reaching
						// the last level, the Old* properties keep their earlier values while
						// NextLevel and Result are emptied.
						this.OldNextLevel = this.NextLevel;
						this.OldResult = this.Result;

						this.NextLevel = LocaHelper.AsExponentialString(this.resourceAchievement.ResourceAmounts[(int)this.AchievementLevel]);
						this.Result = "+" + ((this.resourceAchievement.EffectValues[(int)this.AchievementLevel] - 1) * 100).ToString() + "%<size=+4>" +
							"<sprite name=\"UI-Resource" + this.resourceAchievement.Resource + "\">";
					}
					else
					{
						this.NextLevel = string.Empty;
						this.Result = string.Empty;
					}

					if (this.AchievementLevel >= 1)
					{
						this.Icon = this.resourceAchievement.Icon[(int)this.AchievementLevel - 1];
					}
				}
				else if (this.isTierAchievement && this.tierAchievement != null)
				{
					// The cast to ComponentTierEffectDefinition holds because isTierAchievement is
					// set only when the constructor found that type.
					if (this.tierAchievement.AverageTiers.Length > this.AchievementLevel && (this.achievement as ComponentTierEffectDefinition).GetStructure() != null)
					{
						this.OldNextLevel = this.NextLevel;
						this.OldResult = this.Result;

						this.NextLevel = this.tierAchievement.AverageTiers[(int)this.AchievementLevel].ToString();
						this.Result = "+" + ((this.tierAchievement.EffectValues[(int)this.AchievementLevel] - 1) * 100).ToString() + "% <size=+4>";
						// As in the constructor, GetStructure is checked for null above.
						foreach (KeyValuePair<string, StructureResource> structureResources in (this.achievement as ComponentTierEffectDefinition).GetStructure().StructureResources)
						{
							this.Result += "<sprite name=\"UI-StatIcon";
							this.Result = this.Result + structureResources.Key + "\">";
						}
					}
					else
					{
						this.NextLevel = string.Empty;
						this.Result = string.Empty;
					}

					if (this.AchievementLevel >= 1)
					{
						this.Icon = this.tierAchievement.Icon[(int)this.AchievementLevel - 1];
					}
				}
				else if (this.isDestinationAchievement && this.destinationAchievement != null)
				{
					if (this.destinationAchievement.TransactionIds.Length > this.AchievementLevel)
					{
						this.OldNextLevel = this.NextLevel;
						this.OldResult = this.Result;
						// Only destination achievements also record the previous tier prefix.
						this.OldDestinationTier = this.DestinationTier;

						DestinationDefinition destination = Definitions.GetDestinationDefinition(this.destinationAchievement.TransactionIds[(int)this.AchievementLevel]);
						this.DestinationTier = destination.Tier + ": ";
						this.NextLevel = destination.Title;
						this.Result = "+" + ((this.destinationAchievement.EffectValues[(int)this.AchievementLevel] - 1) * 100).ToString() + "%<size=+4>" +
							"<sprite name=\"UI-Resource" + this.destinationAchievement.EffectIndex.Replace("Global", string.Empty) + "\">";
					}
					else
					{
						this.NextLevel = string.Empty;
						this.Result = string.Empty;
					}

					if (this.AchievementLevel >= 1)
					{
						this.Icon = this.destinationAchievement.Icon[(int)this.AchievementLevel - 1];
					}

				}
				else if (this.isMissionCompletedAchievement && this.missionsCompletedAchievement != null)
				{
					if (this.missionsCompletedAchievement.MissionsCompleted.Length > this.AchievementLevel)
					{
						this.OldNextLevel = this.NextLevel;
						this.OldResult = this.Result;

						this.NextLevel = this.missionsCompletedAchievement.MissionsCompleted[(int)this.AchievementLevel].ToString();
						string resName = "Money";
						if (this.missionsCompletedAchievement.EffectIndex == "GlobalScience")
						{
							resName = "Science";
						}
						this.Result = "+" + ((this.missionsCompletedAchievement.EffectValues[(int)this.AchievementLevel] - 1) * 100).ToString() +
							"%<size=+4>" + "<sprite name=\"UI-Resource" + resName + "\">";
					}
					else
					{
						this.NextLevel = string.Empty;
						this.Result = string.Empty;
					}
					if (this.AchievementLevel >= 1)
					{
						this.Icon = this.missionsCompletedAchievement.Icon[(int)this.AchievementLevel - 1];
					}
				}
				else if (this.isCrewAmountAchievement && this.crewAmountAchievement != null)
				{
					if (this.crewAmountAchievement.CharacterAmounts.Length > this.AchievementLevel)
					{
						this.OldNextLevel = this.NextLevel;
						this.OldResult = this.Result;

						this.NextLevel = this.crewAmountAchievement.CharacterAmounts[(int)this.AchievementLevel].ToString();
						this.Result = Lean.LeanLocalization.GetTranslationText(MelnoviaMain.Instance.DataManager.GetTransactionDefinition(this.crewAmountAchievement.EffectTransactions[(int)this.AchievementLevel]).Result.Type, true);
					}
					else
					{
						this.NextLevel = string.Empty;
						this.Result = string.Empty;
					}

					if (this.AchievementLevel >= 1)
					{
						this.Icon = this.crewAmountAchievement.Icon[(int)this.AchievementLevel - 1];
					}
				}
				else if (this.isMaxCharacterLeveldAchievement && this.maxCharacterLevelAchievement != null)
				{
					if (this.maxCharacterLevelAchievement.MaxLevels.Length > this.AchievementLevel)
					{
						this.OldNextLevel = this.NextLevel;
						this.OldResult = this.Result;

						this.NextLevel = this.maxCharacterLevelAchievement.MaxLevels[(int)this.AchievementLevel].ToString();
						TransactionDefinition transaction = MelnoviaMain.Instance.DataManager.GetTransactionDefinition(this.maxCharacterLevelAchievement.EffectTransactions[(int)this.AchievementLevel]);
						this.Result = transaction.Result.Amount + " " + Lean.LeanLocalization.GetTranslationText(transaction.Result.Type, true);
					}
					else
					{
						this.NextLevel = string.Empty;
						this.Result = string.Empty;
					}

					if (this.AchievementLevel >= 1)
					{
						this.Icon = this.maxCharacterLevelAchievement.Icon[(int)this.AchievementLevel - 1];
					}
				}

				this.gameContext.RocketHUD.UpdateAchievementsInfluenceInfo();
				if (this.NextLevel == null || this.NextLevel == string.Empty)
				{
					this.Description = string.Empty;
				}
				// Recorded after the rebuild, so later calls skip it until the effect reports a
				// different level.
				this.lastLevel = this.AchievementLevel;
			}

			this.Name = this.achievement.Title;
			// Any level above 0 counts as unlocked.
			this.IsUnlocked = this.AchievementLevel > 0;
			if (!this.IsUnlocked)
			{
				// This overrides any icon a rebuild set whenever the level is 0 or below.
				this.Icon = "Achievements-LockedAchievement";
			}

			// Level 2, for example, becomes " - " followed by its ToRomanFormat text; level 0
			// shows no suffix.
			if (this.AchievementLevel != 0)
			{
				this.AchievementLevelText = " - " + this.AchievementLevel.ToRomanFormat();
			}
			else
			{
				this.AchievementLevelText = string.Empty;
			}
		}
	}
}
