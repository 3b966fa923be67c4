/*
 * ItemShopContext is the data-binding context behind the item shop and inventory screens. The
 * constructor builds the shop pages, inventory pages and pod boxes from the parent game context.
 * Each Update call ticks only the children of the visible screen, plus any active offers.
 * Promotions go through CheckForSpecialOffer: it reads the current promo and event promo from the
 * data manager, calls resetPromos when either changes, and applies the new promo through
 * setNewPromo. Event pods are appended to AllPodsBuy after its base box, and
 * rebuildAfterEventChange then refills the affected pages and the pod list used by the inventory.
 */
namespace IdleRocket
{
    using Melnovia;
    using Slash.Unity.DataBind.Core.Data;
    using System.Linq;
    using UnityEngine;

    public class ItemShopContext : UpdatedContext
    {
        /// <summary>
        /// Parent game context; it supplies the game model, the tutorial state, the daily reward
        /// and the second IapBox that premium-sale values are mirrored into.
        /// </summary>
        private IdleRocketGameContext parentContext;

        private readonly BoolProperty shopDisplayedProperty = new BoolProperty();

        private readonly BoolProperty InventoryDisplayedProperty = new BoolProperty();

        private readonly Property<string> scrollToTargetProperty = new Property<string>();

        private readonly Property<ItemShopSpecialOfferContext> iapSpecialOfferProperty = new Property<ItemShopSpecialOfferContext>();

        private readonly Property<ItemShopSpecialOfferContext> stardustSpecialOfferProperty = new Property<ItemShopSpecialOfferContext>();

        private readonly Property<PremiumMultiplierOfferContext> multiplierOfferProperty = new Property<PremiumMultiplierOfferContext>();

        private readonly BoolProperty iapOfferAvailableProperty = new BoolProperty();

        private readonly BoolProperty stardustOfferAvailableProperty = new BoolProperty();

        private readonly Property<IAPBoxContext> iapShopProperty = new Property<IAPBoxContext>();

        private readonly Property<ItemShopOneColumnPageContext> instantEvolvePageProperty = new Property<ItemShopOneColumnPageContext>();

        private readonly Property<ItemShopOneColumnPageContext> boostsPageProperty = new Property<ItemShopOneColumnPageContext>();

        private readonly Property<ItemShopOneColumnPageContext> resourcePackPageProperty = new Property<ItemShopOneColumnPageContext>();
        private readonly Property<ItemShopOneColumnPageContext> timeWarpPageProperty = new Property<ItemShopOneColumnPageContext>();

        /// <summary>
        /// Backing field for AllPodsBuy; index 0 holds the base LootToken1 box, and any later
        /// entries are event pods added by CheckForSpecialOffer.
        /// </summary>
        private readonly Property<Collection<BoxContext>> allPodsBuyProperty = new Property<Collection<BoxContext>>();

        private readonly Property<ItemShopOneColumnPageContext> instantEvolveInventoryProperty = new Property<ItemShopOneColumnPageContext>();

        private readonly Property<ItemShopOneColumnPageContext> boostsInventoryProperty = new Property<ItemShopOneColumnPageContext>();

        private readonly Property<ItemShopOneColumnPageContext> resourcePackInventoryProperty = new Property<ItemShopOneColumnPageContext>();

        private readonly Property<ItemShopOneColumnPageContext> timeWarpInventoryProperty = new Property<ItemShopOneColumnPageContext>();


        /// <summary>
        /// Backing field for AllPodsOpen; FillInventoryBoxes rebuilds it, and its first entry is
        /// always the tutorial or LootToken1 box.
        /// </summary>
        private readonly Property<Collection<BoxContext>> allPodsOpenProperty = new Property<Collection<BoxContext>>();

        private readonly Property<ItemShopConfirmation> confirmationProperty = new Property<ItemShopConfirmation>();

        private readonly BoolProperty confirmationDisplayedProperty = new BoolProperty();

