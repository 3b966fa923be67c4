/*
 * View model for a single shop offer built from a transaction definition. updateFromTransaction
 * loads the definition and every display field. It runs from the constructor and from each Update
 * but acts only when the user bucket differs from the cached one, so the offer reloads whenever
 * the bucket changes. Offers whose id contains Premium are priced and bought with real money
 * through the platform. Other offers cost an in-game resource and, if the player can't afford
 * them, switch the parent panel to the Premium tiers with the cost as the needed amount.
 */
using System;
using Melnovia;
using Slash.Unity.DataBind.Core.Data;
using Slash.Unity.DataBind.Core.Utils;
using UnityEngine;

namespace IdleRocket {
	public class IAPContext : UpdatedContext {
		private readonly Property<string> iconProperty = new Property<string>();
		private readonly Property<string> TitleProperty = new Property<string>();
		private readonly Property<string> TextProperty = new Property<string>();
		private readonly Property<string> rlmPriceTextProperty = new Property<string>();
		private string transactionId;
		private Melnovia.TransactionDefinition transaction;
		private readonly BoolProperty isBestDealProperty = new BoolProperty();
		private readonly BoolProperty isPopularProperty = new BoolProperty();
		private readonly Property<string> resourceIconProperty = new Property<string>();
		private readonly DoubleProperty resourceValueProperty = new DoubleProperty();
		/// <summary>
		/// True when the original id contains Premium; it selects real-money pricing and purchase.
		/// </summary>
		private bool isPremium;
		private bool isItem;
		private readonly BoolProperty premiumSaleAvailableProperty = new BoolProperty();
		private readonly DoubleProperty saleValueProperty = new DoubleProperty();

		private IAPBoxContext parentContext;

		/// <summary>
		/// Starts null, so the first updateFromTransaction call always loads.
		/// </summary>
		private string currentUserBucket;
		private string originalTransactionId;

        public IAPContext(string transactionId, IAPBoxContext parentContext, bool isItem, bool deal = false, bool popular = false) {
			this.parentContext = parentContext;
			this.isItem = isItem;
			originalTransactionId = transactionId;
			IsBestDeal = deal;
			IsPopular = popular;
			updateFromTransaction();

		}
		public string Icon
		{
			get { return this.iconProperty.Value; }
			set { this.iconProperty.Value = value; }
		}
		public string Title
		{
			get { return this.TitleProperty.Value; }
			set { this.TitleProperty.Value = value; }
		}
		public string Text
		{
			get { return this.TextProperty.Value; }
			set { this.TextProperty.Value = value; }
		}
		public string RlmPriceText
		{
			get { return this.rlmPriceTextProperty.Value; }
			set { this.rlmPriceTextProperty.Value = value; }
		}
		public bool IsBestDeal
		{
			get { return isBestDealProperty.Value; }
			set { this.isBestDealProperty.Value = value; }
		}
		public bool IsPopular
		{
			get { return isPopularProperty.Value; }
			set { this.isPopularProperty.Value = value; }
		}
		public string ResourceIcon
		{
			get { return this.resourceIconProperty.Value; }
			set { this.resourceIconProperty.Value = value; }
		}
		public double ResourceValue
		{
			get { return this.resourceValueProperty.Value; }
			set { this.resourceValueProperty.Value = value; }
		}

		public bool PremiumSaleAvailable
        {
			get { return this.premiumSaleAvailableProperty.Value; }
			set { this.premiumSaleAvailableProperty.Value = value; }
        }
		public double SaleValue
		{
			get { return this.saleValueProperty.Value; }
			set { this.saleValueProperty.Value = value; }
		}

