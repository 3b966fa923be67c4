/*
 * Fills and maintains one page of shop or inventory items, chosen by a type string given at
 * construction. Refill clears the list and dispatches on that string to a helper that loads the
 * transaction definitions carrying a tag and wraps each one in an item context. Shop lists add
 * items as buyable, skipping event-only items when no event promo is set. Inventory lists add only
 * items the player owns, as non-buy entries. Update forwards to every item and removes non-buy
 * items whose amount has reached zero, so used-up inventory entries disappear.
 */
using Melnovia;
using Slash.Unity.DataBind.Core.Data;

namespace IdleRocket
{
    public class ItemShopOneColumnPageContext : ItemShopPageContext
    {

        private readonly Property<Collection<ItemShopItemContext>> itemsProperty = new Property<Collection<ItemShopItemContext>>();
        private readonly Property<string> titleProperty = new Property<string>();

        /// <summary>
        /// Selects the content in Refill; a string not listed there leaves the page empty.
        /// </summary>
        private string type;

        public ItemShopOneColumnPageContext(string type, IdleRocketGame game, ItemShopContext parentContext) : base(
            parentContext,
            game)
        {
            this.type = type;
            // Items must exist before Refill, which clears it and then adds to it.
            Items = new Collection<ItemShopItemContext>();
            Refill();
        }

        public Collection<ItemShopItemContext> Items
        {
            get { return itemsProperty.Value; }
            set { itemsProperty.Value = value; }
        }

        public string Title
        {
            get { return titleProperty.Value; }
            set { titleProperty.Value = value; }
        }

        private void fillInstantEvolve()
        {
            Title = "Instant Evolves";
            fillShopList(MelnoviaMain.Instance.DataManager.GetTransactionDefinitionsWithTag("InstantEvolve"),
                ItemShopItemContext.ItemType.InstantEvolve);
        }

        private void fillInstantEvolveInventory()
        {
            Title = "Instant Evolves";
                // Inventory instant evolves are looked up under a different tag from the shop
                // list's.
                fillInventoryList(MelnoviaMain.Instance.DataManager.GetTransactionDefinitionsWithTag("ItemInstantEvolve"),
                    ItemShopItemContext.ItemType.InstantEvolve);
        }

        private void fillTimewarps()
        {
            Title = "Time Warps";
            fillShopList(MelnoviaMain.Instance.DataManager.GetTransactionDefinitionsWithTag("TimeWarp"),
                ItemShopItemContext.ItemType.TimeWarp);
        }

        private void fillTimewarpsInventory()
        {
            Title = "Time Warps";
            fillInventoryList(MelnoviaMain.Instance.DataManager.GetTransactionDefinitionsWithTag("TimeWarp"),
                ItemShopItemContext.ItemType.TimeWarp);
        }

        private void fillPods()
        {
            Title = "Pods";
            fillShopList(MelnoviaMain.Instance.DataManager.GetTransactionDefinitionsWithTag("Pod"), ItemShopItemContext.ItemType.Pod);
        }

        private void fillPodsInventory()
        {
            Title = "Pods";
            fillInventoryList(MelnoviaMain.Instance.DataManager.GetTransactionDefinitionsWithTag("Pod"),
                ItemShopItemContext.ItemType.Pod);
        }

        private void fillBoosts()
        {
            Title = "Boosts";
            fillShopList(MelnoviaMain.Instance.DataManager.GetTransactionDefinitionsWithTag("Boost"),
                ItemShopItemContext.ItemType.Boost);
        }

        private void fillBoostsInventory()
        {
            Title = "Boosts";
            fillInventoryList(MelnoviaMain.Instance.DataManager.GetTransactionDefinitionsWithTag("Boost"),
                ItemShopItemContext.ItemType.Boost);
        }