        private readonly BoolProperty triggerLayoutUpdateProperty = new BoolProperty();

        private readonly BoolProperty premiumSaleAvailableProperty = new BoolProperty();

        private readonly Property<bool> multiplierAvailableProperty = new Property<bool>();

        private readonly Property<DailyRewardContext> showDailyRewardProperty = new Property<DailyRewardContext>();

        private readonly Property<ArtefactInventory> artefactInventoryProperty = new Property<ArtefactInventory>();

        /// <summary>
        /// Builds every child context up front, so the properties below are set before Update or
        /// the display methods run.
        /// </summary>
        public ItemShopContext(IdleRocketGameContext parentContext)
        {
            this.TriggerLayoutUpdate = false;
            this.parentContext = parentContext;
            this.CheckForSpecialOffer();
            this.IapShop = new IAPBoxContext("Premium", 0, parentContext);
            this.InstantEvolvePage = new ItemShopOneColumnPageContext("instantEvolve", parentContext.Model, this);
            this.BoostsPage = new ItemShopOneColumnPageContext("boosts", parentContext.Model, this);
            this.ResourcePackPage = new ItemShopOneColumnPageContext("resourcePack", parentContext.Model, this);
            this.TimeWarpPage = new ItemShopOneColumnPageContext("timewarp", parentContext.Model, this);
            this.AllPodsBuy = new Collection<BoxContext>();
            // This base box stays at index 0; resetPromos trims the collection back down to it
            // when an event ends.
            this.AllPodsBuy.Add(new BoxContext("LootToken1", parentContext, this, parentContext.Model, true, false));
            // Shares the parent's daily-reward context instead of creating its own.
            this.ShowDailyReward = parentContext.DailyReward;
            this.InstantEvolveInventory = new ItemShopOneColumnPageContext("instantEvolveInventory", parentContext.Model, this);
            this.BoostsInventory = new ItemShopOneColumnPageContext("boostsInventory", parentContext.Model, this);
            this.ResourcePackInventory = new ItemShopOneColumnPageContext("resourcePackInventory", parentContext.Model, this);
            this.TimeWarpInventory = new ItemShopOneColumnPageContext("timewarpInventory", parentContext.Model, this);
            // Runs after the inventory pages exist, so the pod list is filled using the same
            // parent model.
            this.FillInventoryBoxes();
            this.ArtefactInventory = new ArtefactInventory(parentContext);
        }

        /// <summary>
        /// Pod id of the event pod last appended to AllPodsBuy, or null when none;
        /// CheckForSpecialOffer compares against it so the same pod is not added twice.
        /// </summary>
        private string currentEventPod;

        #region Properties

        public bool ShopDisplayed
        {
            get { return this.shopDisplayedProperty.Value; }
            set { this.shopDisplayedProperty.Value = value; }
        }

        public bool InventoryDisplayed
        {
            get { return this.InventoryDisplayedProperty.Value; }
            set { this.InventoryDisplayedProperty.Value = value; }
        }

        public string ScrollToTarget
        {
            get { return this.scrollToTargetProperty.Value; }
            set { this.scrollToTargetProperty.Value = value; }
        }

        public ItemShopSpecialOfferContext IapSpecialOffer
        {
            get { return this.iapSpecialOfferProperty.Value; }
            set { this.iapSpecialOfferProperty.Value = value; }
        }

        public ItemShopSpecialOfferContext StardustSpecialOffer
        {
            get { return this.stardustSpecialOfferProperty.Value; }
            set { this.stardustSpecialOfferProperty.Value = value; }
        }

        public PremiumMultiplierOfferContext MultiplierOffer
        {
            get { return this.multiplierOfferProperty.Value; }
            set { this.multiplierOfferProperty.Value = value; }
        }

        public bool IapOfferAvailable
        {
            get { return this.iapOfferAvailableProperty.Value; }
            set { this.iapOfferAvailableProperty.Value = value; }
        }

