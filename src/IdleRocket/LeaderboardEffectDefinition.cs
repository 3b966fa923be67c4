/*
 * Tracks one leaderboard score. The type name is parsed into a LeaderboardType, and
 * UpdateLeaderboardvalue recomputes the score from save data, the character list or the given
 * structure, depending on that type. It submits the score only when it differs from the last
 * computed value. Both constructors register the effect with game.BonusManager through
 * AddScoreWithoutEffect. The tier and destination types read structure, so they need a non-null
 * structure even though the parameter defaults to null.
 */
using System;
using Melnovia;

namespace IdleRocket
{
	public class LeaderboardEffectDefinition : AchievementEffectDefinition
	{
		public string LeaderboardTitle;
		public string TypeName;

		private IdleRocketGame game;

		private StructureModel structure;

		public LeaderboardEffectDefinition(string title,  string socialLeaderboardId, string type, IdleRocketGame game, StructureModel structure = null) : base(title, -1, -1, null,socialLeaderboardId)
		{
			LeaderboardTitle = title;
			TypeName = type;
			// Enum.Parse is case-sensitive here and throws ArgumentException when TypeName is not
			// a LeaderboardType member name.
			Type = (LeaderboardType) Enum.Parse(typeof(LeaderboardType), TypeName);

			this.game = game;
			this.structure = structure;

			// Registration runs last, after game and structure are set.
			game.BonusManager.AddScoreWithoutEffect(this);
		}

		public LeaderboardEffectDefinition(LeaderboardDefinition leaderboard, IdleRocketGame game, StructureModel structure = null) : base(leaderboard.LeaderboardTitle, -1, -1, null,leaderboard.SocialLeaderboardId)
		{
			LeaderboardTitle = leaderboard.LeaderboardTitle;
			TypeName = leaderboard.TypeName;
			Type = (LeaderboardType) Enum.Parse(typeof(LeaderboardType), TypeName);

			this.game = game;
			this.structure = structure;

			game.BonusManager.AddScoreWithoutEffect(this);
		}

		public LeaderboardType Type { get; private set;}
		private long leaderboardValue { get; set; }

		public void UpdateLeaderboardvalue()
		{
			// The stored value starts at 0, so a first update that also computes 0 submits
			// nothing.
			long oldValue = leaderboardValue;

			switch (Type)
			{
				case LeaderboardType.Money:
					// The score is the order of magnitude: a MaxMoney of 25,000 gives log10 of
					// about 4.4, which truncates to 4.
					leaderboardValue = (long)Math.Log10(game.SaveData.MaxMoney);
					break;
				case LeaderboardType.Science:
					leaderboardValue = (long)Math.Log10(game.SaveData.MaxScience);
					break;
				case LeaderboardType.MinTierRocket:
				case LeaderboardType.MinTierSpaceStation:
				case LeaderboardType.MinTierSpaceBase:
					// Starts at Int32.MaxValue so the first component always lowers it. A
					// structure with no components leaves it at Int32.MaxValue.
					int minTier = Int32.MaxValue;
					for (int i = 0; i < structure.Components.Count; i++)
					{
						if (structure.Components[i].Tier < minTier)
						{
							minTier = structure.Components[i].Tier;
						}
					}
					leaderboardValue = minTier;
					break;
				case LeaderboardType.CharactersOwned:
					int ownedCharacters = 0;
					for (int i = 0; i < game.Characters.AllCharacters.Length; i ++)
					{
						if (game.Characters.AllCharacters[i].Unlocked)
						{
							ownedCharacters++;
						}
					}
					leaderboardValue = ownedCharacters;
					break;
				case LeaderboardType.MaxCharacterLevel:
					int topLevel = 0;
					for (int i = 0; i < game.Characters.AllCharacters.Length; i ++)
					{
						if (game.Characters.AllCharacters[i].Level > topLevel)
						{
							topLevel = game.Characters.AllCharacters[i].Level;
						}
					}
					leaderboardValue = topLevel;
					break;
				case LeaderboardType.MissionsCompleted:
					leaderboardValue = game.SaveData.MissionsCompleted;
					break;
				case LeaderboardType.RocketMoneyDestinationsUnlocked:
				case LeaderboardType.SpaceStationMoneyDestinationsUnlocked:
				case LeaderboardType.SpaceBaseMoneyDestinationsUnlocked:
					// Starts at 0, so a structure with no matching unlocked destination scores 0.
					// Mission destinations are skipped.
					int maxMoneyTier = 0;
					for (int i = 0; i < structure.Slot.UnlockedDestinations.Count; i++)
					{
						DestinationDefinition destination = Definitions.GetDestinationDefinition(structure.Slot.UnlockedDestinations[i]);
						if (maxMoneyTier < destination.Tier && destination.IncomeType.Equals("Money") && !destination.IsMission )
						{
							maxMoneyTier = destination.Tier;
						}
					}
					leaderboardValue = maxMoneyTier;
					break;
				case LeaderboardType.RocketScienceDestinationsUnlocked:
				case LeaderboardType.SpaceStationScienceDestinationsUnlocked:
				case LeaderboardType.SpaceBaseScienceDestinationsUnlocked:
					// Mirrors the money case but counts only destinations whose IncomeType is
					// "Science".
					int maxScienceTier = 0;
					for (int i = 0; i < structure.Slot.UnlockedDestinations.Count; i++)
					{
						DestinationDefinition destination = Definitions.GetDestinationDefinition(structure.Slot.UnlockedDestinations[i]);
						if (maxScienceTier < destination.Tier && destination.IncomeType.Equals("Science") && !destination.IsMission)
						{
							maxScienceTier = destination.Tier;
						}
					}
					leaderboardValue = maxScienceTier;
					break;
				default:
					break;
			}

			if (leaderboardValue != oldValue)
			{
				// The long value is narrowed to int for submission.
				submitAchievement((int) leaderboardValue);
			}
		}

		public long LeaderboardValue
		{
			get { return leaderboardValue; }
		}
	}
}
