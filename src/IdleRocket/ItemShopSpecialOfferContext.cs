/*
 * Builds the shop page for one promotional bundle from its transaction definition: a list of item
 * tiles, a title, a price and a countdown. The constructor walks the bundle's results once and
 * adds up what they are worth in the Premium resource. It then compares that total with the price
 * to get the value multiplier. IsRLM is fixed in the constructor and picks the price field that
 * UpdatePrices fills and the purchase path that Buy takes. After a successful buy, the Feedback
 * property receives a run of new values and is then cleared to null.
 */
using System;
using Melnovia;
using Slash.Unity.DataBind.Core.Data;

namespace IdleRocket
{
	public class ItemShopSpecialOfferContext : ItemShopOneColumnPageContext
	{
		private readonly Property<Collection<ItemShopItemContext>> itemsProperty = new Property<Collection<ItemShopItemContext>>();
		private readonly Property<double> valueMultiplierProperty = new Property<double>();
		private readonly BoolProperty isRLMProperty = new BoolProperty();
		private readonly Property<string> rlmPriceProperty = new Property<string>();
		private readonly DoubleProperty stardustPriceProperty = new DoubleProperty();
		private readonly Property<string> timeLeftProperty = new Property<string>();
		private readonly DoubleProperty additionalStardustProperty = new DoubleProperty();
		private readonly Property<string> titleProperty = new Property<string>();
		private readonly Property<ItemShopItemFeedbackContext> feedbackProperty = new Property<ItemShopItemFeedbackContext>();

		private TransactionDefinition transaction;
		private string transactionId;
		private double stardustValue;
		/// <summary>
		/// Result.Amount of the "PremiumTier1" definition; in the real-money case it is the
		/// baseline Premium yield that the offer's yield is compared against.
		/// </summary>
		private double cheapestRLMPackageValue;
		/// <summary>
		/// Cost.Amount of "PremiumTier1"; the code negates it before dividing, so it is taken to be
		/// stored as a negative number.
		/// </summary>
		private double cheapestRLMPackage;

		public ItemShopSpecialOfferContext(string type, IdleRocketGame game, ItemShopContext parentContext, string transactionId)
			: base(type, game, parentContext)
		{
			this.transactionId = transactionId;
			TransactionDefinition cheapestRLMTransaction = MelnoviaMain.Instance.DataManager.GetTransactionDefinition("PremiumTier1");
			this.cheapestRLMPackageValue = cheapestRLMTransaction.Result.Amount;
			this.cheapestRLMPackage = cheapestRLMTransaction.Cost.Amount;
			this.transaction = MelnoviaMain.Instance.DataManager.GetTransactionDefinition(transactionId);

			this.IsRLM = (this.transaction.Cost.Type == "RLM");
			// Has to run after IsRLM is set, because UpdatePrices only fills RlmPrice when IsRLM
			// is true.
			this.UpdatePrices();
			this.AdditionalStardust = 0;
			if (this.transaction.Properties.ContainsKey("LocaKey"))
			{
				this.Title = this.transaction.Properties["LocaKey"];
			}

			this.StardustPrice = this.transaction.Cost.Amount;
			this.Items = new Collection<ItemShopItemContext>();
			// Sums stardustValue across all results: Premium results count at face value, and
			// every other item counts as its own definition's Cost.Amount times the quantity.
			for (int i = 0; i < this.transaction.Results.Count; ++i)
			{
				TransactionDefinition.TransactionResult result = this.transaction.Results[i];
				if (result.Type.Equals("Premium"))
				{
					this.stardustValue += result.Amount;
					this.AdditionalStardust += result.Amount;
				}
				else
				{
					string id = result.Type;
					// This result type is a placeholder for whichever event token is currently
					// active; when none is active, the result is skipped and adds no tile and no
					// value.
					if (id.Equals("ActiveEventAnnouncementToken"))
					{
						id = MelnoviaMain.Instance.DataManager.GetActiveEventAnnouncementToken();
						if(String.IsNullOrEmpty(id))
						{
							continue;
						}
					}

					TransactionDefinition item = MelnoviaMain.Instance.DataManager.GetTransactionDefinition(id);
					// For example, three units of an item whose own definition costs 50 add 150 to
					// stardustValue.
					this.stardustValue += item.Cost.Amount * result.Amount;
					ItemShopItemContext.ItemType itemType = ItemShopItemContext.ItemType.SpecialOffer;
					// With Tags null, or a first tag not listed here, the tile stays SpecialOffer.
					// When Tags is non-null it needs at least one entry, because only Tags[0] is
					// read, and "Pod" shows as InstantEvolve.
					if(item.Tags != null)
					{

						switch (item.Tags[0])
						{
							case "InstantEvolve":
								itemType = ItemShopItemContext.ItemType.InstantEvolve;
								break;
							case "Boost":
								itemType = ItemShopItemContext.ItemType.Boost;
								break;
							case "ResourcePack":
								itemType = ItemShopItemContext.ItemType.ResourcePack;
								break;
							case "TimeWarp":
								itemType = ItemShopItemContext.ItemType.TimeWarp;
								break;
							case "Pod":							
								itemType = ItemShopItemContext.ItemType.InstantEvolve;
								break;
						}
					}
					ItemShopItemContext shopItem = new ItemShopItemContext(id, itemType, parentContext.GetGame(), true, this, result.Amount);
					this.Items.Add(shopItem);
				}
			}

			// The multiplier compares Premium gained per unit of cost with a baseline. For
			// example, an offer worth 500 costing -5 gives 100 per unit; against a cheapest
			// package of 100 for -2 (50 per unit), Math.Round(100/50) is 2.
			if (this.IsRLM)
			{
				double stardustPerCost = this.stardustValue / (-1*transaction.Cost.Amount);
				double cheapestStardustPerCost = this.cheapestRLMPackageValue / (-1f*this.cheapestRLMPackage);

				this.ValueMultiplier = Math.Round(stardustPerCost / cheapestStardustPerCost);
			}
			else
			{
				// For a Premium-priced offer the baseline is its own price: 300 worth of content
				// for a price of 100 rounds to 3.
				this.ValueMultiplier = Math.Round(this.stardustValue / this.StardustPrice);
			}
			this.TimeLeft = LocaHelper.AsTimeString(MelnoviaMain.Instance.DataManager.GetRemainingPromoTime(transactionId), true);
		}

