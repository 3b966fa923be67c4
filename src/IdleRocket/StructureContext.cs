/*
 * Extends the slot view state for a slot that holds a structure, adding its rocket animation
 * layers, background object, supernova and HUD. The model constructor builds the HUD, records
 * component tiers, rebuilds the visual parts through init and runs Update(0) once. Each Update
 * pulls flight state from the Structure model through updateFromModel. When the structure is
 * opened, Update also refreshes income, height, the speed-line value and the upgrade flag, and it
 * rebuilds the visuals whenever a component tier changes. SetAnimation picks the rocket animation
 * variant from the average component tier, and OnSelectNewStructure makes this the selected
 * structure.
 */
namespace IdleRocket {
    using System;
    using System.Collections.Generic;
    using Slash.Unity.DataBind.Core.Data;
    using DG.Tweening;
    using static IdleRocket.IdleRocketSave;
    using UnityEngine;

    public class StructureContext : SlotContext {

        /// <summary>
        /// Builds an owned slot from a definition alone and leaves Model null, so OnClicked does
        /// nothing for it. componentTiers also stays null here.
        /// </summary>
        public StructureContext(IdleRocketGameContext parentContext, StructureDefinition structureDefinition, int slotId) : base( parentContext, structureDefinition, slotId, false, false  ) {
            this.IsUnlocked = false;
            this.IsOwned = true;

            this.StructureIcon = structureDefinition.Icon;
            this.Definition = structureDefinition;

            this.BgObjectContext = new StructureBGObjectContext(this, string.Empty, 0 );

            this.Supernova = new SupernovaContext( this );
        }

        /// <summary>
        /// Wraps an existing structure model. Model and componentTiers are set before init and
        /// Update(0), because init writes tiers into componentTiers and Update reads Model. With
        /// isOpened false, Update(0) refreshes only the flight state, header and mission flag.
        /// </summary>
        public StructureContext( IdleRocketGameContext parentContext, Structure model, bool isEvent ) : base( parentContext, model.GetStructureDefinition(), model.SlotIdx, isEvent, false ) {
            this.IsUnlocked = false;
            this.IsOwned = true;
            this.StructureIcon = structureDefinition.Icon;
            this.Definition = structureDefinition;

            this.UnlockDestination = structureDefinition.UnlockTransaction;

            this.Model = model;
            this.StructureHud = new StructureHUDContext( parentContext.Model, parentContext );
            this.StructureHud.OnSelectedStructureChanged( this.Model );

            this.parentContext = parentContext;

            // One entry per component, so Update can compare each component's current tier with
            // the tier last rendered.
            this.componentTiers = new int[model.Components.Count];
            this.init( model.Components );
            Update( 0 );
            // This is created after Update(0), so the first updateFromModel runs with
            // BgObjectContext null and skips the background-object step for the initial flight
            // state.
            this.BgObjectContext = new StructureBGObjectContext(this, string.Empty, 0 );
            this.Supernova = new SupernovaContext( this );
        }

        #region Properties

        /// <summary>
        /// Visual parts that init rebuilds from scratch; the property starts as an empty collection
        /// rather than null.
        /// </summary>
        private readonly Property<Collection<RocketVisualComponentContext>> visualComponentsProperty = new Property<Collection<RocketVisualComponentContext>>( new Collection<RocketVisualComponentContext>() );

        public Collection<RocketVisualComponentContext> VisualComponents {
            get {
                return this.visualComponentsProperty.Value;
            }
            set {
                this.visualComponentsProperty.Value = value;
            }
        }

        private readonly Property<string> animationProperty = new Property<string>();

        public string Animation {
            get {
                return this.animationProperty.Value;
            }
            set {
                this.animationProperty.Value = value;
            }
        }

        private readonly Property<string> staticBG1Property = new Property<string>();

        public string StaticBG1 {
            get {
                return this.staticBG1Property.Value;
            }
            set {
                this.staticBG1Property.Value = value;
            }
        }

        private readonly Property<string> staticBG2Property = new Property<string>();

        public string StaticBG2 {
            get {
                return this.staticBG2Property.Value;
            }
            set {
                this.staticBG2Property.Value = value;
            }
        }

        private readonly Property<string> fadingBGProperty = new Property<string>();

        public string FadingBG {
            get {
                return this.fadingBGProperty.Value;
            }
            set {
                this.fadingBGProperty.Value = value;
            }
        }

        private readonly Property<string> staticFG1Property = new Property<string>();

