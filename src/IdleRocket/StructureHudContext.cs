/*
 * Drives the data-bound HUD for the selected launch structure. It keeps one observable property
 * for each value the view binds to, and refreshes them from the game model in Update each frame.
 * OnSelectedStructureChanged must run before Update, because it sets the structure, map, resource
 * sliders, upgradeable component contexts and crew contexts that Update reads. Update also turns a
 * change of flight state into a reward event, flags the first empty structure resource, and passes
 * elapsed time to the child contexts. The tier-upgrade and crew-selection popups are opened and
 * closed through paired Display and Hide methods, which also tell the parent game context.
 */
using System;
using Slash.Unity.DataBind.Core.Data;
using System.Collections.Generic;
using Melnovia;
using UnityEngine;
using System.Linq;
using IdleRocket;
using Lean;

namespace IdleRocket {
    public class StructureHUDContext : UpdatedContext {

        /// <summary>
        /// Last buy mode pushed to the component contexts. Update compares it with the static
        /// BuyModeContext.CurrentBuyMode, so a mode change is applied once rather than every frame.
        /// </summary>
        private BuyModeContext.BuyMode oldBuyMode;
        /// <summary>
        /// Flight state seen on the previous Update. It is null after a structure change, which
        /// makes the next Update store a baseline instead of raising a reward event.
        /// </summary>
        private FlightStateDefinition lastState;

        private IdleRocketGame game;

        private IdleRocketGameContext parentContext;

        private Structure structure;

        /// <summary>
        /// The bound collections start non-null, so Clear and Add work before any structure is
        /// selected.
        /// </summary>
        private readonly Property<Collection<RocketUpgradeableComponentContext>> upgradeableComponentsProperty = new Property<Collection<RocketUpgradeableComponentContext>>(new Collection<RocketUpgradeableComponentContext>());

        private readonly Property<Collection<AssignedCrewContext>> assignedCrewProperty = new Property<Collection<AssignedCrewContext>>(new Collection<AssignedCrewContext>());

        /// <summary>
        /// Starts at -1 and is overwritten from the save's Money on the first Update.
        /// </summary>
        private readonly DoubleProperty moneyProperty = new DoubleProperty(-1);

        private readonly Property<StructureAttributeSliderContext> structureResourcesProperty = new Property<StructureAttributeSliderContext>();

        private readonly Property<EventContext> eventProperty = new Property<EventContext>();

        private readonly Property<TutorialContext> tutorialContextProperty = new Property<TutorialContext>();

        private readonly Property<MapContext> mapProperty = new Property<MapContext>();

        private readonly BoolProperty isOnWayBackProperty = new BoolProperty(false);

        private readonly BoolProperty hideEmptyMessageProperty = new BoolProperty(false);

        private readonly Property<TierUpgradeContext> tierUpgradeProperty = new Property<TierUpgradeContext>();
        private readonly BoolProperty tierUpgradePopupDisplayedProperty = new BoolProperty();

        private readonly Property<CrewSelectionContext> crewSelectionProperty = new Property<CrewSelectionContext>();
        private readonly BoolProperty crewSelectionDisplayedProperty = new BoolProperty();

        /// <summary>
        /// Context empty resource (used to reference resource not affected and report an empty resource when it has occurred).
        /// </summary>
        private readonly Property<ResourceContext> emptyResourceProperty = new Property<ResourceContext>();

        private readonly FloatProperty currentSpeedMultiplierProperty = new FloatProperty(1);

        private readonly Property<string> speedUpDurationProperty = new Property<string>();

        private readonly BoolProperty characterMissionsUnlockedProperty = new BoolProperty();


        /// <summary>
        /// Constructor used with a running game. The structure itself arrives later through
        /// OnSelectedStructureChanged, and the tutorial context is taken from the parent context.
        /// </summary>
        public StructureHUDContext(IdleRocketGame game, IdleRocketGameContext parentContext) {
            this.game = game;
            this.parentContext = parentContext;
            oldBuyMode = BuyModeContext.BuyMode.Single;
            TutorialContext = parentContext.TutorialContext;
        }

