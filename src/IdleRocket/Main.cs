/*
 * Defines the save model and the game entry point. Main creates the game model and then a context
 * wrapping it, and gates info popups and saving on both being initialized. IdleRocketSave holds
 * launch slots with their components, crew, destinations and speed-up state, along with character
 * missions, currencies, prestige and event data. StructureResource is a value type holding a
 * resource amount and its cap.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Melnovia;
using UnityEngine.Networking;

namespace IdleRocket
{
    /// <summary>
    /// Mutable struct, so assignment and the copy constructor produce independent copies.
    /// </summary>
    public struct StructureResource
    {
        public double Total;
        public double Current;
        public double Usage;

        /// <summary>
        /// Defaults to 1 when the four-argument constructor is called without it.
        /// </summary>
        public double CappedPercent;

        public StructureResource(double current, double total, double usage, double cappedPercent = 1)
        {
            Current = current;
            Total = total;
            Usage = usage;
            CappedPercent = cappedPercent;
        }

        public StructureResource(StructureResource sr)
        {
            Total = sr.Total;
            Current = sr.Current;
            Usage = sr.Usage;
            CappedPercent = sr.CappedPercent;
        }

        /// <summary>
        /// Plain double division with no guard: a Total of 0 gives Infinity, or NaN when Current is
        /// also 0.
        /// </summary>
        public double Percent
        {
            get
            {
                return Current / Total;
            }
        }
    }

    public class Main : MelnoviaMain<IdleRocketSave>
    {
        public Main() : base() {}

        public override void OnInitGameModel()
        {
            // Runs before OnInitGameContext, whose context is built from this Game.
            Game = new IdleRocketGame();

        }

        public override void OnInitGameContext()
        {
            // The cast gives null if Game is not an IdleRocketGame.
            GameContext = new IdleRocketGameContext(Game as IdleRocketGame);
        }

        public override bool IsReadyForInfoPopups
        {
            get
            {
                // The null check comes before the cast's property access, so this is false while
                // the context is missing.
                return base.IsReadyForInfoPopups && GameContext != null && (GameContext as IdleRocketGameContext).Initialized;
            }
        }

        public override bool IsReadyForSave
        {
            get
            {
                if(!base.IsReadyForSave)
                {
                    return false;
                }
                var game = Game as IdleRocketGame;
                // Saving is also blocked while an offline progress result is pending.
                return game != null && game.Initialized && game.CurrentOfflineProgress == null;
            }
        }

        public override void ShowInfoPopup(InfoTypes infoType, params string[] args)
        {
            // The base handler always runs, even when this override then returns early without
            // showing anything.
            base.ShowInfoPopup(infoType, args);

            if (!IsReadyForInfoPopups)
            {
                return;
            }

            // HIDE_INFO hides the info popup (and forgets it) and closes every other popup; args are ignored for it.
            if (infoType == InfoTypes.HIDE_INFO)
            {
                (GameContext as IdleRocketGameContext).InfoPopup.ShowInfo(infoType);
                (GameContext as IdleRocketGameContext).CloseAllPopups(false);
            }
            else
            {
                (GameContext as IdleRocketGameContext).InfoPopup.ShowInfo(infoType,args);
            }
        }

        /// <summary>
        /// Sets the privacy flag on the options before the popup is opened.
        /// </summary>
        public override void ShowPrivacyPolicy()
        {
            (GameContext as IdleRocketGameContext).Options.ShowPrivacyPolicy = true;
            (GameContext as IdleRocketGameContext).OpenPopup();
        }

        public override void OnAfterSocialSignIn()
        {
            var game = Game as IdleRocketGame;
            // Resubmits achievements only when the game is initialized and has a bonus manager.
            // Otherwise the sign-in has no effect here.
            if(game != null && game.BonusManager != null && game.Initialized)
            {
                game.BonusManager.ReSubmitAchievement();
            }
        }
    }

    public class IdleRocketSave
    {
        /// <summary>
        /// Level and Tier stay 0 unless set. The constructors only fill ComponentId and,
        /// optionally, Level.
        /// </summary>
        public class StructureComponent
        {
            public string ComponentId;
            public int Level;

            public int Tier;

            public StructureComponent() {}

            public StructureComponent(string componentId)
            {
                ComponentId = componentId;
            }

            public StructureComponent(string componentId, int level)
            {
                ComponentId = componentId;
                Level = level;
            }

            /// <summary>
            /// An empty component id marks an unused component.
            /// </summary>
            public bool IsEmpty
            {
                get
                {
                    return string.IsNullOrEmpty(ComponentId);
                }
            }
        }

        /// <summary>
        /// Mutable per-slot state, with lists created empty so items can be added without null
        /// checks.
        /// </summary>
        public class LaunchSlot
        {
            public string StructureId;

            public List<StructureComponent> Components = new List<StructureComponent>();
            public List<string> AssignedCrew = new List<string>();

            public List<string> UnlockedDestinations = new List<string>();
            public string Destination;

            public double Elapsed;
            public double MaxHeightReached;

            public float SpeedUpMultiplier;
            public double SpeedUpCostPerUnit;
            public float SpeedUpTime;
            public double ContractResourceUnitsUsed;

            public string MissionDestination;
            public double MissionHeight;
            public double MissionIncome;

            public List<TierUpgradeLockedComponent> TierUpgradeLockedComponents = new List<TierUpgradeLockedComponent>();

            public LaunchSlot()
            {

            }

            /// <summary>
            /// Looks up the structure definition by StructureId on every access and compares its
            /// Type string exactly, including case.
            /// </summary>
            public bool IsSpaceStation
            {
                get
                {
                    return Definitions.GetStructureDefinition(StructureId).Type.Equals("SpaceStation");
                }
            }

            public bool IsSpaceBase
            {
                get
                {
                    return Definitions.GetStructureDefinition(StructureId).Type.Equals("SpaceBase");
                }
            }

            public bool IsRocket
            {
                get {
                    return Definitions.GetStructureDefinition(StructureId).Type.Equals("Rocket");
                }
            }

            public bool IsEvent
            {
                get
                {
                    return Definitions.GetStructureDefinition(StructureId).IsEventStructure;
                }
            }

            public bool MissionAvailable
            {
                get
                {
                    return !string.IsNullOrEmpty(MissionDestination);
                }
            }

            /// <summary>
            /// A slot with no StructureId counts as empty.
            /// </summary>
            public bool IsEmpty
            {
                get
                {
                    return string.IsNullOrEmpty(StructureId);
                }
            }
        }

        /// <summary>
        /// Both times start equal. TotalTimeLockInSeconds keeps the starting length while
        /// TimeLockInSeconds holds the remaining time.
        /// </summary>
        public class TierUpgradeLockedComponent
        {
            public string ComponentId;
            public double TimeLockInSeconds;
            public double TotalTimeLockInSeconds;

            public TierUpgradeLockedComponent(string componentId, double timeLockInSeconds)
            {
                ComponentId = componentId;
                TimeLockInSeconds = timeLockInSeconds;
                TotalTimeLockInSeconds = timeLockInSeconds;
            }
        }

        /// <summary>
        /// The collection fields here, apart from the fields' own defaults, start null until
        /// assigned.
        /// </summary>
        public class CharacterMission {

            public string MissionId;
            public string MissionTitle;
            public float MissionDeleteTime;

            public int MissionLevel;
            public int MissionDifficulty;
            public int MissionSize;

            public double RuntimeInSeconds;
            public double TotalRuntimeInSeconds;

            public string[] CharactersOnMission;

            public List<string> BoostingSkills;
            public int RequiredPoints;
            public Requirement[] RewardRequirements;

            public string ArtefactReward;
            public long ContractResourceReward;

            public bool Started;
            public bool Completed;

            public double Chance;

            public struct Requirement {
                public string Attribute;
                public double RequiredAmount;

                public Requirement(string attribute, double requiredAmount)
                {
                    Attribute = attribute;
                    RequiredAmount = requiredAmount;
                }
            }
        }

        public List<LaunchSlot> Slots = new List<LaunchSlot>();
        public List<CharacterMission> CharacterMissions = new List<CharacterMission>();

        public int CharacterMissionsCompleted = 0;
        public long CharacterMissionsGenerated = 0;

        public bool MusicEnabled = true;
        public bool SoundEnabled = true;

        public double Money;
        public double MaxMoney;
        public double Science;
        public double MaxScience;

        /// <summary>
        /// Not initialized here, so it stays null until assigned.
        /// </summary>
        public Dictionary<string, double> Resources;

        public string Language;
        public int MissionsCompleted;

        public int PrestigeLevel;
        public double MaxPrestigeScore;

        public double MaxTierRocket;
        public double MaxTierSpaceStation;
        public double MaxTierSpaceBase;

        /// <summary>
        /// Default destination ids used until better ones are recorded.
        /// </summary>
        public string MaxRocketMoneyDestination = "RocketMoney01";
        public string MaxSpaceStationScienceDestination = "SpaceStationScience01";
        public string MaxSpaceBaseMoneyDestination = "SpaceBaseMoney01";

        public double PrestigeContractResourceMultiplier = 1;

        /// <summary>
        /// Starts at -1 rather than 0.
        /// </summary>
        public double EventUnitsUsed = -1;
        public double EventPrestigeMultiplier = 1;

        public string CurrentWheel;
        public string AnnouncedEvent;
        public string CurrentEvent;

        /// <summary>
        /// These dictionaries also start null.
        /// </summary>
        public Dictionary<string, int> CharacterPrestigeLevels;
        public Dictionary<string, List<string>> CharacterArtefacts;
        public Dictionary<string, int> ArtefactInventory;
    }
}