        private void fillResoucePacks()
        {
            Title = "Resource Packs";
            fillShopList(MelnoviaMain.Instance.DataManager.GetTransactionDefinitionsWithTag("ResourcePack"),
                ItemShopItemContext.ItemType.ResourcePack);
        }

        private void fillResoucePacksInventory()
        {
            Title = "Resource Packs";
            fillInventoryList(MelnoviaMain.Instance.DataManager.GetTransactionDefinitionsWithTag("ResourcePack"),
                ItemShopItemContext.ItemType.ResourcePack);
        }

        /// <summary>
        /// Adds an item only when the player owns more than zero. It is created with isBuy false
        /// and no fixed amount, so its Amount keeps tracking the owned count.
        /// </summary>
        private void fillInventoryList(TransactionDefinition[] transactionDefinitions,
            ItemShopItemContext.ItemType type)
        {
            for (int i = 0; i < transactionDefinitions.Length; i++)
            {
               var amount =
                        MelnoviaMain.Instance.DataManager.GetItemAmount(transactionDefinitions[i].TransactionId);
                    if (amount > 0)
                    {
                        Items.Add(new ItemShopItemContext(transactionDefinitions[i].TransactionId, type, game, false, this));
                    }
            }
        }

        /// <summary>
        /// Event-only means the result is an event currency boost or conversion; a definition
        /// without a Result is never event-only.
        /// </summary>
        private bool isEventOnlyItem(TransactionDefinition def){
            return def.Result != null && (def.Result.Type.Equals("EventCurrencyBoostEffect") || def.Result.Type.Equals("EventCurrencyConversionEffect"));
        }

        private void fillShopList(TransactionDefinition[] transactionDefinitions, ItemShopItemContext.ItemType type)
        {
            for (int i = 0; i < transactionDefinitions.Length; i++)
            {
                var def = transactionDefinitions[i];
                var eventOnly = isEventOnlyItem(def);
                // An event counts as running when the shop has a non-empty event promo. Example:
                // with an empty promo, an EventCurrencyBoostEffect entry is skipped while every
                // other entry is added.
                var eventRunning = !string.IsNullOrEmpty(shopContext.CurrentEventPromo);
                if(!eventOnly || eventRunning){
                    Items.Add(new ItemShopItemContext(def.TransactionId, type, game, true, this));
                }
            }
        }

        public void OpenShop()
        {
            shopContext.DisplayShop("Top");
        }

        public override void Update(float elapsed)
        {
            // i holds the live count. After a removal both j and i step back, so the item that
            // moved into slot j is visited next and the loop stops at the shrunk end. Example:
            // with three items where item 0 reaches zero, it is removed and the former item 1 is
            // handled next at index 0.
            for (int i = Items.Count, j = 0; j < i; j++)
            {
                Items[j].Update(elapsed);
                // Buyable entries stay even at zero; only non-buy (inventory) entries are removed.
                if (Items[j].Amount == 0 && !Items[j].IsBuy)
                {
                    Items.Remove(Items[j]);
                    j--;
                    i--;
                }
            }
        }

        /// <summary>
        /// Clears first, so calling Refill again rebuilds the list instead of adding duplicates.
        /// </summary>
        public void Refill()
        {
            Items.Clear();
            if (type == "timewarp")
            {
                fillTimewarps();
            }else if (type == "instantEvolve")
            {
                fillInstantEvolve();
            }else if (type == "pods")
            {
                fillPods();
            }else if (type == "boosts")
            {
                fillBoosts();
            }else if (type == "resourcePack")
            {
                fillResoucePacks();
            }else if (type == "instantEvolveInventory")
            {
                fillInstantEvolveInventory();
            }else if (type == "timewarpInventory")
            {
                fillTimewarpsInventory();
            }else if (type == "podsInventory")
            {
                fillPodsInventory();
            }else if (type == "boostsInventory")
            {
                fillBoostsInventory();
            }else if (type == "resourcePackInventory")
            {
                fillResoucePacksInventory();
            }

        }
    }

}