		public Collection<ItemShopItemContext> Items
		{
			get { return this.itemsProperty.Value; }
			set { this.itemsProperty.Value = value; }
		}

		public double ValueMultiplier
		{
			get { return this.valueMultiplierProperty.Value; }
			set { this.valueMultiplierProperty.Value = value; }
		}

		public bool IsRLM
		{
			get { return this.isRLMProperty.Value; }
			set { this.isRLMProperty.Value = value; }
		}

		public string RlmPrice
		{
			get { return this.rlmPriceProperty.Value; }
			set { this.rlmPriceProperty.Value = value; }
		}

		public double StardustPrice
		{
			get { return this.stardustPriceProperty.Value; }
			set { this.stardustPriceProperty.Value = value; }
		}

		public string TimeLeft
		{
			get { return this.timeLeftProperty.Value; }
			set { this.timeLeftProperty.Value = value; }
		}
		public double AdditionalStardust
		{
			get { return this.additionalStardustProperty.Value; }
			set { this.additionalStardustProperty.Value = value; }
		}

		public string Title
		{
			get { return this.titleProperty.Value; }
			set { titleProperty.Value = value; }
		}

		public ItemShopItemFeedbackContext Feedback
		{
			get { return this.feedbackProperty.Value; }
			set { this.feedbackProperty.Value = value; }
		}

		public string TransactionId
		{
			get { return this.transactionId; }
		}

		/// <summary>
		/// Refreshes the countdown text on every tick from the promo's remaining time.
		/// </summary>
		public override void Update(float elapsed)
		{
			
			this.TimeLeft = LocaHelper.AsTimeString(MelnoviaMain.Instance.DataManager.GetRemainingPromoTime(transactionId), true);
		}

		public void UpdatePrices()
		{
			if (IsRLM)
			{
				this.RlmPrice = MelnoviaMain.Instance.PlatformManager.GetAsRealMoneyString(transactionId);
			}
		}

		/// <summary>
		/// Real-money offers go through the platform purchase with a callback. Premium-priced
		/// offers are paid for at once from the player's balance or, when it is too small, open the
		/// IAP shop.
		/// </summary>
		public void Buy()
		{
			if (IsRLM)
			{
				MelnoviaMain.Instance.PlatformManager.Purchase(this.transactionId, (bool clientAccepted, bool serverAccepted, string message) =>
					{
						// Loading is switched off whatever the outcome; the confirmation, promo
						// consumption and inventory rebuild happen only when the client or the
						// server accepted.
						this.shopContext.GetGameContext().IsLoading = false;
						if (clientAccepted || serverAccepted)
						{
							shopContext.GetGameContext().FillPurchaseConfirmation(MelnoviaMain.Instance.DataManager.GetTransactionDefinition(this.transactionId), 0);
							shopContext.GetGameContext().TogglePurchaseConfirmation();
							MelnoviaMain.Instance.DataManager.ConsumePromo(this.transactionId, false);
							this.shopContext.RebuildInventory();

							// The first feedback carries the Premium amount. Each item then
							// replaces it with an icon-only value, and the property ends at null.
							this.Feedback = new ItemShopItemFeedbackContext(true, Definitions.GetResourceDefinition("Premium").Icon, this.AdditionalStardust.ToString(), ItemFeedbackTarget.Premium, true, this.AdditionalStardust);
							for (int i = 0; i < this.Items.Count; ++i)
							{
								this.Feedback = new ItemShopItemFeedbackContext(false, Items[i].Icon, string.Empty, ItemFeedbackTarget.ShopInventory, false, 0);
							}
							this.Feedback = null;
						}
					});
			}
			else
			{
				if (MelnoviaMain.Instance.DataManager.GetItemAmount("Premium", 0,0) >= this.StardustPrice)
				{
					MelnoviaMain.Instance.DataManager.ExecuteTransaction(this.transactionId, true, true, 1);
					MelnoviaMain.Instance.DataManager.ConsumePromo(this.transactionId, false);
					this.shopContext.RebuildInventory();

					for (int i = 0; i < this.Items.Count; ++i)
					{
						this.Feedback = new ItemShopItemFeedbackContext(false, Items[i].Icon, string.Empty, ItemFeedbackTarget.ShopInventory, false, 0);
					}
					this.Feedback = null;
				}
				else
				{
					shopContext.GetGameContext().ToggleIapShop("Premium", (int)this.StardustPrice);
				}
			}
		}
	}
}
