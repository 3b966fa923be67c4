/*
 * Backs the bound popup for buying a locked structure slot. Price, title and the destination that
 * unlocks the slot are read once from the slot context at construction, while affordability is
 * recomputed from the save's Money on every Update. BuyStructure either hands the purchase to the
 * slot context and closes the unlock view through the game context, or flashes an error when the
 * player cannot afford it.
 */
using Melnovia;
using Slash.Unity.DataBind.Core.Data;

namespace IdleRocket
{
    public class StructureUnlockContext : UpdatedContext
    {
        private Structure structure;
        private SlotContext slotContext;
        private IdleRocketGameContext gameContext;

        private readonly DoubleProperty priceProperty = new DoubleProperty();
        private readonly BoolProperty canBuyProperty = new BoolProperty();
        private readonly Property<string> nameProperty = new Property<string>();
        private readonly BoolProperty flashErrorProperty = new BoolProperty();
        private readonly BoolProperty buyOptionDisplayedProperty = new BoolProperty();
        private readonly Property<int> unlockDestinationTierProperty = new Property<int>();
        private readonly Property<string> unlockDestinationProperty = new Property<string>();



        /// <summary>
        /// Price is fixed here from the slot's buy cost; only CanBuy changes later. The slot's
        /// UnlockDestination has to resolve to a destination definition, since its tier and title
        /// are read straight away.
        /// </summary>
        public StructureUnlockContext(Structure structure, SlotContext slotContext, IdleRocketGameContext gameContext, bool buyOptionDisplayed = true) {
            this.structure = structure;
            this.slotContext = slotContext;
            this.gameContext = gameContext;
            Price = slotContext.BuyCost.Amount;
            Name = slotContext.HeaderText;
            // Equality counts as affordable: with 500 Money and a price of 500, CanBuy is true.
            CanBuy = gameContext.Model.SaveData.Resources["Money"] >= Price;
            BuyOptionDisplayed = buyOptionDisplayed;

            DestinationDefinition destinationDefinition = Definitions.GetDestinationDefinition(slotContext.UnlockDestination);
            UnlockDestinationTier = destinationDefinition.Tier;
            UnlockDestination = destinationDefinition.Title;
        }

        public double Price
        {
            get { return this.priceProperty.Value; }
            set { this.priceProperty.Value = value; }
        }

        public bool CanBuy
        {
            get { return this.canBuyProperty.Value; }
            set { this.canBuyProperty.Value = value; }
        }

        public string Name
        {
            get { return this.nameProperty.Value; }
            set { this.nameProperty.Value = value; }
        }

        public bool FlashError
        {
            get { return this.flashErrorProperty.Value; }
            set { this.flashErrorProperty.Value = value; }
        }

        public bool BuyOptionDisplayed
        {
            get { return this.buyOptionDisplayedProperty.Value; }
            set { this.buyOptionDisplayedProperty.Value = value; }
        }

        public int UnlockDestinationTier {
            get { return this.unlockDestinationTierProperty.Value; }
            set { this.unlockDestinationTierProperty.Value = value; }
        }

        public string UnlockDestination {
            get { return this.unlockDestinationProperty.Value; }
            set { this.unlockDestinationProperty.Value = value; }
        }

        public override void Update(float elapsed) {
            CanBuy = gameContext.Model.SaveData.Resources["Money"] >= Price;
        }

        /// <summary>
        /// Uses CanBuy from the last Update rather than re-reading Money.
        /// </summary>
        public void BuyStructure() {
            if (CanBuy) {
                slotContext.BuyStructure();
                gameContext.ToggleStructureUnlock(null, null, true);
            } else {
                // Setting the flag true and then false in one call gives bound views a rise and a
                // fall to react to, while the stored value ends up false.
                FlashError = true;
                FlashError = false;
            }
        }
    }
}
