/*
 * Builds the text for a purchase confirmation from a transaction definition. ToggleDisplay then
 * sends item feedback for it and asks the game context to toggle the confirmation off.
 */
using System;
using Melnovia;
using Slash.Unity.DataBind.Core.Data;

namespace IdleRocket {
    public class PurchaseConfirmationContext : UpdatedContext {
        IdleRocketGameContext parentContext;

        public PurchaseConfirmationContext (TransactionDefinition def, IdleRocketGameContext parentContext, double bonusValue = 0) {
            this.parentContext = parentContext;
            if (def.Result != null) {
                // A rich-text sprite tag with the result resource's icon, followed by the amount
                // plus bonusValue. An amount of 100 with a bonus of 20 shows 120.
                Purchase = "<sprite name=\"" + Definitions.GetResourceDefinition(def.Result.Type).Icon +"\">" + (def.Result.Amount + bonusValue);
            } else {
                // With no result, the text is the translation of the LocaKey property when
                // present, and of the transaction id otherwise.
                Purchase = Lean.LeanLocalization.GetTranslationText((def.Properties != null && def.Properties.ContainsKey("LocaKey")) ? def.Properties["LocaKey"] : def.TransactionId);
            }
        }

        readonly Property<string> purchaseProperty = new Property<string>();
        readonly Property<ItemShopItemFeedbackContext> feedbackProperty = new Property<ItemShopItemFeedbackContext>();


        public string Purchase {
            get { return this.purchaseProperty.Value; }
            set { this.purchaseProperty.Value = value; }
        }
        public ItemShopItemFeedbackContext Feedback {
            get { return this.feedbackProperty.Value; }
            set { this.feedbackProperty.Value = value; }
        }

        public void ToggleDisplay () {
            this.Feedback = new ItemShopItemFeedbackContext(true,
                                                            Definitions.GetResourceDefinition("Premium").Icon,
                                                            this.Purchase,
                                                            ItemFeedbackTarget.Premium,
                                                            false,
                                                            0);
            // Cleared in the same call it was set, so Feedback holds the new context only during
            // ToggleDisplay.
            this.Feedback = null;
            this.parentContext.TogglePurchaseConfirmation();
        }

        public override void Update(float elapsed) {
        }
    }
}