        public bool StardustOfferAvailable
        {
            get { return this.stardustOfferAvailableProperty.Value; }
            set { this.stardustOfferAvailableProperty.Value = value; }
        }

        public IAPBoxContext IapShop
        {
            get { return this.iapShopProperty.Value; }
            set { this.iapShopProperty.Value = value; }
        }

        public ItemShopOneColumnPageContext InstantEvolvePage
        {
            get { return this.instantEvolvePageProperty.Value; }
            set { this.instantEvolvePageProperty.Value = value; }
        }

        public ItemShopOneColumnPageContext BoostsPage
        {
            get { return this.boostsPageProperty.Value; }
            set { this.boostsPageProperty.Value = value; }
        }
        public ItemShopOneColumnPageContext ResourcePackPage
        {
            get { return this.resourcePackPageProperty.Value; }
            set { this.resourcePackPageProperty.Value = value; }
        }

        public ItemShopOneColumnPageContext TimeWarpPage
        {
            get { return this.timeWarpPageProperty.Value; }
            set { this.timeWarpPageProperty.Value = value; }
        }

        public Collection<BoxContext> AllPodsBuy
        {
            get { return this.allPodsBuyProperty.Value; }
            set { this.allPodsBuyProperty.Value = value; }
        }

        public ItemShopOneColumnPageContext InstantEvolveInventory
        {
            get { return this.instantEvolveInventoryProperty.Value; }
            set { this.instantEvolveInventoryProperty.Value = value; }
        }

        public ItemShopOneColumnPageContext BoostsInventory
        {
            get { return this.boostsInventoryProperty.Value; }
            set { this.boostsInventoryProperty.Value = value; }
        }
        public ItemShopOneColumnPageContext ResourcePackInventory
        {
            get { return this.resourcePackInventoryProperty.Value; }
            set { this.resourcePackInventoryProperty.Value = value; }
        }

        public ItemShopOneColumnPageContext TimeWarpInventory
        {
            get { return this.timeWarpInventoryProperty.Value; }
            set { this.timeWarpInventoryProperty.Value = value; }
        }

        public Collection<BoxContext> AllPodsOpen
        {
            get { return this.allPodsOpenProperty.Value; }
            set { this.allPodsOpenProperty.Value = value; }
        }

        public ItemShopConfirmation Confirmation
        {
            get { return this.confirmationProperty.Value; }
            set { this.confirmationProperty.Value = value; }
        }

        public bool ConfirmationDisplayed
        {
            get { return this.confirmationDisplayedProperty.Value; }
            set { this.confirmationDisplayedProperty.Value = value; }
        }

        public bool TriggerLayoutUpdate
        {
            get { return this.triggerLayoutUpdateProperty.Value; }
            set { this.triggerLayoutUpdateProperty.Value = value; }
        }

        public bool PremiumSaleAvailable
        {
            get { return this.premiumSaleAvailableProperty.Value; }
            set { this.premiumSaleAvailableProperty.Value = value; }
        }

        public bool MultiplierAvailable
        {
            get { return this.multiplierAvailableProperty.Value; }
            set { this.multiplierAvailableProperty.Value = value; }
        }

        public DailyRewardContext ShowDailyReward
        {
            get { return this.showDailyRewardProperty.Value; }
            set { this.showDailyRewardProperty.Value = value; }
        }

        public ArtefactInventory ArtefactInventory
        {
            get { return this.artefactInventoryProperty.Value; }
            set { this.artefactInventoryProperty.Value = value; }
        }

        /// <summary>
        /// Promo id chosen by the most recent CheckForSpecialOffer call, or null when no promo
        /// applies.
        /// </summary>
        public string CurrentPromo { get; private set; }

        /// <summary>
        /// Event promo id stored by the most recent CheckForSpecialOffer call; FillInventoryBoxes
        /// also shows the pod of this event even when none is owned.
        /// </summary>
        public string CurrentEventPromo { get; private set; }