        /// <summary>
        /// Parameterless constructor that builds a self-contained sample rocket through
        /// initForTestScene instead of receiving a game.
        /// </summary>
        public StructureHUDContext() {
            initForTestScene();
        }

        public override bool Initialized => true;

        public Collection<RocketUpgradeableComponentContext> UpgradeableComponents
        {
            get { return this.upgradeableComponentsProperty.Value; }
            set { this.upgradeableComponentsProperty.Value = value; }
        }

        public Collection<AssignedCrewContext> AssignedCrew {
            get { return this.assignedCrewProperty.Value; }
            set { this.assignedCrewProperty.Value = value; }
        }

        public double Money
        {
            get { return this.moneyProperty.Value; }
            set { this.moneyProperty.Value = value; }
        }

        public StructureAttributeSliderContext StructureResources {
            get { return this.structureResourcesProperty.Value; }
            set { this.structureResourcesProperty.Value = value; }
        }

        public EventContext Event {
            get { return this.eventProperty.Value; }
            set { this.eventProperty.Value = value; }
        }

        public TutorialContext TutorialContext {
            get { return this.tutorialContextProperty.Value; }
            set { this.tutorialContextProperty.Value = value; }
        }

        public MapContext Map
        {
            get { return this.mapProperty.Value; }
            set { this.mapProperty.Value = value; }
        }

        public bool IsOnWayBack
        {
            get { return this.isOnWayBackProperty.Value; }
            set { this.isOnWayBackProperty.Value = value; }
        }

        public bool HideEmptyMessage
        {
            get { return this.hideEmptyMessageProperty.Value; }
            set { this.hideEmptyMessageProperty.Value = value; }
        }

        public TierUpgradeContext TierUpgrade {
            get { return this.tierUpgradeProperty.Value; }
            set { this.tierUpgradeProperty.Value = value; }
        }

        public bool TierUpgradePopupDisplayed
        {
            get { return this.tierUpgradePopupDisplayedProperty.Value; }
            set { this.tierUpgradePopupDisplayedProperty.Value = value; }
        }

        public CrewSelectionContext CrewSelection {
            get { return this.crewSelectionProperty.Value; }
            set { this.crewSelectionProperty.Value = value; }
        }

        public bool CrewSelectionDisplayed
        {
            get { return this.crewSelectionDisplayedProperty.Value; }
            set { this.crewSelectionDisplayedProperty.Value = value; }
        }

        /// <summary>
        /// Context empty resource (used to reference resource not affected and report an empty resource when it has occurred).
        /// </summary>
        public ResourceContext EmptyResource
        {
            get { return this.emptyResourceProperty.Value; }
            set { this.emptyResourceProperty.Value = value; }
        }
        
        public float CurrentSpeedMultiplier
        {
            get { return this.currentSpeedMultiplierProperty.Value; }
            set { this.currentSpeedMultiplierProperty.Value = value; }
        }

        public string SpeedUpDuration {
            get { return this.speedUpDurationProperty.Value; }
            set { this.speedUpDurationProperty.Value = value; }
        }

        public bool CharacterMissionsUnlocked
        {
            get { return this.characterMissionsUnlockedProperty.Value; }
            set { this.characterMissionsUnlockedProperty.Value = value; }
        }

