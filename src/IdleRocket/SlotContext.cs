/*
 * Holds the data-bound view state of one structure slot in the rocket game, built from a structure
 * definition, a slot index and the game context that owns it. The constructor fixes the buy price
 * in Money and reads the slot's existing structure from the game model when the model has one at
 * that index. Update is called with elapsed time to refresh the unlock state, buy affordability
 * and the event-slot flag against current save and money data. OnSelectNewStructure routes a tap
 * to popups, the event display or the unlock panel, and BuyStructure asks the model to unlock the
 * structure for this slot.
 */
namespace IdleRocket {
    using System;
    using Melnovia;
    using Slash.Unity.DataBind.Core.Data;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Each public property wraps a private binding property object, so setting the public property
    /// writes through to it and bound UI can observe the value.
    /// </summary>
    public class SlotContext : Context {

        protected StructureDefinition structureDefinition;

        /// <summary>
        /// Index into the game model's Structures list; BuyStructure reads the new structure back
        /// from this index after a successful unlock.
        /// </summary>
        protected int slotId;

        protected IdleRocketGameContext parentContext;

        /// <summary>
        /// Price passed to the model by BuyStructure, always in the Money resource; BuyCost holds
        /// its rounded display copy.
        /// </summary>
        private CurrencyDefinition buyPrice;

        //required for upgrading

        private Structure structure;

        #region Properties

        private readonly BoolProperty isUpgradeableProperty = new BoolProperty();

        public bool IsUpgradeable {
            get {
                return this.isUpgradeableProperty.Value;
            }
            set {
                this.isUpgradeableProperty.Value = value;
            }
        }

        private readonly BoolProperty hasMissionProperty = new BoolProperty();

        public bool HasMission {
            get {
                return this.hasMissionProperty.Value;
            }
            set {
                this.hasMissionProperty.Value = value;
            }
        }

        private readonly BoolProperty isUnlockedProperty = new BoolProperty(false);

        public bool IsUnlocked {
            get {
                return this.isUnlockedProperty.Value;
            }
            set {
                this.isUnlockedProperty.Value = value;
            }
        }

        private readonly BoolProperty canBuyStructureProperty = new BoolProperty(false);

        public bool CanBuyStructure {
            get {
                return this.canBuyStructureProperty.Value;
            }
            set {
                this.canBuyStructureProperty.Value = value;
            }
        }

        private readonly BoolProperty isOwnedProperty = new BoolProperty(false);

        public bool IsOwned {
            get {
                return this.isOwnedProperty.Value;
            }
            set {
                this.isOwnedProperty.Value = value;
            }
        }

        private readonly Property<ResourceContext> buyCostProperty = new Property<ResourceContext>();

        public ResourceContext BuyCost {
            get {
                return this.buyCostProperty.Value;
            }
            set {
                this.buyCostProperty.Value = value;
            }
        }

        private readonly Property<string> incomeIconProperty = new Property<string>();

        public string IncomeIcon {
            get {
                return this.incomeIconProperty.Value;
            }
            set {
                this.incomeIconProperty.Value = value;
            }
        }

        private readonly Property<string> headerTextProperty = new Property<string>();

        public string HeaderText {
            get {
                return this.headerTextProperty.Value;
            }
            set {
                this.headerTextProperty.Value = value;
            }
        }

        private readonly Property<string> unlockTextProperty = new Property<string>();

        public string UnlockText {
            get {
                return this.unlockTextProperty.Value;
            }
            set {
                this.unlockTextProperty.Value = value;
            }
        }

        private readonly Property<double> incomeProperty = new Property<double>();

        public double Income {
            get {
                return this.incomeProperty.Value;
            }
            set {
                this.incomeProperty.Value = value;
            }
        }

        private readonly Property<double> baseIncomeProperty = new Property<double>();

        public double BaseIncome {
            get {
                return this.baseIncomeProperty.Value;
            }
            set {
                this.baseIncomeProperty.Value = value;
            }
        }

        /// <summary>
        /// Starts on the lock icon; Update and the StructureContext constructors replace it with
        /// the definition's icon once the slot unlocks or is owned.
        /// </summary>
        private readonly Property<string> structureIconProperty = new Property<string>( "UI-IconLock" );