        /// <summary>
        /// Not cached: each read queries the data manager again for the promo flagged IsEvent.
        /// </summary>
        private string newEventPromo
        {
            get { return MelnoviaMain.Instance.DataManager.GetCurrentPromo("IsEvent"); }
        }

        #endregion

        #region Helper Methods

        public IdleRocketGame GetGame()
        {
            return this.parentContext.Model;
        }

        public IdleRocketGameContext GetGameContext()
        {
            return this.parentContext;
        }
        #endregion

        /// <summary>
        /// Rebuilds the pod boxes shown in the inventory: one base box first, then one box per
        /// relevant event pod.
        /// </summary>
        public void FillInventoryBoxes()
        {
            // If the collection already exists it is cleared rather than replaced, so the same
            // instance stays on the property.
            if (AllPodsOpen == null)
            {
                AllPodsOpen = new Collection<BoxContext>();
            }
            else
            {
                AllPodsOpen.Clear();
            }

            // A tutorial token takes the base slot in place of LootToken1; exactly one of the two
            // is added, and it is always at index 0.
            if (MelnoviaMain.Instance.DataManager.GetItemAmount("LootTokenTutorial") > 0)
            {
                AllPodsOpen.Add(new BoxContext("LootTokenTutorial", parentContext, this, parentContext.Model, false, false));
            }
            else
            {
                AllPodsOpen.Add(new BoxContext("LootToken1", parentContext, this, parentContext.Model, false, false));
            }


            // An event contributes a box only when it defines a pod and the player either owns at
            // least one of that pod or the event is the current event promo.
            foreach (var kvp in Definitions.GetEvents())
            {

                if (kvp.Value.PodId != null)
                {
                    if (MelnoviaMain.Instance.DataManager.GetItemAmount(kvp.Value.PodId) > 0 || kvp.Key.Equals(CurrentEventPromo))
                    {
                        // Skips pod ids already in the list; for example, two events sharing one
                        // PodId produce a single box.
                        if (AllPodsOpen.FirstOrDefault((e) => e.TransactionID.Equals(kvp.Value.PodId)) == null)
                            AllPodsOpen.Add(new BoxContext(kvp.Value.PodId, parentContext, this, parentContext.Model, false, true));
                    }
                }
            }
        }

        #region Public Methods

        /// <summary>
        /// Delegates to the parent context, which toggles the IAP shop for the given currency type
        /// and amount.
        /// </summary>
        public void DisplayIapShop(string type = "Premium", int amount = 0)
        {
            this.parentContext.ToggleIapShop(type, amount);
        }

        /// <summary>
        /// Refreshes the IAP prices, and the special-offer prices if one exists, before showing the
        /// shop, then records tracking events.
        /// </summary>
        public void DisplayShop(string target = "Top")
        {
            this.IapShop.UpdatePrices();
            if (this.IapSpecialOffer != null) {
                this.IapSpecialOffer.UpdatePrices();
                Tracking.TrackEvent("PromoShown");
                // The event name includes the transaction id of the offer.
                Tracking.TrackEvent("ViewPromo" + this.IapSpecialOffer.TransactionId);
            }

            // Shop and inventory are mutually exclusive; these two flags decide which children
            // Update ticks.
            this.InventoryDisplayed = false;
            this.ShopDisplayed = true;

            // A null target falls back to "Top", so the tracked event becomes "ItemShopOpenedTop".
            target = target ?? "Top";

            Tracking.TrackEvent("ItemShopOpened" + target);
        }

        /// <summary>
        /// Switches to the inventory screen; after this Update ticks the inventory pages and
        /// AllPodsOpen instead of the shop.
        /// </summary>
        public void DisplayInventory()
        {
            this.InventoryDisplayed = true;
            this.ShopDisplayed = false;
        }

        #endregion

        #region Confirmation

        /// <summary>
        /// Only toggles the displayed flag; the Confirmation content is assigned separately.
        /// </summary>
        public void ShowConfirmation()
        {
            this.ConfirmationDisplayed = true;
        }