        public string StaticFG1 {
            get {
                return this.staticFG1Property.Value;
            }
            set {
                this.staticFG1Property.Value = value;
            }
        }

        private readonly Property<string> staticFG2Property = new Property<string>();

        public string StaticFG2 {
            get {
                return this.staticFG2Property.Value;
            }
            set {
                this.staticFG2Property.Value = value;
            }
        }

        private readonly Property<double> hueShiftProperty = new Property<double>();

        public double HueShift {
            get {
                return this.hueShiftProperty.Value;
            }
            set {
                this.hueShiftProperty.Value = value;
            }
        }

        private readonly Property<double> saturationProperty = new Property<double>();

        public double Saturation {
            get {
                return this.saturationProperty.Value;
            }
            set {
                this.saturationProperty.Value = value;
            }
        }

        private readonly Property<double> planetHueShiftProperty = new Property<double>();

        public double PlanetHueShift {
            get {
                return this.planetHueShiftProperty.Value;
            }
            set {
                this.planetHueShiftProperty.Value = value;
            }
        }

        private readonly Property<double> planetSaturationProperty = new Property<double>();

        public double PlanetSaturation {
            get {
                return this.planetSaturationProperty.Value;
            }
            set {
                this.planetSaturationProperty.Value = value;
            }
        }

        private readonly Property<string> backgroundAnimIdProperty = new Property<string>();

        public string BackgroundAnimId {
            get {
                return this.backgroundAnimIdProperty.Value;
            }
            set {
                this.backgroundAnimIdProperty.Value = value;
            }
        }

        private readonly DoubleProperty heightProperty = new DoubleProperty();

        public double Height {
            get {
                return this.heightProperty.Value;
            }
            set {
                this.heightProperty.Value = value;
            }
        }

        private readonly DoubleProperty speedProperty = new DoubleProperty( 0 );

        public double Speed {
            get {
                return this.speedProperty.Value;
            }
            set {
                this.speedProperty.Value = value;
            }
        }

        private readonly Property<string> activeComponentProperty = new Property<string>(  );

        public string ActiveComponent {
            get {
                return this.activeComponentProperty.Value;
            }
            set {
                this.activeComponentProperty.Value = value;
            }
        }

        private readonly Property<StructureHUDContext> structureHudProperty = new Property<StructureHUDContext>();

        public StructureHUDContext StructureHud {
            get {
                return this.structureHudProperty.Value;
            }
            set {
                this.structureHudProperty.Value = value;
            }
        }

        private readonly Property<StructureBGObjectContext> bgObjectContextProperty = new Property<StructureBGObjectContext>();

        public StructureBGObjectContext BgObjectContext {
            get {
                return this.bgObjectContextProperty.Value;
            }
            set {
                this.bgObjectContextProperty.Value = value;
            }
        }

        private readonly Property<ItemShopItemFeedbackContext> feedbackProperty = new Property<ItemShopItemFeedbackContext>();

        public ItemShopItemFeedbackContext Feedback {
            get {
                return this.feedbackProperty.Value;
            }
            set {
                this.feedbackProperty.Value = value;
            }
        }

        /// <summary>
        /// Destination and state name of the current flight state, replaced only when the state
        /// changes.
        /// </summary>
        private readonly Property<Tuple<string, string>> currentFlightStateTupleProperty = new Property<Tuple<string, string>>();

        public Tuple<string, string> CurrentFlightStateTuple {
            get {
                return this.currentFlightStateTupleProperty.Value;
            }
            set {
                this.currentFlightStateTupleProperty.Value = value;
            }
        }

        /// <summary>
        /// Defaults to 1, so elapsed time and income stay unscaled until a model supplies its own
        /// multiplier.
        /// </summary>
        private readonly FloatProperty currentSpeedMultiplierProperty = new FloatProperty( 1 );

        public float CurrentSpeedMultiplier {
            get {
                return this.currentSpeedMultiplierProperty.Value;
            }
            set {
                this.currentSpeedMultiplierProperty.Value = value;
            }
        }

        private readonly Property<SupernovaContext> supernovaProperty = new Property<SupernovaContext>();

        public SupernovaContext Supernova {
            get {
                return this.supernovaProperty.Value;
            }
            set {
                this.supernovaProperty.Value = value;
            }
        }

        #endregion

        public Structure Model { get; private set; }

        public StructureDefinition Definition { get; private set; }

        public void SetActiveComponent( string activeComponent ) {
            this.ActiveComponent = activeComponent;
        }