        /// <summary>
        /// Per-frame refresh. It first mirrors values from the parent context and the save, then
        /// handles buy-mode changes, flight-state events, empty-resource detection and child
        /// updates, in that order. structure, Map and StructureResources are dereferenced here, so
        /// OnSelectedStructureChanged has to have set them.
        /// </summary>
        public override void Update(float elapsed) {
            CharacterMissionsUnlocked = parentContext.CharacterOverview.CharacterMissionsUnlocked;
            CurrentSpeedMultiplier = parentContext.SelectedStructureContext.CurrentSpeedMultiplier;
            // Speed-up time is read from the structure cast to StructureModel and formatted as a
            // time string for the view.
            SpeedUpDuration = LocaHelper.AsTimeString((structure as StructureModel).SpeedUpTime, true, false);

            if (oldBuyMode != BuyModeContext.CurrentBuyMode) {
                foreach (RocketUpgradeableComponentContext component in UpgradeableComponents) {
                    component.BuyMode = BuyModeContext.CurrentBuyMode;
                    // Each component recomputes its upgrade effects right after its mode changes,
                    // so the displayed values match the new mode.
                    component.UpdateEffectsAfterUpgrade();
                }
                oldBuyMode = BuyModeContext.CurrentBuyMode;
            }

            // Money is re-read from the save every frame rather than cached.
            Money = game.SaveData.Resources["Money"];

            if (structure != null) {
                // Reward events are raised only once a baseline state exists. With no previous
                // state or no current state, the else branch stores the current state and resets
                // Event to an empty context.
                if (structure.CurrentStateDefinition != null && lastState != null) {
                    FlightStateDefinition stateDef = structure.CurrentStateDefinition;

                    // A different StartHeight means the structure is now in another flight state.
                    // The finished state's rewards are shown only if the structure reached its
                    // EndHeight. For example, a state ending at 1000 yields an event when
                    // CurrentHeight is 1000 or more, but not when CurrentHeight is 800.
                    if (lastState.StartHeight != stateDef.StartHeight) {
                        if (lastState.Rewards != null && structure.CurrentHeight >= lastState.EndHeight) {
                            List<ResourceContext> resourceCollection = new List<ResourceContext>();
                            foreach (KeyValuePair<string, double> reward in lastState.Rewards) {
                                // Each reward entry maps a resource name to an amount, and the
                                // icon comes from that resource's definition.
                                resourceCollection.Add(new ResourceContext(Definitions.GetResourceDefinition(reward.Key).Icon, reward.Key, reward.Value));
                            }
                            Event = new EventContext(lastState.StateName, new Collection<ResourceContext>(resourceCollection), structure);
                        }

                        // The new state becomes the baseline whether or not a reward was shown, so
                        // each transition is handled only once.
                        lastState = stateDef;
                    }
                }
                else {
                    Event = new EventContext();
                    lastState = structure.CurrentStateDefinition;
                }

            }

            IsOnWayBack = structure.IsOnWayBack;
            Map.Update(elapsed);
            StructureResources.Update(elapsed);

            for (int i = 0; i < UpgradeableComponents.Count; i++) {
                UpgradeableComponents[i].Update(elapsed);
            }

            // Picks the first resource whose slider is at exactly 0 percent as EmptyResource and
            // shows the empty message. For percents 40, 0, 70, the first pass sets
            // HideEmptyMessage true; the second stores the empty resource, sets the flag false and
            // stops. With no resources, the flag keeps its previous value.
            foreach (StructureResourceContext src in StructureResources.StructureResources) {
                if (src.Percent == 0) {
                    EmptyResource = new ResourceContext(src.Icon, src.Name, Double.NegativeInfinity);
                    HideEmptyMessage = false;
                    break;
                }
                HideEmptyMessage = true;
            }

            // Popup contexts tick only while their popup is shown. They are kept after hiding and
            // replaced on the next Display call.
            if (TierUpgradePopupDisplayed && TierUpgrade != null) {
                TierUpgrade.Update(elapsed);
            }
            if (CrewSelectionDisplayed && CrewSelection != null) {
                CrewSelection.Update(elapsed);
            }

            for (int i = 0; i < AssignedCrew.Count; i++) {
                AssignedCrew[i].Update(elapsed);
            }
        }

        /// <summary>
        /// Marks each crew slot unlocked when its unlock tier from the structure definition is at
        /// most the save's highest tier for this kind of structure: rocket, space station or space
        /// base, and 0 for any other kind. DisplayLock is set only on a locked slot that directly
        /// follows an unlocked one. With unlock tiers 0, 2, 3, 5 and a max tier of 2, slots 0 and 1
        /// unlock, slot 2 gets DisplayLock true, and slot 3 gets false.
        /// </summary>
        public void UpdateCrewUnlock() {
            // Starts true so that slot 0, if locked, also shows the lock.
            bool previousUnlocked = true;

            for (int i = 0; i < AssignedCrew.Count; i++) {
                double relevantTier = 0;
                if (structure.Slot.IsRocket) {
                    relevantTier = game.SaveData.MaxTierRocket;
                } else if (structure.Slot.IsSpaceStation) {
                    relevantTier = game.SaveData.MaxTierSpaceStation;
                } else if (structure.Slot.IsSpaceBase) {
                    relevantTier = game.SaveData.MaxTierSpaceBase;
                }

                // CrewSlotUnlock is indexed by crew slot and needs at least as many entries as
                // AssignedCrew.
                AssignedCrew[i].Unlocked = structure.GetStructureDefinition().CrewSlotUnlock[i].Item2 <= relevantTier;
                if (!AssignedCrew[i].Unlocked) {
                    AssignedCrew[i].DisplayLock = previousUnlocked;
                }
                previousUnlocked = AssignedCrew[i].Unlocked;
            }
        }

