/*
 * View model of the purchase panel for one resource type. The constructor and Rebuild run the same
 * steps: set the title key, needed amount, icon and current amount, then fill Iaps. Premium gives
 * six real-money tiers, LootToken1 gives two item tiers, and any other type gives an empty list.
 * Rebuild remembers the previous type so BackToPrior can return to it. Update and UpdatePrices
 * forward to every offer.
 */
using System;
using Melnovia;
using Slash.Unity.DataBind.Core.Data;
using Slash.Unity.DataBind.Core.Utils;
using UnityEngine;

namespace IdleRocket {

	public class IAPBoxContext : UpdatedContext {
		private string currentType;
		private string backType;
		private IdleRocketGameContext parentContext;
		private readonly Property<string> resourceIconProperty = new Property<string>();
		private readonly DoubleProperty currentAmountProperty = new DoubleProperty();
		private readonly DoubleProperty neededAmountProperty = new DoubleProperty();
		private readonly BoolProperty isContextProperty = new BoolProperty();
		public readonly Property<string> textProperty = new Property<string>();
		private readonly Property<string> titleProperty = new Property<string>();
		private readonly Property<Collection<IAPContext>> iapsProperty = new Property<Collection<IAPContext>>();
		private readonly BoolProperty backAvailableProperty = new BoolProperty();

		/// <summary>
		/// Defaults to false and is not set in this class; each premium IAPContext copies it when
		/// its price is updated.
		/// </summary>
		private readonly BoolProperty premiumSaleAvailableProperty = new BoolProperty(false);
		private readonly Property<string> premiumSaleAmountProperty = new Property<string>();
		private readonly Property<string> premiumSaleNameProperty = new Property<string>();
		private readonly Property<string> premiumSaleTimeLeftProperty = new Property<string>();

		public IAPBoxContext(string type, double neededCurrency, IdleRocketGameContext parentContext) {
			this.parentContext = parentContext;
			currentType = type;
			Title = type+"IapShopTitle";
			NeededAmount = neededCurrency;
			// A nonzero needed amount marks the panel as opened for a purchase that needs that
			// much; zero means plain browsing.
			IsContext = !(neededCurrency == 0);
			ResourceIcon = Definitions.GetResourceDefinition(type).Icon;
			CurrentAmount = MelnoviaMain.Instance.DataManager.GetItemAmount(type);
			// Text is assigned only in the context case; otherwise it keeps whatever value it
			// already had.
			if (IsContext) {
				Text = "IapContextText";
			}
			Iaps = new Collection<IAPContext>();
			if (type.Equals("Premium")) {
				fillPremium();
			}
			else if (type.Equals("LootToken1")) {
				fillLootToken1();
			}
		}
		
		public string ResourceIcon
		{
			get { return this.resourceIconProperty.Value; }
			set { this.resourceIconProperty.Value = value; }
		}
		public double CurrentAmount
		{
			get { return this.currentAmountProperty.Value; }
			set { this.currentAmountProperty.Value = value; }
		}	
		public double NeededAmount
		{
			get { return this.neededAmountProperty.Value; }
			set { this.neededAmountProperty.Value = value; }
		}		
		public bool IsContext
		{
			get { return this.isContextProperty.Value; }
			set { this.isContextProperty.Value = value; }
		}
		public string Text
		{
			get { return this.textProperty.Value; }
			set { this.textProperty.Value = value; }
		}
		public string Title
		{
			get { return this.titleProperty.Value; }
			set { this.titleProperty.Value = value; }
		}
		public Collection<IAPContext> Iaps
		{
			get { return this.iapsProperty.Value; }
			set { this.iapsProperty.Value = value; }
		}
		public bool BackAvailable
		{
			get { return this.backAvailableProperty.Value; }
			set { this.backAvailableProperty.Value = value; }
		}

		public bool PremiumSaleAvailable
		{
			get { return premiumSaleAvailableProperty.Value; }
			set { premiumSaleAvailableProperty.Value = value; }
		}

		public string PremiumSaleAmount
		{
			get { return premiumSaleAmountProperty.Value; }
			set { premiumSaleAmountProperty.Value = value; }
		}

		public string PremiumSaleName
		{
			get { return premiumSaleNameProperty.Value; }
			set { premiumSaleNameProperty.Value = value; }
		}

		public string PremiumSaleTimeLeft
		{
			get { return premiumSaleTimeLeftProperty.Value; }
			set { premiumSaleTimeLeftProperty.Value = value; }
		}

		public void UpdatePrices()
        {
			foreach (var iap in Iaps)
			{
				iap.UpdatePrice();
			}
        }

		public IdleRocketGameContext GetGameContext()
        {
			return parentContext;
        }

		private void fillLootToken1() {
			// Item offers take their titles from the transaction's result type.
			Iaps.Add(new IAPContext("LootToken1Tier1", this, true));
			Iaps.Add(new IAPContext("LootToken1Tier2", this, true));
		}
		private void fillPremium()
        {
			Iaps.Add(new IAPContext("PremiumTier1", this, false));
			Iaps.Add(new IAPContext("PremiumTier2", this, false));
			// The optional arguments are deal then popular: Tier3 is marked popular and Tier6 best
			// deal. Premium offers pass isItem false, so their titles come from the tier id.
			Iaps.Add(new IAPContext("PremiumTier3", this, false, false, true));
			Iaps.Add(new IAPContext("PremiumTier4", this, false));
			Iaps.Add(new IAPContext("PremiumTier5", this, false));
			Iaps.Add(new IAPContext("PremiumTier6", this, false, true));
		}

		public void Rebuild(string type, double neededCurrency)
        {
			// backType takes the old currentType before it is replaced; rebuilding with the same
			// type sets BackAvailable false.
			backType = currentType;
			currentType = type;
			BackAvailable = (backType != currentType);
			NeededAmount = neededCurrency;
			Title = type+"IapShopTitle";
			IsContext = !(neededCurrency == 0);
			ResourceIcon = Definitions.GetResourceDefinition(type).Icon;
			CurrentAmount = MelnoviaMain.Instance.DataManager.GetItemAmount(type);
			if (IsContext) {
				Text = "IapContextText";
			}
			Debug.Log(Text);
			// Existing offers are cleared before refilling, so repeated rebuilds do not stack
			// tiers.
			Iaps.Clear();
			if (type.Equals("Premium")) {
				fillPremium();
			}
			else if (type.Equals("LootToken1")) {
				fillLootToken1();
			}
			
		}
		
		public void BackToPrior()
        {
			// Rebuild swaps the two types, so calling this twice in a row returns to the starting
			// panel; the needed amount resets to zero.
			Rebuild(backType, 0);
        }

		public override void Update(float elapsed) {
			foreach (var iap in Iaps) {
				iap.Update(elapsed);
			}
		}
	}
}
