/*
 * Provides a bindable view of one resource amount. The constructor looks up the resource
 * definition for its icon, stores the amount and boost amount, and sets an optional boosted-skill
 * icon. SetBoostedSkill can be called again later to change or clear that icon. Update does
 * nothing.
 */
using Slash.Unity.DataBind.Core.Presentation;
using UnityEngine.Networking;
using UnityEngine;
using Slash.Unity.DataBind.Core.Data;
using Melnovia;

namespace IdleRocket
{
    public class CharacterResourceContext : UpdatedContext
    {

        private readonly Property<string> resourceIdProperty = new Property<string>();

        public string ResourceId
        {
            get
            {
                return this.resourceIdProperty.Value;
            }
            set
            {
                this.resourceIdProperty.Value = value;
            }
        }

        private readonly Property<string> iconProperty = new Property<string>();

        public string Icon
        {
            get { return this.iconProperty.Value; }
            set { this.iconProperty.Value = value; }
        }

        private readonly DoubleProperty amountProperty = new DoubleProperty();

        public double Amount
        {
            get { return this.amountProperty.Value; }
            set { this.amountProperty.Value = value; }
        }

        private readonly DoubleProperty boostAmountProperty = new DoubleProperty();

        public double BoostAmount
        {
            get { return this.boostAmountProperty.Value; }
            set { this.boostAmountProperty.Value = value; }
        }

        private readonly Property<string> boostedSkillIconProperty = new Property<string>();

        public string BoostedSkillIcon
        {
            get { return this.boostedSkillIconProperty.Value; }
            set { this.boostedSkillIconProperty.Value = value; }
        }

        /// <summary>
        /// Cached from the constructor; only its Icon is read in this class.
        /// </summary>
        private ResourceDefinition definition;
        private string boostedSkillId;
        public CharacterResourceContext(string resourceId, double amount = 0, double boostAmount = 0, string boostedSkillId = null)
        {
            this.ResourceId = resourceId;
            this.definition = Definitions.GetResourceDefinition(resourceId);
            this.Icon = this.definition.Icon;
            this.Amount = amount;
            this.BoostAmount = boostAmount;
            this.SetBoostedSkill(boostedSkillId);
        }

        /// <summary>
        /// A null or empty id sets the icon to an empty string without a definition lookup; any
        /// other id must resolve through GetSkillDefinition to read its Icon.
        /// </summary>
        public void SetBoostedSkill(string boostedSkillId)
        {
            this.boostedSkillId = boostedSkillId;
            if(string.IsNullOrEmpty(boostedSkillId))
            {
                this.BoostedSkillIcon = string.Empty;
                return;
            }
            var skillDef = Definitions.GetSkillDefinition(boostedSkillId);
            this.BoostedSkillIcon = skillDef.Icon;
        }

        /// <summary>
        /// No per-frame work; values change only through the property setters and SetBoostedSkill.
        /// </summary>
        public override void Update(float elapsed)
        {
            
        }
    }
}