        /// <summary>
        /// Syncs the animation, background object and active component with the model's flight
        /// state. With fromSwitch true, the state animation gets a time in state of 9999, which
        /// SetAnimation appends to the animation name.
        /// </summary>
        private void updateFromModel( bool fromSwitch = false ) {
            // No current state means the structure is idle: it gets the idle animation, and
            // currentFlightState is cleared so that the next state counts as a change.
            if( this.Model.CurrentStateDefinition == null ) {
                this.SetAnimation( Definitions.GetAnimationDefinition( this.Model.GetStructureDefinition().IdleAnim ) );
                this.currentFlightState = null;
                this.ActiveComponent = null;
                return;
            }
            // A landing rocket uses its destination's landing animation when one is set. Otherwise
            // the state's rocket animation is used if there is one, and no animation is applied
            // when both are missing.
            if( this.Model is RocketModel && ( (RocketModel)this.Model ).IsLanding && !string.IsNullOrEmpty( this.Model.CurrentDestinationDefinition.LandingAnim ) ) {
                this.SetAnimation( Definitions.GetAnimationDefinition( this.Model.CurrentDestinationDefinition.LandingAnim ) );
            }
            else if ( this.Model.CurrentStateDefinition.RocketAnimation != null ) {
                this.SetAnimation( Definitions.GetAnimationDefinition( this.Model.CurrentStateDefinition.RocketAnimation ), fromSwitch ? 9999 : 0 );
            }

            // Everything below runs only on a state change, compared by reference with the stored
            // state.
            if( this.currentFlightState != this.Model.CurrentStateDefinition ) {
                this.currentFlightState = this.Model.CurrentStateDefinition;
                this.CurrentFlightStateTuple = new Tuple<string, string>( this.Model.CurrentDestination, this.currentFlightState.StateName );

                var bgObject = Definitions.GetBGObjectForFlightRegion( this.currentFlightState.StateName );
                if( BgObjectContext != null ) {
                    // While no background object is animating, a random image of the region's
                    // object is chosen and applied only if it differs from the one shown. Regions
                    // without an object switch the background, except in the Return state. While
                    // an object is animating, it is switched only once the height reaches Range.
                    if( !BgObjectContext.AnimationRunning ) {
                        if( bgObject != null ) {
                            var randomIndex = UnityEngine.Random.Range( 0, bgObject.Images.Length );
                            if( bgObject.Images[randomIndex] != BgObjectContext.Image ) {
                                BgObjectContext.SetDuration( bgObject.Durations[randomIndex] );
                                BgObjectContext.SetImage( bgObject.Images[randomIndex] );
                            }
                        }
                        else {
                            if( !this.currentFlightState.StateName.Equals( "Return" ) ) {
                                BgObjectContext.OnSwitch();
                            }
                        }
                    }
                    else if( this.Model.CurrentHeight >= this.Model.Range ) {
                        BgObjectContext.OnSwitch();
                    }
                }

                string activeComponent = null;

                // The active component is the key with the largest multiplier above zero, and ties
                // keep the first key found. A state with no multipliers, or only non-positive
                // ones, gives null.
                if( this.Model.CurrentStateDefinition.ResourceMultipliers != null ) {
                    var max = 0.0d;
                    foreach( KeyValuePair<string, double> keyValuePair in this.Model.CurrentStateDefinition.ResourceMultipliers ) {
                        if( keyValuePair.Value > max ) {
                            max = keyValuePair.Value;
                            activeComponent = keyValuePair.Key;
                        }
                    }
                }
                this.ActiveComponent = activeComponent;
            }
        }