        public void HideConfirmation()
        {
            this.ConfirmationDisplayed = false;
        }

        #endregion

        #region UpdatedContext implementation

        /// <summary>
        /// Per-frame tick: keeps the tutorial pod current, updates the visible screen, then updates
        /// active offers, the premium-sale countdown, the multiplier offer and the artefact
        /// inventory.
        /// </summary>
        public override void Update(float elapsed)
        {
            // A tutorial token can arrive after the list was built with LootToken1; when the first
            // box is not the tutorial type, the list is rebuilt so the tutorial box takes index 0.
            // This relies on FillInventoryBoxes having run in the constructor, which guarantees an
            // entry at index 0.
            if (MelnoviaMain.Instance.DataManager.GetItemAmount("LootTokenTutorial") > 0 && AllPodsOpen[0].BoxType != "LootTokenTutorial")
            {
                FillInventoryBoxes();
                Debug.Log("FillToken");
            }

            // The shop takes priority: if both flags were true, only the shop children would be
            // updated.
            if (this.ShopDisplayed)
            {
                this.IapShop.Update(elapsed);
                this.BoostsPage.Update(elapsed);
                this.TimeWarpPage.Update(elapsed);
                this.ResourcePackPage.Update(elapsed);
                foreach (var buy in AllPodsBuy) buy.Update(elapsed);
            }
            else if (this.InventoryDisplayed)
            {
                this.InstantEvolveInventory.Update(elapsed);
                this.BoostsInventory.Update(elapsed);
                this.ResourcePackInventory.Update(elapsed);
                this.TimeWarpInventory.Update(elapsed);
                this.ResourcePackInventory.Update(elapsed);
                foreach (var buy in AllPodsOpen) buy.Update(elapsed);
            }

            if (this.IapOfferAvailable)
            {
                this.IapSpecialOffer.Update(elapsed);
                // The offer switches itself off once the remaining promo time is 1.0 or less, so
                // its context is no longer updated after that.
                this.IapOfferAvailable = MelnoviaMain.Instance.DataManager.GetRemainingPromoTime(this.IapSpecialOffer.TransactionId) > 1.0f;
            }

            if (this.StardustOfferAvailable)
            {
                this.StardustSpecialOffer.Update(elapsed);
                this.StardustOfferAvailable = MelnoviaMain.Instance.DataManager.GetRemainingPromoTime(this.StardustSpecialOffer.TransactionId) > 1.0f;
            }

            // The countdown text is formatted from the remaining time of CurrentPromo and copied
            // to the parent's IapBox, so both premium boxes show the same value.
            if (IapShop.PremiumSaleAvailable)
            {
                this.IapShop.PremiumSaleTimeLeft = LocaHelper.AsTimeString(MelnoviaMain.Instance.DataManager.GetRemainingPromoTime(this.CurrentPromo), true, false);
                this.parentContext.IapBox.PremiumSaleTimeLeft = this.IapShop.PremiumSaleTimeLeft;
            }


            if (this.MultiplierAvailable)
            {
                this.MultiplierOffer.Update(elapsed);
            }

            // The artefact inventory is updated every tick, whichever screen is visible.
            this.ArtefactInventory.Update(elapsed);
        }
        #endregion

        #region SpecialOffer and Sales