        /// <summary>
        /// Rebuilds all per-structure child contexts for a newly selected structure. The order
        /// matters. structure must be set before fillUpgradeableComponents, which reads it for the
        /// crew contexts. StructureResources must also exist before that call, because component
        /// contexts are paired with its entries by index.
        /// </summary>
        public void OnSelectedStructureChanged(Structure structureModel) {
            UpgradeableComponents.Clear();
            // Clearing the last state makes the next Update record a fresh baseline instead of
            // comparing against the previous structure's state.
            lastState = null;

            structure = structureModel;
            Map = new MapContext(game, structureModel, parentContext);
            Map.OnCloseDestinationSelection();
            IsOnWayBack = structure.IsOnWayBack;

            StructureResources = new StructureAttributeSliderContext(structureModel);
            fillUpgradeableComponents(structureModel);

            UpdateAchievementsInfluenceInfo();

            // Forces a garbage collection right after the previous structure's contexts have been
            // dropped.
            GC.Collect();
        }

        /// <summary>
        /// Walks the components from last to first, so UpgradeableComponents ends up in reverse
        /// component order; a component with Level -1 is left out. Index i is shared by Components,
        /// StructureResources.StructureResources and ComponentUnlockRewards, so these three lists
        /// must line up. Crew contexts are then rebuilt, one per assigned crew slot, and their lock
        /// state is computed.
        /// </summary>
        private void fillUpgradeableComponents(Structure structureModel)
        {
            for (int i = structureModel.Components.Count - 1; i >= 0; i--) {
                IdleRocketSave.StructureComponent structComp = structureModel.Components[i];
                if (structComp.Level != -1) {
                    StructureResourceContext src = StructureResources.StructureResources[i];
                    UpgradeableComponents.Add(new RocketUpgradeableComponentContext(game, this, structureModel, structComp, structureModel.ComponentUnlockRewards[i], src));
                }
            }

            AssignedCrew.Clear();
            for (int i = 0; i < structureModel.AssignedCrew.Count; i++) {
                // Reads the structure field rather than the parameter, so it relies on the caller
                // having assigned that field first.
                AssignedCrewContext ctxt = new AssignedCrewContext(game, structure, i, structure.GetStructureDefinition().CrewSlotUnlock[i].Item2, this);
                AssignedCrew.Add(ctxt);
            }
            UpdateCrewUnlock();
        }

        /// <summary>
        /// Starts the structure's flight progress and clears the new-record flag on the map.
        /// </summary>
        public void OnLaunchRocket() {
            structure.StartProgress();
            Map.IsNewRecord = false;
        }

