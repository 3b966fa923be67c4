/*
 * Shows one reward entry of a day: its title and icon come from the resource definition and its
 * amount from the transaction result. Its collected flag mirrors the parent day's
 * IsAlreadyClaimed.
 */
using Melnovia;
using Slash.Unity.DataBind.Core.Data;
using UnityEngine;
namespace IdleRocket
{
    public class DailyRewardItemContext : UpdatedContext
    {
        private DailyRewardDayContext parentContext;

        private readonly Property<string> titleProperty = new Property<string>();

        private readonly IntProperty amountProperty = new IntProperty();

        private readonly Property<string> IconProperty = new Property<string>();

        private readonly BoolProperty hasBeenCollectedProperty = new BoolProperty();

        /// <summary>
        /// HasBeenCollected copies the parent's claim state at construction. The parent builds its
        /// items before it has a claim state, so this first value is the default until Update.
        /// </summary>
        public DailyRewardItemContext(DailyRewardDayContext pc, string resourceID, int amount)
        {
            this.parentContext = pc;
            this.HasBeenCollected = this.parentContext.IsAlreadyClaimed;
            // The resource definition is looked up twice, once for the title and once for the
            // icon.
            this.Title = Definitions.GetResourceDefinition(resourceID).Title;
            this.Amount = amount;
            this.Icon = Definitions.GetResourceDefinition(resourceID).Icon;
        }

        public string Title
        {
            get
            {
                return this.titleProperty.Value;
            }

            set
            {
                this.titleProperty.Value = value;
            }
        }

        public int Amount
        {
            get
            {
                return this.amountProperty.Value;
            }

            set
            {
                this.amountProperty.Value = value;
            }
        }

        public string Icon
        {
            get
            {
                return this.IconProperty.Value;
            }

            set
            {
                this.IconProperty.Value = value;
            }
        }

        public bool HasBeenCollected
        {
            get
            {
                return this.hasBeenCollectedProperty.Value;
            }

            set
            {
                this.hasBeenCollectedProperty.Value = value;
            }
        }

        /// <summary>
        /// Re-copies the parent's claim state on every call, so the flag follows each claim or
        /// cycle reset.
        /// </summary>
        public override void Update(float elapsed)
        {
            this.HasBeenCollected = this.parentContext.IsAlreadyClaimed;
        }
    }
}
