/*
 * Shows and sells the next step of the player's "PremiumMultiplier" level, which is capped at
 * MAX_MULTIPLIER. refreshInformation reads the current level, picks the matching upgrade
 * transaction and fills FromMultiplier, ToMultiplier and Price. Buy runs that transaction or sends
 * the player to the IAP shop for the shortfall, and then refreshes so the page moves on to the
 * next tier. The countdown comes from the current income promo, not from the upgrade transaction.
 */
using Slash.Unity.DataBind.Core.Data;
using UnityEngine;

namespace IdleRocket
{
	public class PremiumMultiplierOfferContext : ItemShopOneColumnPageContext
	{
		private readonly Property<double> fromMultiplierProperty = new Property<double>();
		private readonly Property<double> toMultiplierProperty = new Property<double>();
		private readonly Property<string> timeLeftProperty = new Property<string>();
		private readonly Property<double> priceProperty = new Property<double>();


		/// <summary>
		/// Set only by refreshInformation, so Buy relies on the constructor having called it.
		/// </summary>
		private string transactionId;
		private const int MAX_MULTIPLIER = 10;


		public PremiumMultiplierOfferContext(string type, IdleRocketGame game, ItemShopContext parentContext)
			: base(type, game, parentContext)
		{
			this.refreshInformation();
		}

		public double FromMultiplier
		{
			get { return this.fromMultiplierProperty.Value; }
			set { this.fromMultiplierProperty.Value = value; }
		}

		public double ToMultiplier
		{
			get { return this.toMultiplierProperty.Value; }
			set { this.toMultiplierProperty.Value = value; }
		}

		public string TimeLeft
		{
			get { return this.timeLeftProperty.Value; }
			set { this.timeLeftProperty.Value = value; }
		}

		public double Price
		{
			get { return this.priceProperty.Value; }
			set { this.priceProperty.Value = value; }
		}

		public string TransactionId
		{
			get { return this.transactionId; }
		}

		public override void Update(float elapsed)
		{
			this.TimeLeft = Melnovia.LocaHelper.AsTimeString(Melnovia.MelnoviaMain.Instance.DataManager.GetRemainingPromoTime(Melnovia.MelnoviaMain.Instance.DataManager.GetCurrentPromo("IsIncomePromo")), true);
		}

		public void Buy()
		{
			// Once the level reaches the cap there is no next tier to sell.
			if (this.FromMultiplier >= MAX_MULTIPLIER)
			{
				return;
			}
			if (Melnovia.MelnoviaMain.Instance.DataManager.GetItemAmount("Premium", 0, 0) >= Melnovia.MelnoviaMain.Instance.DataManager.GetTransactionDefinition(this.transactionId).Cost.Amount)
			{
				Melnovia.MelnoviaMain.Instance.DataManager.ExecuteTransaction(this.transactionId, true, true, 1);
				// Reloads the page so it shows the next tier's id and price.
				this.refreshInformation();
			}
			else
			{
				// Opens the IAP shop with only the missing amount: with a cost of 40 and a balance
				// of 25, the shop is asked for 15.
				int amount = Melnovia.MelnoviaMain.Instance.DataManager.GetTransactionDefinition(this.transactionId).Cost.Amount - Melnovia.MelnoviaMain.Instance.DataManager.GetItemAmount("Premium", 0, 0);
				shopContext.DisplayIapShop("Premium", amount);
			}
		}

		private void refreshInformation()
		{
			this.FromMultiplier = Melnovia.MelnoviaMain.Instance.DataManager.GetItemAmount("PremiumMultiplier", 0,0);
			if (this.FromMultiplier < MAX_MULTIPLIER)
			{
				this.ToMultiplier = this.FromMultiplier + 1;
				// The id is the prefix plus the current level, so level 3 gives
				// "MultiplierIncrease03".
				Melnovia.TransactionDefinition transDef = Melnovia.MelnoviaMain.Instance.DataManager.GetTransactionDefinition("MultiplierIncrease0" + FromMultiplier);
				this.transactionId = "MultiplierIncrease0" + FromMultiplier;
				this.Price = transDef.Cost.Amount;
			}
			else
			{
				// At the cap ToMultiplier is 0 and transactionId keeps its previous value; Buy
				// does nothing at the cap.
				this.ToMultiplier = 0;
			}
		}
	}
}