		private void updateFromTransaction() {
			// Falls back to Default until save data is loaded and has a base record.
			var newBucket = MelnoviaMain.Instance.DataManager.DataLoaded && MelnoviaMain.Instance.DataManager.CurrentData.Base != null ? MelnoviaMain.Instance.DataManager.CurrentData.Base.UserBucket : "Default";
			if (!newBucket.Equals(currentUserBucket)) {
				transactionId = originalTransactionId;
            	transaction = MelnoviaMain.Instance.DataManager.GetTransactionDefinition(transactionId);
				isPremium = originalTransactionId.Contains("Premium");
				Icon = Definitions.GetResourceDefinition(originalTransactionId).Icon;
				if (isItem) {
					Title = transaction.Result.Type;
				} else {
					Title = originalTransactionId + "Title";
				}
				if (isPremium) {
					RlmPriceText = MelnoviaMain.Instance.PlatformManager.GetAsRealMoneyString(transactionId);
				}
				else {
					// In-game prices render as a TextMeshPro sprite tag followed by the cost, e.g.
					// an icon named X and a cost of 50 give <sprite name="X">50.
					RlmPriceText = "<sprite name=\"" + Definitions.GetResourceDefinition(transaction.Cost.Type).Icon +"\">" + transaction.Cost.Amount;
				}
				ResourceIcon = "<sprite name=\"" + Definitions.GetResourceDefinition(transaction.Result.Type).Icon + "\">";
				ResourceValue = transaction.Result.Amount;
				// Cached only after all fields are set, so later ticks skip reloading until the
				// bucket changes again.
				currentUserBucket = newBucket;
				UpdatePrice();
			}
		}
		
		public void OnClick() {
			// Outside the editor a purchase needs an initialized purchase provider; in the editor
			// this check is skipped.
			if (!MelnoviaMain.Instance.PlatformManager.GetPurchaseProviderInitialized() && !Application.isEditor) {				
				parentContext.GetGameContext().ShowGenericPopup("No Internet", "NoInternetPopupText");
				return;
			}
			parentContext.GetGameContext().IsLoading = true;
			if (isPremium) {				
				// Loading is cleared in the callback whatever the outcome; the confirmation
				// appears if either the client or the server accepted, and it is passed SaleValue.
				MelnoviaMain.Instance.PlatformManager.Purchase(transactionId, (clientAccepted, serverAccepted, message) => {
					parentContext.GetGameContext().IsLoading = false;
					if (clientAccepted || serverAccepted)
					{
						parentContext.GetGameContext().FillPurchaseConfirmation(MelnoviaMain.Instance.DataManager.GetTransactionDefinition(transactionId), SaleValue);
						parentContext.GetGameContext().TogglePurchaseConfirmation();
                    }
				});
			}else {
				// The in-game path completes without waiting, so loading is turned off at once.
				parentContext.GetGameContext().IsLoading = false;
				if (MelnoviaMain.Instance.DataManager.GetItemAmount(transaction.Cost.Type) >= transaction.Cost.Amount) {
					MelnoviaMain.Instance.DataManager.ExecuteTransaction(transactionId, true, true, 1);
					parentContext.GetGameContext().FillPurchaseConfirmation(transaction, 0);
					parentContext.GetGameContext().TogglePurchaseConfirmation();
				}else {
					Debug.Log("Open IAP: " + transaction.Cost.Amount);
					// Not enough of the cost resource: the parent switches to Premium with this
					// cost as the needed amount, and BackToPrior can return to the current type.
					parentContext.Rebuild("Premium", transaction.Cost.Amount);
				}
			}
		}

		public void UpdatePrice()
        {
			if (isPremium)
            {
				PremiumSaleAvailable = parentContext.PremiumSaleAvailable;
				// AdditionalPremium is read as a percentage of the offer, e.g. 200 gives a
				// multiplier of 2, so an offer of 500 shows a sale value of 1000.
				double multiplier = (MelnoviaMain.Instance.DataManager.GetItemAmount("AdditionalPremium") / 100);
				SaleValue = (ResourceValue * multiplier);
				RlmPriceText = MelnoviaMain.Instance.PlatformManager.GetAsRealMoneyString(transactionId);
			}else {
				RlmPriceText = "<sprite name=\"" + Definitions.GetResourceDefinition(transaction.Cost.Type).Icon +"\">" + transaction.Cost.Amount;
			}
		}

		/// <summary>
		/// Runs every tick to pick up a bucket change; nothing is reloaded while the bucket is
		/// unchanged.
		/// </summary>
		public override void Update(float elapsed) {
			updateFromTransaction();
		}
	}
}
