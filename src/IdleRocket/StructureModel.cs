/*
 * Runs one launch slot's flight simulation for an idle game and keeps its progress in the slot's
 * save data. The constructor binds the model to `game.SaveData.Slots[SlotIdx]`, prepares one
 * resource entry per component, restores any saved speed-up and schedules the first supernova.
 * `SetNewDestination` loads a destination's flight states, or generates scaled mission states, and
 * computes how far current resources reach. `Update` turns real time into simulated time,
 * stretched by an active speed-up, and advances the flight in small `updateInternal` steps. Long
 * idle gaps are credited in bulk through `CalcFullCycleIncome`. Crew assignment, tier-upgrade
 * timers, paid speed-ups and supernova timing all feed back into resource totals, autostart and
 * the slot record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace IdleRocket
{
	/// <summary>
	///     Handles flight game logic and saves relevant data.
	/// </summary>
	public abstract class StructureModel : Structure
	{
		/// <summary>
		/// Supernova timing and speed-up pricing settings; the speed-up values feed
		/// `GetSpeedUpUnits` and `CancelSpeedUp`.
		/// </summary>
		public static float SupernovaIncomeSeconds = 120f;
		public static double MinSpeedUpMultiplier = 2d;
		public static double MinSpeedUpTime = 900d; //15 Minutes
		public static double SpeedUpCancelPenalty = 0.9;
		/// <summary>
		/// Extra seconds added to `currentDuration` to give `FullCycleDuration`, the length of one
		/// idle cycle in bulk crediting.
		/// </summary>
		protected const double FADE_TIME = 2f;
		protected const float SPEED_MULTIPLIER_CAP = 5f;
		protected const float SPEED_MULTIPLIER_UPDATE_TIME = 0.1f;
		/// <summary>
		/// Supernova waits, in seconds: the normal wait between events (30–120), the wait after a
		/// missed active window (15–40), the retry wait when activation conditions fail (3–7), and
		/// how long an active supernova lasts.
		/// </summary>
		public const float SUPERNOVA_TIME_MIN = 30f;
		public const float SUPERNOVA_TIME_MAX = 120f;
		public const float SUPERNOVA_FAILED_TAP_TIME_MIN = 15f;
		public const float SUPERNOVA_FAILED_TAP_TIME_MAX = 40f;
		public const float SUPERNOVA_RETRY_TIME_MIN = 3f;
		public const float SUPERNOVA_RETRY_TIME_MAX = 7f;
		public const float SUPERNOVA_ACTIVE_TIME = 6f;
		/// <summary>
		/// Height reachable with current resources and the resource that runs out first; both are
		/// written by `CalculateRange` through its ref argument.
		/// </summary>
		protected double range;
		protected string emptyResourceAtRange = string.Empty;
		protected double lastHeight;
		private float curSpeedMultiplier = 1;
		/// <summary>
		/// Per-resource multiplier from assigned crew, starting at 1 per resource, plus the crew
		/// levels it was computed from, so level changes trigger a recompute.
		/// </summary>
		protected Dictionary<string, double> crewInfluence;
		protected Dictionary<string, double> crewInfluenceLastCharacterLevels;
		protected double currentDuration;
		protected LeaderboardEffectDefinition minTier;
		protected LeaderboardEffectDefinition maxMoneyDestinationUnlocked;
		protected LeaderboardEffectDefinition maxScienceDestinationUnlocked;
		public bool ActiveSupernova;
		public float SupernovaTime;
		public float SupernovaFullTime;
		public double SpeedUpCostPerUnit;
		public float SpeedUpTime;
		public bool SpeedUpActive;
		/// <summary>
		/// Scratch list reused by `reduceTierUpgradeLockedTimers` to collect expired locks, which
		/// are removed only after the loop.
		/// </summary>
		protected List<IdleRocketSave.TierUpgradeLockedComponent> lockedComponents;
		public StructureModel(IdleRocketGame game, int SlotIdx)
		{
			Game = game;
			JustStarted = false;
			CurrentSpeedMultiplier = 1;
			this.SlotIdx = SlotIdx;

			// The slot is held by reference, so edits to `Slot` and its components change the save
			// data directly.
			Slot = game.SaveData.Slots[SlotIdx];

			StructureResources = new Dictionary<string, StructureResource>();
			ComponentUnlockRewards = new List<UnlockVideoReward>();
			for (var i = 0; i < Slot.Components.Count; i++)
			{
				// Stored id "RocketCommand1" is renamed to "Cockpit1" before the definition lookup
				// below uses it.
				if(Slot.Components[i].ComponentId.Equals("RocketCommand1"))
				{
					Slot.Components[i].ComponentId = "Cockpit1";
				}
				var component = Slot.Components[i];
				var componentDefinition = Definitions.GetComponentDefinition(component.ComponentId);
				// A component still at tier 0 moves to tier 1 when tier 1's unlock cost is zero or
				// less.
				if (component.Tier == 0 && componentDefinition.Tiers.Count > 1 && componentDefinition.Tiers[1].UnlockCost.Amount <= 0)
				{
					component.Tier++;
				}
				var unlockComponentReward = new UnlockVideoReward(this, component);
				ComponentUnlockRewards.Add(unlockComponentReward);

				Melnovia.MelnoviaMain.Instance.DataManager.RegisterVideoReward(unlockComponentReward);

				// Placeholder resource for each component's resource name, later replaced by
				// `updateStats`. `Dictionary.Add` throws if two components share a resource name.
				StructureResources.Add(componentDefinition.ResourceName, new StructureResource(1, 1, 1, 1));
			}

			updateAutostart();

			IsOnWayBack = false;
			ForcePremiumUpdate = true;

			// A saved remaining speed-up time restores the multiplier and cost data, so a purchase
			// carries over between sessions.
			if (Slot.SpeedUpTime > 0)
			{
				CurrentSpeedMultiplier = Slot.SpeedUpMultiplier;
				SpeedUpTime = Slot.SpeedUpTime;
				SpeedUpCostPerUnit = Slot.SpeedUpCostPerUnit;
				SpeedUpActive = true;
			}

			// With default arguments this marks no supernova active and schedules the first one
			// 30–120 seconds out.
			DeactivateSupernova();
		}

		public string CurrentDestination { get; protected set; }
		public DestinationDefinition CurrentDestinationDefinition { get; protected set; }

		/// <summary>
		/// `ElementAtOrDefault` yields null instead of throwing when the index runs past the state
		/// list, for example at the last state for `NextFlightStateDefinition`.
		/// </summary>
		public FlightStateDefinition CurrentStateDefinition { get { return currentStateDefinitions.ElementAtOrDefault(currentStateDefinitionIndex); } }
		public FlightStateDefinition NextFlightStateDefinition { get { return currentStateDefinitions.ElementAtOrDefault(currentStateDefinitionIndex + 1); } }
		public Dictionary<string, DestinationDefinition> EventDestinations { get; protected set; }
		public DestinationDefinition CurrentEventDestination { get; protected set; }

		public List<IdleRocketSave.StructureComponent> Components { get { return Slot.Components; } }
		public List<UnlockVideoReward> ComponentUnlockRewards { get; private set; }
		public List<string> AssignedCrew { get { return Slot.AssignedCrew; } }
		public IdleRocketGame Game { get; protected set; }
		public bool IsAutostart { get; private set; }

		public bool ManualStart { get; protected set; }
		public bool JustStarted { get; protected set; }
		public bool StatsUpdated { get; set; }

		public double CurrentHeight { get; set; }
		/// <summary>
		/// Writing the multiplier also copies it into a static field chosen by the concrete type
		/// (SpaceBaseModel, SpaceStationModel or RocketModel).
		/// </summary>
		public float CurrentSpeedMultiplier
		{
			get
			{
				return curSpeedMultiplier;
			}

			set
			{
				curSpeedMultiplier = value;
				if (this is SpaceBaseModel)
					SpaceBaseModel.SpaceBaseSpeedMultiplier = curSpeedMultiplier;
				else if (this is SpaceStationModel)
					SpaceStationModel.SpaceStationSpeedMultiplier = curSpeedMultiplier;
				else if (this is RocketModel)
					RocketModel.RocketSpeedMultiplier = curSpeedMultiplier;
			}
		}
		public Dictionary<string, StructureResource> StructureResources { get; private set; }

		protected int currentStateDefinitionIndex;
		protected List<FlightStateDefinition> currentStateDefinitions;
		public bool IsBusy { get; protected set; }
		public int SlotIdx { get; set; }
		public IdleRocketSave.LaunchSlot Slot { get; protected set; }
		public bool ReachedDestination { get; protected set; }
		public bool ForcePremiumUpdate { get; set; }

		public double CurrentTarget { get; protected set; }
		public double Range { get { return range; } }
		public double MaxHeightReached { get { return Slot.MaxHeightReached; } }
		public double CurrentIncome { get; protected set; }
		public bool IsOnWayBack { get; protected set; }

		/// <summary>
		/// Flight time plus the fixed 2-second `FADE_TIME`; `Update` divides idle time by this
		/// value to count whole cycles.
		/// </summary>
		public double FullCycleDuration { get { return currentDuration + FADE_TIME; } }
		protected double returnDuration { get { return currentDuration; } }

		/// <summary>
		/// Builds the three leaderboard effects for this slot's structure kind: rocket, space
		/// station or space base. Non-event slots then push current values. Event slots create the
		/// effects but skip the updates.
		/// </summary>
		public void InitAchievements()
		{
			if (Slot.IsRocket)
			{
				minTier = new LeaderboardEffectDefinition(Definitions.GetLeaderboardDefinition("MinTierRocket"), Game, this);
				maxMoneyDestinationUnlocked = new LeaderboardEffectDefinition(Definitions.GetLeaderboardDefinition("RocketMoneyDestinationsUnlocked"), Game, this);
				maxScienceDestinationUnlocked = new LeaderboardEffectDefinition(Definitions.GetLeaderboardDefinition("RocketScienceDestinationsUnlocked"), Game, this);
			}
			else if (Slot.IsSpaceStation)
			{
				minTier = new LeaderboardEffectDefinition(Definitions.GetLeaderboardDefinition("MinTierSpaceStation"), Game, this);
				maxMoneyDestinationUnlocked = new LeaderboardEffectDefinition(Definitions.GetLeaderboardDefinition("SpaceStationMoneyDestinationsUnlocked"), Game, this);
				maxScienceDestinationUnlocked = new LeaderboardEffectDefinition(Definitions.GetLeaderboardDefinition("SpaceStationScienceDestinationsUnlocked"), Game, this);
			}
			else if (Slot.IsSpaceBase)
			{
				minTier = new LeaderboardEffectDefinition(Definitions.GetLeaderboardDefinition("MinTierSpaceBase"), Game, this);
				maxMoneyDestinationUnlocked = new LeaderboardEffectDefinition(Definitions.GetLeaderboardDefinition("SpaceBaseMoneyDestinationsUnlocked"), Game, this);
				maxScienceDestinationUnlocked = new LeaderboardEffectDefinition(Definitions.GetLeaderboardDefinition("SpaceBaseScienceDestinationsUnlocked"), Game, this);
			}

			if (!Slot.IsEvent)
			{
				minTier.UpdateLeaderboardvalue();
				UpdateDestinationLeaderboards();
			}
		}

		public void UpdateDestinationLeaderboards()
		{
			// Lazy creation: for non-event slots `InitAchievements` already updated both
			// leaderboards, so returning avoids a second update. Event slots fall through and
			// update here.
			if (maxMoneyDestinationUnlocked == null || maxScienceDestinationUnlocked == null)
			{
				InitAchievements();
				if (!Slot.IsEvent)
				{
					return;
				}
			}

			maxMoneyDestinationUnlocked.UpdateLeaderboardvalue();
			maxScienceDestinationUnlocked.UpdateLeaderboardvalue();
		}

		public void UpdateMinTierLeaderBoard()
		{
			minTier.UpdateLeaderboardvalue();
		}

		/// <summary>
		/// Switching destination first ends any running flight early through `BackToStart(true)`. A
		/// destination that differs from the saved one resets `MaxHeightReached`. Setting the same
		/// destination again does nothing.
		/// </summary>
		public virtual void SetNewDestination(string newDestination)
		{
			if (newDestination.Equals(CurrentDestination))
				return;

			BackToStart(true);

			CurrentDestination = newDestination;
			currentStateDefinitions = null;

			if(!newDestination.Equals(Slot.Destination))
			{
				Slot.Destination = newDestination;
				Slot.MaxHeightReached = 0;
			}

			CurrentDestinationDefinition = Definitions.GetDestinationDefinition(newDestination);
			// Mission ids have no static definition. With "Mission" stripped, the saved
			// `MissionDestination` is used as the base when present, and scaled states and
			// definition come from `GenerateEventDestination`.
			if (CurrentDestinationDefinition == null && newDestination.Contains("Mission"))
			{
				newDestination = newDestination.Replace("Mission", string.Empty);
				if(Slot.MissionDestination != null)
				{
					newDestination = Slot.MissionDestination;
				}
				var missionContext = GenerateEventDestination(newDestination);
				CurrentDestinationDefinition = missionContext.Item2;
				currentStateDefinitions = missionContext.Item1;
				Melnovia.Tracking.TrackEvent("MissionStarted");
			}
			CurrentTarget = CurrentDestinationDefinition.Distance;
			// For regular destinations the flight states come from definitions; mission states
			// were already set above.
			if (currentStateDefinitions == null)
			{
				currentStateDefinitions = Definitions.GetFlightStateDefinitions(CurrentDestinationDefinition.FlightStateDefinitionId);
			}

			setCurrentIncome();

			ReachedDestination = false;
			// Range is computed last because it needs the new destination and state list.
			range = CalculateRange(ref emptyResourceAtRange);

			StatsUpdated = true;
			ForcePremiumUpdate = true;
		}
		/// <summary>
		/// Average upgrade count per component: tier steps count as `LEVEL_OFFSET_FOR_NEXT_TIER`
		/// levels each, then the current level is added, plus `MISSION_LEVEL_OFFSET`. With no
		/// components the 0/0 division yields NaN.
		/// </summary>
		private double calcTargetComponentUpgrades()
		{
			double totalUpgrades = 0;
			for (int i = 0; i < Components.Count; i++)
			{
				totalUpgrades += ((Components[i].Tier - 1) * Definitions.LEVEL_OFFSET_FOR_NEXT_TIER) + Components[i].Level;
			}
			double avgUpgrades = totalUpgrades / Components.Count;
			return avgUpgrades + Definitions.MISSION_LEVEL_OFFSET;
		}

		/// <summary>
		/// Returns the value `AttachMission` stores as `MissionHeight`. Upgraded attributes of all
		/// component resources are averaged over the resource count, then scaled by 30 × (base
		/// upgrades / 25 + 50). Example: base 0 and average 100 give 30 × 100 × 50 = 150000.
		/// </summary>
		private double calcMissionHeightBasedOnCurrentUpgrades(double targetComponentUpgrades)
		{
			double baseUpgradeSum = targetComponentUpgrades - Definitions.MISSION_LEVEL_OFFSET;

			double avgBonus = 0;
			for (int i = 0; i < Components.Count; i++)
			{
				var definition = Definitions.GetComponentDefinition(Components[i].ComponentId);
				avgBonus += GetUpgradedAttribute(definition.ResourceName);
			}
			avgBonus /= StructureResources.Count;
			double targetIncome = 30 * avgBonus * ((baseUpgradeSum / 25) + 50);
			return targetIncome;
		}

		/// <summary>
		/// Income factor from the first component's tier price offset: with L = level + 50 ×
		/// offset, the result is 72 × (1 + (50000 + L × 10^(L/50)) / distance). Example: L = 50 and
		/// distance 150000 give 72 × (1 + 50500/150000) ≈ 96.2.
		/// </summary>
		private double calcCashMultiplier(double missionComponentLevel, double missionDistance)
		{
			int componentTierPriceOffset = Definitions.GetComponentDefinition(Components[0].ComponentId).TierPriceOffset;
			double missionDifficultyCashFactor = 72 * (1 + ((50000 + ((missionComponentLevel + 50 * componentTierPriceOffset) * System.Math.Pow(10, (missionComponentLevel + 50 * componentTierPriceOffset) / 50.0))) / missionDistance));
			return missionDifficultyCashFactor;
		}

		public void AttachMission(bool isTutorialMission)
		{
			// A mission is attached only when none is available and at least four destinations are
			// unlocked.
			if(!Slot.MissionAvailable && Slot.UnlockedDestinations.Count >= 4)
			{
				double targetComponentUpgrades = 0;
				if(isTutorialMission)
				{
					Slot.MissionDestination = "RocketMoney05";
					Slot.MissionHeight = Definitions.TUTORIAL_MISSION_TARGET_DISTANCE;
					Slot.MissionIncome = Definitions.TUTORIAL_MISSION_INCOME_FACTOR;
				}
				else
				{
					int randomIndex = 0;
					if (GetStructureDefinition().IsEventStructure)
					{
						// Unity's integer `Random.Range` excludes its upper bound, so indices run
						// up to Count − 1.
						randomIndex = UnityEngine.Random.Range(0, Slot.UnlockedDestinations.Count);
					}
					else
					{
						//We will take a random destination between 5. and current max destination unlocked.
						randomIndex = UnityEngine.Random.Range(4, Slot.UnlockedDestinations.Count);
					}
					// With exactly four unlocked destinations, `Range(4, 4)` returns 4, which this
					// check turns back into index 0.
					if (randomIndex >= Slot.UnlockedDestinations.Count)
						randomIndex = 0;
					Slot.MissionDestination = Slot.UnlockedDestinations[randomIndex];
					targetComponentUpgrades = calcTargetComponentUpgrades();
					Slot.MissionHeight = calcMissionHeightBasedOnCurrentUpgrades(targetComponentUpgrades);
					Slot.MissionIncome = calcCashMultiplier(targetComponentUpgrades, Slot.MissionHeight);
				}

				// For tutorial missions `targetComponentUpgrades` stays 0 in this log line.
				UnityEngine.Debug.Log("Attaching mission for " + Slot.StructureId + " based on " + Slot.MissionDestination + " and target upgrades " + targetComponentUpgrades + " with height " + Slot.MissionHeight + " income factor " + Slot.MissionIncome);
				Melnovia.Tracking.TrackEvent("MissionAvailable");
			}
		}

		/// <summary>
		/// Clones the base destination into a mission destination at `MissionHeight` and copies its
		/// flight states, scaling every height by MissionHeight / base distance. Returns null for
		/// an empty base id or when nothing is unlocked. Example: base 1000 and mission 2000 turn a
		/// state ending at 500 into one ending at 1000.
		/// </summary>
		public Tuple<List<FlightStateDefinition>, DestinationDefinition> GenerateEventDestination(string baseDestination)
		{
			if (string.IsNullOrEmpty(baseDestination) || Slot.UnlockedDestinations.Count == 0)
				return null;

			DestinationDefinition baseDest = Definitions.GetDestinationDefinition(baseDestination);
			DestinationDefinition eventDestinationDefinition = DestinationDefinition.CloneForMission(baseDest);
			eventDestinationDefinition.DestinationId = "Mission" + baseDestination;
			eventDestinationDefinition.Title = "MissionTitle" + Slot.StructureId;
			eventDestinationDefinition.Distance = Slot.MissionHeight;
			eventDestinationDefinition.IncomeType = Slot.IsEvent ? "EventCurrency" : "Money";
			eventDestinationDefinition.MinDuration = 18;
			eventDestinationDefinition.MaxDuration = 36;
			// Mission income is doubled, money payout is zero for event slots, and `Factor`
			// becomes MissionIncome × Distance / 36 / 100000.
			eventDestinationDefinition.Income = Slot.MissionIncome * 2;
			double distanceFactor = eventDestinationDefinition.Distance / baseDest.Distance;

			List<FlightStateDefinition> definitions = Definitions.GetFlightStateDefinitions(baseDest.FlightStateDefinitionId);
			List<FlightStateDefinition> stateDefinitions = new List<FlightStateDefinition>();
			eventDestinationDefinition.Money = Slot.IsEvent ? 0 : Slot.MissionIncome;
			eventDestinationDefinition.Science = 0;
			double newIncomeFactor = Slot.MissionIncome * eventDestinationDefinition.Distance / eventDestinationDefinition.MaxDuration;
			eventDestinationDefinition.Factor = newIncomeFactor / 100000;

			double lastEndHeight = 0;

			for (int i = 0; i < definitions.Count; i++)
			{
				var def = definitions[i];
				var newDef = new FlightStateDefinition(def);
				// Copied states carry no rewards, so `applyCurrentStageRewards` pays nothing for
				// mission states.
				newDef.Rewards = null;
				// Every state except "Return" is scaled and chained, so each one starts where the
				// previous ended. "Return" keeps its copied heights.
				if (!def.StateName.Equals("Return"))
				{
					newDef.EndHeight = def.EndHeight * distanceFactor;
					newDef.StartHeight = lastEndHeight;
					lastEndHeight = newDef.EndHeight;
				}

				// The second-to-last state is forced to end exactly at the mission distance,
				// whatever the scaling produced.
				if (i == definitions.Count - 2)
				{
					newDef.EndHeight = eventDestinationDefinition.Distance;
				}

				stateDefinitions.Add(newDef);
			}

			return new Tuple<List<FlightStateDefinition>, DestinationDefinition>(stateDefinitions, eventDestinationDefinition);
		}

		/// <summary>
		/// Null arguments fall back to this model's current destination, states and resources. This
		/// lets callers estimate range for other destinations or resource sets without changing
		/// state.
		/// </summary>
		public double CalculateRange(ref string emptyResource, DestinationDefinition destination = null, List<FlightStateDefinition> states = null, Dictionary<string, StructureResource> resources = null)
		{
			if (resources == null)
				resources = StructureResources;
			if (emptyResource == null)
				emptyResource = string.Empty;
			if (StructureResources == null)
				return 0;

			if (destination == null)
				destination = CurrentDestinationDefinition;
			if (states == null)
				states = currentStateDefinitions;

			return calculateRange(ref emptyResource, destination, states, resources);
		}

		/// <summary>
		/// Walks the states in order, draining copies of the boosted resources. The range advances
		/// either to each state's end or to the height where the first resource runs out, and that
		/// resource's name is written to `emptyResource`.
		/// </summary>
		double calculateRange(ref string emptyResource, DestinationDefinition destination, List<FlightStateDefinition> states, Dictionary<string, StructureResource> resources)
		{
			var tempRocketResources = getResources(resources);

			double newRange = 0;
			for (int i = 0; i < states.Count; i++)
			{
				var state = states[i];
				// Stops at the reached height when a state does not start exactly where the range
				// stands, or when it ends below its start.
				if (state.StartHeight != newRange || state.StartHeight > state.EndHeight)
				{
					return newRange;
				}
				var kvps = calculateFlightState(resources, newRange, tempRocketResources, state);
				if (kvps.Count > 0)
				{
					var min = kvps.OrderBy(kvp => kvp.Value).First();
					emptyResource = min.Key;
					// This test runs on the range before this state's result is applied. Once it
					// has reached the destination, the range is clamped to the distance and the
					// empty resource is cleared.
					if (newRange >= destination.Distance)
					{
						newRange = destination.Distance;
						emptyResource = string.Empty;
						return newRange;
					}
					newRange = min.Value;
				}
				else
				{
					newRange = state.EndHeight;
				}
			}

			// Running through all states without returning early yields 0.
			return 0;
		}

		/// <summary>
		/// Builds full copies of each resource for range estimates. Total is the upgraded attribute
		/// × crew influence × the BonusManager multiplier for the structure kind: 2 for rocket, 3
		/// for space station, 4 for space base.
		/// </summary>
		Dictionary<string, StructureResource> getResources(Dictionary<string, StructureResource> resources)
		{
			var tempRocketResources = new Dictionary<string, StructureResource>();

			foreach (var kvp in resources)
			{
				double total = GetUpgradedAttribute(kvp.Key) * GetCrewInfluenceForResource(kvp.Key);
				if (Game.BonusManager != null)
				{
					if (Slot.IsRocket)
					{
						total *= Game.BonusManager.GetMultiplier(2);
					}
					else if (Slot.IsSpaceStation)
					{
						total *= Game.BonusManager.GetMultiplier(3);
					}
					else if (Slot.IsSpaceBase)
					{
						total *= Game.BonusManager.GetMultiplier(4);
					}
				}
				tempRocketResources[kvp.Key] = new StructureResource(total, total, kvp.Value.Usage, kvp.Value.CappedPercent);
			}
			return tempRocketResources;
		}

		/// <summary>
		/// For each resource used in the state, usage = multiplier × Usage × distance / 1000. If
		/// usage exceeds what is left, the resource empties at newRange + distance × current /
		/// usage. Otherwise it lasts to EndHeight and is reduced. Example: 50 left against usage
		/// 100 over 10000 runs out at newRange + 5000.
		/// </summary>
		static Dictionary<string, double> calculateFlightState(Dictionary<string, StructureResource> resources, double newRange, Dictionary<string, StructureResource> tempRocketResources, FlightStateDefinition state)
		{
			var minimumByResource = new Dictionary<string, double>();

			var distance = state.EndHeight - state.StartHeight;
			foreach (var kvp in resources)
			{
				var type = kvp.Key;
				if (state.ResourceMultipliers != null && state.ResourceMultipliers.ContainsKey(type))
				{
					var tempRocketResource = new StructureResource(tempRocketResources[type]);
					double usage = state.ResourceMultipliers[type] * tempRocketResource.Usage * distance / 1000;

					if (tempRocketResource.Current - usage < 0 && usage != 0)
					{
						double factor = tempRocketResource.Current / usage;
						minimumByResource[type] = newRange + distance * factor;
					}
					else
					{
						minimumByResource[type] = state.EndHeight;
						tempRocketResource.Current -= usage;
						// The reduced copy is written back so the next state starts from what
						// remains.
						tempRocketResources[type] = tempRocketResource;
					}
				}
			}

			return minimumByResource;
		}

		public void UpdateStats()
		{
			StatsUpdated = true;
		}

		/// <summary>
		/// Recomputes each resource's Total with crew, character-set and bonus multipliers while
		/// keeping its Current level. Event slots get only crew influence.
		/// </summary>
		public void UpdateMaxStats()
		{
			for (int i = 0; i < Components.Count; i++)
			{
				var comp = Components[i];
				var cmpDef = Definitions.GetComponentDefinition(comp.ComponentId);

				if (cmpDef.ResourceName != null)
				{
					var structureResource = StructureResources.ContainsKey(cmpDef.ResourceName) ? StructureResources[cmpDef.ResourceName] : new StructureResource();

					structureResource.Total = GetUpgradedAttribute(cmpDef.ResourceName) * GetCrewInfluenceForResource(cmpDef.ResourceName);
					if (!Slot.IsEvent)
					{

						structureResource.Total *= Game.Characters.GetCharacterSetInfluenceForResource(cmpDef.ResourceName);

						if (Slot.IsRocket)
						{
							structureResource.Total *= Game.BonusManager.GetMultiplier(2);
						}
						else if (Slot.IsSpaceStation)
						{
							structureResource.Total *= Game.BonusManager.GetMultiplier(3);
						}
						else if (Slot.IsSpaceBase)
						{
							structureResource.Total *= Game.BonusManager.GetMultiplier(4);
						}
					}
					structureResource.Current = StructureResources[cmpDef.ResourceName].Current;
					StructureResources[cmpDef.ResourceName] = structureResource;
				}
			}

			ForcePremiumUpdate = true;
		}

		/// <summary>
		/// Drains resources for the distance flown since `lastHeight`. Distance past the current
		/// state's end is charged at the next state's multipliers. Example: last 900, now 1100,
		/// state end 1000 gives 100 at current rates and 100 at next rates. The next state must
		/// hold a multiplier for every key the current state uses, or the indexer throws.
		/// </summary>
		public void CalculateNewResourceLevels(double lastHeight)
		{
			double extraHeight = 0;
			double expectedDistance = CurrentHeight - lastHeight;
			if (CurrentHeight > CurrentStateDefinition.EndHeight)
			{
				extraHeight = CurrentHeight - CurrentStateDefinition.EndHeight;
			}
			if (extraHeight < 0)
				extraHeight = 0;
			double expectedDistanceToTravel = expectedDistance - extraHeight;
			if (expectedDistanceToTravel < 0)
				expectedDistanceToTravel = 0;
			foreach (var usage in CurrentStateDefinition.ResourceMultipliers)
			{
				var structureResource = StructureResources[usage.Key];
				structureResource.Current -= usage.Value * structureResource.Usage * expectedDistanceToTravel / 1000;
				if (extraHeight > 0 && NextFlightStateDefinition.ResourceMultipliers != null)
				{
					structureResource.Current -= NextFlightStateDefinition.ResourceMultipliers[usage.Key] * structureResource.Usage * extraHeight / 1000;
				}

				// Levels are clamped at zero, so overshooting usage never leaves a negative
				// resource.
				if (structureResource.Current < 0)
				{
					structureResource.Current = 0;
				}
				StructureResources[usage.Key] = structureResource;
			}
		}

		public List<FlightStateDefinition> GetCurrentStateDefinitions()
		{
			return currentStateDefinitions;
		}

		public void RemoveMission()
		{
			Slot.MissionHeight = 0;
			Slot.MissionIncome = 0;
			Slot.MissionDestination = null;
		}

		public double CalculateTotalTime()
		{
			return CalculateTotalTimeForDestination(CurrentDestinationDefinition, range);
		}

		/// <summary>
		/// Interpolates between MinDuration and MaxDuration by range / distance. Example: 18 and 36
		/// with half the distance reachable give 27 seconds.
		/// </summary>
		public double CalculateTotalTimeForDestination(DestinationDefinition destination, double expectedRange)
		{
			return destination.MinDuration + ((expectedRange / destination.Distance) * (destination.MaxDuration - destination.MinDuration));
		}

		/// <summary>
		/// A zero duration only cancels. Cost is priced before any running speed-up is cancelled,
		/// so it uses the unit count from before that cancel's refund. A running speed-up is
		/// cancelled and refunded even when the new one turns out unaffordable.
		/// </summary>
		public void BuySpeedUpMultiplier(float speedMultiplier, float duration)
		{
			if(duration == 0)
			{
				CancelSpeedUp();
				return;
			}

			var cost = GetSpeedUpCost(speedMultiplier, duration, Slot, Slot.IsEvent ? Game.SaveData.EventPrestigeMultiplier : Game.SaveData.PrestigeContractResourceMultiplier);
			if (SpeedUpActive)
			{
				CancelSpeedUp();
			}

			if (Game.SaveData.Resources["ContractResource"] < cost)
			{
				return;
			}
			var unitsUsedFinal = GetSpeedUpUnits(speedMultiplier, duration);
			Game.SaveData.Resources["ContractResource"] -= cost;
			CurrentSpeedMultiplier = speedMultiplier;
			SpeedUpTime = duration;
			SpeedUpActive = true;

			// Stores units divided by cost; `GetSpeedUpCostByUnitValue` divides units by this
			// value to get a contract-resource amount back.
			SpeedUpCostPerUnit = unitsUsedFinal / cost;

			Slot.SpeedUpMultiplier = CurrentSpeedMultiplier;
			Slot.SpeedUpCostPerUnit = SpeedUpCostPerUnit;
			Slot.SpeedUpTime = SpeedUpTime;
			// Units bought accumulate on the slot, so every later purchase is priced higher by
			// `GetSpeedUpPriceForUnits`.
			Slot.ContractResourceUnitsUsed += unitsUsedFinal;
			if (Slot.IsEvent)
			{
				Game.SaveData.EventUnitsUsed += unitsUsedFinal;
			}
		}

		public void CancelSpeedUp()
		{
			if (!SpeedUpActive)
				return;
			// Remaining time is refunded at `SpeedUpCancelPenalty` (0.9) of its value, rounded
			// down, and 0.9 of its units are removed from the slot total. A speed-up that ran out
			// (time ≤ 0) gets no refund.
			if (SpeedUpTime > 0)
			{
				//Cancel penalty is applied to the finished money
				var finished = Math.Floor(SpeedUpCancelPenalty * GetSpeedUpCostByUnitValue(Slot.SpeedUpMultiplier, Slot.SpeedUpTime, Slot.SpeedUpCostPerUnit));
				Game.SaveData.Resources["ContractResource"] += finished;
				Slot.ContractResourceUnitsUsed -= SpeedUpCancelPenalty * GetSpeedUpUnits(Slot.SpeedUpMultiplier, Slot.SpeedUpTime);
			}
			CurrentSpeedMultiplier = 1;
			SpeedUpTime = 0;
			SpeedUpCostPerUnit = 0;
			SpeedUpActive = false;
			Slot.SpeedUpMultiplier = 0;
			Slot.SpeedUpTime = 0;
			Slot.SpeedUpCostPerUnit = 0;
		}

		/// <summary>
		/// Units grow with duration^0.75 relative to the 900 s minimum and linearly with
		/// (multiplier − 1). Example: 3600 s at ×3 gives round(4^0.75 ≈ 2.83) = 3, times 2 = 6
		/// units. Without rounding, 2.83 × 2 ≈ 5.66.
		/// </summary>
		public static double GetSpeedUpUnits(double speedMultiplier, double duration, bool round = true)
		{
			if(round)
				return Math.Round(Math.Pow(duration, 0.75) / Math.Pow(MinSpeedUpTime, 0.75)) * (speedMultiplier - 1) / (MinSpeedUpMultiplier - 1);
			return Math.Pow(duration, 0.75) / Math.Pow(MinSpeedUpTime, 0.75) * (speedMultiplier - 1) / (MinSpeedUpMultiplier - 1);
		}

		/// <summary>
		/// Prices new units as the cost-curve difference between the slot's used units with and
		/// without them. Example: with 1 unit used, buying 1 costs 202 − 100 = 102.
		/// </summary>
		public static double GetSpeedUpPriceForUnits(double units, IdleRocketSave.LaunchSlot slot)
		{
			var sum = slot.ContractResourceUnitsUsed + units;
			return (GetSpeedUpCost(sum) - GetSpeedUpCost(slot.ContractResourceUnitsUsed));
		}

		/// <summary>
		/// Cumulative cost curve, units × (99 + units): 1 unit costs 100, 2 cost 202.
		/// </summary>
		public static double GetSpeedUpCost(double units)
		{
			return units * (98 + 2 * (units + 1) / 2);
		}

		public static double GetSpeedUpCost(double speedMultiplier, double duration, IdleRocketSave.LaunchSlot slot, double multiplier = 1)
		{
			return GetSpeedUpPriceForUnits(GetSpeedUpUnits(speedMultiplier, duration), slot) * multiplier;
		}

		public static double GetSpeedUpCostByUnitValue(double speedMultiplier, double duration, double costPerUnit)
		{
			return GetSpeedUpUnits(speedMultiplier, duration, false) / costPerUnit;
		}

		/// <summary>
		/// Ends a tier-upgrade lock immediately. The component is looked up again by id in
		/// `Components`, so the slot's own entry is upgraded: tier up, level back to 1. Only
		/// non-event structures update bonuses and the min-tier leaderboard.
		/// </summary>
		public void InstantTierUpgrade(IdleRocketSave.StructureComponent component)
		{
			var lockedComponent = Slot.TierUpgradeLockedComponents.Where(x => x.ComponentId.Equals(component.ComponentId)).FirstOrDefault();
			if(lockedComponent != null)
			{
				Slot.TierUpgradeLockedComponents.Remove(lockedComponent);
			}
			else
			{
				Debug.LogError("Tried to remove" + component.ComponentId + "from TierUpgradeLockedComponents. Not Found.");
			}
			component = Components.Where(x => x.ComponentId.Equals(component.ComponentId)).FirstOrDefault();
			if (component != null)
			{
				component.Tier++;
				component.Level = 1;
				if (!GetStructureDefinition().IsEventStructure)
				{
					Game.BonusManager.TierMinChange();
					minTier.UpdateLeaderboardvalue();
				}
			}
		}

		/// <summary>
		/// Counts down each tier-upgrade lock by `elapsed` and applies every expired one the same
		/// way as `InstantTierUpgrade`. Nothing counts down while `Game.BonusManager` is null.
		/// </summary>
		private void reduceTierUpgradeLockedTimers(double elapsed)
		{
			if (Game.BonusManager == null)
				return;
			if (lockedComponents == null)
				lockedComponents = new List<IdleRocketSave.TierUpgradeLockedComponent>();
			else
				lockedComponents.Clear();
			for (var i = 0; i < Slot.TierUpgradeLockedComponents.Count; i++)
			{
				Slot.TierUpgradeLockedComponents[i].TimeLockInSeconds -= elapsed;
				if (Slot.TierUpgradeLockedComponents[i].TimeLockInSeconds <= 0.0)
				{
					lockedComponents.Add(Slot.TierUpgradeLockedComponents[i]);
					// Legacy id "RocketCommand1" is renamed before the component lookup, matching
					// the rename done in the constructor.
					if (Slot.TierUpgradeLockedComponents[i].ComponentId.Equals("RocketCommand1"))
					{
						Slot.TierUpgradeLockedComponents[i].ComponentId = "Cockpit1";
					}
					var component = Components.Where(x => x.ComponentId == Slot.TierUpgradeLockedComponents[i].ComponentId).FirstOrDefault();
					component.Tier++;
					component.Level = 1;
					Game.BonusManager.TierMinChange();
					// Leaderboard effects are created here when missing, because a lock can expire
					// before `InitAchievements` has run.
					if (minTier == null) 
					{
						if (Slot.IsRocket)
						{
							minTier = new LeaderboardEffectDefinition(Definitions.GetLeaderboardDefinition("MinTierRocket"), Game, this);
							maxMoneyDestinationUnlocked = new LeaderboardEffectDefinition(Definitions.GetLeaderboardDefinition("RocketMoneyDestinationsUnlocked"), Game, this);
							maxScienceDestinationUnlocked = new LeaderboardEffectDefinition(Definitions.GetLeaderboardDefinition("RocketScienceDestinationsUnlocked"), Game, this);
						}
						else if (Slot.IsSpaceStation)
						{
							minTier = new LeaderboardEffectDefinition(Definitions.GetLeaderboardDefinition("MinTierSpaceStation"), Game, this);
							maxMoneyDestinationUnlocked = new LeaderboardEffectDefinition(Definitions.GetLeaderboardDefinition("SpaceStationMoneyDestinationsUnlocked"), Game, this);
							maxScienceDestinationUnlocked = new LeaderboardEffectDefinition(Definitions.GetLeaderboardDefinition("SpaceStationScienceDestinationsUnlocked"), Game, this);
						}
						else if (Slot.IsSpaceBase)
						{
							minTier = new LeaderboardEffectDefinition(Definitions.GetLeaderboardDefinition("MinTierSpaceBase"), Game, this);
							maxMoneyDestinationUnlocked = new LeaderboardEffectDefinition(Definitions.GetLeaderboardDefinition("SpaceBaseMoneyDestinationsUnlocked"), Game, this);
							maxScienceDestinationUnlocked = new LeaderboardEffectDefinition(Definitions.GetLeaderboardDefinition("SpaceBaseScienceDestinationsUnlocked"), Game, this);
						}
					}
					if (!Slot.IsEvent)
					{
						minTier.UpdateLeaderboardvalue();
					}
					UpdateMaxStats();
					StatsUpdated = true;
				}
			}

			// Expired entries are removed after the index loop so removal does not shift the
			// indices being walked.
			for (var i = 0; i < lockedComponents.Count; i++)
			{
				Slot.TierUpgradeLockedComponents.Remove(lockedComponents[i]);
			}
		}

		/// <summary>
		/// Sums the attribute's base value at each component's current tier, without level
		/// increases.
		/// </summary>
		public double GetAttribute(string attribute)
		{
			double amount = 0;
			for (int i = 0; i < Components.Count; i++)
			{
				var component = Components[i];
				var attributes = Definitions.GetComponentDefinition(component.ComponentId).Tiers[component.Tier].Attributes;
				double val = 0;
				if (attributes.ContainsKey(attribute))
				{
					val = attributes[attribute];
				}
				amount += val;
			}
			return amount;
		}

		/// <summary>
		/// Crew multipliers are computed lazily and recomputed when any assigned crew member's
		/// level differs from the recorded one. Resources with no entry use 1.
		/// </summary>
		public double GetCrewInfluenceForResource(string resource)
		{
			if(crewInfluence == null)
			{
				CalcCrewInfluence();
			}
			else
			{
				for (int i = 0; i < AssignedCrew.Count; i++)
				{
					if (crewInfluenceLastCharacterLevels[AssignedCrew[i]] != Game.Characters.GetCharacterById(AssignedCrew[i]).Level)
					{
						CalcCrewInfluence();
						break;
					}
				}
			}
			
			if (crewInfluence.ContainsKey(resource))
			{
				return crewInfluence[resource];
			}

			return 1;
		}

		/// <summary>
		/// Sums base tier value + (Level − 1) × per-level increase across components. Example: base
		/// 10, increase 2 and level 5 give 18. Components without a definition or tier attributes,
		/// and a null attribute, add nothing.
		/// </summary>
		public double GetUpgradedAttribute(string attribute)
		{
			double amount = 0;
			for (int i = 0; i < Components.Count; i++)
			{
				var component = Components[i];
				string id = component.ComponentId;
				var componentDef = Definitions.GetComponentDefinition(id);
				if (componentDef == null || componentDef.Tiers[component.Tier].Attributes.Count == 0)
				{
					continue;
				}
				var attributes = componentDef.Tiers[component.Tier].Attributes;
				var levelIncreases = componentDef.Tiers[component.Tier].LevelIncrease;

				double val = 0;
				if (attribute != null)
				{
					if (attributes.ContainsKey(attribute))
					{
						val = attributes[attribute];
						if (levelIncreases.ContainsKey(attribute))
						{
							val += (component.Level - 1) * levelIncreases[attribute];
						}
						amount += val;
					}
				}
			}
			return amount;
		}

		/// <summary>
		/// Rebuilds each resource with its full multiplied Total, refills Current to Total and sets
		/// usage from the component definition, then recomputes range. Bonus and character-set
		/// multipliers apply only when a BonusManager exists and the slot is not an event.
		/// </summary>
		protected void updateStats()
		{
			CurrentTarget = CurrentDestinationDefinition.Distance;

			for (int i = 0; i < Components.Count; i++)
			{
				var comp = Components[i];
				var cmpDef = Definitions.GetComponentDefinition(comp.ComponentId);

				if (cmpDef.ResourceName != null)
				{
					var structureResource = StructureResources.ContainsKey(cmpDef.ResourceName) ? StructureResources[cmpDef.ResourceName] : new StructureResource();

					structureResource.Total = GetUpgradedAttribute(cmpDef.ResourceName) * GetCrewInfluenceForResource(cmpDef.ResourceName);
					if (Game.BonusManager != null && !Slot.IsEvent)
					{
						structureResource.Total *= Game.Characters.GetCharacterSetInfluenceForResource(cmpDef.ResourceName);

						if (Slot.IsRocket)
						{
							structureResource.Total *= Game.BonusManager.GetMultiplier(2);
						}
						else if(Slot.IsSpaceStation)
						{
							structureResource.Total *= Game.BonusManager.GetMultiplier(3);
						}
						else if(Slot.IsSpaceBase)
						{
							structureResource.Total *= Game.BonusManager.GetMultiplier(4);
						}
					}
					structureResource.Current = structureResource.Total;
					structureResource.Usage = cmpDef.ResourceUsage;
					StructureResources[cmpDef.ResourceName] = structureResource;
				}
			}
			
			range = CalculateRange(ref emptyResourceAtRange);
		}

		/// <summary>
		/// Manual start is only flagged when the destination has a positive target distance.
		/// </summary>
		public void StartProgress()
		{
			if (CurrentTarget > 0)
				ManualStart = true;
		}

		/// <summary>
		/// Converts real `elapsed` into simulated time, advances a running flight, credits whole
		/// idle cycles in bulk, then simulates the remainder. `updateInternal` must return a
		/// positive amount, or the stepping loops never end.
		/// </summary>
		public void Update(float elapsed, float moneyBoost = 1, float scienceBoost = 1, float eventCurrencyBoost = 1)
		{
			float initialElapsed = elapsed;
			if (SpeedUpActive)
			{
				// The speed-up only runs down while the structure is flying or autostarts.
				// Example: 1 s real time with 0.5 s left at ×3 becomes 0.5 + 1.5 = 2 s simulated,
				// and the speed-up is then cancelled.
				if (IsBusy || IsAutostart)
				{
					float speedTime = 0;
					speedTime = Math.Min(initialElapsed, SpeedUpTime);
					elapsed = initialElapsed - speedTime + (speedTime * CurrentSpeedMultiplier);
					SpeedUpTime -= initialElapsed;
					if (SpeedUpTime < 0)
						CancelSpeedUp();
					Slot.SpeedUpTime = SpeedUpTime;
					Slot.SpeedUpMultiplier = CurrentSpeedMultiplier;
				}
			}

			// The supernova timer uses real time, not sped-up time. An active window that runs out
			// counts as missed and waits 15–40 s; an idle timer that runs out tries to activate.
			SupernovaTime -= initialElapsed;
			if (SupernovaTime <= 0)
			{
				if (ActiveSupernova)
				{
					DeactivateSupernova(SUPERNOVA_FAILED_TAP_TIME_MIN, SUPERNOVA_FAILED_TAP_TIME_MAX);
				}
				else
				{
					ActivateSupernova();
				}
			}

			// An in-progress flight (`Slot.Elapsed` > 0) is finished first in steps of at most
			// 0.04 s.
			while (elapsed > 0 && Slot.Elapsed > 0)
			{
				float elapsedUsed = updateInternal(Math.Min(elapsed, 0.04f), moneyBoost, scienceBoost, eventCurrencyBoost);
				elapsed -= elapsedUsed;
			}
			// Whole cycles are credited only for autostarting structures, using the current
			// destination's income type and boost. An income type other than Science or Money is
			// credited only if that resource key already exists.
			int fullcycles = (int)(elapsed / FullCycleDuration);
			if (fullcycles > 0)
			{
				if (IsAutostart)
				{
					var income = CalcFullCycleIncome();
					Debug.Log("Full cycle update: " + fullcycles + " x " + Melnovia.LocaHelper.AsExponentialString(income) + " boosts " + moneyBoost + " - " + scienceBoost);
					if (CurrentDestinationDefinition.IncomeType.Equals("Science"))
						Game.SaveData.Resources["Science"] += fullcycles * income * scienceBoost;
					else if (CurrentDestinationDefinition.IncomeType.Equals("Money"))
						Game.SaveData.Resources["Money"] += fullcycles * income * moneyBoost;
					else if (Game.SaveData.Resources.ContainsKey(CurrentDestinationDefinition.IncomeType))
						Game.SaveData.Resources[CurrentDestinationDefinition.IncomeType] += fullcycles * income * eventCurrencyBoost;
					elapsed -= (float)(fullcycles * FullCycleDuration);
				}
			}

			// Leftover time is simulated step by step while the structure autostarts, was started
			// manually or is busy.
			while (elapsed > 0 && (IsAutostart || ManualStart || IsBusy))
			{
				float elapsedUsed = updateInternal(Math.Min(elapsed, 0.04f), moneyBoost, scienceBoost, eventCurrencyBoost);
				elapsed -= elapsedUsed;
			}

			// A remote flag decides whether lock timers count down by the remaining sped-up time
			// or by the original real time.
			reduceTierUpgradeLockedTimers(Melnovia.Constants.Instance.GetRemoteBool("SpeedUpAffectsEvolveTime",false,true) ? elapsed : initialElapsed);

			// Reward objects are matched to components by index, so both lists must keep the same
			// order and length.
			for (var i = 0; i < Slot.Components.Count; i++)
			{
				var comp = Slot.Components[i];
				ComponentUnlockRewards[i].Component = comp;
			}
		}

		/// <summary>
		/// Redeeming only works during an active window. It schedules the next supernova with the
		/// normal wait and credits `amount` of contract resource.
		/// </summary>
		public void OnUsingSupernova(int amount)
		{
			if (!ActiveSupernova)
				return;

			DeactivateSupernova();

			Game.SaveData.Resources["ContractResource"] += amount;
		}

		public void ActivateSupernova()
		{
			// Activation needs a busy flight at least 2 s in, enough time left to show the 6 s
			// window (scaled by the speed multiplier) plus 2 s, and for rockets a height of at
			// least 180000. Otherwise it retries in 3–7 s.
			if (!IsBusy || Slot.Elapsed < 2d ||
				(currentDuration - Slot.Elapsed) < (SUPERNOVA_ACTIVE_TIME * CurrentSpeedMultiplier) + 2f || 
				(this is RocketModel && CurrentHeight < 180000)
			   )
			{
				DeactivateSupernova(SUPERNOVA_RETRY_TIME_MIN, SUPERNOVA_RETRY_TIME_MAX);
				return;
			}
			ActiveSupernova = true;
			SupernovaTime = SUPERNOVA_ACTIVE_TIME;
			SupernovaFullTime = SupernovaTime;
		}

		/// <summary>
		/// -1 selects the normal 30–120 s wait. Unity's float `Random.Range` includes both ends.
		/// </summary>
		public void DeactivateSupernova(float minWaitTime = -1, float maxWaitTime = -1)
		{
			if (minWaitTime == -1)
			{
				minWaitTime = SUPERNOVA_TIME_MIN;
			}
			if (maxWaitTime == -1)
			{
				maxWaitTime = SUPERNOVA_TIME_MAX;
			}
			ActiveSupernova = false;
			SupernovaTime = UnityEngine.Random.Range(minWaitTime, maxWaitTime);
			SupernovaFullTime = SupernovaTime;
		}

		/// <summary>
		/// Records crew levels, resets each resource multiplier to 1, then adds each present
		/// character's flight-attribute contribution / 100. Example: an amount of 25 raises a
		/// multiplier to 1.25. Characters are compared against those already processed, in stack
		/// pop order.
		/// </summary>
		public void CalcCrewInfluence()
		{
			if (crewInfluenceLastCharacterLevels == null)
			{
				crewInfluenceLastCharacterLevels = new Dictionary<string, double>();
			}
			else
			{
				crewInfluenceLastCharacterLevels.Clear();
			}
			for (int i = 0; i < AssignedCrew.Count; i++)
			{
				crewInfluenceLastCharacterLevels[AssignedCrew[i]] = Game.Characters.GetCharacterById(AssignedCrew[i]).Level;
			}

			if (crewInfluence == null)
			{
				crewInfluence = new Dictionary<string, double>();
			}

			foreach (var resource in StructureResources.Keys)
			{
				crewInfluence[resource] = 1;
			}

			var charactersInStructure = Game.Characters.GetCharactersInStructure(GetStructureDefinition().StructureId);
			Stack<CharacterManager.Character> charQueue = new Stack<CharacterManager.Character>(charactersInStructure.Where(x => x != Game.Characters.UnassignedCharacter));
			List<CharacterManager.Character> assignedCharacters = new List<CharacterManager.Character>();
			// Autostart holds for event slots or when any non-placeholder character is in the
			// structure.
			IsAutostart = Slot.IsEvent;
			IsAutostart |= charQueue.Count > 0;
			while (charQueue.Count > 0)
			{
				var character = charQueue.Pop();
				ResourceListContext resourceContext = Game.Characters.CompareFlightAttributes(character, null, assignedCharacters, StructureResources.Keys.ToList());
				foreach (var context in resourceContext.ResourceContexts)
				{
					crewInfluence[context.Name] += context.Amount / 100;
				}
				assignedCharacters.Add(character);
			}
		}

		/// <summary>
		/// Sums rewards of fully passed states (reachedHeight &gt; EndHeight) whose rewards contain
		/// `type`. The amount added is the first entry of that state's Rewards. States come from
		/// the destination's definition id.
		/// </summary>
		public double CalcStateBoni(double reachedHeight, string type)
		{
			double countBack = 0;
			var states = Definitions.GetFlightStateDefinitions(CurrentDestinationDefinition.FlightStateDefinitionId);
			for (int i = 0; i < states.Count; i++)
			{
				var state = states[i];
				if (state.Rewards != null && reachedHeight > state.EndHeight)
				{
					if (state.Rewards.ContainsKey(type))
						countBack += state.Rewards.ElementAt(0).Value;
				}
			}
			return countBack;
		}

		public StructureDefinition GetStructureDefinition()
		{
			return Definitions.GetStructureDefinition(Slot.StructureId);
		}

		/// <summary>
		/// Reassignment order matters: the character manager changes first, then crew influence and
		/// autostart are recomputed from it.
		/// </summary>
		public void UnassignCrew(int crewIndex, string characterId)
		{
			Game.Characters.AssignCharacter(characterId, null, crewIndex);
			CalcCrewInfluence();
			updateAutostart();
			StatsUpdated = true;
		}

		public void AssignCrew(int crewIndex, string characterId)
		{
			Game.Characters.AssignCharacter(characterId, GetStructureDefinition().StructureId, crewIndex);
			CalcCrewInfluence();
			updateAutostart();
			StatsUpdated = true;
		}

		/// <summary>
		/// Same autostart rule as `CalcCrewInfluence`, without recomputing multipliers.
		/// </summary>
		private void updateAutostart()
		{
			IsAutostart = Slot.IsEvent;
			var charactersInStructure = Game.Characters.GetCharactersInStructure(GetStructureDefinition().StructureId);
			for (var i = 0; i < charactersInStructure.Count && !IsAutostart; i++)
			{
				if(charactersInStructure[i] != Game.Characters.UnassignedCharacter)
				{
					IsAutostart = true;
				}
			}
		}

		/// <summary>
		/// Income comes from the destination's Science or Money value, or from its generic Income
		/// for any other type, such as event currency.
		/// </summary>
		protected void setCurrentIncome()
		{
			if (CurrentDestinationDefinition.IncomeType.Equals("Science"))
			{
				CurrentIncome = CurrentDestinationDefinition.Science;
			}
			else if (CurrentDestinationDefinition.IncomeType.Equals("Money"))
			{
				CurrentIncome = CurrentDestinationDefinition.Money;
			}
			else
			{
				CurrentIncome = CurrentDestinationDefinition.Income;
			}
		}

		public string GetResource1()
		{
			return GetStructureDefinition().Resource1;
		}

		public string GetResource2()
		{
			return GetStructureDefinition().Resource2;
		}

		public string GetStartResource()
		{
			return GetStructureDefinition().StartResource;
		}

		/// <summary>
		/// Only acts during a flight. With `endEarly`, `currentDuration`, which `returnDuration`
		/// and `FullCycleDuration` read, shrinks to the time flown so far. Resources are rebuilt
		/// and the state index jumps to the last flight state.
		/// </summary>
		public void BackToStart(bool endEarly = false)
		{
			if (IsBusy)
			{
				if (endEarly)
				{
					currentDuration = Slot.Elapsed;
				}
				IsOnWayBack = true;
				for (int i = 0; i < Components.Count; i++)
				{
					var comp = Components[i];
					var cmpDef = Definitions.GetComponentDefinition(comp.ComponentId);
					var resource = StructureResources[cmpDef.ResourceName];
					StructureResources[cmpDef.ResourceName] = new StructureResource(resource.Current, resource.Total, resource.Usage, resource.Percent);
				}
				currentStateDefinitionIndex = currentStateDefinitions.Count - 1;
			}
		}

		/// <summary>
		/// Pays the current state's rewards with the matching boost. Keys other than Money and
		/// Science are paid only if they already exist in the save resources.
		/// </summary>
		protected void applyCurrentStageRewards(float moneyBoost, float scienceBoost, float eventCurrencyBoost)
		{
			if (CurrentStateDefinition.Rewards != null)
			{
				foreach (var kvp in CurrentStateDefinition.Rewards)
				{
					if (kvp.Key.Equals("Money"))
					{
						Game.SaveData.Resources[kvp.Key] += kvp.Value * moneyBoost;
					}
					else if (kvp.Key.Equals("Science"))
					{
						Game.SaveData.Resources[kvp.Key] += kvp.Value * scienceBoost;
					}
					else if (Game.SaveData.Resources.ContainsKey(kvp.Key))
					{
						Game.SaveData.Resources[kvp.Key] += kvp.Value * eventCurrencyBoost;
					}
				}
			}
		}

		/// <summary>
		/// Advances the flight by at most `elapsed` seconds and returns how much was consumed;
		/// `Update` loops on it.
		/// </summary>
		protected abstract float updateInternal(float elapsed, float moneyBoost, float scienceBoost, float eventCurrencyBoost);

		/// <summary>
		/// True when any component's resource name equals `attribute`.
		/// </summary>
		public bool IsFlightAttributeRelevantInStructure(string attribute)
		{
			return Components.FirstOrDefault(e => Definitions.GetComponentDefinition(e.ComponentId).ResourceName.Equals(attribute)) != null;
		}

		/// <summary>
		/// Income of one complete cycle, used by `Update` for bulk crediting.
		/// </summary>
		public abstract double CalcFullCycleIncome();
		public abstract double CalcFullCycleIncomeForDestination(DestinationDefinition destination);
	}
}