        /// <summary>
        /// Compares the data manager's current promos with the stored ones, resets or applies
        /// offers, and adds the event pod. Returns false early while promos are still locked by the
        /// tutorial; in that case no state changes.
        /// </summary>
        public bool CheckForSpecialOffer() 
        {
            if (!this.parentContext.TutorialContext.PromosUnlocked)
            {
                return false;
            }

            // The first non-null lookup wins, in this order: SKU, IsPromoEffect, IsIncomePromo,
            // IsBundlePromo. For example, with no SKU promo but an active income promo, newPromo
            // is the income promo's id.
            var newPromo = MelnoviaMain.Instance.DataManager.GetCurrentPromo("SKU") ?? MelnoviaMain.Instance.DataManager.GetCurrentPromo("IsPromoEffect") ?? MelnoviaMain.Instance.DataManager.GetCurrentPromo("IsIncomePromo") ?? MelnoviaMain.Instance.DataManager.GetCurrentPromo("IsBundlePromo");
            bool promochange = false;
            // A reset happens only when one non-null promo is replaced by a different non-null
            // one. Because CurrentPromo still holds the old id at this point, resetPromos skips
            // its offer-clearing block here; setNewPromo below then applies the new promo.
            if(this.CurrentPromo != null && newPromo != null && this.CurrentPromo != newPromo)
            {
                promochange = true;
                this.resetPromos();
            }
            this.CurrentPromo = newPromo;

            // Same rule for the event promo: only a switch from one event to a different one
            // triggers a reset here.
            if(this.CurrentEventPromo != null && this.newEventPromo != null && this.CurrentEventPromo != this.newEventPromo)
            {
                this.resetPromos();
            }
            this.CurrentEventPromo = this.newEventPromo;

            // Any non-null promo is applied on every call, so offer contexts may be recreated each
            // time.
            if(this.CurrentPromo != null)
            {
                this.setNewPromo();
            }
            else if(! promochange)
            {
                // No promo is active now; if offer flags are still set, resetPromos clears them
                // all, because CurrentPromo is now null.
                if (this.PremiumSaleAvailable || this.IapOfferAvailable || this.StardustOfferAvailable || this.MultiplierAvailable)
                {
                    this.resetPromos();
                }
            }

            // The event pod is appended only when the pod id differs from the stored one. For
            // example, with event pod "X", the first call adds the box and later calls skip it.
            if(this.CurrentEventPromo != null)
            {
                var eventPodId = Definitions.GetEvent(this.CurrentEventPromo).PodId;
                if(this.currentEventPod != eventPodId)
                {
                    this.currentEventPod = Definitions.GetEvent(this.CurrentEventPromo).PodId;
                    if (this.currentEventPod != null)
                    {
                        this.AllPodsBuy.Add(new BoxContext(this.currentEventPod, this.parentContext, this, this.parentContext.Model, true, false));
                        this.rebuildAfterEventChange();
                    }
                }
            }
              
            // Reports whether an IAP offer, stardust offer or premium sale is active; the
            // multiplier offer does not affect the result.
            return this.IapOfferAvailable || this.PremiumSaleAvailable || this.StardustOfferAvailable || IapShop.PremiumSaleAvailable;
        }

