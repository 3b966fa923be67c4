/*
 * Backs a confirmation dialog for one item-shop entry. The constructor copies the item's title,
 * icon, price and result text into data-bound properties, along with the owned amount for the
 * transaction, and the view reads those properties. OnClickBuy spends premium currency through the
 * data manager's ExecuteTransaction. It then increments or adds the matching entry in the shop
 * inventory chosen by the transaction's first tag. OnClickUse consumes one owned unit, and
 * OnClickBuyAndUse buys and applies in one step. When premium is short, both buy paths open the
 * in-app purchase shop instead of spending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lean;
using TMPro;
using UnityEngine;

namespace IdleRocket
{
    /// <summary>
    /// Keeps the transaction, shop, page and item handed to the constructor. The click handlers act
    /// on these same instances later, so the dialog works against whatever state they hold at click
    /// time.
    /// </summary>
    public class ItemShopConfirmation : Melnovia.UpdatedContext
    {
        /// <summary>
        /// Each public property below only reads and writes the Value of one of these binding
        /// objects, so assigning a property is how the dialog pushes data to bound views.
        /// </summary>
        private readonly Slash.Unity.DataBind.Core.Data.BoolProperty buyConfirmationProperty = new Slash.Unity.DataBind.Core.Data.BoolProperty();
        private readonly Slash.Unity.DataBind.Core.Data.Property<string> titleProperty = new Slash.Unity.DataBind.Core.Data.Property<string>();
        private readonly Slash.Unity.DataBind.Core.Data.Property<string> informationProperty = new Slash.Unity.DataBind.Core.Data.Property<string>();
        private readonly Slash.Unity.DataBind.Core.Data.Property<string> descriptionProperty = new Slash.Unity.DataBind.Core.Data.Property<string>();
        private readonly Slash.Unity.DataBind.Core.Data.Property<string> imageProperty = new Slash.Unity.DataBind.Core.Data.Property<string>();
        private readonly Slash.Unity.DataBind.Core.Data.DoubleProperty priceProperty = new Slash.Unity.DataBind.Core.Data.DoubleProperty();
        private readonly Slash.Unity.DataBind.Core.Data.DoubleProperty amountProperty = new Slash.Unity.DataBind.Core.Data.DoubleProperty();
        /// <summary>
        /// Computed once in the constructor: false for Pod and InstantEvolve items, true for every
        /// other type.
        /// </summary>
        private readonly Slash.Unity.DataBind.Core.Data.BoolProperty useDisplayedProperty = new Slash.Unity.DataBind.Core.Data.BoolProperty();
        private readonly Slash.Unity.DataBind.Core.Data.Property<ItemShopItemFeedbackContext> feedbackProperty = new Slash.Unity.DataBind.Core.Data.Property<ItemShopItemFeedbackContext>();
        private Melnovia.TransactionDefinition transaction;
        private ItemShopContext itemShop;
        /// <summary>
        /// Read only by OnClickBuyAndUse, where true makes the transaction quantity the owned
        /// Amount instead of 1.
        /// </summary>
        private bool isConversion;
        private IdleRocketGame game;
        private ItemShopOneColumnPageContext page;
        private ItemShopItemContext item;
        
        public ItemShopConfirmation(Melnovia.TransactionDefinition transaction, ItemShopContext itemShop, ItemShopItemContext item, ItemShopOneColumnPageContext page, IdleRocketGame game, 
            bool isConversion, bool isBuy, string information = "")
        {
            this.isConversion = isConversion;
            this.game = game;
            this.page = page;
            this.item = item;
            this.itemShop = itemShop;
            this.BuyConfirmation = isBuy;
            this.transaction = transaction;
            // The description comes from the resource definition for the transaction id, not from
            // the item context. The title for time-warp items is taken from that same definition.
            this.Description = IdleRocket.Definitions.GetResourceDefinition(transaction.TransactionId).Description;
            // For time warps, the definition's Title is a localization key whose translated text
            // is used as a format string with the item title as argument {0}. For example, a
            // translation "Warp {0}" and item title "1h" give "Warp 1h".
            if (item.Type.Equals(ItemShopItemContext.ItemType.TimeWarp))
            {
                ResourceDefinition resourceDefinition = IdleRocket.Definitions.GetResourceDefinition(transaction.TransactionId);
                this.Title = string.Format(LeanLocalization.GetTranslationText(resourceDefinition.Title, true), item.Title);
            }
            else
            {
                this.Title = item.Title;
            }
            this.Image = item.Icon;
            this.Price = item.Price;
            // Only an exact empty string falls back to the item's Result text; a null argument is
            // stored as null.
            if (information == string.Empty)
            {
                this.Information = item.Result;
            }
            else
            {
                this.Information = information;
            }
            // Owned count for this transaction id, read once here. Afterwards only OnClickUse
            // changes it, by decrementing the local copy.
            this.Amount = Melnovia.MelnoviaMain.Instance.DataManager.GetItemAmount(transaction.TransactionId);
            this.UseDisplayed = this.item.Type != ItemShopItemContext.ItemType.Pod && this.item.Type != ItemShopItemContext.ItemType.InstantEvolve;
           
        }

        public bool BuyConfirmation
        {
            get
            {
                return this.buyConfirmationProperty.Value;
            }
            set
            {
                this.buyConfirmationProperty.Value = value;
            }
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
        
        public string Information
        {
            get
            {
                return this.informationProperty.Value;
            }
            set
            {
                this.informationProperty.Value = value;
            }
        }

        public string Description
        {
            get
            {
                return this.descriptionProperty.Value;
            }
            set
            {
                this.descriptionProperty.Value = value;
            }
        }

        public string Image
        {
            get
            {
                return this.imageProperty.Value;
            }
            set
            {
                this.imageProperty.Value = value;
            }
        }

        public double Price
        {
            get
            {
                return this.priceProperty.Value;
            }
            set
            {
                this.priceProperty.Value = value;
            }
        }

        public double Amount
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

        public bool UseDisplayed
        {
            get
            {
                return this.useDisplayedProperty.Value;
            }
            set
            {
                this.useDisplayedProperty.Value = value;
            }
        }

        public ItemShopItemFeedbackContext Feedback
        {
            get
            {
                return this.feedbackProperty.Value;
            }
            set
            {
                this.feedbackProperty.Value = value;
            }
        }
        
        public void OnClickBuy()
        {
            // Equal premium is enough: with Price 50, a balance of exactly 50 takes the buy path.
            if (Melnovia.MelnoviaMain.Instance.DataManager.GetItemAmount("Premium") >= this.Price)
            {
                // The Pod and InstantEvolve branches make the same call, passing true as the third
                // argument; every other item type passes false.
                if (item.Type == ItemShopItemContext.ItemType.Pod)
                {
                    Melnovia.MelnoviaMain.Instance.DataManager.ExecuteTransaction(this.transaction.TransactionId, true, true, 1);
                }
                else if (item.Type == ItemShopItemContext.ItemType.InstantEvolve)
                {
                    Melnovia.MelnoviaMain.Instance.DataManager.ExecuteTransaction(this.transaction.TransactionId, true, true, 1);
                }
                else
                {
                    Melnovia.MelnoviaMain.Instance.DataManager.ExecuteTransaction(this.transaction.TransactionId, true, false, 1);
                }
                ItemShopItemContext addItem;
                ItemShopItemContext.ItemType type = item.Type;
                // The first tag decides which shop inventory receives the purchase, so Tags must
                // contain at least one element. A tag matching no case changes no inventory,
                // though the transaction above has already run.
                switch (transaction.Tags[0])
                {
                    case "ResourcePack":
                        // These loops only log each inventory entry next to the purchased id; they
                        // change nothing.
                        foreach (var resourcePack in itemShop.ResourcePackInventory.Items)
                        {
                            Debug.Log("ResourcePackInventory " + resourcePack.TransactionId + " " + transaction.TransactionId);
                        }
                        // Looks up the first entry with the same transaction id. If one exists its
                        // Amount goes up by one; otherwise a new item context bound to this
                        // inventory is appended.
                        addItem = itemShop.ResourcePackInventory.Items.Where(x => x.TransactionId == transaction.TransactionId).FirstOrDefault();
                        if (addItem!=null)
                        {
                            addItem.Amount++;
                        }
                        else
                        {
                            itemShop.ResourcePackInventory.Items.Add(new ItemShopItemContext(transaction.TransactionId, ItemShopItemContext.ItemType.ResourcePack, game, false, itemShop.ResourcePackInventory));
                            type = ItemShopItemContext.ItemType.ResourcePack;
                        }
                        break;
                    case "TimeWarp":
                        foreach (var resourcePack in itemShop.TimeWarpInventory.Items)
                        {
                            Debug.Log("TimeWarpInventory " + resourcePack.TransactionId + " " + transaction.TransactionId);
                        }
                        addItem = itemShop.TimeWarpInventory.Items.Where(x => x.TransactionId == transaction.TransactionId).FirstOrDefault();
                        if (addItem != null)
                        {
                            addItem.Amount++;
                        }
                        else
                        {
                            itemShop.TimeWarpInventory.Items.Add(new ItemShopItemContext(transaction.TransactionId, ItemShopItemContext.ItemType.TimeWarp, game, false, itemShop.TimeWarpInventory));
                            type = ItemShopItemContext.ItemType.TimeWarp;
                        }
                        break;
                    case "Boost":
                        foreach (var resourcePack in itemShop.BoostsInventory.Items)
                        {
                            Debug.Log("BoostsInventory " + resourcePack.TransactionId + " " + transaction.TransactionId);
                        }
                        addItem = itemShop.BoostsInventory.Items.Where(x => x.TransactionId == transaction.TransactionId).FirstOrDefault();
                        if (addItem != null)
                        {
                            addItem.Amount++;
                        }
                        else
                        {
                            itemShop.BoostsInventory.Items.Add(new ItemShopItemContext(transaction.TransactionId, ItemShopItemContext.ItemType.Boost, game, false, itemShop.BoostsInventory));
                            type = ItemShopItemContext.ItemType.Boost;
                        }
                        break;
                    case "ItemInstantEvolve":
                        foreach (var resourcePack in itemShop.InstantEvolveInventory.Items)
                        {
                            Debug.Log("InstantEvolveInventory " + resourcePack.TransactionId + " " + transaction.TransactionId);
                        }
                        // Instant-evolve purchases are matched and created under the fixed id
                        // "InstantEvolve" rather than the transaction id, so every such purchase
                        // lands in one inventory entry.
                        addItem = itemShop.InstantEvolveInventory.Items.Where(x => x.TransactionId == "InstantEvolve").FirstOrDefault();
                        if (addItem != null)
                        {
                            addItem.Amount++;
                        }
                        else
                        {
                            itemShop.InstantEvolveInventory.Items.Add(new ItemShopItemContext("InstantEvolve", ItemShopItemContext.ItemType.InstantEvolve, game, false, itemShop.InstantEvolveInventory));
                            type = ItemShopItemContext.ItemType.InstantEvolve;
                        }
                        break;
                    default:
                        break;

                }
                // Feedback is set and then cleared straight away. Bound views see the feedback
                // object for this purchase, and the property is left empty between actions.
                Feedback = new ItemShopItemFeedbackContext(false, this.Image, Information, ItemFeedbackTarget.ShopInventory);
                Feedback = null;
            }
            else
            {
                // Sends the player to the in-app purchase shop for premium, passing the price
                // truncated to an int: 12.7 becomes 12.
                this.itemShop.DisplayIapShop("Premium", (int)this.Price);
            }
            // Runs after either branch, so the dialog closes and the inventory is rebuilt whether
            // or not the purchase happened.
            this.itemShop.HideConfirmation();
            this.itemShop.RebuildInventory();
        }

        public void OnClickUse()
        {
            // With nothing owned the method does nothing at all, and the dialog stays open.
            if (Amount > 0)
            {
                // Pods are used by opening the container on the page, which must be a BoxContext,
                // and then refilling the inventory boxes. This path runs no transaction here and
                // does not decrement Amount.
                if (item.Type== ItemShopItemContext.ItemType.Pod)
                {
                    (page as BoxContext).OpenContainer();
                    itemShop.FillInventoryBoxes();
                }
                else
                {
                    // Other item types run the transaction with false as the first flag and true
                    // as the second, then lower the local count. When the count reaches zero (for
                    // example from 1 to 0), the item is removed from the page list.
                    Melnovia.MelnoviaMain.Instance.DataManager.ExecuteTransaction(this.transaction.TransactionId, false, true, 1);
                    Amount--;
                    if (Amount == 0)
                    {
                        page.Items.Remove(item);
                    }
                }

                // Transaction ids containing "ContractResource" aim the feedback at the town view;
                // all others aim it at the top bar.
                if (transaction.TransactionId.Contains("ContractResource")){
                    Feedback = new ItemShopItemFeedbackContext(true, this.Image, Information, ItemFeedbackTarget.TownView);
                } else
                {
                    Feedback = new ItemShopItemFeedbackContext(true, this.Image, Information, ItemFeedbackTarget.TopBar);
                }
                Feedback = null;
                this.itemShop.HideConfirmation();

                // Setting the flag to true and immediately back to false sends a single pulse to
                // anything bound to it, and leaves the flag false afterwards.
                itemShop.TriggerLayoutUpdate = true;
                itemShop.TriggerLayoutUpdate = false;
            }
        }

        public void OnClickBuyAndUse()
        {
            // Uses the same balance check as OnClickBuy, comparing against the single Price
            // whatever quantity is bought below.
            if (Melnovia.MelnoviaMain.Instance.DataManager.GetItemAmount("Premium") >= this.Price)
            {
                // For conversions the quantity is the owned Amount read in the constructor,
                // truncated to an int: 3.0 gives 3. Otherwise exactly one unit is bought and used.
                if (isConversion)
                {
                    Melnovia.MelnoviaMain.Instance.DataManager.ExecuteTransaction(this.transaction.TransactionId, true, true, (int)this.Amount);
                }
                else
                {
                    Melnovia.MelnoviaMain.Instance.DataManager.ExecuteTransaction(this.transaction.TransactionId, true, true, 1);
                }                     

                // Uses the same feedback routing as OnClickUse: contract resources go to the town
                // view, everything else to the top bar.
                if (transaction.TransactionId.Contains("ContractResource"))
                {
                    Feedback = new ItemShopItemFeedbackContext(true, this.Image, Information, ItemFeedbackTarget.TownView);
                }
                else
                {
                    Feedback = new ItemShopItemFeedbackContext(true, this.Image, Information, ItemFeedbackTarget.TopBar);
                }
                Feedback = null;
            }
            else
            {
                // With too little premium nothing is spent, and the in-app purchase shop opens
                // with the truncated price.
                this.itemShop.DisplayIapShop("Premium", (int)this.Price);
            }
            // Unlike OnClickBuy, this method does not rebuild the inventory after hiding, because
            // the purchase is used at once instead of being stored.
            this.itemShop.HideConfirmation();
        }

        /// <summary>
        /// Simple stub drop through so that you don't have to write the logic into your button.  This also does
        /// not need to be used, since you can call your ItemShopContext's HideConfirmation directly.
        /// </summary>
        public void HideConfirmation()
        {
            this.itemShop.HideConfirmation();
        }

        /// <summary>
        /// Per-frame hook from the base context; this dialog has no time-based state, so it does
        /// nothing.
        /// </summary>
        public override void Update(float elapsed)
        {
            
        }
    }
}