        public string StructureIcon {
            get {
                return this.structureIconProperty.Value;
            }
            set {
                this.structureIconProperty.Value = value;
            }
        }

        private readonly BoolProperty flashColorProperty = new BoolProperty();

        public bool FlashColor {
            get {
                return this.flashColorProperty.Value;
            }
            set {
                this.flashColorProperty.Value = value;
            }
        }

        private readonly Property<string> titlePrefixProperty = new Property<string>();

        public string TitlePrefix {
            get {
                return this.titlePrefixProperty.Value;
            }
            set {
                this.titlePrefixProperty.Value = value;
            }
        }

        private readonly Property<string> unlockDestinationProperty = new Property<string>();

        public string UnlockDestination
        {
            get {
                return this.unlockDestinationProperty.Value;
            }
            set {
                this.unlockDestinationProperty.Value = value;
            }
        }

        private readonly BoolProperty isEventSlotProperty = new BoolProperty();

        public bool IsEventSlot {
            get {
                return this.isEventSlotProperty.Value;
            }
            set {
                this.isEventSlotProperty.Value = value;
            }
        }
        
        private readonly Property<bool> genericEventSlotProperty = new Property<bool>();

        public bool GenericEventSlot {
            get {
                return this.genericEventSlotProperty.Value;
            }
            set {
                this.genericEventSlotProperty.Value = value;
            }
        }

        private readonly BoolProperty eventSlotNoEventRunningProperty = new BoolProperty();

        public bool EventSlotNoEventRunning {
            get {
                return this.eventSlotNoEventRunningProperty.Value;
            }
            set {
                this.eventSlotNoEventRunningProperty.Value = value;
            }
        }


        #endregion

        public SlotContext(IdleRocketGameContext parentContext, StructureDefinition structureDefinition, int slotId, bool isEvent = false, bool isGeneric = false) {

            this.parentContext = parentContext;

            this.structureDefinition = structureDefinition;

            this.slotId = slotId;

            this.TitlePrefix = string.Empty;
            this.HeaderText = structureDefinition.StructureId;
            this.UnlockText = structureDefinition.UnlockTransaction;

            // The buy price is always in Money, whatever the definition says. The displayed
            // BuyCost is rounded to a whole number, so 1234.6 shows as 1235, while buyPrice keeps
            // the unrounded value that is passed to the model.
            this.buyPrice = new CurrencyDefinition( "Money", structureDefinition.Price );
            var res = Definitions.GetResourceDefinition( this.buyPrice.Type );
            this.BuyCost = new ResourceContext( res.Icon, this.buyPrice.Type, Math.Round( this.buyPrice.Amount ) );

            this.UnlockDestination = structureDefinition.UnlockTransaction;

            this.IsEventSlot = isEvent;
            this.GenericEventSlot = isGeneric;
            // With the event flags set just above, this is true only for a slot that is not an
            // event slot, is generic, and has no unknown event running; Update recomputes it with
            // a different grouping.
            this.EventSlotNoEventRunning = !IsEventSlot && ( GenericEventSlot || ( IsEventSlot && !this.parentContext.Model.EventAnnounced && !this.parentContext.Model.EventRunning ) ) && !this.parentContext.Model.UnknownEventRunning;

            if( this.parentContext != null ) {
                // The existing structure is read only when the model already has one at this
                // index, so slotId 2 needs at least three structures; otherwise structure stays
                // null until BuyStructure succeeds.
                if( this.parentContext.Model.Structures.Count > slotId ) {
                    this.structure = this.parentContext.Model.Structures[slotId];
                    this.IncomeIcon = Definitions.GetResourceDefinition( this.structure.CurrentDestinationDefinition.IncomeType ).Icon;

                    var fullCycleIncome = this.structure.CalcFullCycleIncome();
                    var totalTime = this.structure.CalculateTotalTime();
                }
            }
        }