        /// <summary>
        /// Configures one offer type from the transaction definition of CurrentPromo. Branches are
        /// checked in order: promo effect, income promo, RLM cost, then any other non-event promo.
        /// </summary>
        private void setNewPromo() 
        {
            var definition = MelnoviaMain.Instance.DataManager.GetTransactionDefinition(this.CurrentPromo);
            if(definition.Properties != null && definition.Properties.ContainsKey("IsPromoEffect"))
            {
                // Only a promo-effect definition with an AdditionalPremium result turns on the
                // premium sale; without one, this branch changes nothing.
                var result  = definition.Results.FirstOrDefault((e) => e.Type.Equals("AdditionalPremium"));
                if(result != null)
                {
                    this.PremiumSaleAvailable = true;
                    this.IapShop.PremiumSaleAmount = result.Amount.ToString();
                    this.IapShop.PremiumSaleAvailable = true;
                    // Uses the LocaKey property as the display name when it is present, otherwise
                    // the raw promo id.
                    this.IapShop.PremiumSaleName = definition.Properties.ContainsKey("LocaKey") ? definition.Properties["LocaKey"] : this.CurrentPromo;

                    // Mirrors the sale values into the parent's IapBox so the other premium box
                    // shows the same sale.
                    this.parentContext.IapBox.PremiumSaleAmount = this.IapShop.PremiumSaleAmount;
                    this.parentContext.IapBox.PremiumSaleAvailable = this.IapShop.PremiumSaleAvailable;
                    this.parentContext.IapBox.PremiumSaleName = this.IapShop.PremiumSaleName;
                }

            }
            else if (definition.Properties.ContainsKey("IsIncomePromo"))
            {
                // The multiplier offer is available only while the player owns fewer than 10
                // PremiumMultiplier items; at 10 or more it is removed.
                if(MelnoviaMain.Instance.DataManager.GetItemAmount("PremiumMultiplier") < 10)
                {
                    // An existing multiplier offer is reused, so repeated checks do not recreate
                    // it.
                    if (this.MultiplierOffer == null)
                    {
                        this.MultiplierOffer = new PremiumMultiplierOfferContext(definition.Cost.Type, this.parentContext.Model, this);
                    }

                    this.MultiplierAvailable = true;
                }
                else
                {
                    this.MultiplierOffer = null;
                    this.MultiplierAvailable = false;
                }

            }
            else if (definition.Cost.Type.Equals("RLM"))
            {
                // An RLM cost makes the promo an IAP special offer; a new context is created on
                // every call that reaches this branch.
                this.IapSpecialOffer = new ItemShopSpecialOfferContext(definition.Cost.Type, this.parentContext.Model, this, this.CurrentPromo);
                this.IapOfferAvailable = true;
            }
            else if (!definition.Properties.ContainsKey("IsEvent") && !definition.Properties.ContainsKey("IsEventAnnouncement"))
            {
                this.StardustSpecialOffer = new ItemShopSpecialOfferContext(definition.Cost.Type, this.parentContext.Model, this, this.CurrentPromo);
                this.StardustOfferAvailable = true;
            }
        }

        /// <summary>
        /// Two independent blocks: offer state is cleared only when no promo is set, and event pods
        /// are removed only when no event promo is set. The tracking event is sent in every case.
        /// </summary>
        private void resetPromos()
        {
            if(this.CurrentPromo == null)
            {
                    // A chained assignment that sets every offer and sale flag, including the
                    // parent's IapBox flag, to false.
                    parentContext.IapBox.PremiumSaleAvailable = IapShop.PremiumSaleAvailable = StardustOfferAvailable = PremiumSaleAvailable = MultiplierAvailable = IapOfferAvailable = false;
                    IapSpecialOffer = StardustSpecialOffer = null;
                    MultiplierOffer = null;
                    // Clears the sale amount text on both premium boxes.
                    this.IapShop.PremiumSaleAmount = parentContext.IapBox.PremiumSaleAmount = string.Empty;
            }

            if(this.CurrentEventPromo == null)
            {
                // Removes entries from the end until only the base LootToken1 box at index 0
                // remains.
                while(this.AllPodsBuy.Count>1)
                {
                    this.AllPodsBuy.RemoveAt(this.AllPodsBuy.Count - 1);
                }
                this.rebuildAfterEventChange();
                // Resetting the stored pod id lets a later event's pod, even the same id, be
                // appended again.
                this.currentEventPod = null;
            }

            Tracking.TrackEvent("PromoDestroyed");
        }

        /// <summary>
        /// Refills the boost and resource-pack shop pages and the inventory pod list after event
        /// pods are added or removed.
        /// </summary>
        private void rebuildAfterEventChange()
        {
                this.BoostsPage.Refill();
                this.ResourcePackPage.Refill();
                this.FillInventoryBoxes();
        }

        #endregion

        /// <summary>
        /// Refills all four inventory pages, then rebuilds the pod boxes.
        /// </summary>
        public void RebuildInventory()
        {
            this.InstantEvolveInventory.Refill();
            this.BoostsInventory.Refill();
            this.ResourcePackInventory.Refill();
            this.TimeWarpInventory.Refill();
            this.FillInventoryBoxes();
        }
    }
}