        /// <summary>
        /// Called with elapsed time; isOpened controls whether the detailed view data below the
        /// early return is refreshed.
        /// </summary>
        public override void Update(float elapsed, bool isOpened = false) {
            var passedTime = elapsed;

            if( this.Model != null ) {
                this.updateFromModel();
                // Missions show no tier prefix; other destinations put their tier before the
                // title, so tier 3 shows as "3: ".
                this.TitlePrefix = this.Model.CurrentDestinationDefinition.IsMission ? string.Empty : this.Model.CurrentDestinationDefinition.Tier + ": ";
                this.HeaderText = this.Model.CurrentDestinationDefinition.Title;
                this.CurrentSpeedMultiplier = this.Model.CurrentSpeedMultiplier;
                // passedTime is the scaled elapsed time and drives only the background object; the
                // HUD components and the supernova get the unscaled elapsed time.
                passedTime *= this.CurrentSpeedMultiplier;
            }

            // Destinations whose name contains Mission do not raise the flag, so a structure
            // already on a mission does not show it.
            this.HasMission = this.Model.Slot.MissionAvailable && !this.Model.CurrentDestination.Contains( "Mission" );

            if( !isOpened ) {
                return;
            }

            this.BackgroundAnimId = this.Model.CurrentDestinationDefinition.BackgroundAnimId;

            // Set to true if any upgradeable HUD component can upgrade after its own Update.
            this.IsUpgradeable = false;
            foreach (var upgradableComp in this.StructureHud.UpgradeableComponents) {
                upgradableComp.Update(elapsed);
                if (upgradableComp.CanUpgrade) {
                    this.IsUpgradeable = true;
                }
            }
            if(this.Supernova != null ) {
                this.Supernova.Update(elapsed);
            }

            if( this.BgObjectContext != null && this.BgObjectContext.Image != null ) {
                this.BgObjectContext.Update(passedTime);
            }

            this.IncomeIcon = Definitions.GetResourceDefinition(this.Model.CurrentDestinationDefinition.IncomeType).Icon;

            // Income per second is full-cycle income divided by total cycle time, multiplied by a
            // bonus by income type (index 0 for Money, 1 for Science, none otherwise) and by the
            // speed multiplier. For example, 600 over 60 seconds is 10, and with a Money bonus of
            // 2 and speed 1.5 it shows 30. Structures that are not busy show 0.
            if ( this.Model.IsBusy) {
                var fullCycleIncome = this.Model.CalcFullCycleIncome();
                var totalTime = this.Model.CalculateTotalTime();
                this.BaseIncome = fullCycleIncome / totalTime;
                if (this.Model.CurrentDestinationDefinition.IncomeType.Equals("Money")) {
                    this.Income = this.BaseIncome * this.parentContext.Model.BonusManager.GetMultiplier(0);
                }
                else if (this.Model.CurrentDestinationDefinition.IncomeType.Equals("Science")) {
                    this.Income = this.BaseIncome * this.parentContext.Model.BonusManager.GetMultiplier(1);
                }
                else {
                    this.Income = this.BaseIncome;
                }
                this.Income *= this.CurrentSpeedMultiplier;
            }
            else {
                this.Income = 0;
            }

            this.Height = this.Model.CurrentHeight;
            // Speed is recomputed only when time has passed, so Update(0) keeps the previous
            // value; -1 marks structures that show no speed lines.
            if ( elapsed > 0 ) {
                if( !this.Model.GetStructureDefinition().ShowSpeedLines ) {
                    this.Speed = -1;
                }
                else {
                    // Heights are measured from 50000, and the value rises from 0 to 1 at half the
                    // remaining range, then falls back to 0. For example, Range 250000 and height
                    // 200000 give 150000/200000 = 0.75, which folds to 0.25, so Speed is 0.5. A
                    // Range up to 100000 or a height up to 50000 gives 0.
                    var currentHeight = Height - 50000;
                    var range = this.Model.Range - 50000;
                    if (this.Model.Range > 100000 && currentHeight > 0) {
                        var h = currentHeight / range;
                        if( h > 0.5f ) {
                            h = 1.0f - h;
                        }
                        Speed = h * 2;
                    }
                    else {
                        Speed = 0;
                    }
                }
            }

            // Check if we need to update components
            for( var i = 0; i < this.Model.Components.Count; i++ ) {
                var tier = this.Model.Components[i].Tier;
                // Any tier that differs from the last render rebuilds all visuals, and init stores
                // every new tier, so one rebuild covers all changed components.
                if( this.componentTiers[i] != tier ) {
                    this.init( this.Model.Components );
                    break;
                }
            }

            // oldDestination starts empty, so the first Update with a destination also switches
            // the background object.
            if( this.Model != null && !this.oldDestination.Equals( this.Model.CurrentDestination ) ) {
                this.oldDestination = this.Model.CurrentDestination;
                this.BgObjectContext.OnSwitch();
            }
        }

        string oldDestination = string.Empty;

        FlightStateDefinition currentFlightState;

        /// <summary>
        /// Tiers last passed through init, indexed like Model.Components.
        /// </summary>
        private int[] componentTiers;