        public virtual void Update(float elapsed, bool isVisible = false ) {
            // A definition without component types is treated as a placeholder slot: it is never
            // unlocked or buyable, but it shows its icon.
            if( this.structureDefinition.ComponentTypes == null ) {
                this.IsUnlocked = false;
                this.CanBuyStructure = false;
                this.StructureIcon = this.structureDefinition.Icon;
            }
            else {
                // && binds before ||, so the slot unlocks when it is still locked and the player
                // owns none of the unlock item. It also unlocks whenever the announced event
                // equals the current event, whatever the first part says.
                if( !this.IsUnlocked && MelnoviaMain.Instance.DataManager.GetItemAmount( this.structureDefinition.UnlockTransaction ) <= 0 || (this.parentContext.Model.SaveData.AnnouncedEvent != null && this.parentContext.Model.SaveData.AnnouncedEvent.Equals( this.parentContext.Model.SaveData.CurrentEvent ) ) ) {
                    this.IsUnlocked = true;
                    this.StructureIcon = this.structureDefinition.Icon;
                }
                else if( this.IsUnlocked ) {
                    // Once the slot is unlocked, affordability is checked again on every call
                    // against the parent's current money; a cost of 500 with 499 money leaves it
                    // false.
                    this.CanBuyStructure = this.BuyCost.Amount <= this.parentContext.Money;
                }
            }
			// The grouping here is (not event slot and generic) or ((generic or (event slot with
			// no event announced or running)) and no unknown event running). A generic non-event
			// slot is therefore true even while an unknown event is running.
			this.EventSlotNoEventRunning = !IsEventSlot && GenericEventSlot || ( GenericEventSlot || ( IsEventSlot && !this.parentContext.Model.EventAnnounced && !this.parentContext.Model.EventRunning ) ) && !this.parentContext.Model.UnknownEventRunning;
        }

        public virtual void OnSelectNewStructure() {
            // An unknown event takes priority over every other case; the popup's confirm callback
            // opens the store page.
            if( parentContext.Model.UnknownEventRunning ) {
                parentContext.ShowGenericConfirmPopup( "EventUpdate", "EventUnknownEvent", OpenAppStore );
                return;
            }

            if( structureDefinition.ComponentTypes == null ) {
                EventTypeDefinition eventType = Definitions.GetEventType( structureDefinition.StructureId );
                // For placeholder slots, a generic event slot with fewer than three structures
                // gets the fixed unlock popup. Every other placeholder slot gets its event type's
                // title and short description, looked up by structure id.
                if (this.parentContext.Model.Structures.Count < 3 && this.GenericEventSlot ) {
                    parentContext.ShowGenericPopup( "EventUnlockTitle", "EventUnlockText" );
                }
                else {
                    parentContext.ShowGenericPopup( eventType.Title, eventType.ShortDescription );

                }
                return;
            }
            
            if(this.IsEventSlot ) {
                // An event slot whose event was not joined, or was joined and is over, shows the
                // event information instead of the unlock panel.
                if( !this.parentContext.Model.EventJoined || ( this.parentContext.Model.EventJoined && this.parentContext.Model.EventOver ) ) {
                    this.parentContext.ToggleEventInformationDisplay(false);
                    return;
                }
            }

            // At most one of the next two calls runs. An unlocked slot opens the unlock panel with
            // true, unless its unlock text is the dummy transaction, in which case nothing opens.
            // A locked slot opens it with false.
            if( !this.UnlockText.Equals( "DummyTransaction" ) && this.IsUnlocked ) {
                this.parentContext.ToggleStructureUnlock( this.structure, this, true );
            }

            if( !this.IsUnlocked ) {
                this.parentContext.ToggleStructureUnlock( this.structure, this, false);
            }
        }

        /// <summary>
        /// Callback for the confirm popup. It does nothing when the player declines; otherwise it
        /// builds a store link from the app identifier and opens it.
        /// </summary>
        public void OpenAppStore(bool confirmed) {
            if( !confirmed ) {
                return;
            }
            var url = string.Empty;
            url = "market://details?id=" + Application.identifier;
            Debug.Log( "Open URL " + url );
            Application.OpenURL(url);
        }
        
        public void BuyStructure() {
            // On success the model is expected to have placed the new structure at this slot's
            // index, which is read back here.
            var success = this.parentContext.Model.UnlockNewStructure( this.structureDefinition.StructureId, this.buyPrice );
            if( success ) {
                this.structure = this.parentContext.Model.Structures[this.slotId];
            }
            else {
                // Setting true and then false leaves the value false but raises both changes, so
                // anything bound to FlashColor sees a pulse when the purchase fails.
                this.FlashColor = true;
                this.FlashColor = false;
            }
        }

    }

}
