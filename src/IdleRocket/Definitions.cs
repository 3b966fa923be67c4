/*
 * Loads every game definition table from JSON text assets into one lazily created Definitions
 * object, and answers lookups against it. The first read of Instance runs LoadDefinitions, which
 * deserializes each file with Newtonsoft.Json and then derives data the files leave out. That
 * derived data is destination ids, tiers and next-destination links, flight-state start heights
 * with an added opening and return state, and, for every component, a generated list of 101 tiers
 * with prices, unlock costs and attribute growth. Lookups then read the shared dictionaries and
 * lists: most keyed ones return null for an unknown key, while the destination-list getters index
 * directly and throw. Returned collections are the stored objects, so a caller's changes are seen
 * by every later lookup.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace IdleRocket
{
	/// <summary>
	/// Holds all loaded definition tables on one shared object, reached through Instance, plus the
	/// numeric and color constants used across the game.
	/// </summary>
	public class Definitions
	{
		public enum ComponentTypes
		{
			RocketCommand,
			Engine,
			Payload,
			Interstellar,
			Fins,
			Base,
			ChemicalLab,
			PhysicsLab,
			EngineeringLab
		}
		
		public const double PRICE_FACTOR = 1.06;

		public const string FAIL_COLOR = "#930000FF";
		public const string GOLD_SKILL_COLOR = "#F5F57D";
		public const string GREEN_SKILL_COLOR = "#07CA47";
		public const string RED_SKILL_COLOR = "#DA0E0E";
		
		/// <summary>
		/// Assigned as MaxLevel to every generated tier from 1 up. It therefore also multiplies the
		/// previous tier's per-level increase when the next tier's starting attribute is computed.
		/// </summary>
		public const int MAX_LEVEL = 50;
		public const int MISSION_LEVEL_OFFSET = 25;
		public const int TUTORIAL_MISSION_TARGET_DISTANCE = 900000;
		public const int TUTORIAL_MISSION_INCOME_FACTOR = 320;
		public const int LEVEL_OFFSET_FOR_NEXT_TIER = 50;
		/// <summary>
		/// Number of tiers generated per component, so valid indexes into a component's Tiers, and
		/// the tier argument of GetUpgradeInformation, run from 0 to 100.
		/// </summary>
		public const int MAX_TIER = 101;
		public const int MAX_CHARACTER_LEVEL = 50;
		/// <summary>
		/// Seed for generated attribute growth. A tier whose predecessor has no growth for the
		/// resource starts at and grows by this amount; otherwise tier i grows by it times 2^(i-1).
		/// </summary>
		public const int UPGRADE_BASE_VALUE = 8;
		/// <summary>
		/// Scales the formula unlock cost for the listed event components from tier 2 upward, where
		/// they pay in EventCurrency; at tier 1 those same components cost 0.
		/// </summary>
		public const int EVENT_TIER_UNLOCK_MULTIPLIER = 20;

		public const double FIRST_DESTINATION_INCOME_REFERENCE = 100000;

		/// <summary>
		/// Keyed by StructureId and filled from StructureDefinitionList during loading; a repeated
		/// StructureId in the file makes Dictionary.Add throw.
		/// </summary>
		public Dictionary<string, StructureDefinition> StructureDefinitions;
		/// <summary>
		/// Keyed by the JSON key. Loading overwrites each entry's ComponentName with that key and
		/// replaces its Tiers with the generated list.
		/// </summary>
		private Dictionary<string, ComponentDefinition> ComponentDefinitions;
		/// <summary>
		/// Each component's list is expected to be non-empty and ordered by ascending StartTier,
		/// since GetComponentVisualsDefinition walks it from the front.
		/// </summary>
		private Dictionary<string, List<ComponentVisualsDefinition>> ComponentVisualsDefinitions;
		/// <summary>
		/// Filled only by generateDestinationIds, keyed by the generated ids such as
		/// "RocketMoney01", not by anything in the destinations file.
		/// </summary>
		private Dictionary<string, DestinationDefinition> DestinationDefinitions;
		private Dictionary<string, CharacterDefinition> CharacterDefinitions;
		private Dictionary<string, CharacterSetDefinition> CharacterSetDefinitions;
		private Dictionary<string, AnimationDefinition> AnimationDefinitions;
		private Dictionary<string, ResourceDefinition> ResourceDefinitions;
		public Dictionary<string, SkillDefinition> SkillDefinitions;
		private Dictionary<string, List<BackgroundAnimationDefinition>> BackgroundAnimations;
		/// <summary>
		/// Keyed by generated destination id. Loading mutates each matching list in place, adding a
		/// zero-height state at the front and a Return state at the end.
		/// </summary>
		private Dictionary<string, List<FlightStateDefinition>> FlightStates;
		/// <summary>
		/// Maps a ComponentType string to the keys of all components of that type, in the order the
		/// component dictionary enumerates them.
		/// </summary>
		private Dictionary<string, List<string>> ComponentsForType;
		/// <summary>
		/// Created inline because loading adds one empty list per structure Type before any
		/// destination is read; each list then holds destinations of that DestinationType in file
		/// order.
		/// </summary>
		private Dictionary<string, List<DestinationDefinition>> Destinations = new Dictionary<string, List<DestinationDefinition>>();
		/// <summary>
		/// Same list object as Destinations["Rocket"], or null when no structure has Type "Rocket",
		/// because TryGetValue sets its out value to null on a miss.
		/// </summary>
		private List<DestinationDefinition> RocketDestinations;
		private List<DestinationDefinition> SpaceStationDestinations;
		private List<DestinationDefinition> SpaceBaseDestinations;
		private List<StructureDefinition> StructureDefinitionList;
		private List<DestinationAchievementDefinition> DestinationAchievements;
		private List<ResourceAchievementDefinition> ResourceAchievements;
		private List<ComponentTierAchievementDefinition> ComponentTierAchievements;
		private List<MissionsCompletedAchievementDefinition> MissionsCompletedAchievements;
		private List<CrewAmountAchievementDefinition> CrewAmountAchievements;
		private List<MaxCharacterLevelAchievementDefinition> MaxCharacterLevelAchievements;
		private Dictionary<string, LeaderboardDefinition> Leaderboards;
		private Dictionary<string, BGObjectDefinition> BGObjects;
		private Dictionary<string, EventDefinition> Events;
		private Dictionary<string, EventTypeDefinition> EventTypes;
		private Dictionary<string, Dictionary<string, FlightRegionGradientDefinition>> FlightRegionGradients;
		private List<PrestigeDefinition> PrestigeLevels;
		private Dictionary<string, ArtefactDefinition> Artefacts;
		/// <summary>
		/// A single object read from its file, not a keyed table.
		/// </summary>
		private CharacterMissionTypeDefinition CharacterMissionDefinition;

		/// <summary>
		/// Asset paths passed to Resources.Load, which looks inside Unity Resources folders and
		/// takes the name without its file extension.
		/// </summary>
		private static string ROCKETS_FILE = "Rockets";
		private static string COMPONENTS_FILE = "Components";
		private static string COMPONENT_VISUALS_FILE = "ComponentVisuals";
		private static string DESTINATIONS_FILE = "Destinations";
		private static string CHARACTERS_FILE = "Characters";
		private static string CHARACTER_SETS_FILE = "CharacterSets";
		private static string ANIMATIONS_FILE = "Animations";
		private static string BACKGROUND_ANIMATIONS_FILE = "BackgroundAnimations";
		private static string FLIGHT_STATES_FILE = "FlightRegions";
		private static string RESOURCES_FILE = "Resources";
		private static string SKILL_FILE = "Skills";
		private static string DEST_ACHIEVEMENTS_FILE = "DestinationAchievements";
		private static string RESOURCE_ACHIEVEMENTS_FILE = "ResourceAchievements";
		private static string COMPONENT_TIER_ACHIEVEMENTS_FILE = "ComponentTierAchievements";
		private static string MISSIONS_COMPLETED_ACHIEVEMENTS_FILE = "MissionsCompletedAchievements";
		private static string CREW_AMOUNT_ACHIEVEMENTS_FILE = "CrewAmountAchievements";
		private static string CREW_MAX_LEVEL_ACHIEVEMENTS_FILE = "MaxCharacterLevelAchievements";
		private static string LEADERBOARDS_FILE = "Leaderboards";
		private static string BGOBJECTS_FILE = "BGObjects";
		private static string PRESTIGE_FILE = "Prestige";
		private static string EVENT_FILE = "Events";
		private static string EVENTTYPE_FILE = "EventTypes";
		private static string FLIGHT_REGION_GRADIENTS_FILE = "FlightRegionGradients";
		private static string ARTEFACTS_FILE = "Artefacts";
		private static string CHARACTER_MISSION_TYPES_FILE = "CharacterMissionTypes";

		// Singleton
		private static Definitions instance;
		/// <summary>
		/// The first access constructs the object and runs the full load synchronously; every later
		/// access returns that same object without reloading.
		/// </summary>
		public static Definitions Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new Definitions();
					instance.LoadDefinitions();
				}
				return instance;
			}
		}
		
		public CharacterMissionTypeDefinition GetCharacterMissionTypeDefinition()
		{
			return CharacterMissionDefinition;
		}

		/// <summary>
		/// Returns null for an unknown artefact id instead of throwing.
		/// </summary>
		public ArtefactDefinition GetArtefactDefinition(string artefactId)
		{
			if (instance.Artefacts.ContainsKey(artefactId))
			{
				return Artefacts[artefactId];
			}
			return null;
		}

		/// <summary>
		/// Achievement lookups scan the whole list by AchievementTitle. If titles repeat, the first
		/// match in file order wins, and the result is null when none match.
		/// </summary>
		public DestinationAchievementDefinition GetDestinationAchievement(string achievementId)
		{
			return DestinationAchievements.Where(x => x.AchievementTitle == achievementId).FirstOrDefault();
		}

		public ResourceAchievementDefinition GetResourceAchievement(string achievementId)
		{
			return ResourceAchievements.Where(x => x.AchievementTitle == achievementId).FirstOrDefault();
		}

		public ComponentTierAchievementDefinition GetComponentTierAchievement(string achievementId)
		{
			return ComponentTierAchievements.Where(x => x.AchievementTitle == achievementId).FirstOrDefault();
		}

		public MissionsCompletedAchievementDefinition GetMissionCompletedAchievement(string achievementId)
		{
			return MissionsCompletedAchievements.Where(x => x.AchievementTitle == achievementId).FirstOrDefault();
		}

		public CrewAmountAchievementDefinition GetCrewAmountAchievement(string achievementId)
		{
			return CrewAmountAchievements.Where(x => x.AchievementTitle == achievementId).FirstOrDefault();
		}

		public MaxCharacterLevelAchievementDefinition GetMaxCharacterLevelAchievement(string achievementId)
	    {
	        return MaxCharacterLevelAchievements.Where(x => x.AchievementTitle == achievementId).FirstOrDefault();
	    }

		/// <summary>
		/// Goes through Instance, so calling it first triggers the load; returns null for an
		/// unknown id.
		/// </summary>
		public static StructureDefinition GetStructureDefinition(string rocketId)
		{
			if (Instance.StructureDefinitions.ContainsKey(rocketId))
			{
				return Instance.StructureDefinitions[rocketId];
			}
			return null;
		}

		/// <summary>
		/// Returns the stored list in file order, so callers should not add or remove entries.
		/// </summary>
		public static List<StructureDefinition> GetStructureDefinitions()
		{
			return Instance.StructureDefinitionList;
		}

		public static ComponentDefinition GetComponentDefinition(string componentId)
		{
			if (Instance.ComponentDefinitions.ContainsKey(componentId))
			{
				return Instance.ComponentDefinitions[componentId];
			}
			return null;
		}

		/// <summary>
		/// Picks the last visuals entry whose StartTier is at or below the tier. For example, with
		/// StartTiers 0, 5 and 12 and tier 7, the index moves to 1 because 5 &lt;= 7, then stops
		/// because 12 &gt; 7. A tier below the second entry's StartTier gets entry 0, whatever its
		/// own StartTier. Returns null for an unknown component.
		/// </summary>
		public static ComponentVisualsDefinition GetComponentVisualsDefinition(string componentId, int tier)
		{
			if (Instance.ComponentVisualsDefinitions.ContainsKey(componentId))
			{
				var definitions = Instance.ComponentVisualsDefinitions[componentId];

				int definitionLevel = 0;
				// Checking the next entry before advancing keeps the index within the list and
				// stops at the first entry whose start is past the tier.
				while (definitionLevel < definitions.Count - 1 && definitions[definitionLevel + 1].StartTier <= tier)
				{
					definitionLevel++;
				}

				return definitions[definitionLevel];
			}
			return null;
		}

		/// <summary>
		/// Reads the per-level increase from the generated tiers. The tier must lie from 0 to 100,
		/// or the list indexer throws. For example, tier 2 of a component gives 16 for its
		/// ResourceName. It returns 0 when the component or attribute is unknown.
		/// </summary>
		public static double GetUpgradeInformation(string attribute, string componentId, int tier)
		{
			if (Instance.ComponentDefinitions.ContainsKey(componentId))
			{
				var componentDef = Instance.ComponentDefinitions[componentId];
				// Tier 0 gets no LevelIncrease assigned during loading, so tier 0 answers from
				// whatever that object holds by default.
				if (componentDef.Tiers[tier].LevelIncrease.ContainsKey(attribute))
				{
					return componentDef.Tiers[tier].LevelIncrease[attribute];
				}
			}
			return 0;
		}

		/// <summary>
		/// Reads the static field directly instead of through Instance, so the load must already
		/// have run through some other call; until then the field is null.
		/// </summary>
		public static List<PrestigeDefinition> GetPrestigeDefinitions()
		{
			return instance.PrestigeLevels;
		}
		
		public static SkillDefinition GetSkillDefinition(string skillId) 
		{
			if (Instance.SkillDefinitions.ContainsKey(skillId))
			{
				return Instance.SkillDefinitions[skillId];
			}
			return null;
		}

		public static DestinationDefinition GetDestinationDefinition(string destinationId)
		{
			if (Instance.DestinationDefinitions.ContainsKey(destinationId))
			{
				return Instance.DestinationDefinitions[destinationId];
			}
			return null;
		}

		public static Dictionary<string, CharacterDefinition> GetAllCharacters() 
		{
			return Instance.CharacterDefinitions;
		}

		public static Dictionary<string, CharacterSetDefinition> GetAllCharacterSets()
		{
			return Instance.CharacterSetDefinitions;
		}

		public static Dictionary<string, ArtefactDefinition> GetAllArtefacts()
		{
			return Instance.Artefacts;
		}

		public static CharacterDefinition GetCharacterDefinition(string transactionId)
		{
			if (Instance.CharacterDefinitions.ContainsKey(transactionId))
			{
				return Instance.CharacterDefinitions[transactionId];
			}
			return null;
		}

		public static CharacterSetDefinition GetCharacterSetDefinition(string characterSetId)
		{
			if (Instance.CharacterSetDefinitions.ContainsKey(characterSetId))
			{
				return Instance.CharacterSetDefinitions[characterSetId];
			}
			return null;
		}

		/// <summary>
		/// This and the next three getters index Destinations directly. A key with no matching
		/// structure Type throws KeyNotFoundException, and like GetPrestigeDefinitions they need
		/// the load to have happened already.
		/// </summary>
		public static List<DestinationDefinition> GetRocketDestinationDefinitions()
		{
			return instance.Destinations["Rocket"];
		}

		public static List<DestinationDefinition> GetSpaceStationDestinationDefinitions()
		{
			return instance.Destinations["SpaceStation"];
		}

		public static List<DestinationDefinition> GetSpaceBaseDestinationDefinitions()
		{
			return instance.Destinations["SpaceBase"];
		}
		
		/// <summary>
		/// The event name must equal a structure Type from the rockets file, because only those
		/// Types become keys in Destinations.
		/// </summary>
		public static List<DestinationDefinition> GetEventDestinationDefinitions(string eventName)
		{
			return instance.Destinations[eventName];
		}

		public static BGObjectDefinition GetBGObjectForFlightRegion(string flightRegion)
		{
			if (Instance.BGObjects.ContainsKey(flightRegion))
			{
				return Instance.BGObjects[flightRegion];
			}
			return null;
		}

		public static EventDefinition GetEvent(string eventId)
		{
			if (Instance.Events.ContainsKey(eventId))
			{
				return Instance.Events[eventId];
			}
			return null;
		}

		public static EventTypeDefinition GetEventType(string eventTypeId)
		{
			if (Instance.EventTypes.ContainsKey(eventTypeId))
			{
				return Instance.EventTypes[eventTypeId];
			}
			return null;
		}

		/// <summary>
		/// Only the upper bound is checked: an index past the end gives null, but a negative index
		/// throws from the list indexer.
		/// </summary>
		public static DestinationDefinition GetRocketDestinationDefinition(int destinationIndex)
		{
		    if (Instance.RocketDestinations.Count > destinationIndex)
		    {
		    	return Instance.RocketDestinations[destinationIndex];
		    }
	    	return null;
		}

		public static DestinationDefinition GetSpaceStationDestinationDefinition(int destinationIndex)
		{
		    if (Instance.SpaceStationDestinations.Count > destinationIndex)
		    {
		    	return Instance.SpaceStationDestinations[destinationIndex];
		    }
	    	return null;
		}

		public static AnimationDefinition GetAnimationDefinition(string eventId)
		{
			if (Instance.AnimationDefinitions.ContainsKey(eventId))
			{
				return Instance.AnimationDefinitions[eventId];
			}
			return null;
		}

		public static LeaderboardDefinition GetLeaderboardDefinition(string leaderboardTitle)
		{
			if (Instance.Leaderboards.ContainsKey(leaderboardTitle))
			{
				return Instance.Leaderboards[leaderboardTitle];
			}
			return null;
		}

		public static FlightRegionGradientDefinition GetFlightRegionGradientDefinition(string destinationId, string flightRegionId)
		{
			if (Instance.FlightRegionGradients.ContainsKey(destinationId) && Instance.FlightRegionGradients[destinationId].ContainsKey(flightRegionId))
			{
				return Instance.FlightRegionGradients[destinationId][flightRegionId];
			}
			return null;
		}

		/// <summary>
		/// "PurchasedPremium" is folded into "Premium", so both ids share one definition.
		/// resourceId must not be null, because Equals is called on it.
		/// </summary>
		public static ResourceDefinition GetResourceDefinition(string resourceId)
		{
			if (resourceId.Equals("PurchasedPremium")) resourceId = "Premium";
			return Instance.ResourceDefinitions.ContainsKey(resourceId) ? Instance.ResourceDefinitions[resourceId] : null;
		}

	    /// <summary>
	    /// Returns the stored list for the id, or null for an unknown id.
	    /// </summary>
	    public static List<BackgroundAnimationDefinition> GetBackgroundAnimations(string animationId)
		{
			if (Instance.BackgroundAnimations.ContainsKey(animationId))
			{
				return Instance.BackgroundAnimations[animationId];
			}
			return null;
	    }

		public static Dictionary<string, EventDefinition> GetEvents()
		{
			return Instance.Events;
		}

	    public static List<FlightStateDefinition> GetFlightStateDefinitions(string flightStatesId)
		{
			if (Instance.FlightStates.ContainsKey(flightStatesId))
		    {
		    	return Instance.FlightStates[flightStatesId];
		    }
		    return null;
	    }

		public static List<DestinationAchievementDefinition> GetDestinationAchievementDefinitions()
		{
			return instance.DestinationAchievements;
		}

		public static List<ResourceAchievementDefinition> GetResourceAchievementDefinitions()
		{
			return instance.ResourceAchievements;
		}

		public static List<ComponentTierAchievementDefinition> GetComponentTierAchievementDefinitions()
		{
			return instance.ComponentTierAchievements;
		}

		public static List<MissionsCompletedAchievementDefinition> GetMissionsCompletedDefinitions()
		{
			return instance.MissionsCompletedAchievements;
		}

		public static List<CrewAmountAchievementDefinition> GetCrewAmountAchievementDefinitions()
		{
			return instance.CrewAmountAchievements;
		}

		public static List<MaxCharacterLevelAchievementDefinition> GetMaxCharacterLevelAchievementDefinitions()
	    {
	        return instance.MaxCharacterLevelAchievements;
	    }

        public static List<string> GetComponentsForType(string componentType)
		{
			if (Instance.ComponentsForType.ContainsKey(componentType))
			{
				return Instance.ComponentsForType[componentType];
			}
			return null;
		}

		/// <summary>
		/// Copies the keys into a new list, so a caller changing the result does not touch the
		/// definitions. The order follows the dictionary's enumeration.
		/// </summary>
		public static LinkedList<string> GetAnimationNames()
		{
			var names = new LinkedList<string>();
			foreach (var item in Instance.AnimationDefinitions)
			{
				names.AddLast(item.Key);
			}
			return names;
		}

		/// <summary>
		/// Numbers destinations per IncomeType within one DestinationType list and builds their
		/// ids. It also sets each one's Tier and flight-state id, and links it to the previous
		/// destination of the same income type. The list must all share one DestinationType, as
		/// LoadDefinitions ensures.
		/// </summary>
		private void generateDestinationIds(List<DestinationDefinition> destinations)
		{
			Dictionary<string, int> ids = new Dictionary<string, int>();
			for (int i = 0; i < destinations.Count; ++i)
			{
				var dest = destinations[i];
				// The counter restarts at 1 for each IncomeType. For example, Money, Money,
				// Science gets 1, 2, 1.
				int id = ids.ContainsKey(dest.IncomeType) ? ids[dest.IncomeType] + 1 : 1;
				ids[dest.IncomeType] = id;
				// "D2" pads to two digits. So Rocket with Money and counter 2 gives
				// "RocketMoney02"; from 100 up the number takes three digits.
				dest.DestinationId = dest.DestinationType + dest.IncomeType + id.ToString("D2");
				dest.Tier = id;

				// Flight states are looked up by this id, so the flight regions file must be keyed
				// by the generated ids.
				dest.FlightStateDefinitionId = dest.DestinationId;

				// For the second and later destinations of an income type, the one numbered just
				// before is already in DestinationDefinitions from an earlier pass of this loop.
				if (id > 1)
				{
					var prevDest = DestinationDefinitions[dest.DestinationType + dest.IncomeType + (id - 1).ToString("D2")];
					// The Contains check keeps a link already given in the file from being added
					// twice. The array is copied into a list, grown, and turned back into a new
					// array.
					if (prevDest.NextDestinationIDs == null || !prevDest.NextDestinationIDs.Contains(dest.DestinationId))
					{
						var nextDestIds = prevDest.NextDestinationIDs != null ? new List<string>(prevDest.NextDestinationIDs) : new List<string>();
						nextDestIds.Add(dest.DestinationId);
						prevDest.NextDestinationIDs = nextDestIds.ToArray();
					}
				}
				
				// Added last so the next pass can find this entry as its predecessor. A repeated
				// id would make Add throw ArgumentException.
				DestinationDefinitions.Add(dest.DestinationId, dest);
			}
		}

		/// <summary>
		/// Loads every file in a fixed order that later steps rely on. Structures seed the
		/// destination buckets, destinations need those buckets, and flight states need the
		/// generated destination ids. If an asset is missing, Resources.Load returns null and
		/// reading its text throws, which stops the load at that point.
		/// </summary>
		private void LoadDefinitions()
		{
			Debug.Log("Loading RocketDefinitions");
			TextAsset rocketAsset = Resources.Load<TextAsset>(ROCKETS_FILE);
			StructureDefinitionList = JsonConvert.DeserializeObject<List<StructureDefinition>>(rocketAsset.text);
			StructureDefinitions = new Dictionary<string, StructureDefinition> ();
			for (int i = 0; i < StructureDefinitionList.Count; ++i)
			{
				StructureDefinition definition = StructureDefinitionList [i];
				StructureDefinitions.Add(definition.StructureId, definition);
				// Each distinct structure Type gets one empty destination bucket; these Types are
				// the only destination types accepted below.
				if (!Destinations.ContainsKey(definition.Type))
				{
					Destinations.Add(definition.Type, new List<DestinationDefinition>());
				}
			}
			
			Debug.Log("Loading ComponentDefinitions");
			TextAsset componentAsset = Resources.Load<TextAsset>(COMPONENTS_FILE);
			ComponentDefinitions = JsonConvert.DeserializeObject<Dictionary<string, ComponentDefinition>>(componentAsset.text);

			Debug.Log("Loading ComponentVisualsDefinitions");
			TextAsset componentVisualsAsset = Resources.Load<TextAsset>(COMPONENT_VISUALS_FILE);
			ComponentVisualsDefinitions =
				JsonConvert.DeserializeObject<Dictionary<string, List<ComponentVisualsDefinition>>>(componentVisualsAsset.text);
			
			Debug.Log("Loading DestinationDefinitions");
			TextAsset destAsset = Resources.Load<TextAsset>(DESTINATIONS_FILE);
			List<DestinationDefinition> destinations = JsonConvert.DeserializeObject<List<DestinationDefinition>>(destAsset.text);
			for (int i = 0; i < destinations.Count; ++i)
			{
				// A destination whose DestinationType matches no structure Type throws
				// KeyNotFoundException here.
				Destinations[destinations[i].DestinationType].Add(destinations[i]);
			}

			DestinationDefinitions = new Dictionary<string, DestinationDefinition>();
			// Runs per bucket, so the counters in generateDestinationIds never mix destination
			// types, and every bucket, event ones included, gets ids.
			foreach (List<DestinationDefinition> destinationsList in Destinations.Values)
			{
				generateDestinationIds(destinationsList);
			}
			Destinations.TryGetValue("Rocket", out RocketDestinations);
			Destinations.TryGetValue("SpaceStation", out SpaceStationDestinations);
			
			Debug.Log("Loading CharacterDefinitions");
			TextAsset characterAsset = Resources.Load<TextAsset>(CHARACTERS_FILE);
			CharacterDefinitions = JsonConvert.DeserializeObject<Dictionary<string, CharacterDefinition>>(characterAsset.text);

			Debug.Log("Loading CharacterSetDefinitions");
			TextAsset characterSetAsset = Resources.Load<TextAsset>(CHARACTER_SETS_FILE);
			CharacterSetDefinitions = JsonConvert.DeserializeObject<Dictionary<string, CharacterSetDefinition>>(characterSetAsset.text);

			Debug.Log("Loading SkillDefinitions");
			TextAsset skillAsset = Resources.Load<TextAsset>(SKILL_FILE);
			SkillDefinitions = JsonConvert.DeserializeObject<Dictionary<string, SkillDefinition>>(skillAsset.text);

			Debug.Log("Loading AnimationDefinitions");
			TextAsset animationAsset = Resources.Load<TextAsset>(ANIMATIONS_FILE);
			AnimationDefinitions = JsonConvert.DeserializeObject<Dictionary<string, AnimationDefinition>>(animationAsset.text);

			Debug.Log("Loading BackgroundAnimationDefinitions");
			TextAsset backgroundAnimationAsset = Resources.Load<TextAsset>(BACKGROUND_ANIMATIONS_FILE);
			BackgroundAnimations = JsonConvert.DeserializeObject<Dictionary<string, List<BackgroundAnimationDefinition>>>(backgroundAnimationAsset.text);
			
			Debug.Log("Loading FlightRegions");
			TextAsset flightRegionDefinitionAsset = Resources.Load<TextAsset>(FLIGHT_STATES_FILE);
			FlightStates = JsonConvert.DeserializeObject<Dictionary<string, List<FlightStateDefinition>>>(flightRegionDefinitionAsset.text);
			
			Debug.Log("Loading BGObjects");
			TextAsset bgObjectsAsset = Resources.Load<TextAsset>(BGOBJECTS_FILE);
			BGObjects = JsonConvert.DeserializeObject<Dictionary<string, BGObjectDefinition>>(bgObjectsAsset.text);

			Debug.Log("Loading Events");
			TextAsset eventAsset = Resources.Load<TextAsset>(EVENT_FILE);
			Events = JsonConvert.DeserializeObject<Dictionary<string, EventDefinition>>(eventAsset.text);

			Debug.Log("Loading Event Types");
			TextAsset eventTypeAsset = Resources.Load<TextAsset>(EVENTTYPE_FILE);
			EventTypes = JsonConvert.DeserializeObject<Dictionary<string, EventTypeDefinition>>(eventTypeAsset.text);

			Debug.Log("Loading Flight Region Gradients");
			TextAsset flightRegionGradientsAsset = Resources.Load<TextAsset>(FLIGHT_REGION_GRADIENTS_FILE);
			FlightRegionGradients = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, FlightRegionGradientDefinition>>>(flightRegionGradientsAsset.text);

			// Normalizes the flight states of every destination. A destination with no entry in
			// the flight regions file throws KeyNotFoundException at the lookup below.
			foreach (var kvp in DestinationDefinitions)
			{
				var flightStates = FlightStates[kvp.Key];
				double prevEndHeight = 0;
				bool isRocket = kvp.Value.DestinationType.Equals("Rocket");
				bool isSpaceStation = kvp.Value.DestinationType.Equals("SpaceStation");
				bool isSpaceBase = kvp.Value.DestinationType.Equals("SpaceBase");
				// Chains heights so each state starts where the previous one ended. For example,
				// EndHeights 100 and 300 give StartHeights 0 and 100.
				for (int i = 0; i < flightStates.Count; ++i)
				{
					var state = flightStates[i];
					state.StartHeight = prevEndHeight;
					// Only fills a missing animation: Rocket types get "Flying", and every other
					// type gets "SpaceStation".
					state.RocketAnimation = state.RocketAnimation ?? (isRocket ? "Flying" : "SpaceStation");
					prevEndHeight = state.EndHeight;
				}

				
				// Builds a zero-duration, zero-height state whose name and animation depend on the
				// destination type. Types other than the three named ones fall to the
				// Ground/EventIdle case.
				FlightStateDefinition add0State = new FlightStateDefinition();
				if (isRocket)
				{
					add0State.StateName = "Ground";
					add0State.RocketAnimation = "EarthIdle";
				}
				else if (isSpaceStation)
				{
					add0State.StateName = "Idle";
					add0State.RocketAnimation = "SpaceStation";
				}
				else if (isSpaceBase)
				{
					add0State.StateName = "Idle";
					add0State.RocketAnimation = "MoonBase";
				}
				else
				{
					add0State.StateName = "Ground";
					add0State.RocketAnimation = "EventIdle";
				}
				add0State.Duration = 0;
				add0State.StartHeight = 0;
				add0State.EndHeight = 0;
				add0State.ResourceMultipliers = new Dictionary<string, double>();
				// Inserted at index 0 after the height chaining, so it does not shift the first
				// real state's StartHeight of 0.
				flightStates.Insert(0, add0State);
				
				// Appended Return state with an infinite StartHeight, so it lies past every real
				// state's heights. The earlier example list becomes Ground, the two states, then
				// Return.
				add0State = new FlightStateDefinition();
				add0State.StateName = "Return";
				add0State.Duration = 0;
				add0State.StartHeight = double.PositiveInfinity;
				add0State.EndHeight = 0;
				flightStates.Add(add0State);
			}
			
			// load extra values from JSON
			Debug.Log("Loading Resources");
			TextAsset resourcesAsset = Resources.Load<TextAsset>(RESOURCES_FILE);
			ResourceDefinitions = JsonConvert.DeserializeObject<Dictionary<string, ResourceDefinition>>(resourcesAsset.text);

			// Groups component keys by ComponentType, copies each key into ComponentName, and
			// generates each component's full tier table.
			ComponentsForType = new Dictionary<string, List<string>>();
			foreach (var item in ComponentDefinitions)
			{
				string type = item.Value.ComponentType;
				if (!ComponentsForType.ContainsKey(type))
				{
					ComponentsForType[type] = new List<string>();
				}

				item.Value.ComponentName = item.Key;

				ComponentsForType[type].Add(item.Key);

				// Any tiers supplied in the JSON are discarded and replaced by MAX_TIER generated
				// tiers, appended in index order.
				item.Value.Tiers = new List<ComponentTierDefinition>();
				for (int i = 0; i < MAX_TIER; ++i)
				{
					ComponentTierDefinition tier = new ComponentTierDefinition();
					// TierPriceOffset shifts the price exponent, so a component with offset 1
					// prices its tier i like tier i+1 of an unshifted component.
					int priceMultipler = i + item.Value.TierPriceOffset;

					// Tier 0 only carries the resource attribute at 1. It has no price, unlock
					// cost or MaxLevel set here.
					if (i == 0)
					{
						tier.Attributes = new Dictionary<string, double>();
						tier.Attributes.Add(item.Value.ResourceName, 1);
					}
					else
					{
						// Tier 1 unlock costs are fixed per component key, falling back to 10
						// Science, and every tier 1 unlocks in duration 5.
						if (i == 1)
						{
							if (item.Key == "Cockpit1")
							{
								tier.UnlockCost = new CurrencyDefinition("Science", 100);
							}
							else if (item.Key == "Engine1")
							{
								tier.UnlockCost = new CurrencyDefinition("Science", 0);
							}
							else if (item.Key == "Fins1")
							{
								tier.UnlockCost = new CurrencyDefinition("Science", 20);
							}
							else if (item.Key == "Extraction1")
							{
								tier.UnlockCost = new CurrencyDefinition("Science", 10000);
							}
							else if (item.Key == "Processing1")
							{
								tier.UnlockCost = new CurrencyDefinition("Science", 10000);
							}
							else if (item.Key == "Drilling1")
							{
								tier.UnlockCost = new CurrencyDefinition("Science", 10000);
							}
							else if (item.Key == "Ho1")
							{
								tier.UnlockCost = new CurrencyDefinition("EventCurrency", 0);
							}
							else if (item.Key == "Ho2")
							{
								tier.UnlockCost = new CurrencyDefinition("EventCurrency", 0);
							}
							else if (item.Key == "Ho3")
							{
								tier.UnlockCost = new CurrencyDefinition("EventCurrency", 0);
							}
							else if (item.Key == "SolarColoniesComponent1")
							{
								tier.UnlockCost = new CurrencyDefinition("EventCurrency", 0);
							}
							else if (item.Key == "SolarColoniesComponent2")
							{
								tier.UnlockCost = new CurrencyDefinition("EventCurrency", 0);
							}
							else if (item.Key == "SolarColoniesComponent3")
							{
								tier.UnlockCost = new CurrencyDefinition("EventCurrency", 0);
							}
							else if (item.Key == "BlackHolesComponent1")
							{
								tier.UnlockCost = new CurrencyDefinition("EventCurrency", 0);
							}
							else if (item.Key == "BlackHolesComponent2")
							{
								tier.UnlockCost = new CurrencyDefinition("EventCurrency", 0);
							}
							else if (item.Key == "BlackHolesComponent3")
							{
								tier.UnlockCost = new CurrencyDefinition("EventCurrency", 0);
							}
							else if (item.Key == "StarsOfOrionComponent1")
							{
								tier.UnlockCost = new CurrencyDefinition("EventCurrency", 0);
							}
							else if (item.Key == "StarsOfOrionComponent2")
							{
								tier.UnlockCost = new CurrencyDefinition("EventCurrency", 0);
							}
							else if (item.Key == "StarsOfOrionComponent3")
							{
								tier.UnlockCost = new CurrencyDefinition("EventCurrency", 0);
							}
							else if (item.Key == "BearsInSpaceComponent1")
							{
								tier.UnlockCost = new CurrencyDefinition("EventCurrency", 0);
							}
							else if (item.Key == "BearsInSpaceComponent2")
							{
								tier.UnlockCost = new CurrencyDefinition("EventCurrency", 0);
							}
							else if (item.Key == "BearsInSpaceComponent3")
							{
								tier.UnlockCost = new CurrencyDefinition("EventCurrency", 0);
							}
							else if (item.Key == "CassiopeiaComponent1")
							{
								tier.UnlockCost = new CurrencyDefinition("EventCurrency", 0);
							}
							else if (item.Key == "CassiopeiaComponent2")
							{
								tier.UnlockCost = new CurrencyDefinition("EventCurrency", 0);
							}
							else if (item.Key == "CassiopeiaComponent3")
							{
								tier.UnlockCost = new CurrencyDefinition("EventCurrency", 0);
							}
							else if (item.Key == "AquilaComponent1")
							{
								tier.UnlockCost = new CurrencyDefinition("EventCurrency", 0);
							}
							else if (item.Key == "AquilaComponent2")
							{
								tier.UnlockCost = new CurrencyDefinition("EventCurrency", 0);
							}
							else if (item.Key == "AquilaComponent3")
							{
								tier.UnlockCost = new CurrencyDefinition("EventCurrency", 0);
							}
							else
							{
								tier.UnlockCost = new CurrencyDefinition("Science", 10);
							}
							tier.UnlockDuration = 5;
						}
						if (i > 1)
						{
							// Unlock cost is 50*10^(priceMultipler-1). With offset 0, tier 2 costs
							// 500 and tier 3 costs 5000, and the listed event components pay 20
							// times that in EventCurrency, so 100000 at tier 3.
							double cost = 50.0f * System.Math.Pow(10, priceMultipler - 1);
							// The six named components here take the same Science cost as the
							// default branch at the end.
							if (item.Key == "Cockpit1")
							{
								tier.UnlockCost = new CurrencyDefinition("Science", cost);
							}
							else if (item.Key == "Engine1")
							{
								tier.UnlockCost = new CurrencyDefinition("Science", cost);
							}
							else if (item.Key == "Fins1")
							{
								tier.UnlockCost = new CurrencyDefinition("Science", cost);
							}
							else if (item.Key == "Extraction1")
							{
								tier.UnlockCost = new CurrencyDefinition("Science", cost);
							}
							else if (item.Key == "Processing1")
							{
								tier.UnlockCost = new CurrencyDefinition("Science", cost);
							}
							else if (item.Key == "Drilling1")
							{
								tier.UnlockCost = new CurrencyDefinition("Science", cost);
							}
							else if (item.Key == "Ho1")
							{
								tier.UnlockCost = new CurrencyDefinition("EventCurrency", cost * EVENT_TIER_UNLOCK_MULTIPLIER);
							}
							else if (item.Key == "Ho2")
							{
								tier.UnlockCost = new CurrencyDefinition("EventCurrency", cost * EVENT_TIER_UNLOCK_MULTIPLIER);
							}
							else if (item.Key == "Ho3")
							{
								tier.UnlockCost = new CurrencyDefinition("EventCurrency", cost * EVENT_TIER_UNLOCK_MULTIPLIER);
							}
							else if (item.Key == "SolarColoniesComponent1")
							{
								tier.UnlockCost = new CurrencyDefinition("EventCurrency", cost * EVENT_TIER_UNLOCK_MULTIPLIER);
							}
							else if (item.Key == "SolarColoniesComponent2")
							{
								tier.UnlockCost = new CurrencyDefinition("EventCurrency", cost * EVENT_TIER_UNLOCK_MULTIPLIER);
							}
							else if (item.Key == "SolarColoniesComponent3")
							{
								tier.UnlockCost = new CurrencyDefinition("EventCurrency", cost * EVENT_TIER_UNLOCK_MULTIPLIER);
							}
							else if (item.Key == "BlackHolesComponent1")
							{
								tier.UnlockCost = new CurrencyDefinition("EventCurrency", cost * EVENT_TIER_UNLOCK_MULTIPLIER);
							}
							else if (item.Key == "BlackHolesComponent2")
							{
								tier.UnlockCost = new CurrencyDefinition("EventCurrency", cost * EVENT_TIER_UNLOCK_MULTIPLIER);
							}
							else if (item.Key == "BlackHolesComponent3")
							{
								tier.UnlockCost = new CurrencyDefinition("EventCurrency", cost * EVENT_TIER_UNLOCK_MULTIPLIER);
							}
							else if (item.Key == "StarsOfOrionComponent1")
							{
								tier.UnlockCost = new CurrencyDefinition("EventCurrency", cost * EVENT_TIER_UNLOCK_MULTIPLIER);
							}
							else if (item.Key == "StarsOfOrionComponent2")
							{
								tier.UnlockCost = new CurrencyDefinition("EventCurrency", cost * EVENT_TIER_UNLOCK_MULTIPLIER);
							}
							else if (item.Key == "StarsOfOrionComponent3")
							{
								tier.UnlockCost = new CurrencyDefinition("EventCurrency", cost * EVENT_TIER_UNLOCK_MULTIPLIER);
							}
							else if (item.Key == "BearsInSpaceComponent1")
							{
								tier.UnlockCost = new CurrencyDefinition("EventCurrency", cost * EVENT_TIER_UNLOCK_MULTIPLIER);
							}
							else if (item.Key == "BearsInSpaceComponent2")
							{
								tier.UnlockCost = new CurrencyDefinition("EventCurrency", cost * EVENT_TIER_UNLOCK_MULTIPLIER);
							}
							else if (item.Key == "BearsInSpaceComponent3")
							{
								tier.UnlockCost = new CurrencyDefinition("EventCurrency", cost * EVENT_TIER_UNLOCK_MULTIPLIER);
							}
							else if (item.Key == "CassiopeiaComponent1")
							{
								tier.UnlockCost = new CurrencyDefinition("EventCurrency", cost * EVENT_TIER_UNLOCK_MULTIPLIER);
							}
							else if (item.Key == "CassiopeiaComponent2")
							{
								tier.UnlockCost = new CurrencyDefinition("EventCurrency", cost * EVENT_TIER_UNLOCK_MULTIPLIER);
							}
							else if (item.Key == "CassiopeiaComponent3")
							{
								tier.UnlockCost = new CurrencyDefinition("EventCurrency", cost * EVENT_TIER_UNLOCK_MULTIPLIER);
							}
							else if (item.Key == "AquilaComponent1")
							{
								tier.UnlockCost = new CurrencyDefinition("EventCurrency", cost * EVENT_TIER_UNLOCK_MULTIPLIER);
							}
							else if (item.Key == "AquilaComponent2")
							{
								tier.UnlockCost = new CurrencyDefinition("EventCurrency", cost * EVENT_TIER_UNLOCK_MULTIPLIER);
							}
							else if (item.Key == "AquilaComponent3")
							{
								tier.UnlockCost = new CurrencyDefinition("EventCurrency", cost * EVENT_TIER_UNLOCK_MULTIPLIER);
							}
							else 
							{
								tier.UnlockCost = new CurrencyDefinition("Science", cost);
							}
							// A price multiplier of 2 unlocks in 150. Otherwise the duration is
							// 300*(priceMultipler-2), so multipliers 3 and 4 give 300 and 600.
							if (priceMultipler == 2)
							{
								tier.UnlockDuration = 150;
							}
							else 
							{
								tier.UnlockDuration = 300 * (priceMultipler - 2);
							}
						}

						tier.MaxLevel = MAX_LEVEL;
						// Relies on tiers being appended in order, so index i-1 is the tier just
						// built.
						ComponentTierDefinition prevTier = item.Value.Tiers[i - 1];
						double basePrice = 50;
						// Base price is 50*10^priceMultipler in Money. With offset 0, tier 1 costs
						// 500 and tier 2 costs 5000.
						basePrice = basePrice * System.Math.Pow(10, priceMultipler);
						tier.BasePrice = new CurrencyDefinition("Money", basePrice);
						tier.Attributes = new Dictionary<string, double>();
						double startValue;
						double upgradeValue;
						// With no growth for the resource on the previous tier, the tier restarts
						// at UPGRADE_BASE_VALUE. Otherwise it continues from what the previous
						// tier reached at its maximum level.
						if (!prevTier.LevelIncrease.ContainsKey(item.Value.ResourceName))
						{
							startValue = UPGRADE_BASE_VALUE;
							upgradeValue = UPGRADE_BASE_VALUE;
						}
						else
						{
							// Worked trace with MaxLevel 50. Tier 1 starts at 8 and grows by 8.
							// Tier 2 grows by 16 and starts at 8*50+16+(8-8) = 416. Tier 3 grows
							// by 32 and starts at 16*50+32+(416-16) = 1232.
							upgradeValue = UPGRADE_BASE_VALUE * System.Math.Pow(2, i - 1);
							startValue = prevTier.LevelIncrease[item.Value.ResourceName] * prevTier.MaxLevel + upgradeValue;

							if (i > 1)
							{
								// Adds the previous tier's start above its own growth step, so
								// each tier's start includes all the value built up by earlier
								// tiers.
								startValue += prevTier.Attributes[item.Value.ResourceName] - prevTier.LevelIncrease[item.Value.ResourceName];
							}
						}
						tier.Attributes.Add(item.Value.ResourceName, startValue);
						
						tier.LevelIncrease = new Dictionary<string, double>();
						tier.LevelIncrease.Add(item.Value.ResourceName, upgradeValue);

					}
					item.Value.Tiers.Add(tier);
				}
			}

			Debug.Log("Loading Destination Achievements");
			TextAsset destAchieveAsset = Resources.Load<TextAsset>(DEST_ACHIEVEMENTS_FILE);
			DestinationAchievements = JsonConvert.DeserializeObject<List<DestinationAchievementDefinition>>(destAchieveAsset.text);
			
			Debug.Log("Loading Resource Achievements");
			TextAsset resourceAchieveAsset = Resources.Load<TextAsset>(RESOURCE_ACHIEVEMENTS_FILE);
			ResourceAchievements = JsonConvert.DeserializeObject<List<ResourceAchievementDefinition>>(resourceAchieveAsset.text);

			Debug.Log("Loading Component Tier Achievements");
			TextAsset compTierAchieveAsset = Resources.Load<TextAsset>(COMPONENT_TIER_ACHIEVEMENTS_FILE);
			ComponentTierAchievements = JsonConvert.DeserializeObject<List<ComponentTierAchievementDefinition>>(compTierAchieveAsset.text);

			Debug.Log("Loading Missions Completed Achievements");
			TextAsset missionsCompAchieveAsset = Resources.Load<TextAsset>(MISSIONS_COMPLETED_ACHIEVEMENTS_FILE);
			MissionsCompletedAchievements = JsonConvert.DeserializeObject<List<MissionsCompletedAchievementDefinition>>(missionsCompAchieveAsset.text);

			Debug.Log("Loading Crew Amount Achievements");
			TextAsset crewAmountAchieveAsset = Resources.Load<TextAsset>(CREW_AMOUNT_ACHIEVEMENTS_FILE);
			CrewAmountAchievements = JsonConvert.DeserializeObject<List<CrewAmountAchievementDefinition>>(crewAmountAchieveAsset.text);

			Debug.Log("Loading Max Character Level Achievements");
			TextAsset crewMaxLevelAchieveAsset = Resources.Load<TextAsset>(CREW_MAX_LEVEL_ACHIEVEMENTS_FILE);
			MaxCharacterLevelAchievements = JsonConvert.DeserializeObject<List<MaxCharacterLevelAchievementDefinition>>(crewMaxLevelAchieveAsset.text);
			
			Debug.Log("Loading Leaderboards");
			TextAsset leaderboardsAsset = Resources.Load<TextAsset>(LEADERBOARDS_FILE);
			// Leaderboards come as a list and are keyed by LeaderboardTitle; a repeated title
			// makes Add throw.
			List<LeaderboardDefinition> leaderboards = JsonConvert.DeserializeObject<List<LeaderboardDefinition>>(leaderboardsAsset.text);
			Leaderboards = new Dictionary<string, LeaderboardDefinition>();
			for (int i = 0; i < leaderboards.Count; ++i)
			{
				Leaderboards.Add(leaderboards[i].LeaderboardTitle, leaderboards[i]);
			}
			
			Debug.Log("Loading Artefacts");
			TextAsset artefactsAsset = Resources.Load<TextAsset>(ARTEFACTS_FILE);
			Artefacts = JsonConvert.DeserializeObject<Dictionary<string, ArtefactDefinition>>(artefactsAsset.text);

			Debug.Log("Loading Character Mission Types");
			TextAsset characterMissionTypesAsset = Resources.Load<TextAsset>(CHARACTER_MISSION_TYPES_FILE);
			// Unlike most files, this one holds a single object rather than a keyed table or list.
			CharacterMissionDefinition = JsonConvert.DeserializeObject<CharacterMissionTypeDefinition>(characterMissionTypesAsset.text);

			Debug.Log("Loading Prestige Definitions");
			TextAsset prestigeAsset = Resources.Load<TextAsset>(PRESTIGE_FILE);
			// Prestige levels stay in file order as a list and are read back only through
			// GetPrestigeDefinitions.
			PrestigeLevels = JsonConvert.DeserializeObject<List<PrestigeDefinition>>(prestigeAsset.text);
		}
	}
}
