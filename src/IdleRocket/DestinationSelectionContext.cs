/*
 * Builds and maintains the list of destinations a structure can fly to, using the save slot's
 * unlocked destination ids, and keeps the current destination's title, tier and graphics in step
 * each frame. CheckForDestinations rebuilds the list. For each of the structure's two resource
 * types it picks one unlocked destination, wraps it in a DestinationContext with its income per
 * second, and appends a mission entry when the slot has one available. Child contexts call back
 * into SetNewDestination, RemoveDestination, CheckForDestinations and RefillGameCharacters. Update
 * applies a deferred removal, updates the children, plays the unlock sound and opens the selection
 * a moment after the destination is reached.
 */
using Melnovia;
using Slash.Unity.DataBind.Core.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace IdleRocket
{
    public class DestinationSelectionContext : UpdatedContext
    {
        public Structure Structure;
        #region Context Properties
        private readonly Property<string> currentDestinationProperty = new Property<string>();
        public string CurrentDestination
        {
            get { return this.currentDestinationProperty.Value; }
            set { this.currentDestinationProperty.Value = value; }
        }

        /// <summary>
        /// Same prefix rule as DestinationContext.DestinationTier, applied to the entry at
        /// currentDestinationIndex.
        /// </summary>
        public string DestinationTier
        {
            get
            {
                return this.destinations[this.currentDestinationIndex].IsMission ? string.Empty : this.destinations[this.currentDestinationIndex].Tier + ": ";
            }
        }

        private readonly BoolProperty newUnlockProperty = new BoolProperty(false);
        public bool NewUnlock
        {
            get { return this.newUnlockProperty.Value; }
            set { this.newUnlockProperty.Value = value; }
        }

        private readonly Property<string> currentDestinationGraphicProperty = new Property<string>();
        public string CurrentDestinationGraphic
        {
            get { return this.currentDestinationGraphicProperty.Value; }
            set { this.currentDestinationGraphicProperty.Value = value; }
        }

        private readonly Property<string> currentDestinationTypeGraphicProperty = new Property<string>();
        public string CurrentDestinationTypeGraphic
        {
            get { return this.currentDestinationTypeGraphicProperty.Value; }
            set { this.currentDestinationTypeGraphicProperty.Value = value; }
        }

        private readonly Property<Collection<DestinationContext>> desinationContextsProperty = new Property<Collection<DestinationContext>>();
        public Collection<DestinationContext> DestinationContexts
        {
            get { return this.desinationContextsProperty.Value; }
            set { this.desinationContextsProperty.Value = value; }
        }

        private readonly BoolProperty missionAvailableProperty = new BoolProperty();
        public bool MissionAvailable
        {
            get { return this.missionAvailableProperty.Value; }
            set { this.missionAvailableProperty.Value = value; }
        }

        private readonly BoolProperty showHelperTextProperty = new BoolProperty();
        public bool ShowHelperText
        {
            get { return this.showHelperTextProperty.Value; }
            set { this.showHelperTextProperty.Value = value; }
        }

        private readonly Property<string> podMissionTimerTextProperty = new Property<string>();
        public string PodMissionTimerText
        {
            get { return this.podMissionTimerTextProperty.Value; }
            set { this.podMissionTimerTextProperty.Value = value; }
        }
        #endregion

        /// <summary>
        /// Every unlocked destination, plus the mission destination when one was generated. Rebuilt
        /// by CheckForDestinations.
        /// </summary>
        private List<DestinationDefinition> destinations;
        private List<DestinationDefinition> selectableDestinations; // The immediately selectable destinations
        /// <summary>
        /// Index into destinations. FindIndex leaves it at -1 when the current destination is
        /// missing, and Update clamps it before use.
        /// </summary>
        private int currentDestinationIndex;
        private int currentDestinationTier;
        private string currentDestinationId;
        private MapContext parentContext;

        /// <summary>
        /// Set by a child during its reward handling and removed at the next Update, so the
        /// collection is not changed from inside the child's own call.
        /// </summary>
        private DestinationContext contextToRemove;

        /// <summary>
        /// Set after a rebuild so the next Update skips updating child contexts for that frame.
        /// </summary>
        private bool contextsChanged;

        /// <summary>
        /// Seconds since the structure reached its destination. It drives the one-time unlock sound
        /// and the delayed opening of the selection.
        /// </summary>
        private float openDestinationTimer;

        private int nextDestinationTier
        {
            get
            {
                return currentDestinationTier + 1;
            }
        }
        private double podMissionTimer;
        private string eventID;

        /// <summary>
        /// Missions get the small mission icon. Otherwise the icon comes from whichever of the
        /// structure's two resources matches the income type. If neither matches, the previous
        /// graphic stays.
        /// </summary>
        private void SetCurrentDestinationTypeGraphic()
        {
            var uiResource1 = this.Structure.GetResource1();
            var uiResource2 = this.Structure.GetResource2();

            if (this.Structure.CurrentDestinationDefinition.IsMission)
                CurrentDestinationTypeGraphic = "UI-IconMissionSmall";
            else if (this.Structure.CurrentDestinationDefinition.IncomeType.Equals(uiResource1))
                CurrentDestinationTypeGraphic = Definitions.GetResourceDefinition(uiResource1).Icon;
            else if (this.Structure.CurrentDestinationDefinition.IncomeType.Equals(uiResource2))
                CurrentDestinationTypeGraphic = Definitions.GetResourceDefinition(uiResource2).Icon;
        }

        /// <summary>
        /// Moves the structure first, then tells the map, then rebuilds the list so the new entries
        /// reflect the new destination.
        /// </summary>
        public void SetNewDestination(string destinationId)
        {
            Structure.SetNewDestination(destinationId);
            parentContext.ChangeDestination();
            CheckForDestinations();
        }

        /// <summary>
        /// Leaves every list, the structure and the parent null.
        /// </summary>
        public DestinationSelectionContext()
        { }

        public DestinationSelectionContext(Structure structure, MapContext parentContext)
        {
            this.destinations = new List<DestinationDefinition>();
            this.selectableDestinations = new List<DestinationDefinition>();
            this.DestinationContexts = new Collection<DestinationContext>();
            var unlocked = structure.Game.SaveData.Slots[structure.SlotIdx].UnlockedDestinations;  
            for (int i = 0; i < unlocked.Count; ++i)
            {
                this.destinations.Add(Definitions.GetDestinationDefinition(unlocked[i]));
            }
            this.Structure = structure;
            this.parentContext = parentContext;
            // Structure and parentContext must be assigned before SetNewDestination, which uses
            // both.
            this.currentDestinationId = this.Structure.CurrentDestinationDefinition.DestinationId;
            this.CurrentDestination = this.Structure.CurrentDestinationDefinition.Title;
            this.currentDestinationTier = this.Structure.CurrentDestinationDefinition.Tier;
            this.SetCurrentDestinationTypeGraphic();
            this.SetNewDestination(this.Structure.CurrentDestinationDefinition.DestinationId);
            this.CheckForDestinations();
        }

        public MapContext GetParentContext()
        {
            return this.parentContext;
        }

        public void CheckForDestinations()
        {
            this.destinations = new List<DestinationDefinition>();
            this.selectableDestinations = new List<DestinationDefinition>();
            var unlocked = Structure.Game.SaveData.Slots[Structure.SlotIdx].UnlockedDestinations;

            for (int i = 0; i < unlocked.Count; ++i)
            {
                this.destinations.Add(Definitions.GetDestinationDefinition(unlocked[i]));
            }

            // Per resource type, the candidate is the unlocked destination whose id sorts highest
            // by string comparison. At most two ordinary entries result.
            var highestDestination = this.destinations.Where(d => d.IncomeType.Equals(Structure.GetResource1()))
                .OrderByDescending(d => d.DestinationId).FirstOrDefault();

            if (highestDestination != null)
                checkIfNext(highestDestination);

            var highestDestination2 = this.destinations.Where(d => d.IncomeType.Equals(Structure.GetResource2()))
                .OrderByDescending(d => d.DestinationId).FirstOrDefault();

            if (highestDestination2 != null)
                checkIfNext(highestDestination2);
                
            this.DestinationContexts.Clear();
            for (int i = 0; i < selectableDestinations.Count; i++)
            {
                string backdrop = null;
                // CalculateRange fills backdrop through ref, and only the returned amount is used
                // for the flight time. Income per second is full-cycle income divided by that
                // total time, so 600 over 120 s gives 5.
                double amount = Structure.CalculateRange(ref backdrop, selectableDestinations[i]);
                double timeAll = this.Structure.CalculateTotalTimeForDestination(selectableDestinations[i], amount);
                this.DestinationContexts.Add(new DestinationContext(selectableDestinations[i], this, this.Structure.CalcFullCycleIncomeForDestination(selectableDestinations[i]) / timeAll, selectableDestinations[i].DestinationId.Equals(CurrentDestination)));
            }

            // A mission entry is added only when the slot flags one as available and
            // GenerateEventDestination returns data for it. It is also appended to destinations so
            // currentDestinationIndex can point at it.
            Tuple<List<FlightStateDefinition>, DestinationDefinition> missionData = null;
            if (this.Structure.Slot.MissionAvailable)
            {
                missionData = this.Structure.GenerateEventDestination(this.Structure.Slot.MissionDestination);
            }
            if (missionData != null)
            {
                DestinationContexts.Add(new DestinationContext(missionData.Item2, this, 0, false));
                destinations.Add(missionData.Item2);
            }
            
            
            // The helper text shows only when all of these hold: the current destination has no
            // follow-ups, the structure is an event structure, exactly one ordinary entry exists
            // and it has the current title, and there is no mission.
            ShowHelperText = Structure.CurrentDestinationDefinition.NextDestinationIDs == null && Structure.GetStructureDefinition().IsEventStructure && selectableDestinations.Count == 1 && Structure.CurrentDestinationDefinition.Title == selectableDestinations[0].Title && missionData == null;
            currentDestinationIndex = this.destinations.FindIndex(e => e.DestinationId.Equals(Structure.CurrentDestinationDefinition.DestinationId));
            this.contextsChanged = true;
            
        }

        private void checkIfNext(DestinationDefinition selectable)
        {
                this.selectableDestinations.Add(selectable);
        }

        public void OnOpenDestinationSelection()
        {
            this.parentContext.OnOpenDestinationSelection();
            this.CheckForDestinations();
        }

        public void RemoveDestination(DestinationContext context)
        {
            this.contextToRemove = context;
        }

        public override void Update(float elapsed)
        {
            var reachedDestination = Structure.ReachedDestination;
            MissionAvailable = Structure.Slot.MissionAvailable;
            if (Structure.CurrentDestinationDefinition.IsMission)
            {
                CurrentDestinationGraphic = "UI-DestinationMission";
            }
            else
            {
                CurrentDestinationGraphic = Structure.CurrentDestinationDefinition.TargetGraphic;
            }

            // ElementAtOrDefault returns null for -1 or any index past the end, so the index falls
            // back to the first destination.
            if (this.destinations.ElementAtOrDefault(currentDestinationIndex) == null)
                this.currentDestinationIndex = 0;

            if (this.currentDestinationIndex > this.destinations.Count - 1)
                this.currentDestinationIndex = this.destinations.Count - 1;

            this.currentDestinationId = this.destinations[this.currentDestinationIndex].DestinationId;

            this.CurrentDestination = this.destinations[this.currentDestinationIndex].Title;
            this.currentDestinationTier = this.destinations[this.currentDestinationIndex].Tier;
            this.SetCurrentDestinationTypeGraphic();

            // A zero elapsed time leaves the unlock state untouched. The sound plays on the first
            // frame after arrival, and the selection opens once, on the frame the timer crosses
            // 1.3 s. With 0.5 s frames the timer runs 0.5, 1.0, 1.5, so it opens on the third
            // frame.
            if (elapsed > 0)
            {
                if (reachedDestination)
                {
                    this.NewUnlock = true;
                    var timer = this.openDestinationTimer;
                    this.openDestinationTimer += elapsed;
                    if (timer == 0f)
                    {
                        SoundManager.PlaySound("Unlock");
                    }
                    if (timer < 1.3f && this.openDestinationTimer >= 1.3f)
                    {
                        OnOpenDestinationSelection();
                    }
                }
                else
                {
                    this.openDestinationTimer = 0;
                    this.NewUnlock = false;
                }
            }

            if (this.contextToRemove != null)
            {
                this.DestinationContexts.Remove(this.contextToRemove);
                this.contextToRemove = null;
            }
            bool missionFound = false;
            // When a rebuild just happened, the loop exits before touching any child. The count
            // check after each child Update stops the loop if that call shrank the collection.
            // MissionAvailable ends up true only if some remaining entry's id contains "Mission".
            for (int i = 0; i < DestinationContexts.Count; ++i)
            {
                if (this.contextsChanged)
                {
                    this.contextsChanged = false;
                    break;
                }
                DestinationContexts[i].Update(elapsed);
                if (i >= DestinationContexts.Count)
                    break;

                this.DestinationContexts[i].IsSelected = this.DestinationContexts[i].DestinationId.Equals(this.currentDestinationId);
                if (!missionFound)
                    missionFound = DestinationContexts[i].DestinationId.Contains("Mission");
            }
            MissionAvailable = missionFound;
            this.UpdatePodTimer();
        }

        /// <summary>
        /// Runs only while an event is active. It shows the time until the event type's mission
        /// transaction next changes.
        /// </summary>
        private void UpdatePodTimer()
        {
            if (this.Structure.Game.SaveData.CurrentEvent != null)
            {
                this.eventID = Definitions.GetEvent(this.Structure.Game.SaveData.CurrentEvent).EventTypeId;
                this.podMissionTimer = MelnoviaMain.Instance.DataManager.GetTimeToNextChange(Definitions.GetEventType(this.eventID).EventMission);
                PodMissionTimerText = LocaHelper.AsTimeString((float)this.podMissionTimer, true, false);
            }
        }

        public void RefillGameCharacters()
        {
            this.parentContext.RefillGameCharacters();
        }
    }
}