        /// <summary>
        /// Clears and rebuilds every visual part. Each component's visuals for its current tier add
        /// their laid-out parts, then each sub part is offered to every visual component added so
        /// far, including those from earlier components.
        /// </summary>
        private void init( List<StructureComponent> components ) {
            this.VisualComponents.Clear();
            for( var i = 0; i < components.Count; i++ ) {

                var componentsState = components[i];

                var componentId = componentsState.ComponentId;
                var definition = Definitions.GetComponentVisualsDefinition( componentId, componentsState.Tier );

                if( definition != null ) {
                    for( var j = 0; j < definition.LayoutedParts.Count; j++ ) {
                        this.VisualComponents.Add( new RocketVisualComponentContext( definition.LayoutedParts[j] ) );
                    }

                    for( var j = 0; j < definition.SubParts.Count; j++ ) {
                        var subPart = definition.SubParts[j];
                        for( var k = 0; k < this.VisualComponents.Count; k++ ) {
                            this.VisualComponents[k].AddMatchingComponentPart( subPart );
                        }
                    }
                }
                // When no model-sized array exists, as after the definition-only constructor, a
                // 50-entry array is allocated on first use.
                if ( this.componentTiers == null ) {
                    this.componentTiers = new int[50];
                }
                this.componentTiers[i] = componentsState.Tier;
            }
        }

        /// <summary>
        /// Clears Animation, then rebuilds the visuals from the given components rather than from
        /// the model.
        /// </summary>
        public void InitForDebug( List<StructureComponent> components ) {
            this.Animation = null;
            this.init( components );
        }

        /// <summary>
        /// Copies the animation's layers and colour values, then picks the rocket animation variant
        /// from the structure's average component tier.
        /// </summary>
        public void SetAnimation( AnimationDefinition animDefinition, float timeInState = 0 ) {
            this.StaticBG1 = animDefinition.StaticBG1;
            this.StaticBG2 = animDefinition.StaticBG2;
            this.StaticFG1 = animDefinition.StaticFG1;
            this.StaticFG2 = animDefinition.StaticFG2;
            this.FadingBG = animDefinition.FadingBG;
            this.HueShift = animDefinition.LandingHue;
            this.Saturation = animDefinition.LandingSaturation;
            this.PlanetHueShift = animDefinition.PlanetHue;
            this.PlanetSaturation = animDefinition.PlanetSaturation;

            // Integer average of the component tiers; it stays 0 when there is no Model.
            this.minTier = 0;
            if (this.Model != null) {
                for (int i = 0; i < this.Model.Components.Count; i++) {
                    this.minTier += this.Model.Components[i].Tier;
                }
                this.minTier = this.minTier / this.Model.Components.Count;
            }

            var index = 0;
            // The chosen index is the last one whose MinTier is at or below the average. MinTier
            // {0, 3, 6} with tiers 4, 5 and 6 (average 5) picks index 1; without MinTier, index 0
            // is used.
            if (animDefinition.MinTier != null) {
                for (int i = 0; i < animDefinition.MinTier.Length; i++) {
                    if (this.minTier >= animDefinition.MinTier[i]) {
                        index = i;
                    }
                }
            }

            // A positive time in state is passed to the view after a | separator, for example
            // name|9999.
            if (timeInState > 0) {
                this.Animation = animDefinition.RocketAnim[index] + "|" + timeInState;
            }
            else {
                this.Animation = animDefinition.RocketAnim[index];
            }
        }

        int minTier;
        /// <summary>
        /// Declared with the same signature as SlotContext's virtual method but without override,
        /// so it hides that method, and calls through a SlotContext reference run the base version.
        /// It closes all overviews even when this structure is already selected. Otherwise it
        /// deactivates an active supernova on the model, applies the model state with fromSwitch,
        /// then selects this context.
        /// </summary>
        public void OnSelectNewStructure() {

            parentContext.CloseAllOverviews();

            if( this.parentContext.SelectedStructureContext == this ) {
                return;
            }

            if( Supernova.ActiveSupernova ) {
                ( this.Model as StructureModel ).DeactivateSupernova( -1, -1 );
            }
            // fromSwitch true passes 9999 as the time in state, so the animation string carries
            // it.
            updateFromModel( true );
            this.parentContext.SelectedStructureContext = this;
            
            return;

        }

        /// <summary>
        /// Launches through the HUD only when the structure is idle, meaning not autostarting, not
        /// busy and not on its way back; with no Model, nothing happens.
        /// </summary>
        public void OnClicked( ) {
            if( this.Model == null ) {
                return;
            }
            if( !this.Model.IsAutostart && !this.Model.IsBusy && !this.Model.IsOnWayBack ) {
                StructureHud.OnLaunchRocket();
                return;
            }
        }
    }
}
