/*
 * Declares what the rest of the game reads and calls on one structure: where it flies (current
 * destination and flight state, height, target, range, highest height reached, whether it is on
 * the way back) and what it carries (components, crew, resources). It also declares the operations
 * that change or compute these, such as crew assignment, new destinations, missions, range, flight
 * time and income per cycle. Only members are declared, so every rule about them lies with the
 * implementing class.
 */
using System;
using System.Collections.Generic;

namespace IdleRocket
{
	/// <summary>
	///     A launch slot's structure (rocket, space station, space base) as the game and its
	///     contexts hold it. StructureModel implements it.
	/// </summary>
	public interface Structure
	{
		string CurrentDestination { get; }
		DestinationDefinition CurrentDestinationDefinition { get; }
		FlightStateDefinition CurrentStateDefinition { get; }
		List<IdleRocketSave.StructureComponent> Components { get; }
		List<UnlockVideoReward> ComponentUnlockRewards { get; }
		List<string> AssignedCrew { get; }
		IdleRocketGame Game { get; }
		bool IsAutostart { get; }
		bool ManualStart { get; }
		double CurrentHeight { get; }
		float CurrentSpeedMultiplier { get; }
		Dictionary<string, StructureResource> StructureResources { get; }
		bool IsBusy { get; }
		int SlotIdx { get; }
		IdleRocketSave.LaunchSlot Slot { get; }
		bool ReachedDestination { get; }
		bool ForcePremiumUpdate { get; set; }
		double CurrentTarget { get; }
		double Range { get; }
		double MaxHeightReached { get; }
		bool IsOnWayBack { get; }

		void UpdateDestinationLeaderboards();
		void SetNewDestination(string newDestination);
		void AttachMission(bool isTutorialMission);
		Tuple<List<FlightStateDefinition>, DestinationDefinition> GenerateEventDestination(string baseDestination);
		/// <summary>
		/// emptyResource is passed by reference, so an implementation can hand a resource name back
		/// to the caller along with the range; destination, states and resources default to null
		/// when left out.
		/// </summary>
		double CalculateRange(ref string emptyResource, DestinationDefinition destination = null, List<FlightStateDefinition> states = null, Dictionary<string, StructureResource> resources = null);
		void UpdateStats();
		List<FlightStateDefinition> GetCurrentStateDefinitions();
		void RemoveMission();
		double CalculateTotalTime();
		double CalculateTotalTimeForDestination(DestinationDefinition destination, double expectedRange);
		void InstantTierUpgrade(IdleRocketSave.StructureComponent component);
		double GetCrewInfluenceForResource(string resource);
		double GetUpgradedAttribute(string attribute);
		void StartProgress();
		/// <summary>
		/// The three boost factors default to 1, so a caller that passes none updates with a factor
		/// of 1 for each.
		/// </summary>
		void Update(float elapsed, float moneyBoost = 1, float scienceBoost = 1, float eventCurrencyBoost = 1);
		StructureDefinition GetStructureDefinition();
		void UnassignCrew(int crewIndex, string characterId);
		void AssignCrew(int crewIndex, string characterId);
		string GetResource1();
		string GetResource2();
		double CalcFullCycleIncome();
		double CalcFullCycleIncomeForDestination(DestinationDefinition destination);
	}
}