        /// <summary>
        /// Builds a standalone game with one slot and a rocket with three components, Fins1,
        /// Engine1 and RocketCommand1. Their contexts get no unlock rewards and no resource
        /// contexts. It then runs one Update with zero elapsed time.
        /// </summary>
        private void initForTestScene() {
            game = new IdleRocketGame();
            game.SaveData = new IdleRocketSave();
            IdleRocketSave.LaunchSlot slot = new IdleRocketSave.LaunchSlot();
            game.SaveData.Slots.Add(slot);
            slot.Destination = "Orbit";
            slot.StructureId = "Rocket1";
            RocketModel rocketModel = new RocketModel(game, 0);
            game.Structures.Add(rocketModel);
            IdleRocketSave.StructureComponent finsComp = new IdleRocketSave.StructureComponent("Fins1");
            UpgradeableComponents.Add(new RocketUpgradeableComponentContext(game, this, rocketModel, finsComp, null, null));
            rocketModel.Components.Add(finsComp);
            IdleRocketSave.StructureComponent engine = new IdleRocketSave.StructureComponent("Engine1");
            UpgradeableComponents.Add(new RocketUpgradeableComponentContext(game, this, rocketModel, engine, null, null));
            rocketModel.Components.Add(engine);
            IdleRocketSave.StructureComponent command = new IdleRocketSave.StructureComponent("RocketCommand1");
            UpgradeableComponents.Add(new RocketUpgradeableComponentContext(game, this, rocketModel, command, null, null));
            rocketModel.Components.Add(command);
            Map = new MapContext(game, rocketModel, null);
            StructureResources = new StructureAttributeSliderContext(rocketModel);
            Map.Destination = "Orbit";
            
            Update(0);
         }

        public IdleRocketGame GetGame() {
            return game;
        }

        public IdleRocketGameContext GetGameContext() {
            return parentContext;
        }

        /// <summary>
        /// Marks the tier-upgrade popup as shown and notifies the parent before creating its
        /// context. HideTierUpgrade clears the flag and closes the popup again.
        /// </summary>
        public void DisplayTierUpgrade(RocketUpgradeableComponentContext rocketUpgradeableComponentContext) {
            TierUpgradePopupDisplayed = true;
            this.parentContext.OpenPopup();
            TierUpgrade = new TierUpgradeContext(game, structure, rocketUpgradeableComponentContext, this);
        }

        /// <summary>
        /// Same pattern as DisplayTierUpgrade, for picking the character in crew slot crewIndex.
        /// HideCrewSelection reverses it.
        /// </summary>
        public void DisplayCharacterSelection(int crewIndex, CharacterManager.Character currentCharacter) {
            CrewSelectionDisplayed = true;
            this.parentContext.OpenPopup();
            CrewSelection = new CrewSelectionContext(game, structure, crewIndex, currentCharacter, this);
        }

        public void HideTierUpgrade() {
            TierUpgradePopupDisplayed = false;
            this.parentContext.ClosePopup();
        }

        public void HideCrewSelection() {
            CrewSelectionDisplayed = false;
            this.parentContext.ClosePopup();
        }

        public string GetStructureId() {
            return structure.Slot.StructureId;
        }

        /// <summary>
        /// Checks if a given attribute name is contained in the upgradeable components of the current structure.
        /// </summary>
        /// <param name="attribute">The attribute name to be checked.</param>
        public bool IsFlightAttributeRelevantInStructure(string attribute) {
            // Compares the attribute with each component definition's ResourceName by exact string
            // match. It returns false when no components are loaded.
            return UpgradeableComponents.FirstOrDefault(e => e.ComponentDefinition.ResourceName.Equals(attribute)) != null;
        }

        public void UpdateAchievementsInfluenceInfo() {
            foreach (RocketUpgradeableComponentContext comp in UpgradeableComponents) {
                comp.UpdateAchievementsInfluenceInfo();
            }
        }

        public void OpenSpeedUp() {
            parentContext.SpeedUpDisplayed = true;
        }

        /// <summary>
        /// Opens the speed-up only when character missions are unlocked. A cached false is first
        /// re-checked against the character overview. If missions are still locked, a
        /// locked-feature popup is shown with the parent model's unlocked character count, and the
        /// speed-up stays closed.
        /// </summary>
        public void TeaseSpeedUp() {
            if (!CharacterMissionsUnlocked) {
                parentContext.CharacterOverview.UpdateCharacterMissionsUnlocked();
                CharacterMissionsUnlocked = parentContext.CharacterOverview.CharacterMissionsUnlocked;
                if (!CharacterMissionsUnlocked) {
                    parentContext.ShowGenericPopup("SpeedUpLocked",
                        "CharacterMissionLockedText",
                        12, LeanLocalization.GetTranslationText("SpaceBaseMoon", true),
                        parentContext.Model.Characters.UnlockedCount);
                    return;
                }
            }
            OpenSpeedUp();
        }
    }
}
