/*
 * Runs an idle space game's economy: it loads or creates the save, simulates structure income over
 * elapsed time, and handles prestige resets, timed events, missions, component upgrades and
 * premium conversion items. InitFromSave must run first, since it creates the managers,
 * leaderboards and Structure models that every other method uses. Structures and SaveData.Slots
 * are parallel lists: each model is built with the index of its slot, and Prestige and the event
 * code rely on that order. Update is the per-tick entry point. It advances income in chunks split
 * at boost ends, moves large gains into a pending offline record, tracks event phases, recomputes
 * the prestige score and applies conversion items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Lean;

namespace IdleRocket
{
	/// <summary>
	/// Owns the save data and the list of structure models, and acts as the hub through which the
	/// managers and models read and change game state.
	/// </summary>
	public class IdleRocketGame: Melnovia.GameInterface<IdleRocketSave>
	{
		/// <summary>
		/// Runtime models in the same order as SaveData.Slots: Structures[i] is built with slot
		/// index i. Every slot after the first three is treated as an event slot and is trimmed
		/// away when an event ends.
		/// </summary>
		public readonly List<Structure> Structures = new List<Structure> ();


		/// <summary>
		/// These managers are created in InitFromSave. Characters must exist before addStructure
		/// runs, because addStructure registers the new slot with it.
		/// </summary>
		public CharacterManager Characters;
		public IdleRocketBonusManager BonusManager;
		public CharacterMissionManager CharMissionManager;
		public ArtefactManager Artefacts;

		//Selected Structure is used when you select from the overview all ships window to jump to a ship
		public int SelectedStructure = 0;

		/// <summary>
		/// Multiplies each consumed "SpeedUpUnitConversionEffect" item when
		/// ApplyExistingPremiumEffects converts those items into ContractResource.
		/// </summary>
		public double SpeedUpConversionMultiplier = 1.0;


		// statistics

		private LeaderboardEffectDefinition moneyLeaderboard;
		private LeaderboardEffectDefinition scienceLeaderboard;
		private LeaderboardEffectDefinition charactersOwnedLeaderboard;
		private LeaderboardEffectDefinition charactersMaxLevelLeaderboard;
		private LeaderboardEffectDefinition missionsCompletedLeaderboard;

		public IdleRocketGame()
		{
		}

		public bool Initialized{ get { return true; } }

		public IdleRocketSave SaveData { get; set; }

		/// <summary>
		/// Highest per-second income seen per resource over all unlocked destinations.
		/// ApplyExistingPremiumEffects raises these but never lowers them, and floors them at 100
		/// for money and 10 for the others. Prestige resets the money and science maxima to zero.
		/// </summary>
		public double MaxMoneyPerSecond;
		public double MaxSciencePerSecond;
		public double MaxEventCurrencyPerSecond;
		/// <summary>
		/// Current summed income per second. The plain totals include each structure's
		/// CurrentSpeedMultiplier, and the Raw totals do not.
		/// </summary>
		public double TotalMoneyPerSecond;
		public double TotalSciencePerSecond;
		public double TotalEventCurrencyPerSecond;
		public double TotalMoneyPerSecondRaw;
		public double TotalSciencePerSecondRaw;
		public double TotalEventCurrencyPerSecondRaw;
		/// <summary>
		/// Recomputed on every Update from component tiers and levels plus
		/// SaveData.MaxPrestigeScore, then passed to the prestige bonus curve when prestiging.
		/// </summary>
		public double PrestigeScore;

		/// <summary>
		/// Event phase flags, set by the event check in Update and read elsewhere. EventReset marks
		/// that the old event's resources were removed, and AddEventStructure clears it again.
		/// </summary>
		public bool EventReset = false;
		public bool EventAnnounced = false;
		public bool EventRunning = false;
		public bool EventOver = false;

		public bool EventJoined = false;
		public bool ForceRebuildSlotDisplay = false;

		/// <summary>
		/// True when the remote "Events" list names an event whose key has no transaction
		/// definition and whose promo start time has passed.
		/// </summary>
		public bool UnknownEventRunning = false;

		public bool PrivacySettingChanged = false;

		/// <summary>
		/// Countdown of Update ticks before the event check runs. Once it reaches zero the check
		/// runs on every tick. Offline progress or a privacy change resets it to 10.
		/// </summary>
		int TicksSkippedForEventCheck = 10;

		private static bool first = true;

		/// <summary>
		/// Gains collected during one long update or a run of them. They are held back from the
		/// resources until RemoveOfflineProgress pays them out.
		/// </summary>
		public class OfflineProgress
		{
			public float ElapsedSeconds;
			public double EarnedMoney;
			public double EarnedScience;
			public double EarnedEventCurrency;
		}

		/// <summary>
		/// Non-null while offline gains are waiting. While it is set, Update keeps adding each
		/// tick's gains to it and rolling the resources back.
		/// </summary>
		public OfflineProgress CurrentOfflineProgress { get; private set; }

		/// <summary>
		/// Each prestige multiplies PrestigeContractResourceMultiplier by this value: after two
		/// prestiges it is 1.0 × 0.9 × 0.9 = 0.81.
		/// </summary>
		private const double PRESTIGE_UNIT_PENALTY = 0.9;
		/// <summary>
		/// The event slot starts with this share of the highest units used by any slot. For
		/// example, 7 units give Math.Round(3.5), which is 4.
		/// </summary>
		private const double EVENT_UNIT_DISCOUNT = 0.5;

		/// <summary>
		/// Builds the game from a save. An empty slot list starts a new game; otherwise old saves
		/// are migrated and one model is rebuilt per slot. Both paths then apply version fixes, set
		/// the language, create the bonus and mission managers and leaderboards, and pick the
		/// wheel. oldVersion must contain at least three dot-separated numeric parts, because the
		/// second version check parses parts 0 to 2.
		/// </summary>
		public void InitFromSave(IdleRocketSave saveData, string oldVersion)
		{
			SaveData = saveData;

			bool recreate = false;

			// A save with no slots counts as a new game: defaults are written and the two starting
			// structures are added.
			if (SaveData.Slots.Count == 0 || recreate)
			{
				// Initialize the constants from remote on startup.
				int boostFactor = (int)Melnovia.Constants.Instance.GetRemoteLong("BoostFactor");
				double unlockDuration = Melnovia.Constants.Instance.GetRemoteDouble("UnlockDuration");
				double globalDurationFactor = Melnovia.Constants.Instance.GetRemoteDouble("GlobalDurationFactor");
				string globalIncomeFactor = Melnovia.Constants.Instance.GetRemoteString("GlobalIncomeFactorString");
				bool noTierVideos = Melnovia.Constants.Instance.GetRemoteBool("NoTierVideos");
				bool soundOnStart = Melnovia.Constants.Instance.GetRemoteBool("SoundOnStart");
				bool speedUpAffectsEvolveTime = Melnovia.Constants.Instance.GetRemoteBool("SpeedUpAffectsEvolveTime");
				string dailyRewardClaimType = Melnovia.Constants.Instance.GetRemoteString(Melnovia.Constants.Type.DailyRewardClaimType.ToString());
				// Reports the remote daily-reward setting as an analytics bucket. Failures are
				// logged inside that method and never stop initialization.
				trackTenjinUserBucket(Melnovia.Constants.Type.DailyRewardClaimType.ToString(), dailyRewardClaimType);

				// Music and sound both start from the remote "SoundOnStart" flag.
				SaveData.MusicEnabled = SaveData.SoundEnabled = soundOnStart;
				SaveData.Money = 0;
				SaveData.Science = 0;
				SaveData.Slots.Clear();

				SaveData.MaxMoney = 0;
				SaveData.MaxScience = 0;
				SaveData.MaxPrestigeScore = 0;
				SaveData.MaxTierRocket = 0;
				SaveData.MaxTierSpaceBase = 0;
				SaveData.MaxTierSpaceStation = 0;
				// The highest destinations reached start at the first tier of each kind. Prestige
				// reads their tiers to choose where structures restart.
				SaveData.MaxRocketMoneyDestination = "RocketMoney01";
				SaveData.MaxSpaceStationScienceDestination = "SpaceStationScience01";
				SaveData.MaxSpaceBaseMoneyDestination = "SpaceBaseMoney01";
				SaveData.MissionsCompleted = 0;

				SaveData.CurrentEvent = null;

				SaveData.CharacterPrestigeLevels = new Dictionary<string, int> ();
				SaveData.CharacterArtefacts = new Dictionary<string, List<string>> ();
				SaveData.ArtefactInventory = new Dictionary<string, int> ();

				SaveData.Resources = new Dictionary<string, double> ();
				SaveData.Resources.Add ("Money", 0);
				SaveData.Resources.Add ("Science", 0);
				SaveData.Resources.Add ("ContractResource", 0);

				SaveData.PrestigeContractResourceMultiplier = 1.0;
				// -1 means no event units are recorded yet. AddEventStructure clamps the value to
				// at least zero when it takes the maximum over the slots.
				SaveData.EventUnitsUsed = -1;
				SaveData.EventPrestigeMultiplier = 1.0;

				// Both managers are created before addStructure, because addStructure calls
				// Characters.AddSlot.
				Artefacts = new ArtefactManager (this);
				Characters = new CharacterManager (this);


				// The rocket becomes slot 0 and the space station slot 1. Each call also rebuilds
				// the bonus manager.
				addStructure ("Rocket1");
				addStructure ("SpaceStationEarth");
			}

			else
			{
				// Update old versions
				if (SaveData.Resources == null)
				{
					// Old saves kept Money and Science in separate fields. These are copied into
					// the Resources dictionary once, and the fields are zeroed below so that later
					// code reads only the dictionary.
					SaveData.Resources = new Dictionary<string, double> ();
				}
				if (!SaveData.Resources.ContainsKey ("Money"))
				{
					SaveData.Resources.Add ("Money", SaveData.Money);
				}
				if (!SaveData.Resources.ContainsKey ("Science"))
				{
					SaveData.Resources.Add ("Science", SaveData.Science);
				}
				if (!SaveData.Resources.ContainsKey ("ContractResource"))
				{
					SaveData.Resources.Add ("ContractResource", 0);
				}

				SaveData.Money = 0;
				SaveData.Science = 0;

				int boostFactor = (int)Melnovia.Constants.Instance.GetRemoteLong ("BoostFactor", refresh: false);

				//Check for extra crew
				for (int i = 0; i < SaveData.Slots.Count; i++)
				{
					var slot = SaveData.Slots [i];
					var structDef = Definitions.GetStructureDefinition (slot.StructureId);
					int maxCrew = structDef.MaxCrew;
					int crewCount = slot.AssignedCrew.Count;

					// Pads the crew list with unassigned markers up to the structure's current
					// MaxCrew, so that every crew index the structure allows exists. Lists that
					// are already long enough are left alone.
					for (int j = crewCount; j < maxCrew; j++)
					{
						slot.AssignedCrew.Add (CharacterManager.UNASSIGNED_CREW_SLOT);
					}
				}

				if (SaveData.CharacterArtefacts == null)
				{
					SaveData.CharacterArtefacts = new Dictionary<string, List<string>> ();
				}
				if (SaveData.CharacterPrestigeLevels == null)
				{
					SaveData.CharacterPrestigeLevels = new Dictionary<string, int> ();
				}
				if (SaveData.ArtefactInventory == null)
				{
					SaveData.ArtefactInventory = new Dictionary<string, int> ();
				}

				for (int i = 0; i < SaveData.CharacterMissions.Count; i++)
				{
						// Older missions may lack a boosting-skill list. An empty list is created
						// so that later code can read it without a null check.
						if (SaveData.CharacterMissions [i].BoostingSkills == null)
						{
							SaveData.CharacterMissions [i].BoostingSkills = new List<string> ();
						}
				}

				// Back-fills the generated-missions counter from completed plus open missions, but
				// only while it is still zero.
				if (SaveData.CharacterMissionsGenerated == 0)
				{
					SaveData.CharacterMissionsGenerated += SaveData.CharacterMissionsCompleted + SaveData.CharacterMissions.Count;
				}

				Artefacts = new ArtefactManager (this);
				Characters = new CharacterManager (this);

				// A zero multiplier would wipe out contract-resource rewards, so zero is read as
				// "never set" and replaced by 1.0.
				if (SaveData.PrestigeContractResourceMultiplier == 0)
				{
					SaveData.PrestigeContractResourceMultiplier = 1.0;
				}

				// initialized the launch slots and structures
				for (int i = 0; i < SaveData.Slots.Count; i++)
				{
					var slot = SaveData.Slots [i];

					//Limit the levels to 50
					for (int j = 0; j < slot.Components.Count; j++)
					{
						// Clamps every component level to Definitions.MAX_LEVEL.
						if (slot.Components [j].Level > Definitions.MAX_LEVEL)
							slot.Components[j].Level = Definitions.MAX_LEVEL;
					}

					// Builds one model per slot in slot order, which keeps Structures[i] paired
					// with Slots[i]. Slots of no core kind are event slots, and their model type
					// comes from the event type definition.
					Structure structure;
					if (slot.IsSpaceStation)
					{
						structure = new SpaceStationModel (this, i);
					}
					else if (slot.IsRocket)
					{
						structure = new RocketModel (this, i);
					}
					else if (slot.IsSpaceBase)
					{
						structure = new SpaceBaseModel (this, i);
					}
					else
					{
						structure = createStructureForEvent (slot, i);
					}

					Structures.Add (structure);
				}

			}

			int numericVersion = 0;
			var baseVersioning = oldVersion.Split ('.');
			oldVersion = oldVersion.Replace (".", string.Empty);
			while (oldVersion.Length < 5)
			{
				oldVersion = oldVersion + '0';
			}
			int.TryParse (oldVersion, out numericVersion);

			// For saves from version 9420 or older, each structure drops its mission and moves to
			// its last unlocked destination.
			if (numericVersion <= 9420)
			{
				for (int i = 0; i < Structures.Count; i++)
				{
					Structures [i].RemoveMission ();
					Structures [i].SetNewDestination (Structures [i].Slot.UnlockedDestinations.Last ());
				}
			}

			// Applies only when each of the first three version parts is at most 1, 1 and 2. It
			// rescales the stored prestige score, so 7500 becomes 25000.
			if (int.Parse(baseVersioning[0]) <= 1 && int.Parse(baseVersioning[1]) <= 1 && int.Parse(baseVersioning[2]) <= 2)
			{
				SaveData.MaxPrestigeScore = SaveData.MaxPrestigeScore * 25000.0 / 7500.0;
			}

			//Set Language to default if empty
			if (string.IsNullOrEmpty (SaveData.Language))
			{
				// An empty language falls back to the localization system's current language, and
				// the result is passed on to the platform layer.
				SaveData.Language = LeanLocalization.Instance.CurrentLanguage;
			}
			Melnovia.MelnoviaMain.Instance.PlatformManager.SetLanguage (SaveData.Language);

			// Forced, so that the per-second maxima are rebuilt for every structure before the
			// bonus manager is created.
			ApplyExistingPremiumEffects(true);

			// Created after the structures exist; addStructure also recreates it whenever a
			// structure is added.
			BonusManager = new IdleRocketBonusManager (this);
			CharMissionManager = new CharacterMissionManager (this);

			for (int i = 0; i < Structures.Count; i++)
			{
				// Only StructureModel instances set up achievements.
				if (Structures[i] is StructureModel)
					((StructureModel)Structures[i]).InitAchievements ();
			}

			// One wrapper per tracked statistic. Each one is pushed once now; later pushes happen
			// in Update for money and science, and in the Update... methods below for the other
			// three.
			moneyLeaderboard = new LeaderboardEffectDefinition (Definitions.GetLeaderboardDefinition ("Money"), this, null);
			scienceLeaderboard = new LeaderboardEffectDefinition (Definitions.GetLeaderboardDefinition ("Science"), this, null);
			charactersOwnedLeaderboard = new LeaderboardEffectDefinition (Definitions.GetLeaderboardDefinition ("CharactersOwned"), this, null);
			charactersMaxLevelLeaderboard = new LeaderboardEffectDefinition (Definitions.GetLeaderboardDefinition ("MaxCharacterLevel"), this, null);
			missionsCompletedLeaderboard = new LeaderboardEffectDefinition (Definitions.GetLeaderboardDefinition ("MissionsCompleted"), this, null);

			moneyLeaderboard.UpdateLeaderboardvalue ();
			scienceLeaderboard.UpdateLeaderboardvalue ();
			charactersOwnedLeaderboard.UpdateLeaderboardvalue ();
			charactersMaxLevelLeaderboard.UpdateLeaderboardvalue ();
			missionsCompletedLeaderboard.UpdateLeaderboardvalue ();

			// Called for its side effect of setting SaveData.CurrentWheel; the returned id is not
			// used here.
			SetCurrentWheel ();
		}

		/// <summary>
		/// Returns the wheel id. A save without one gets the remote "StarterWheel". When the
		/// "WheelWillChange" item is held, leftover free spins and the flag are consumed and a new
		/// wheel is chosen. Otherwise the current wheel stays.
		/// </summary>
		public string SetCurrentWheel()
		{
			if (SaveData.CurrentWheel == null)
			{
				SaveData.CurrentWheel = Melnovia.Constants.Instance.GetRemoteString ("StarterWheel");
			}

			else if (Melnovia.MelnoviaMain.Instance.DataManager.GetItemAmount ("WheelWillChange") > 0)
			{
				// All remaining free spins are consumed in one transaction, so they do not carry
				// over to the new wheel.
				int freeSpinsLeft = Melnovia.MelnoviaMain.Instance.DataManager.GetItemAmount ("WheelFreeSpin");
				if (freeSpinsLeft > 0)
				{
					Melnovia.MelnoviaMain.Instance.DataManager.ExecuteTransaction ("WheelFreeSpin", false, true, freeSpinsLeft);
				}

				Melnovia.MelnoviaMain.Instance.DataManager.ExecuteTransaction ("WheelWillChange", false, true);

				if (Melnovia.Constants.Instance.GetRemoteString ("NextWheel", refresh: false).Equals ("Random"))
				{
					// "Random" picks uniformly among the wheel transactions other than the current
					// one. The integer Random.Range excludes its upper bound, so the index stays
					// in range. If no other wheel exists the array is empty and indexing fails.
					var wheels = Melnovia.MelnoviaMain.Instance.DataManager.GetTransactionDefinitionsWithTag ("Wheel").Where (x => x.TransactionId != SaveData.CurrentWheel).ToArray ();
					int numPossibleWheels = wheels.Count ();
					SaveData.CurrentWheel = wheels [(UnityEngine.Random.Range (0, numPossibleWheels))].TransactionId;
				}
				else
				{
					SaveData.CurrentWheel = Melnovia.Constants.Instance.GetRemoteString ("NextWheel", refresh: false);
				}
			}

			return SaveData.CurrentWheel;
		}

		/// <summary>
		/// Leaderboard hooks for other code to call when these counts change.
		/// </summary>
		public void UpdateCharacterAmount()
		{
			charactersOwnedLeaderboard.UpdateLeaderboardvalue ();
		}

		public void UpdateCharacterMaxLevel()
		{
			charactersMaxLevelLeaderboard.UpdateLeaderboardvalue ();
		}

		public void UpdateMissionsCompleted()
		{
			missionsCompletedLeaderboard.UpdateLeaderboardvalue ();
		}

		// prestige
		public void Prestige()
		{
			var rewardMultiplier = BonusManager.MoneyPrestigeEffect.GetValueForScore (PrestigeScore);
			int scaling = (int)((rewardMultiplier -1) * 5);

			// Restart destination step = highest destination tier × 0.2, cut to an integer. Tier
			// 12 gives 2.4, which becomes 2. Rockets are capped at step 6 and the other two kinds
			// at step 2, and every step is kept inside the money or science list of that kind.
			int rocketMoneyStep = (int)(Definitions.GetDestinationDefinition (SaveData.MaxRocketMoneyDestination).Tier * 0.2);
			int spacestationMoneyStep = (int)(Definitions.GetDestinationDefinition (SaveData.MaxSpaceStationScienceDestination).Tier * 0.2);
			int spacebaseOreStep = (int)(Definitions.GetDestinationDefinition (SaveData.MaxSpaceBaseMoneyDestination).Tier * 0.2);

			rocketMoneyStep = Math.Min (6, rocketMoneyStep);
			spacestationMoneyStep = Math.Min (2, spacestationMoneyStep);
			spacebaseOreStep = Math.Min (2, spacebaseOreStep);

			// Destinations are filtered by income type. The step then indexes the money and
			// science lists of each structure kind to fill the restart definition.
			var rocketMoneyDestinations = Definitions.GetRocketDestinationDefinitions ().Where (x =>
			{
				return x.IncomeType.Equals ("Money");
			}).ToArray ();

			var spacestationScienceDestinations = Definitions.GetSpaceStationDestinationDefinitions ().Where (x =>
			{
				return x.IncomeType.Equals ("Science");
			}).ToArray ();

			var spacebaseOreDestinations = Definitions.GetSpaceBaseDestinationDefinitions ().Where (x =>
			{
				return x.IncomeType.Equals ("Money");
			}).ToArray ();

			if (rocketMoneyStep >= rocketMoneyDestinations.Count ())
				rocketMoneyStep = rocketMoneyDestinations.Count () - 1;
			if (spacestationMoneyStep >= spacestationScienceDestinations.Count ())
				spacestationMoneyStep = spacestationScienceDestinations.Count () - 1;
			if (spacebaseOreStep >= spacebaseOreDestinations.Count ())
				spacebaseOreStep = spacebaseOreDestinations.Count () - 1;

			PrestigeDefinition def = new PrestigeDefinition ();
			def.RocketMoneyDestination = rocketMoneyDestinations [rocketMoneyStep].DestinationId;
			def.RocketScienceDestination = Definitions.GetRocketDestinationDefinitions ().Where (x =>
			{
				return x.IncomeType.Equals ("Science");
			}).ToArray () [rocketMoneyStep].DestinationId;

			def.SpaceStationMoneyDestination = Definitions.GetSpaceStationDestinationDefinitions ().Where (x =>
			{
				return x.IncomeType.Equals ("Money");
			}).ToArray () [spacestationMoneyStep].DestinationId;
			def.SpaceStationScienceDestination = spacestationScienceDestinations [spacestationMoneyStep].DestinationId;

			def.SpaceBaseMoneyDestination = spacebaseOreDestinations [spacebaseOreStep].DestinationId;
			def.SpaceBaseScienceDestination = Definitions.GetSpaceBaseDestinationDefinitions ().Where (x =>
			{
				return x.IncomeType.Equals ("Science");
			}).ToArray () [spacebaseOreStep].DestinationId;

			for (int i = 0; i < Structures.Count; i++)
			{

				// Event structures are skipped. Slots[i] is reached through Structures[i], which
				// relies on the two lists being in the same order.
				if (Structures [i].GetStructureDefinition ().IsEventStructure)
					continue;


				//Reset tiers
				SaveData.Slots [i].TierUpgradeLockedComponents.Clear ();

				//Reset destinations
				Structures [i].Slot.UnlockedDestinations.Clear ();


				// Each kind keeps only its two restart destinations and starts on the money one;
				// space stations start on science.
				if (Structures [i].Slot.IsRocket)
				{
					Structures [i].Slot.UnlockedDestinations.Add (def.RocketMoneyDestination);
					Structures [i].Slot.UnlockedDestinations.Add (def.RocketScienceDestination);

					// New tier = average of the first three component tiers × 0.2, cut to an
					// integer. Tiers 5, 6 and 7 average 6, and 6 × 0.2 = 1.2 gives 1. Every
					// component needs at least three entries.
					int prestigeTier = (int)(((Structures [i].Components [0].Tier + Structures [i].Components [1].Tier + Structures [i].Components [2].Tier) / 3.0) * 0.2);

					//Reset components
					for (int j = 0; j < Structures [i].Components.Count; j++)
					{
						Structures [i].Components [j].Tier = prestigeTier;
						Structures [i].Components [j].Level = 1;
					}
					Structures[i].SetNewDestination (def.RocketMoneyDestination);
				}

				else if (Structures [i].Slot.IsSpaceStation)
				{
					Structures [i].Slot.UnlockedDestinations.Add (def.SpaceStationMoneyDestination);
					Structures [i].Slot.UnlockedDestinations.Add (def.SpaceStationScienceDestination);

					int prestigeTier = (int)(((Structures [i].Components [0].Tier + Structures [i].Components [1].Tier + Structures [i].Components [2].Tier) / 3.0) * 0.2);

					for (int j = 0; j < Structures [i].Components.Count; j++)
					{
						Structures [i].Components [j].Tier = prestigeTier;
						Structures [i].Components [j].Level = 1;
					}
					Structures[i].SetNewDestination (def.SpaceStationScienceDestination);
				}

				else if (Structures [i].Slot.IsSpaceBase)
				{
					Structures [i].Slot.UnlockedDestinations.Add (def.SpaceBaseMoneyDestination);
					Structures [i].Slot.UnlockedDestinations.Add (def.SpaceBaseScienceDestination);

					int prestigeTier = (int)(((Structures [i].Components [0].Tier + Structures [i].Components [1].Tier + Structures [i].Components [2].Tier) / 3.0) * 0.2);

					for (int j = 0; j < Structures [i].Components.Count; j++)
					{
						Structures [i].Components [j].Tier = prestigeTier;
						Structures [i].Components [j].Level = 1;
					}
					Structures[i].SetNewDestination (def.SpaceBaseMoneyDestination);
				}

				//Remove mission
				string key = string.Empty;
				// Clears the active mission fields. An unlocked destination whose id contains
				// "Mission" is then removed as well; if several match, only the last one found is
				// removed.
				Structures [i].Slot.MissionDestination = null;
				Structures [i].Slot.MissionHeight = 0;
				Structures [i].Slot.MissionIncome = 0;

				for (int j = 0; j < Structures [i].Slot.UnlockedDestinations.Count; j++)
				{
					if (Structures [i].Slot.UnlockedDestinations [j].Contains ("Mission"))
					{
						key = Structures [i].Slot.UnlockedDestinations [j];
					}
				}

				if (key != string.Empty)
				{
					Structures [i].Slot.UnlockedDestinations.Remove (key);
					Structures [i].RemoveMission ();
				}
			
			}

			//Reset resources
			SaveData.Resources ["Money"] = 0D;
			SaveData.Resources ["Science"] = 0D;

			// The score at prestige becomes the base that Update adds to every later score.
			SaveData.MaxPrestigeScore = PrestigeScore;

			// Each prestige compounds the contract-resource penalty.
			SaveData.PrestigeContractResourceMultiplier *= PRESTIGE_UNIT_PENALTY;
			MaxMoneyPerSecond = 0;
			MaxSciencePerSecond = 0;
			TotalMoneyPerSecond = TotalMoneyPerSecondRaw = 0;
			TotalSciencePerSecond = TotalSciencePerSecondRaw = 0;

			// Forced rebuild, so that the maxima come back from the reset zero floors before the
			// bonus manager reacts.
			ApplyExistingPremiumEffects (true);
			BonusManager.PrestigeChange ();
		}

		/// <summary>
		/// Advances the game by elapsed seconds. Income is simulated in chunks that end at the next
		/// boost end or tier unlock, so that each chunk uses constant multipliers. Maxima and
		/// leaderboards follow. Large gains are then held as offline progress, events are checked
		/// once slots and save are ready, and the prestige score, character missions and conversion
		/// items are updated.
		/// </summary>
		public void Update (float elapsed)
		{
			if (first)
			{
				first = false;
			}

			// One call simulates at most 31,536,000 seconds.
			elapsed = Math.Min(elapsed, 31536000f);

			double lastMoney = SaveData.Resources ["Money"];
			double lastScience = SaveData.Resources ["Science"];
			double lastEventCurrency = SaveData.Resources.ContainsKey ("EventCurrency") ? SaveData.Resources ["EventCurrency"] : 0;

			// Each chunk starts at "now minus remaining time", so boosts are advanced to that
			// point first. If elapsed is 600 and a boost ends 200 seconds in, the first chunk runs
			// 200 seconds with the boost and the second runs 400 without it.
			float remainingTime = elapsed;
			while (remainingTime > 0)
			{
				//Advance boosts and don't simulate after boost end
				double updateTime = UnbiasedTimeManager.UnbiasedTime.Instance.timeInSeconds - remainingTime;
				BonusManager.UpdateTo (updateTime);
				float timeToNextBoostEnd = BonusManager.TimeToNextBoostEnd (updateTime, remainingTime);

				// A pending tier unlock shortens the chunk, so the upgrade finishes at the right
				// moment. With no locks the value is double.MaxValue and changes nothing.
				var nextTierUpgradeCompleted = NextTierUpgradeCompleted ();
				if (nextTierUpgradeCompleted > 0.0 && nextTierUpgradeCompleted < timeToNextBoostEnd)
					timeToNextBoostEnd = (float)nextTierUpgradeCompleted;
				
				checkMissionAvailability ();

				float moneyBoost = (float)BonusManager.GetMultiplier ((int)BonusEffect.GlobalMoney);
				float scienceBoost = (float)BonusManager.GetMultiplier ((int)BonusEffect.GlobalScience);
				float eventCurrencyBoost = (float)BonusManager.GetMultiplier ((int)BonusEffect.EventCurrency);

				// All structures advance by the same chunk, using the global multipliers read for
				// that chunk.
				for (int i = 0; i < Structures.Count; i++)
				{
					Structures[i].Update(timeToNextBoostEnd, moneyBoost, scienceBoost, eventCurrencyBoost);
				}

				// The loop ends when remainingTime reaches zero or below. Each chunk must
				// therefore be positive.
				remainingTime -= timeToNextBoostEnd;
			}

			// New records update the leaderboard and notify the bonus manager. This runs before
			// the offline rollback below, so held-back gains still count toward the record.
			if (SaveData.MaxMoney < SaveData.Resources ["Money"])
			{
				SaveData.MaxMoney = SaveData.Resources ["Money"];
				moneyLeaderboard.UpdateLeaderboardvalue ();
				BonusManager.ResourceMaxChange ();

			}

			if (SaveData.MaxScience < SaveData.Resources ["Science"])
			{
				SaveData.MaxScience = SaveData.Resources ["Science"];
				scienceLeaderboard.UpdateLeaderboardvalue ();
				BonusManager.ResourceMaxChange ();
			}

			// detect offline progress

			double offlineSeconds = elapsed;

			// An update longer than 150 seconds counts as offline time. Once a record exists,
			// later ticks keep adding to it until RemoveOfflineProgress clears it.
			if (offlineSeconds > 150 || CurrentOfflineProgress != null)
			{
				TicksSkippedForEventCheck = 10;


				if (CurrentOfflineProgress == null)
				{
					CurrentOfflineProgress = new IdleRocketGame.OfflineProgress ();
				}

				// Gains are measured against the balances saved before simulating. Money going
				// from 1000 to 1600 adds 600.
				CurrentOfflineProgress.EarnedMoney += SaveData.Resources ["Money"] - lastMoney;
				CurrentOfflineProgress.EarnedScience += SaveData.Resources ["Science"] - lastScience;
				if (SaveData.Resources.ContainsKey ("EventCurrency"))
				{
					CurrentOfflineProgress.EarnedEventCurrency += SaveData.Resources ["EventCurrency"] - lastEventCurrency;
				}
				CurrentOfflineProgress.ElapsedSeconds += elapsed;


				// If nothing was earned, the record is dropped, so no empty offline reward is
				// shown.
				if (CurrentOfflineProgress.EarnedMoney == 0 && CurrentOfflineProgress.EarnedScience == 0 && CurrentOfflineProgress.EarnedEventCurrency == 0)
				{
					CurrentOfflineProgress = null;
				}
				else
				{
					// Rolls the resources back, so gains exist only inside the record until they
					// are claimed.
					SaveData.Resources ["Money"] = lastMoney;
					SaveData.Resources ["Science"] = lastScience;
					if (SaveData.Resources.ContainsKey ("EventCurrency"))
					{
						SaveData.Resources ["EventCurrency"] = lastEventCurrency;
					}
				}
			}




			if (PrivacySettingChanged)
			{
				TicksSkippedForEventCheck = 10;
			}

			// Events are checked only once the platform is ready to save, the three core slots
			// exist and no offline reward is pending.
			if (Melnovia.MelnoviaMain.Instance.IsReadyForSave && SaveData.Slots.Count >= 3 && CurrentOfflineProgress == null)
			{

				// Post-decrement: the first ten eligible ticks are skipped. After that the counter
				// is pinned at zero, so the check runs every tick.
				if (TicksSkippedForEventCheck-- <= 0)
				{
					TicksSkippedForEventCheck = 0;

					// The active event comes from the current promo tagged "IsEvent". No promo
					// clears it.
					string CurrentEvent = SaveData.CurrentEvent;
					string currPromoKey = Melnovia.MelnoviaMain.Instance.DataManager.GetCurrentPromo ("IsEvent");
					if (currPromoKey != null)
					{
						SaveData.CurrentEvent = currPromoKey;
					}
					else
					{
						SaveData.CurrentEvent = null;
					}


					// When a non-empty event changes, the old event type's two resources are
					// removed, unless the type id equals the event id, and EventReset is raised.
					if (CurrentEvent != SaveData.CurrentEvent && CurrentEvent != null && !CurrentEvent.Equals (string.Empty))
					{
						string eventType = Definitions.GetEvent (CurrentEvent).EventTypeId;
						if (eventType != CurrentEvent)
						{
							SaveData.Resources.Remove (Definitions.GetStructureDefinition (eventType).Resource1);
							SaveData.Resources.Remove (Definitions.GetStructureDefinition (eventType).Resource2);
							EventReset = true;
						}
					}

					// Each comma-separated entry is split on '-' and its third part is used as the
					// event key, so every entry needs at least three parts. The loop stops at the
					// first unknown event that has already started.
					var events = Melnovia.Constants.Instance.GetRemoteString ("Events", refresh: true, allowDev: false);
					var eventList = events.Split (',');
					if (eventList.Length > 0 && !string.IsNullOrEmpty (events))
					{
						for (int i = 0; i < eventList.Length; i++)
						{
							var eventKey = eventList [i].Split ('-') [2];

							UnknownEventRunning = !Melnovia.MelnoviaMain.Instance.DataManager.ContainsTransactionDefinition (eventKey) && Melnovia.MelnoviaMain.Instance.DataManager.GetTimeToPromoStart (eventKey) <= 0;
							if (UnknownEventRunning)
								break;
						}
					}


					string previousAnnouncement = SaveData.AnnouncedEvent;
					string currPromoAnnouncementKey = Melnovia.MelnoviaMain.Instance.DataManager.GetCurrentPromo ("IsEventAnnouncement");
					// Announcement handling runs only when no announcement is active or its key
					// has a transaction definition. Stored announcements drop the "Announcement"
					// suffix, so they match the event key.
					if (string.IsNullOrEmpty (currPromoAnnouncementKey) || Melnovia.MelnoviaMain.Instance.DataManager.ContainsTransactionDefinition (currPromoAnnouncementKey))
					{
						if (!string.IsNullOrEmpty (currPromoAnnouncementKey))
						{
							currPromoAnnouncementKey = currPromoAnnouncementKey.Replace ("Announcement", string.Empty);
							SaveData.AnnouncedEvent = currPromoAnnouncementKey;
						}
						else
						{
							SaveData.AnnouncedEvent = null;
						}

						// When the announcement changes, the old event is reset through the
						// "EventReset" transaction and its extra slots are removed.
						if (previousAnnouncement != SaveData.AnnouncedEvent)
						{
							if (!string.IsNullOrEmpty (previousAnnouncement))
							{
								Debug.LogError ("Deactivated Event Announcement: " + previousAnnouncement);
								Melnovia.MelnoviaMain.Instance.DataManager.ExecuteTransaction ("EventReset", false, true);
								RemoveEventStructures ();
							}

							if (!string.IsNullOrEmpty (SaveData.AnnouncedEvent))
							{
								Debug.LogError ("Activated Event Announcement: " + currPromoAnnouncementKey);
							}
						}

						// The phase comes from the timers in order: not yet started means
						// announced, time left means running, and announcement time left means
						// over. A phase-tracking event is sent only the first time its flag turns
						// on.
						if (SaveData.AnnouncedEvent != null)
						{
							float timeToPromoStart = Melnovia.MelnoviaMain.Instance.DataManager.GetTimeToPromoStart (SaveData.AnnouncedEvent);
							float timeToEvent = Melnovia.MelnoviaMain.Instance.DataManager.GetRemainingPromoTime (SaveData.AnnouncedEvent);
							float timeToAnnouncement = Melnovia.MelnoviaMain.Instance.DataManager.GetRemainingPromoTime (SaveData.AnnouncedEvent + "Announcement");

							if (timeToPromoStart > 0.0f) //Event announced
							{
								if (!EventAnnounced)
								{
									Melnovia.Tracking.TrackEvent ("EventAnnounced");
								}

								EventAnnounced = true;
							}
							else if (timeToEvent > 0.0f) //Event is running
							{
								if (!EventRunning)
								{
									Melnovia.Tracking.TrackEvent ("EventRunning");
								}

								EventRunning = true;
							}
							else if (timeToAnnouncement > 0.0f) //Event is over, show info text
							{
								if (!EventOver)
								{
									Melnovia.Tracking.TrackEvent ("EventOver");
								}

								EventOver = true;
								EventRunning = false;

								// Once the event is over, event structures and slots beyond the
								// first three are removed, even before the announcement expires.
								while (Structures.Count > 3)
								{
									removeStructure (SaveData.Slots [SaveData.Slots.Count - 1].StructureId);
								}

								while (SaveData.Slots.Count > 3)
								{
									SaveData.Slots.Remove (SaveData.Slots [SaveData.Slots.Count - 1]);
								}
							}
						}
						else
						{
							// With no announcement, all phase flags and stored event ids are
							// cleared and event slots are removed.
							EventAnnounced = EventRunning = EventOver = false;
							SaveData.AnnouncedEvent = null;
							SaveData.CurrentEvent = null;
							RemoveEventStructures ();
						}
					}
				}
			}
			// The player has joined an event exactly when the last slot is an event slot. This
			// needs at least one slot.
			EventJoined = SaveData.Slots [SaveData.Slots.Count - 1].IsEvent;

			PrestigeScore = 0;
			for (int i = 0; i < Structures.Count; i++)
			{
				if (Structures [i].GetStructureDefinition ().IsEventStructure)
				{
					continue;
				}
				else
				{
					for (int j = 0; j < Structures [i].Components.Count; j++)
					{
						// Each component adds (tier + structure index)^1.5 × 50 + level. At index
						// 1, tier 3 and level 10: 4^1.5 = 8, so 8 × 50 + 10 = 410. Event
						// structures add nothing.
						PrestigeScore = PrestigeScore + Math.Pow ((Structures [i].Components [j].Tier + i), 1.5) * 50 + Structures [i].Components [j].Level;
					}
				}
			}
			// The saved score from the last prestige is added, so the score never drops below that
			// base.
			PrestigeScore = PrestigeScore + SaveData.MaxPrestigeScore;

			CharMissionManager.Update (elapsed);
			// Not forced: maxima are recomputed only for structures flagged with
			// ForcePremiumUpdate, but conversion items are used up on every tick.
			ApplyExistingPremiumEffects (false);

			// The static start time is recorded once per process and used to measure when the
			// first startup ad becomes available; the event is sent only once.
			if (timeOfFirstInit == 0)
			{
				timeOfFirstInit = Time.realtimeSinceStartup;
			}

			if (!firstAdAvailableEventSent)
			{
				if (Melnovia.MelnoviaMain.Instance.PlatformManager.IsAdAvailableForPlacement("Startup"))
				{
					float timeSinceInit = Math.Max (0, Time.realtimeSinceStartup - timeOfFirstInit);

					Dictionary<string, object> parameters = new Dictionary<string, object> ();
					parameters ["time_since_start"] = timeSinceInit;
					Melnovia.Tracking.TrackEvent ("first_ad_available", parameters);
					Debug.Log ("First ad available after " + timeSinceInit);

					firstAdAvailableEventSent = true;
				}
			}
		}

		private static bool firstAdAvailableEventSent = false;
		private static float timeOfFirstInit = 0f;

		/// <summary>
		/// Joins the running event. This happens only when exactly the three core structures exist,
		/// so calling it again does nothing. Resources are zeroed, the slot display is flagged for
		/// a rebuild, and the event slot's starting units are derived from the other slots.
		/// </summary>
		public void AddEventStructure()
		{

			if (EventRunning && Structures.Count == 3)
			{
				string structureType = Definitions.GetEvent (SaveData.CurrentEvent).EventTypeId;

				addStructure (structureType);
				SaveData.Resources [Definitions.GetStructureDefinition (structureType).Resource1] = 0;
				SaveData.Resources [Definitions.GetStructureDefinition (structureType).Resource2] = 0;
				EventReset = false;

				EventJoined = true;
				ForceRebuildSlotDisplay = true;

				// Starts from the saved value, which is -1 on a new game, and takes the highest
				// units used by any slot. Negative results are clamped to zero.
				double unitsUsed = SaveData.EventUnitsUsed;
				for (int i = 0; i < SaveData.Slots.Count; i++)
				{
					if (SaveData.Slots [i].ContractResourceUnitsUsed > unitsUsed)
					{
						unitsUsed = SaveData.Slots [i].ContractResourceUnitsUsed;
					}
				}
				SaveData.EventPrestigeMultiplier = 1;
				SaveData.EventUnitsUsed = Math.Max (unitsUsed, 0);

				var slot = SaveData.Slots.FirstOrDefault (e => e.IsEvent);
				if (slot != null)
				{
					// The first event slot starts with half of those units, rounded. Math.Round
					// rounds halves to the even neighbour, so 3.5 gives 4 and 2.5 gives 2.
					slot.ContractResourceUnitsUsed = Math.Round (SaveData.EventUnitsUsed * EVENT_UNIT_DISCOUNT);
				}
			}
		}

		/// <summary>
		/// Clears the stored event ids and trims both lists back to three entries. Structures are
		/// removed first, by the id of the last slot, so crew is unassigned while each slot still
		/// exists. The slots are dropped afterwards.
		/// </summary>
		public void RemoveEventStructures()
		{
			SaveData.AnnouncedEvent = null;
			SaveData.CurrentEvent = null;

			while (Structures.Count > 3)
			{
				removeStructure (SaveData.Slots [SaveData.Slots.Count - 1].StructureId);
			}

			while (SaveData.Slots.Count > 3)
			{
				SaveData.Slots.Remove (SaveData.Slots [SaveData.Slots.Count - 1]);
			}
		}

		#region Missionen
		/// <summary>
		/// Runs once per simulation chunk in Update, and again after a reward is applied.
		/// </summary>
		void checkMissionAvailability ()
		{
			checkCoreMissionAvailability ();

			checkEventMissionAvailability ();
		}

		void checkEventMissionAvailability()
		{
			// Looks only at the last structure, and only while an event is running and that
			// structure sits on an event slot.
			if (EventRunning && Structures.Count > 0 && Structures [Structures.Count - 1].Slot.IsEvent)
			{
				Structure structure = Structures [Structures.Count - 1];

				EventTypeDefinition eventDef = Definitions.GetEventType (structure.Slot.StructureId);
				var missionAvailable = Melnovia.MelnoviaMain.Instance.DataManager.GetItemAmount (eventDef.EventMission) >= 1;


				// Needs the event's mission item. It stops if a mission is already offered.
				if (structure.Slot.MissionAvailable || !missionAvailable)
				return;

				// A mission is attached once every event destination is unlocked.
				int destinationAmount = Definitions.GetEventDestinationDefinitions (structure.Slot.StructureId).Count;
				int unlockedDestinations = structure.Slot.UnlockedDestinations.Count;

				if (unlockedDestinations >= destinationAmount)
				{
					structure.AttachMission (false);
				}
			}
		}

		void checkCoreMissionAvailability ()
		{

			// At most one core mission at a time: any non-event structure that already offers one
			// stops the check.
			for (int i = 0; i < Structures.Count; i++)
			{
				//Only one active mission at a time per save is sufficient.
				if (!Structures [i].Slot.IsEvent && Structures [i].Slot.MissionAvailable)
					return;
			}

			// Core missions need the "RocketMoney04" item to be used up and either the tutorial
			// mission item or the first mission item to be present.
			bool allRocketMoneyTierUnlocked = Melnovia.MelnoviaMain.Instance.DataManager.GetItemAmount ("RocketMoney04") <= 0;
			bool tutorialMissionActive = Melnovia.MelnoviaMain.Instance.DataManager.GetItemAmount ("MissionTutorial") >= 1;
			bool firstMissionShown = Melnovia.MelnoviaMain.Instance.DataManager.GetItemAmount ("Mission1") >= 1;

			//One structure should at least exist
			if (Structures.Count > 0 && allRocketMoneyTierUnlocked && (tutorialMissionActive || firstMissionShown))
			{
				// Outside the tutorial, each of structures 1 and 2 that has more than five
				// unlocked destinations raises the count. The index is drawn from 0 to count − 1,
				// so the tutorial mission always goes to structure 0.
				int rand = 1;
				if (!tutorialMissionActive)
				{
					if (Structures.Count > 1 && Structures[1].Slot.UnlockedDestinations.Count > 5)
						++rand;
					if (Structures.Count > 2 && Structures[2].Slot.UnlockedDestinations.Count > 5)
						++rand;
				}
				int index = UnityEngine.Random.Range (0, rand);

				Structures [index].AttachMission (tutorialMissionActive);
			}
		}
		#endregion // Missionen

		#region  unlocks

		/// <summary>
		/// By default returns the soonest TimeLockInSeconds among all locked components, or
		/// double.MaxValue if there are none. With lastUpgradeComplete it returns the latest one,
		/// or 0 if there are none.
		/// </summary>
		public double NextTierUpgradeCompleted(bool lastUpgradeComplete = false)
		{
			double completed = lastUpgradeComplete ? 0 : double.MaxValue;
			for (int i = 0; i < SaveData.Slots.Count; i++)
			{
				var slot = SaveData.Slots [i];
				for (int j = 0; j < slot.TierUpgradeLockedComponents.Count; j++)
				{
					completed = lastUpgradeComplete ? Math.Max(completed, slot.TierUpgradeLockedComponents [j].TimeLockInSeconds) : Math.Min (completed, slot.TierUpgradeLockedComponents [j].TimeLockInSeconds);
				}
			}
			return completed;
		}

		/// <summary>
		/// Upgrades by one level or one tier at the price from CalcUpgradePrice, using Money and
		/// Science as the resources.
		/// </summary>
		public IdleRocketSave.StructureComponent UpgradeRocketPart(IdleRocketSave.StructureComponent component, int slotId)
		{
			CurrencyDefinition currency = CalcUpgradePrice (component);
			return UpgradeRocketPart (component, currency.Amount, component.Level + 1, slotId);
		}

		/// <summary>
		/// Changes the component in place and returns it. A component that is already locked for a
		/// tier upgrade is left unchanged. At tier 0, or when newLevel passes the tier's max level,
		/// the tier upgrade path is used and paid in resource2. Otherwise the level is set to
		/// newLevel and paid in resource1. Unaffordable upgrades do nothing.
		/// </summary>
		public IdleRocketSave.StructureComponent UpgradeRocketPart(IdleRocketSave.StructureComponent component, double upgradePrice, int newLevel, int slotId, string resource1 = "Money", string resource2 = "Science", bool instant = false)
		{
			var rocketTierUpgradesLockedComponents = SaveData.Slots [slotId].TierUpgradeLockedComponents;

			// When resource1 is not Money, both paths charge resource1.
			if (!resource1.Equals ("Money"))
			{
				resource2 = resource1;
			}

			if (rocketTierUpgradesLockedComponents.Where (x => x.ComponentId.Equals (component.ComponentId)).FirstOrDefault () == null)
			{
				// Tier 0 always takes the tier upgrade path, which matches the tier 0 unlock-cost
				// case in CalcUpgradePrice.
				if (component.Tier <= 0 || newLevel > Definitions.GetComponentDefinition (component.ComponentId).Tiers [component.Tier].MaxLevel)
				{
					// A paid tier upgrade does not raise the tier here. It adds a time lock with
					// the next tier's unlock duration, and Update shortens its chunks to end when
					// that lock finishes.
					if (SaveData.Resources [resource2] >= upgradePrice && !instant)
					{
						double unlockDuration = Definitions.GetComponentDefinition (component.ComponentId).Tiers [component.Tier + 1].UnlockDuration;
						SaveData.Slots [slotId].TierUpgradeLockedComponents.Add (new IdleRocketSave.TierUpgradeLockedComponent (component.ComponentId, unlockDuration));
						//Resource abziehen
						SaveData.Resources [resource2] -= upgradePrice;

						Melnovia.Tracking.TrackEvent ("Evolve_" + component.ComponentId + "_" + (component.Tier + 1).ToString ("D2"));
					}
					else if (instant)
					{
						// Instant upgrades raise the tier and reset the level to 1 at once. This
						// branch does not check the balance before paying.
						component.Tier++;
						component.Level = 1;

						SaveData.Resources [resource2] -= upgradePrice;

						Melnovia.Tracking.TrackEvent ("Evolve_" + component.ComponentId + "_" + (component.Tier + 1).ToString ("D2"));
					}
				}
				else if (SaveData.Resources [resource1] >= upgradePrice)
				{
					// A level upgrade jumps straight to newLevel for the whole price.
					component.Level = newLevel;
					SaveData.Resources [resource1] -= upgradePrice;
				}
			}

			return component;
		}

		/// <summary>
		/// Price of the next step for a component, in the resource of the first structure whose
		/// definition lists the component's type. There are three cases: a fully maxed final tier
		/// costs 0; tier above 0 below its max level costs the next level; otherwise the next
		/// tier's unlock cost is charged.
		/// </summary>
		public CurrencyDefinition CalcUpgradePrice(IdleRocketSave.StructureComponent component)
		{
			ComponentDefinition cd = Definitions.GetComponentDefinition (component.ComponentId);
			Structure structure = null;
			for (int i = 0; i < Structures.Count; i++)
			{
				if (Structures [i].GetStructureDefinition ().ComponentTypes.Contains (cd.ComponentType))
				{
					structure = Structures [i];
					break;
				}
			}

			// Last tier at max level: nothing is left to buy. Core structures return 0 in
			// resource2 and event structures 0 in resource1.
			if (component.Tier + 1 >= cd.Tiers.Count && component.Level == cd.Tiers [component.Tier].MaxLevel)
			{
				if (!(structure as StructureModel).GetStructureDefinition ().IsEventStructure)
				{
					return new CurrencyDefinition (structure.GetResource2 (), 0);
				}
				else
				{
					return new CurrencyDefinition (structure.GetResource1 (), 0);
				}

			}
			else if (component.Tier > 0 && component.Level != cd.Tiers [component.Tier].MaxLevel)
			{
				// Level price = BasePrice × PRICE_FACTOR^level, rounded. At level 3 that is
				// BasePrice × PRICE_FACTOR³.
				return new CurrencyDefinition (structure.GetResource1 (), Math.Round (cd.Tiers [component.Tier].BasePrice.Amount * Math.Pow (Definitions.PRICE_FACTOR, component.Level)));
			}
			else
			{
				// Tier 0 or a full tier pays the next tier's unlock cost: resource2 for core
				// structures, resource1 for event structures.
				if (!(structure as StructureModel).GetStructureDefinition ().IsEventStructure)
				{
					return new CurrencyDefinition (structure.GetResource2 (), Math.Round (cd.Tiers [component.Tier + 1].UnlockCost.Amount));
				}
				else
				{
					return new CurrencyDefinition (structure.GetResource1 (), Math.Round (cd.Tiers [component.Tier + 1].UnlockCost.Amount));
				}
			}
		}

		/// <summary>
		/// Total price for buying several levels at once on the given structure. The count is
		/// capped at the levels left in the current tier, and each level is rounded before summing.
		/// </summary>
		public CurrencyDefinition CalcUpgradePrice(IdleRocketSave.StructureComponent component, int amount, Structure structure)
		{
			ComponentDefinition cd = Definitions.GetComponentDefinition (component.ComponentId);
			double price = 0;
			// At level 8 with max level 10, asking for 5 levels gives 2, so the price is
			// round(B·f⁸) + round(B·f⁹).
			if (amount > cd.Tiers [component.Tier].MaxLevel - component.Level)
			{
				amount = cd.Tiers [component.Tier].MaxLevel - component.Level;
			}
			// With nothing left in the tier, or at tier 0, the next tier's UnlockCost definition
			// is returned. Without a next tier, the loop below adds nothing and the price is 0.
			if (amount == 0 || component.Tier <= 0)
			{
				if (cd.Tiers.Count > component.Tier + 1)
				{
					return cd.Tiers [component.Tier + 1].UnlockCost;
				}
			}
			for (int i = 0; i < amount; i++)
			{
				price += Math.Round (cd.Tiers [component.Tier].BasePrice.Amount * Math.Pow (Definitions.PRICE_FACTOR, i + component.Level));
			}
			return new CurrencyDefinition (structure.GetResource1 (), price);
		}

		/// <summary>
		/// Pays in Money and adds the structure only when the price is strictly below the balance.
		/// Returns whether it was bought.
		/// </summary>
		public bool UnlockNewStructure(string structureId, CurrencyDefinition currency)
		{
			if (currency.Amount < SaveData.Resources ["Money"])
			{
				addStructure (structureId);
				SaveData.Resources ["Money"] -= currency.Amount;

				return true;
			}

			return false;
		}

		public void UpdateInit()
		{
		}

		#endregion

		/// <summary>
		/// Creates a slot for the structure at its first destination, with the first component of
		/// each type, all crew places empty and that destination unlocked. It then appends the slot
		/// and its model at the same index and rebuilds the bonus manager around the new list.
		/// </summary>
		private void addStructure (string structureId)
		{
			StructureDefinition structureDef = Definitions.GetStructureDefinition (structureId);
			DestinationDefinition destinationDef;

			bool isRocket = structureDef.Type.Equals ("Rocket");
			bool isSpaceBase = structureDef.Type.Equals ("SpaceBase");
			bool isSpaceStation = structureDef.Type.Equals ("SpaceStation");

			// Core kinds start at the first space station destination paying Science, or the first
			// rocket or space base destination paying Money. Other types take the first
			// destination of their event.
			if (isSpaceStation)
			{
				destinationDef = Definitions.GetSpaceStationDestinationDefinitions ().Where (e => e.IncomeType.Equals ("Science")).FirstOrDefault ();
			}
			else if (isRocket)
			{
				destinationDef = Definitions.GetRocketDestinationDefinitions ().Where (e => e.IncomeType.Equals ("Money")).FirstOrDefault ();
			}
			else if (isSpaceBase)
			{
				destinationDef = Definitions.GetSpaceBaseDestinationDefinitions ().Where (e => e.IncomeType.Equals ("Money")).FirstOrDefault ();
			}
			else
			{
				destinationDef = Definitions.GetEventDestinationDefinitions (structureDef.Type).FirstOrDefault ();
			}
				

			//Slot anlegen
			IdleRocketSave.LaunchSlot slot = new IdleRocketSave.LaunchSlot ();
			// Elapsed starts at 0, so the new slot begins a fresh cycle.
			slot.StructureId = structureId;
			slot.Destination = destinationDef.DestinationId;
			slot.Elapsed = 0;
			for (int i = 0; i < structureDef.ComponentTypes.Count; i++)
			{
				string type = structureDef.ComponentTypes [i];
				string[] components = Definitions.GetComponentsForType (type).ToArray ();
				slot.Components.Add (new IdleRocketSave.StructureComponent (components [0], 1));
			}

			//Add crew
			int maxCrew = structureDef.MaxCrew;
			// Every crew place starts with the unassigned marker, the same padding InitFromSave
			// applies to old saves.
			for (int i = 0; i < maxCrew; i++)
				slot.AssignedCrew.Add (CharacterManager.UNASSIGNED_CREW_SLOT);
			//Destination unlocken
			slot.UnlockedDestinations.Add (destinationDef.DestinationId);

			// The slot is added before the model, because the model and Characters.AddSlot both
			// take the slot's index, which is Count − 1.
			SaveData.Slots.Add (slot);
			Characters.AddSlot (SaveData.Slots.Count - 1);

			Structure structure;
			if (isSpaceStation)
			{
				structure = new SpaceStationModel (this, SaveData.Slots.Count - 1);
			}
			else if (isRocket)
			{
				structure = new RocketModel (this, SaveData.Slots.Count - 1);
			}
			else if (isSpaceBase)
			{
				structure = new SpaceBaseModel (this, SaveData.Slots.Count - 1);
			}
			else
			{
				structure = createStructureForEvent (slot, SaveData.Slots.Count - 1);
			}


			Structures.Add (structure);
			// The bonus manager is rebuilt so that it includes the new structure.
			BonusManager = new IdleRocketBonusManager (this);
		}

		/// <summary>
		/// Unassigns all crew from each structure with this id and removes the model attached to
		/// the slot. SaveData.Slots is left unchanged; callers remove the slot afterwards. Unknown
		/// ids do nothing.
		/// </summary>
		private void removeStructure(string structureId)
		{
			var slot = SaveData.Slots.Where (x => x.StructureId == structureId).FirstOrDefault ();

			if (slot == null)
				return;

			// Only crew entries that match a known character are unassigned; unassigned markers
			// are skipped.
			for (int i = 0; i < Structures.Count; i++)
			{
				if (Structures [i].GetStructureDefinition ().StructureId.Equals (structureId))
				{
					for (int j = 0; j < Structures [i].Slot.AssignedCrew.Count; j++)
					{
						var character = Characters.AllCharacters.Where (x => x.Id == Structures [i].Slot.AssignedCrew [j]).FirstOrDefault ();
						if (character != null)
						{
							Structures [i].UnassignCrew (j, character.Id);
						}
					}
				}
			}

			Structures.Remove (Structures.Where (x => x.Slot == slot).FirstOrDefault ());
		}


		#region premium effect value calculation

		/// <summary>
		/// Rebuilds the income totals from scratch, then uses up every pending conversion and
		/// timewarp item. Conversion items pay the maximum per-second rate × item count, and
		/// timewarps pay the current total rate × item count. With force, or for a structure
		/// flagged ForcePremiumUpdate, the per-destination maxima are also recomputed.
		/// </summary>
		public void ApplyExistingPremiumEffects(bool force = false)
		{
			TotalMoneyPerSecond = TotalMoneyPerSecondRaw = TotalSciencePerSecond = TotalSciencePerSecondRaw = 0;
			TotalEventCurrencyPerSecond = 0;
			for (int i = 0; i < Structures.Count; i++)
			{
				Structure structure = Structures [i];
				double totalFullCycleIncome = structure.CalcFullCycleIncome ();
				double totalFullCycleTime = structure.CalculateTotalTime ();

				// A structure adds to the totals once it has reached a height, or while it is
				// idle, not autostarting and not manually started.
				if (structure.Slot.MaxHeightReached > 0 || (!structure.IsAutostart && !structure.IsBusy && !structure.ManualStart))
				{
					// Income per second is one cycle's income divided by one cycle's time. It is
					// sorted by income type, and anything that is not Money or Science counts as
					// event currency.
					double totalIncomePerSecond = totalFullCycleIncome / totalFullCycleTime;
					if (structure.CurrentDestinationDefinition.IncomeType == "Money")
					{
						TotalMoneyPerSecond += (totalIncomePerSecond * structure.CurrentSpeedMultiplier);
						TotalMoneyPerSecondRaw += (totalIncomePerSecond);
					}
					else if (structure.CurrentDestinationDefinition.IncomeType == "Science")
					{
						TotalSciencePerSecond += (totalIncomePerSecond * structure.CurrentSpeedMultiplier);
						TotalSciencePerSecondRaw += (totalIncomePerSecond);
					}
					else
					{
						TotalEventCurrencyPerSecond += (totalIncomePerSecond * structure.CurrentSpeedMultiplier);
						TotalEventCurrencyPerSecondRaw += (totalIncomePerSecond);
					}
				}

				// Each unlocked destination is scored by its cycle income over its cycle time at
				// the computed range. Rates below 10, or any rate before the structure has reached
				// a height, count as 0, and a rate only raises the maximum for its type.
				if (structure.ForcePremiumUpdate || force)
				{
					for (int j = structure.Slot.UnlockedDestinations.Count - 1; j >= 0; j--)
					{
						string key = structure.Slot.UnlockedDestinations [j];
						DestinationDefinition destination = Definitions.GetDestinationDefinition (key);
						double fullCycleTime = structure.CalcFullCycleIncomeForDestination (destination);
						string text = null;
						double range = structure.CalculateRange (ref text, destination, null, null);
						double totalCycleTime = structure.CalculateTotalTimeForDestination (destination, range);
						double incomePerSecond = fullCycleTime / totalCycleTime;

						if (incomePerSecond < 10 || structure.Slot.MaxHeightReached <= 0.0)
						{
							incomePerSecond = 0;
						}

						if (destination.IncomeType.Equals ("Science") && MaxSciencePerSecond < incomePerSecond)
						{
							MaxSciencePerSecond = incomePerSecond;
						}
						else if (destination.IncomeType.Equals ("Money") && MaxMoneyPerSecond < incomePerSecond)
						{
							MaxMoneyPerSecond = incomePerSecond;
						}
						else if (destination.IncomeType.Equals ("EventCurrency") && MaxEventCurrencyPerSecond < incomePerSecond)
						{
							MaxEventCurrencyPerSecond = incomePerSecond;
						}
					}
					structure.ForcePremiumUpdate = false;
				}
			}
			// Floors keep conversion rewards from being tiny: at least 10 science, 100 money or 10
			// event currency per item.
			if (MaxSciencePerSecond < 10)
				MaxSciencePerSecond = 10;
			if (MaxMoneyPerSecond < 100)
				MaxMoneyPerSecond = 100;
			if (MaxEventCurrencyPerSecond < 10)
				MaxEventCurrencyPerSecond = 10;

			// Outside events the event rates are zeroed, so event conversions and timewarps pay
			// nothing.
			var eventRunning = Structures.Count > 0 && Structures [Structures.Count - 1].Slot.IsEvent;
			if (!eventRunning)
				MaxEventCurrencyPerSecond = TotalEventCurrencyPerSecond = 0;

			// Each family reads the item count, executes its transaction, and pays only when the
			// transaction returns a result. For example, three money conversion items with a
			// maximum of 500 per second add 1500 Money.
			int speedupConversionEffects = Melnovia.MelnoviaMain.Instance.DataManager.GetItemAmount ("SpeedUpUnitConversionEffect");
			if (speedupConversionEffects > 0 && Melnovia.MelnoviaMain.Instance.DataManager.ExecuteTransaction ("SpeedUpUnitConversionEffect", false, true) != null)
			{
				SaveData.Resources ["ContractResource"] += ((speedupConversionEffects) * SpeedUpConversionMultiplier);
			}

			int moneyConversionEffects = Melnovia.MelnoviaMain.Instance.DataManager.GetItemAmount ("MoneyConversionEffect");
			if (moneyConversionEffects > 0 && Melnovia.MelnoviaMain.Instance.DataManager.ExecuteTransaction ("MoneyConversionEffect", false, true) != null)
			{
				SaveData.Resources ["Money"] += (MaxMoneyPerSecond * moneyConversionEffects);
			}

			int scienceConversionEffects = Melnovia.MelnoviaMain.Instance.DataManager.GetItemAmount ("ScienceConversionEffect");
			if (scienceConversionEffects > 0 && Melnovia.MelnoviaMain.Instance.DataManager.ExecuteTransaction ("ScienceConversionEffect", false, true) != null)
			{
				SaveData.Resources ["Science"] += (MaxSciencePerSecond * scienceConversionEffects);
			}

			// Unit conversion prices the items against the slot with the most units used; if no
			// slot has more than zero, slot 0 is used.
			int unitConversionEffects = Melnovia.MelnoviaMain.Instance.DataManager.GetItemAmount ("ContractResourceConversionEffect");
			if (unitConversionEffects > 0 && Melnovia.MelnoviaMain.Instance.DataManager.ExecuteTransaction ("ContractResourceConversionEffect", false, true) != null)
			{
				double longestUnitsUsed = 0;
				int longestIndex = 0;
				for (int i = 0; i < SaveData.Slots.Count; i++)
				{
					if (SaveData.Slots [i].ContractResourceUnitsUsed > longestUnitsUsed)
					{
						longestUnitsUsed = SaveData.Slots [i].ContractResourceUnitsUsed;
						longestIndex = i;
					}
				}
				double unitCurreny = StructureModel.GetSpeedUpPriceForUnits (unitConversionEffects, SaveData.Slots [longestIndex]);
				SaveData.Resources ["ContractResource"] += unitCurreny;
			}

			if (eventRunning && SaveData.Resources.ContainsKey ("EventCurrency"))
			{
				int eventConversionEffect = Melnovia.MelnoviaMain.Instance.DataManager.GetItemAmount ("EventCurrencyConversionEffect");
				if (eventConversionEffect > 0 && Melnovia.MelnoviaMain.Instance.DataManager.ExecuteTransaction ("EventCurrencyConversionEffect", false, true) != null)
				{
					SaveData.Resources ["EventCurrency"] += (MaxEventCurrencyPerSecond * eventConversionEffect);
				}
			}

			// Timewarps use the current boosted totals instead of the maxima. Two money timewarps
			// at 250 per second add 500.
			int moneyTimewarpEffects = Melnovia.MelnoviaMain.Instance.DataManager.GetItemAmount ("MoneyTimewarp");
			if (moneyTimewarpEffects > 0 && Melnovia.MelnoviaMain.Instance.DataManager.ExecuteTransaction ("MoneyTimewarp", false, true) != null)
			{
				SaveData.Resources ["Money"] += (TotalMoneyPerSecond * moneyTimewarpEffects);
			}

			int scienceTimewarpEffects = Melnovia.MelnoviaMain.Instance.DataManager.GetItemAmount ("ScienceTimewarp");
			if (scienceTimewarpEffects > 0 && Melnovia.MelnoviaMain.Instance.DataManager.ExecuteTransaction ("ScienceTimewarp", false, true) != null)
			{
				SaveData.Resources ["Science"] += (TotalSciencePerSecond * scienceTimewarpEffects);
			}

			if (eventRunning && SaveData.Resources.ContainsKey ("EventCurrency"))
			{
				int eventCurrencyTimewarpEffects = Melnovia.MelnoviaMain.Instance.DataManager.GetItemAmount ("EventCurrencyTimewarp");
				if (eventCurrencyTimewarpEffects > 0 && Melnovia.MelnoviaMain.Instance.DataManager.ExecuteTransaction ("EventCurrencyTimewarp", false, true) != null)
				{
					SaveData.Resources ["EventCurrency"] += (TotalEventCurrencyPerSecond * eventCurrencyTimewarpEffects);
				}
			}
		}

		/// <summary>
		/// Pays out and clears pending offline gains, doubling them if asked, and returns the
		/// record that was removed, or null. Clearing it also lets Update's event check run again.
		/// </summary>
		public OfflineProgress RemoveOfflineProgress (bool doubleProgress)
		{
			var ret = CurrentOfflineProgress;
			if (CurrentOfflineProgress != null)
			{
				// With doubling, 600 held Money adds 1200.
				int multiplier = doubleProgress ? 2 : 1;
				SaveData.Resources ["Money"] += CurrentOfflineProgress.EarnedMoney * multiplier;
				SaveData.Resources ["Science"] += CurrentOfflineProgress.EarnedScience * multiplier;
				if (SaveData.Resources.ContainsKey ("EventCurrency") && CurrentOfflineProgress.EarnedEventCurrency > 0)
				{
					SaveData.Resources ["EventCurrency"] += CurrentOfflineProgress.EarnedEventCurrency * multiplier;
				}
			}
			CurrentOfflineProgress = null;
			return ret;
		}

		/// <summary>
		/// Returns the first slot for the structure id. First throws if there is none.
		/// </summary>
		public IdleRocketSave.LaunchSlot GetSlotForStructure(string structureId)
		{
			return SaveData.Slots.First (e => e.StructureId.Equals (structureId));
		}

		/// <summary>
		/// Executes the reward transaction, uses up any "DestinationXP" items, updates the
		/// character named by the transaction's result type, notifies the bonus manager and checks
		/// for new missions.
		/// </summary>
		public void ApplyReward(string transactionId)
		{
			Melnovia.MelnoviaMain.Instance.DataManager.ExecuteTransaction (transactionId, false, true, 1);

			int destinationBonus = Melnovia.MelnoviaMain.Instance.DataManager.GetItemAmount ("DestinationXP");
			if (destinationBonus > 0)
			{
				Melnovia.MelnoviaMain.Instance.DataManager.ExecuteTransaction ("DestinationXP", false, true, destinationBonus);
			}

			var transaction = Melnovia.MelnoviaMain.Instance.DataManager.GetTransactionDefinition (transactionId);
			// Uses the single Result when present, otherwise the first entry of Results.
			Characters.UpdateCharacter ((transaction.Result ?? transaction.Results [0]).Type);

			BonusManager.DestinationUnlocked ();

			checkMissionAvailability ();
		}

		/// <summary>
		/// A reward counts as used once its item amount is exactly zero.
		/// </summary>
		public bool UsedReward(string transactionId)
		{
			return Melnovia.MelnoviaMain.Instance.DataManager.GetItemAmount (transactionId) == 0;
		}

		#endregion
		/// <summary>
		/// Chooses the model class for an event slot from its event type definition. Any value
		/// other than Rocket or SpaceStation gives a space base.
		/// </summary>
		private StructureModel createStructureForEvent (IdleRocketSave.LaunchSlot slot, int index)
		{
			StructureModel structure;
			EventTypeDefinition def = Definitions.GetEventType (slot.StructureId);

			if (def.StructureModel.Equals ("Rocket"))
			{
				structure = new RocketModel (this, index);
			}
			else if (def.StructureModel.Equals ("SpaceStation"))
			{
				structure = new SpaceStationModel (this, index);
			}
			else
			{
				structure = new SpaceBaseModel (this, index);
			}

			return structure;
		}

		/// <summary>
		/// Parses the setting as a DailyRewardType name, then sends its numeric value to Tenjin as
		/// event "bucket_&lt;name&gt;".
		/// </summary>
		void trackTenjinUserBucket(string bucketName, string bucketValue)
		{
			try
			{
				int bucketNumber = (int)Enum.Parse (typeof(DailyRewardDayContext.DailyRewardType), bucketValue);
				Tenjin instance = Tenjin.getInstance (Melnovia.TenjinSetup.API_KEY);
				instance.SendEvent (String.Format ("bucket_{0}", bucketName), String.Format ("{0}", bucketNumber));
			}
			catch (Exception e)
			{
				// A bad setting or a send error is logged and ignored, so startup continues.
				Debug.LogError (String.Format ("Error while sending bucket_{0} event to Tenjin: {1}", bucketName, e.Message));
				return;
			}
		}
	}
}
