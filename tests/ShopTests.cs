/*
 * Tests the item shop, the inventory, the rotating promo offers and the premium pack purchases
 * through Session's command lines, counting premium and items with Session.Item from a new game's
 * 50 premium. Promos are unlocked by setting the tutorial flag straight on the game context. The
 * flag is set again after every Session.Away, because Away returns a restarted session.
 * Billing.Store.AcceptPurchases is a static switch that is turned on only around a paid purchase
 * and reset in finally. Session disables test parallelization, so no two tests share that switch
 * at once.
 */
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Item shop, inventory, offers and premium purchases, driven through the player's commands.
	/// A new game holds 50 premium and one pod (LootToken1).
	/// </summary>
	public class ShopTests
	{
		/// <summary>Promos unlock with the tutorial's PromoUnlockTransaction (a far destination); the tests skip the flights.</summary>
		static void UnlockPromos(Session s)
		{
			// The tick lets the shop and HUD see the unlocked flag.
			s.Game.TutorialContext.PromosUnlocked = true;
			s.Run("tick 0.1");
		}

		// ---- Item shop ----

		[Fact]
		public void ShopItemsAreConfirmedThenBoughtOrBoughtAndUsedWithPremium()
		{
			var s = Session.Running();
			s.Run("call ToggleItemShop");
			Assert.Equal("True", s.Get("ItemShop.ShopDisplayed"));

			// a time warp pays its hour of income at once
			double rate = s.Number("Model.TotalMoneyPerSecond");
			double money = s.Number("Money");
			s.Run("call ItemShop.TimeWarpPage.Items.0.OnClick");
			Assert.Equal("True", s.Get("ItemShop.ConfirmationDisplayed"));
			Assert.Equal("1h Time Warp", s.Get("ItemShop.Confirmation.Title"));
			// BuyAndUse takes premium from 50 to 35, so the 1h warp costs 15, and the warp is used
			// at once, leaving no TimeWarp1h item.
			s.Run("call ItemShop.Confirmation.OnClickBuyAndUse", "tick 0.1");
			Assert.Equal("False", s.Get("ItemShop.ConfirmationDisplayed"));
			Assert.Equal(35, s.Item("Premium"));
			// The gain must be within 1% of an hour at the measured rate, plus one unit of slack.
			Assert.InRange(s.Number("Money") - money, rate * 3600 * 0.99, rate * 3600 * 1.01 + 1);
			Assert.Equal(0, s.Item("TimeWarp1h"));

			// a boost is bought into the inventory
			s.Run("call ItemShop.BoostsPage.Items.0.OnClick", "call ItemShop.Confirmation.OnClickBuy");
			Assert.Equal(25, s.Item("Premium"));
			Assert.Equal(1, s.Item("MoneyBoost01"));
			Assert.Equal("MoneyBoost01", s.Get("ItemShop.BoostsInventory.Items.0.TransactionId"));

			// a resource pack is looked at and the confirmation closed
			s.Run("call ItemShop.ResourcePackPage.Items.0.OnClick", "call ItemShop.Confirmation.HideConfirmation");
			Assert.Equal("False", s.Get("ItemShop.ConfirmationDisplayed"));
			Assert.Equal(25, s.Item("Premium"));

			// too little premium for the five instant evolves: the premium shop opens instead
			s.Run("call ItemShop.InstantEvolvePage.Items.1.OnClick", "call ItemShop.Confirmation.OnClickBuy");
			Assert.Equal(25, s.Item("Premium"));
			Assert.Equal(0, s.Item("InstantEvolve"));
			Assert.Equal("True", s.Get("IapBoxDisplayed"));
			Assert.Equal("80", s.Get("IapBox.NeededAmount"));
		}

		[Fact]
		public void ABoostDoublesIncomeWhileItRunsAndStopsWhenItsTimeIsUp()
		{
			var s = Session.Running();
			// Selecting the structure and ticking a second starts an income, so there is something
			// to double.
			s.Run("call SelectedStructureContext.OnClicked", "tick 1");
			double income = s.Number("MoneyIncome");
			Assert.True(income > 0);

			s.Run("call ToggleItemShop", "call ItemShop.BoostsPage.Items.0.OnClick", "call ItemShop.Confirmation.OnClickBuyAndUse",
				"call ToggleItemShop", "tick 0.1");
			Assert.Equal(1800, s.Item("MoneyBoostEffect"));
			Assert.Equal("2", s.Get("MoneyIncomeBoostMultiplier"));
			// The doubled income is compared to six decimal places.
			Assert.Equal(income * 2, s.Number("MoneyIncome"), 6);
			// The time string is refreshed every half second: the 1800 s read in seconds.
			s.Run("tick 0.5");
			Assert.Matches(@"^(30min|29min\d+s)$", s.Get("MoneyBoostRemaining"));

			// 1801 s passes the boost's 1800 s, so the effect is 0 and the multiplier is back at
			// 1.
			s = s.Away(1801);
			Assert.Equal(0, s.Item("MoneyBoostEffect"));
			Assert.Equal("1", s.Get("MoneyIncomeBoostMultiplier"));
		}

		[Fact]
		public void TimeWarpAndBoostTitlesReadTheirDurationsInSeconds()
		{
			var s = Session.Running();
			// Titles are formatted from seconds, so 3600 prints as "1h" and 1800 as "30min".
			Assert.Equal("1h", s.Get("ItemShop.TimeWarpPage.Items.0.Title"));
			Assert.Equal("4h", s.Get("ItemShop.TimeWarpPage.Items.1.Title"));
			Assert.Equal("30min", s.Get("ItemShop.BoostsPage.Items.0.Result"));
		}

		[Fact]
		public void UsingNothingOwnedDoesNothingAndKeepsTheConfirmationOpen()
		{
			var s = Session.Running();
			// Using a boost that is not owned leaves the confirmation open, starts no effect and
			// keeps all 50 premium.
			s.Run("call ToggleItemShop", "call ItemShop.BoostsPage.Items.0.OnClick", "call ItemShop.Confirmation.OnClickUse");
			Assert.Equal("True", s.Get("ItemShop.ConfirmationDisplayed"));
			Assert.Equal(0, s.Item("MoneyBoostEffect"));
			Assert.Equal(50, s.Item("Premium"));
		}

		// ---- Inventory ----

		[Fact]
		public void OwnedItemsAreListedInTheInventoryAndUsedFromIt()
		{
			var s = Session.Running();
			s.Run("call ToggleItemShop", "call ItemShop.BoostsPage.Items.0.OnClick", "call ItemShop.Confirmation.OnClickBuy");
			// One boost (10) and two resource packs bring premium from 50 to 30, so each pack
			// costs 5.
			for (int i = 0; i < 2; i++) s.Run("call ItemShop.ResourcePackPage.Items.0.OnClick", "call ItemShop.Confirmation.OnClickBuy");
			Assert.Equal(30, s.Item("Premium"));

			// the inventory button closes the open shop; pressed again it opens the inventory
			s.Run("call ToggleInventory");
			Assert.Equal("False", s.Get("ItemShopDisplayed"));
			s.Run("call ToggleInventory", "tick 0.1");
			Assert.Equal("True", s.Get("ItemShop.InventoryDisplayed"));
			Assert.Equal("False", s.Get("ItemShop.ShopDisplayed"));
			Assert.Equal("1", s.Get("ItemShop.BoostsInventory.Items.Count"));
			Assert.Equal("2", s.Get("ItemShop.ResourcePackInventory.Items.0.Amount"));

			// Opened from the inventory, the confirmation is not a buy confirmation, so OnClickUse
			// only spends the owned item.
			s.Run("call ItemShop.BoostsInventory.Items.0.OnClick");
			Assert.Equal("False", s.Get("ItemShop.Confirmation.BuyConfirmation"));
			s.Run("call ItemShop.Confirmation.OnClickUse", "tick 0.1");
			Assert.Equal("False", s.Get("ItemShop.ConfirmationDisplayed"));
			Assert.Equal(0, s.Item("MoneyBoost01"));
			Assert.Equal(1800, s.Item("MoneyBoostEffect"));
			Assert.Equal("0", s.Get("ItemShop.BoostsInventory.Items.Count"));

			// each money pack pays 600 s of the best money rate (at least 100 a second)
			double money = s.Number("Money");
			s.Run("call ItemShop.ResourcePackInventory.Items.0.OnClick", "call ItemShop.Confirmation.OnClickUse", "tick 0.1");
			Assert.Equal(money + 60000, s.Number("Money"), 6);
			// Each use lowers the pack's Amount, and at 0 the entry leaves the list. Premium stays
			// at 30 because using items costs nothing.
			Assert.Equal("1", s.Get("ItemShop.ResourcePackInventory.Items.0.Amount"));
			s.Run("call ItemShop.ResourcePackInventory.Items.0.OnClick", "call ItemShop.Confirmation.OnClickUse", "tick 0.1");
			Assert.Equal(money + 120000, s.Number("Money"), 6);
			Assert.Equal("0", s.Get("ItemShop.ResourcePackInventory.Items.Count"));
			Assert.Equal(30, s.Item("Premium"));
		}

		// ---- Offers ----

		[Fact]
		public void OffersRunOnceUnlockedTheBundleOfferGoesToBillingTheStardustOfferPaysPremium()
		{
			var s = Session.Running();
			// Before promos unlock there is no offer, so the path prints "null".
			Assert.Equal("null", s.Get("ItemShop.IapSpecialOffer"));
			UnlockPromos(s);
			Assert.Equal("True", s.Get("SpecialOfferAvailable"));
			Assert.Equal("PromoBundleRLM", s.Get("ItemShop.IapSpecialOffer.TransactionId"));
			Assert.Equal("$9.99", s.Get("ItemShop.IapSpecialOffer.RlmPrice"));
			s.Run("call OnPromoClicked");
			Assert.Equal("True", s.Get("ItemShopDisplayed"));

			// billing answers unpaid: nothing is granted and the offer stays
			s.Run("call ItemShop.IapSpecialOffer.Buy", "tick 0.1");
			Assert.Equal(50, s.Item("Premium"));
			Assert.Equal(0, s.Item("RLM"));
			Assert.Equal("False", s.Get("PurchaseConfirmationDisplayed"));
			Assert.Equal("True", s.Get("ItemShop.IapOfferAvailable"));

			// after the bundle offer's half hour the starter bundle runs for premium
			s = s.Away(1800);
			UnlockPromos(s);
			Assert.Equal("StarterBundle", s.Get("ItemShop.StardustSpecialOffer.TransactionId"));
			Assert.Equal("40", s.Get("ItemShop.StardustSpecialOffer.StardustPrice"));
			s.Run("call ItemShop.StardustSpecialOffer.Buy");
			// The bundle costs 40 and itself grants 10 premium back, leaving 50 - 40 + 10 = 20.
			Assert.Equal(50 - 40 + 10, s.Item("Premium"));
			Assert.Equal(2, s.Item("InstantEvolve"));
			Assert.Equal(1, s.Item("MoneyBoost01"));
			Assert.Equal(1, s.Item("TimeWarp1h"));
			s.Run("call ToggleItemShop", "tick 0.1");
			Assert.Equal("False", s.Get("ItemShop.StardustOfferAvailable"));
		}

		[Fact]
		public void TheStardustOfferWithTooLittlePremiumOpensThePremiumShopForItsPrice()
		{
			var s = Session.Running();
			UnlockPromos(s);
			s = s.Away(1800);
			UnlockPromos(s);
			// One pod costs 30, leaving 20 premium, which is below the bundle's 40.
			s.Run("call ItemShop.AllPodsBuy.0.Buy1", "call ItemShop.Confirmation.OnClickBuy");
			Assert.Equal(20, s.Item("Premium"));
			s.Run("call ItemShop.StardustSpecialOffer.Buy");
			Assert.Equal(20, s.Item("Premium"));
			Assert.Equal(0, s.Item("TimeWarp1h"));
			// Here NeededAmount is the full price of 40, and the offer stays available after the
			// refusal.
			Assert.Equal("True", s.Get("IapBoxDisplayed"));
			Assert.Equal("40", s.Get("IapBox.NeededAmount"));
			Assert.Equal("True", s.Get("ItemShop.StardustOfferAvailable"));
		}

		[Fact]
		public void APaidBundleOfferIsGrantedConfirmedAndConsumed()
		{
			var s = Session.Running();
			UnlockPromos(s);
			// Reset in finally, so a failed call cannot leave purchases accepted for later tests.
			Billing.Store.AcceptPurchases = true;
			try
			{
				s.Run("call ItemShop.IapSpecialOffer.Buy");
			}
			finally
			{
				Billing.Store.AcceptPurchases = false;
			}
			// The paid bundle adds 500 premium to the 50, 3 instant evolves and an RLM item amount
			// of 999.
			Assert.Equal(550, s.Item("Premium"));
			Assert.Equal(3, s.Item("InstantEvolve"));
			Assert.Equal(999, s.Item("RLM"));
			Assert.Equal("True", s.Get("PurchaseConfirmationDisplayed"));
			// A remaining promo time of 0 marks the bundle as consumed.
			Assert.Equal(0, s.Main.DataManager.GetRemainingPromoTime("PromoBundleRLM"));
			s.Run("call PurchaseConfirmation.ToggleDisplay");
			Assert.Equal("False", s.Get("PurchaseConfirmationDisplayed"));

			// the consumed bundle makes way for the next offer
			s.Run("call ToggleItemShop", "tick 0.1");
			Assert.Equal("False", s.Get("ItemShop.IapOfferAvailable"));
			Assert.Equal("StarterBundle", s.Get("ItemShop.CurrentPromo"));
		}

		[Fact]
		public void TheIncomePromoOffersMultiplierStepsForPremium()
		{
			var s = Session.Running();
			UnlockPromos(s);
			// Two hours away moves the rotation on to IncomePromo.
			s = s.Away(7200);
			UnlockPromos(s);
			Assert.Equal("IncomePromo", s.Get("ItemShop.CurrentPromo"));
			Assert.Equal("True", s.Get("ItemShop.MultiplierAvailable"));
			Assert.Equal("True", s.Get("IncomePromoActive"));
			Assert.Equal("2", s.Get("PremiumMultiplier"));
			Assert.Equal("20", s.Get("ItemShop.MultiplierOffer.Price"));

			// The first step costs 20 (50 to 30) and sets the multiplier item to 2. The next step,
			// to 3, costs 40.
			s.Run("call ItemShop.MultiplierOffer.Buy", "tick 0.1");
			Assert.Equal(30, s.Item("Premium"));
			Assert.Equal(2, s.Item("PremiumMultiplier"));
			Assert.Equal("3", s.Get("ItemShop.MultiplierOffer.ToMultiplier"));
			Assert.Equal("40", s.Get("ItemShop.MultiplierOffer.Price"));

			// 30 of 40: the premium shop opens asking for the 10 missing
			s.Run("call ItemShop.MultiplierOffer.Buy");
			Assert.Equal(30, s.Item("Premium"));
			Assert.Equal("True", s.Get("IapBoxDisplayed"));
			Assert.Equal("10", s.Get("IapBox.NeededAmount"));
		}

		// ---- Premium purchases ----

		[Fact]
		public void PremiumPacksAskBillingWhichRefusesAndItemPacksPayPremium()
		{
			var s = Session.Running();
			s.Run("call ToggleIapShop");
			Assert.Equal("True", s.Get("IapBoxDisplayed"));
			Assert.Equal("6", s.Get("IapBox.Iaps.Count"));
			Assert.Equal("$1.99", s.Get("IapBox.Iaps.0.RlmPriceText"));

			// the stand-in billing answers unpaid: nothing is granted, no confirmation shows
			s.Run("call IapBox.Iaps.0.OnClick", "call IapBox.Iaps.2.OnClick", "tick 0.1");
			Assert.Equal("False", s.Get("IsLoading"));
			Assert.Equal(50, s.Item("Premium"));
			Assert.Equal(0, s.Item("RLM"));
			Assert.Equal("False", s.Get("PurchaseConfirmationDisplayed"));

			// the pod packs are paid in premium
			s.Run("call ToggleIapShop", "call ToggleIapShop LootToken1", "call IapBox.Iaps.0.OnClick");
			// The single-pod pack costs 30 premium and adds a second pod, and it shows a
			// confirmation.
			Assert.Equal(20, s.Item("Premium"));
			Assert.Equal(2, s.Item("LootToken1"));
			Assert.Equal("True", s.Get("PurchaseConfirmationDisplayed"));
			s.Run("call PurchaseConfirmation.ToggleDisplay");
			Assert.Equal("False", s.Get("PurchaseConfirmationDisplayed"));

			// twelve pods cost 300: the box turns to the premium packs, and back
			s.Run("call IapBox.Iaps.1.OnClick");
			Assert.Equal(2, s.Item("LootToken1"));
			Assert.Equal("PremiumIapShopTitle", s.Get("IapBox.Title"));
			Assert.Equal("300", s.Get("IapBox.NeededAmount"));
			Assert.Equal("True", s.Get("IapBox.BackAvailable"));
			// BackToPrior restores the pod box with its two packs.
			s.Run("call IapBox.BackToPrior");
			Assert.Equal("LootToken1IapShopTitle", s.Get("IapBox.Title"));
			Assert.Equal("2", s.Get("IapBox.Iaps.Count"));

			// With purchases refused, restoring purchases grants nothing.
			s.Run("call Options.RestorePurchases", "tick 0.1");
			Assert.Equal(20, s.Item("Premium"));
		}

		[Fact]
		public void APaidPremiumPackIsGrantedAndConfirmed()
		{
			var s = Session.Running();
			s.Run("call ToggleIapShop");
			// Reset in finally so later tests see refused purchases again.
			Billing.Store.AcceptPurchases = true;
			try
			{
				s.Run("call IapBox.Iaps.1.OnClick");
			}
			finally
			{
				Billing.Store.AcceptPurchases = false;
			}
			// Pack 1 adds 300 premium to the 50, and the confirmation text ends with that amount.
			Assert.Equal(350, s.Item("Premium"));
			Assert.Equal(499, s.Item("RLM"));
			Assert.Equal("False", s.Get("IsLoading"));
			Assert.Equal("True", s.Get("PurchaseConfirmationDisplayed"));
			Assert.EndsWith(">300", s.Get("PurchaseConfirmation.Purchase"));
		}
	}
}
