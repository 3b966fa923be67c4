/*
 * Drives the popup for evolving a component to its next tier. It keeps the component's context and
 * the HUD context that opened it. Each Update refreshes video availability, the premium option,
 * the lock timer and how many InstantEvolve items the player holds. Each of the three buttons ends
 * by asking the HUD context to hide the popup, which also closes it on the game context.
 */
using Melnovia;
using Slash.Unity.DataBind.Core.Data;
using UnityEngine;

namespace IdleRocket
{
    public class TierUpgradeContext : UpdatedContext
    {
        private IdleRocketGame model;
        private RocketUpgradeableComponentContext context;
        private StructureHUDContext parentContext;
        private Structure structureModel;
        private IdleRocketSave.StructureComponent equippedComponent;

        private readonly BoolProperty videoAvailableProperty = new BoolProperty();
        private readonly BoolProperty premiumAvailableProperty = new BoolProperty();
        private readonly Property<string> lockedTimerProperty = new Property<string>();
        private readonly Property<string> lockedTimerMaxProperty = new Property<string>();
        private readonly DoubleProperty timerPercentageProperty = new DoubleProperty();
        private readonly DoubleProperty instantUpgradePriceProperty = new DoubleProperty();
        private readonly Property<string> upgradeResourceIconProperty = new Property<string>();
        private readonly DoubleProperty upgradePriceProperty = new DoubleProperty();
        private readonly DoubleProperty itemAmountProperty = new DoubleProperty();

        /// <summary>
        /// The instant-evolve price is read from the InstantEvolve transaction definition once.
        /// LockedTimerMax is also taken only here and is not refreshed by Update.
        /// </summary>
        public TierUpgradeContext(IdleRocketGame model, Structure structureModel, RocketUpgradeableComponentContext context, StructureHUDContext parentContext) {
            InstantEvolvePrice = MelnoviaMain.Instance.DataManager.GetTransactionDefinition("InstantEvolve").Cost.Amount;

            this.model = model;
            this.context = context;
            this.parentContext = parentContext;

            this.equippedComponent = context.EquippedComponent;
            this.structureModel = structureModel;

            this.LockedTimer = context.LockedTimer;
            this.LockedTimerMax = context.LockedTimerMax;
        }
        
        public bool VideoAvailable
        {
            get { return this.videoAvailableProperty.Value; }
            set { this.videoAvailableProperty.Value = value; }
        }

        public bool PremiumAvailable
        {
            get { return this.premiumAvailableProperty.Value; }
            set { this.premiumAvailableProperty.Value = value; }
        }

        public string LockedTimer
        {
            get { return this.lockedTimerProperty.Value; }
            set { this.lockedTimerProperty.Value = value; }
        }

        public string LockedTimerMax
        {
            get { return this.lockedTimerMaxProperty.Value; }
            set { this.lockedTimerMaxProperty.Value = value; }
        }

        public double TimerPercentage
        {
            get { return this.timerPercentageProperty.Value; }
            set { this.timerPercentageProperty.Value = value; }
        }

        public double InstantEvolvePrice
        {
            get { return this.instantUpgradePriceProperty.Value; }
            set { this.instantUpgradePriceProperty.Value = value; }
        }

        public string UpgradeResourceIcon
        {
            get { return this.upgradeResourceIconProperty.Value; }
            set { this.upgradeResourceIconProperty.Value = value; }
        }

        public double UpgradePrice
        {
            get { return this.upgradePriceProperty.Value; }
            set { this.upgradePriceProperty.Value = value; }
        }

        public double ItemAmount
        {
            get { return this.itemAmountProperty.Value; }
            set { this.itemAmountProperty.Value = value; }
        }

        public override void Update(float elapsed) {
            VideoAvailable = context.IsUnlockVideoAvailable();
            // The premium option is offered only when the equipped component's tier is above 1.
            PremiumAvailable = equippedComponent.Tier > 1;
            LockedTimer = context.LockedTimer;
            TimerPercentage = context.LockedTimerPercent;
            // Count of InstantEvolve items currently held, read each frame so OnClickIAP sees a
            // current value.
            ItemAmount = MelnoviaMain.Instance.DataManager.GetItemAmount("InstantEvolve", 0, 0);
        }

        /// <summary>
        /// Starts the component's unlock video, then closes the popup.
        /// </summary>
        public void OnClickVideo() {
            context.OnShowVideo();
            parentContext.HideTierUpgrade();
        }

        /// <summary>
        /// With at least one InstantEvolve item held, one is spent through its transaction and the
        /// component evolves at once. Otherwise the item shop opens on that item instead. The popup
        /// closes in both cases.
        /// </summary>
        public void OnClickIAP() {
            if (ItemAmount >= 1) {
                MelnoviaMain.Instance.DataManager.ExecuteTransaction("InstantEvolve", false, true, 1);
                context.InstantEvolve();
            } else {
                parentContext.GetGameContext().ToggleItemShop("InstantEvolve");
            }
            parentContext.HideTierUpgrade();
        }

        public void OnClickAbort() {
            parentContext.HideTierUpgrade();
        }
    }
}
