/*
 * Plays the framework's demo factory game in sessions started with "demo", covering upgrades,
 * premium items, progress levels, boosts, time warp, saves, popups and purchases. Each test starts
 * its own session and ticks before reading money and premium, so queued work has run. Purchases go
 * through Billing.Store, whose static AcceptPurchases flag one test turns on and resets
 * afterwards, so the other tests see paid tiers grant nothing. The second group checks the rules
 * the first group's jobs rest on.
 */
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The framework's demo start (Melnovia.Demo.MelnoviaDemo): a small factory game; paths start at
	/// MelnoviaDemoContext.
	/// </summary>
	public class DemoTests
	{
		// === the jobs, as the player plays them

		[Fact]
		public void FactoryUpgradesCostMoneyRaiseIncomeAndAreBlockedWithoutMoney()
		{
			var s = Session.Running("demo");
			double money = s.Number("CurrentMoney");
			// Two upgrades charge 10 and then 11, so money falls by 21; at level 2 the factory
			// earns 2 a cycle.
			s.Run("call Factories.0.OnUpgrade", "call Factories.0.OnUpgrade", "tick 0.1");
			Assert.Equal(money - 10 - 11, s.Number("CurrentMoney"), 0);
			Assert.Equal("2", s.Get("Factories.0.UpgradeLevel"));
			Assert.Equal("2", s.Get("Factories.0.FactoryRevenue"));
			Assert.Equal("11", s.Get("Factories.0.UpgradePrice"));
			money = s.Number("CurrentMoney");
			// Three seconds at 2 a cycle earn up to 6; the range allows for a cycle not yet
			// complete.
			s.Run("tick 3");
			Assert.InRange(s.Number("CurrentMoney") - money, 4, 6);
			// 200 for the second factory is more than the money: its button is off
			Assert.Equal("False", s.Get("Factories.1.CanUpgrade"));
			Assert.Equal("True", s.Get("Factories.0.CanUpgrade"));
		}

		[Fact]
		public void PremiumItemsAreBoughtAndUsedAndRefusedWithoutPremium()
		{
			var s = Session.Running("demo");
			// One item 0 at 5 and three of item 2 at 3 each leave 50 - 5 - 9 = 36 premium.
			s.Run("call PremiumItems.0.OnBuyItem", "call PremiumItems.2.OnBuyItemX3", "tick 0.1");
			Assert.Equal(50 - 5 - 3 * 3, s.Number("PremiumCurrency"));
			Assert.Equal("1", s.Get("PremiumItems.0.ItemCount"));
			Assert.Equal("3", s.Get("PremiumItems.2.ItemCount"));

			// Using the owned items spends no premium; item 0 leaves 5 minutes of boost.
			s.Run("call PremiumItems.0.OnUseItem", "call PremiumItems.2.OnUseItemX3", "tick 0.1");
			Assert.Equal("0", s.Get("PremiumItems.0.ItemCount"));
			Assert.Equal("0", s.Get("PremiumItems.2.ItemCount"));
			Assert.Equal("5min", s.Get("BoostRemaining"));
			Assert.Equal(36, s.Number("PremiumCurrency"));

			// three MoneyBoostXL cost 36 premium: exactly enough once, then refused
			s.Run("call PremiumItems.1.OnBuyItemX3", "call PremiumItems.1.OnBuyItemX3", "tick 0.1");
			Assert.Equal("3", s.Get("PremiumItems.1.ItemCount"));
			Assert.Equal(0, s.Number("PremiumCurrency"));
			Assert.Equal("False", s.Get("PremiumItems.3.EnoughPremium"));
		}

		[Fact]
		public void ProgressLevelGrantsEachRewardLevelOnceThenNothing()
		{
			var s = Session.Running("demo");
			Assert.Equal("1", s.Get("NextLevelUnlock"));
			// Each progress level pays its reward once: 5, 10, 15, 20 and 25 premium. After that
			// NextLevelUnlock is -1 and further calls leave the total at 125.
			s.Run("call OnProgressLevel", "tick 0.1");
			Assert.Equal("2", s.Get("NextLevelUnlock"));
			Assert.Equal(55, s.Number("PremiumCurrency"));
			s.Run("call OnProgressLevel", "call OnProgressLevel", "call OnProgressLevel", "call OnProgressLevel", "tick 0.1");
			Assert.Equal("-1", s.Get("NextLevelUnlock"));
			Assert.Equal(50 + 5 + 10 + 15 + 20 + 25, s.Number("PremiumCurrency"));
			s.Run("call OnProgressLevel", "tick 0.1");
			Assert.Equal(125, s.Number("PremiumCurrency"));
		}

		[Fact]
		public void VideoBoostUsesAFreeBoostWhoseTimeCountsDownAndFreeBoostsComeBackOneAnHour()
		{
			var s = Session.Running("demo");
			s.Run("call Factories.0.OnUpgrade", "call Factories.0.OnUpgrade", "tick 0.1");
			Assert.Equal("2", s.Get("FreeBoosts"));
			// A video boost uses one of the two free boosts, counts one ad viewed and adds 30
			// minutes.
			s.Run("call OnVideoBoost", "tick 0.1");
			Assert.Equal("1", s.Get("FreeBoosts"));
			Assert.Equal("30min", s.Get("BoostRemaining"));
			Assert.Equal(1, s.Item("AdsViewed"));
			// the boost's time counts down; income stays 2 per cycle, as the factory levels give
			double money = s.Number("CurrentMoney");
			// A minute later 29 minutes remain and money has grown by about 2 × 60, the range
			// allowing one cycle either way.
			s.Run("tick 60");
			Assert.Equal("29min", s.Get("BoostRemaining"));
			Assert.InRange(s.Number("CurrentMoney") - money, 2 * 59, 2 * 61);
			// The second boost uses the last free one; the third finds none, so no ad is counted
			// and a countdown to the next free boost shows.
			s.Run("call OnVideoBoost", "tick 0.1", "call OnVideoBoost", "tick 0.1");
			// no free boost left: no video, nothing paid
			Assert.Equal("0", s.Get("FreeBoosts"));
			Assert.Equal(2, s.Item("AdsViewed"));
			Assert.StartsWith("Next in ", s.Get("NextFreeBoost"));
			// An hour restores one free boost and runs out all boost time, which then shows 0s.
			s.Run("tick 3600");
			Assert.Equal("1", s.Get("FreeBoosts"));
			Assert.Equal("0s", s.Get("BoostRemaining"));
		}

		[Fact]
		public void TimeWarpPaysAnHourOfIncomeAtOnce()
		{
			var s = Session.Running("demo");
			s.Run("call Factories.0.OnUpgrade", "call Factories.0.OnUpgrade", "tick 0.1");
			double money = s.Number("CurrentMoney");
			// Time warp credits an hour's cycles at once: 3600 × 2 = 7200, plus up to 2 from the
			// ticks.
			s.Run("call OnTimeWarp", "tick 0.1");
			// 3600 cycles at the factory levels: 2 a cycle
			Assert.InRange(s.Number("CurrentMoney") - money, 3600 * 2, 3600 * 2 + 2);
		}

		[Fact]
		public void SaveIsLoadedByTheNextStartAndResetStartsOver()
		{
			var s = Session.Running("demo");
			// The tick lets the save finish, so the popup stays open but no longer reports a save
			// in progress.
			s.Run("call Factories.0.OnUpgrade", "call OnSavePopup", "call OnSave", "tick 0.1");
			Assert.Equal("True", s.Get("ShowSavePopup"));
			Assert.Equal("False", s.Get("SaveInProgress"));
			// a start on the same folder without quitting: only the save just made is there
			var s2 = Session.Running("demo", s.DataDir);
			// s2 starts on s.DataDir, so the level 1 just saved is loaded.
			Assert.Equal("1", s2.Get("Factories.0.UpgradeLevel"));
			// Reset restores 100 money, level 0 and price 10; a restart afterwards still shows
			// level 0, so reset also replaces the save.
			s2.Run("call OnReset", "tick 1");
			Assert.Equal(100, s2.Number("CurrentMoney"), 0);
			Assert.Equal("0", s2.Get("Factories.0.UpgradeLevel"));
			Assert.Equal("10", s2.Get("Factories.0.UpgradePrice"));
			var s3 = s2.Restart();
			Assert.Equal("0", s3.Get("Factories.0.UpgradeLevel"));
		}

		[Fact]
		public void PrivacyPolicyAndSavePopupOpenWithTheBlockerAndCloseTogether()
		{
			var s = Session.Running("demo");
			Assert.StartsWith("Privacy Policy", s.Get("PrivacyPolicy"));
			// The privacy policy popup raises the UI blocker; OnClosePopups hides it, the save
			// popup and the blocker together.
			s.Run("call OnPrivacyPolicy");
			Assert.Equal("True", s.Get("ShowPrivacyPolicy"));
			Assert.Equal("True", s.Get("ShowUIBlocker"));
			s.Run("call OnSavePopup", "call OnClosePopups");
			Assert.Equal("False", s.Get("ShowPrivacyPolicy"));
			Assert.Equal("False", s.Get("ShowSavePopup"));
			Assert.Equal("False", s.Get("ShowUIBlocker"));
		}

		[Fact]
		public void PremiumPurchasesAreRefusedUnpaidAndGrantNothing()
		{
			var s = Session.Running("demo");
			// Without accepted purchases, neither tier changes the 50 starting premium.
			Assert.Equal("$1.99", s.Get("Tier1Price"));
			Assert.Equal("$9.99", s.Get("Tier2Price"));
			s.Run("call OnIAPTier1", "call OnIAPTier2", "tick 0.1");
			Assert.Equal(50, s.Number("PremiumCurrency"));
		}

		// === the rules the jobs rest on

		[Fact]
		public void APaidPurchaseGrantsItsPremium()
		{
			var s = Session.Running("demo");
			// AcceptPurchases is static, so finally sets it back to false even when Run throws,
			// keeping other tests unpaid.
			Billing.Store.AcceptPurchases = true;
			try
			{
				s.Run("call OnIAPTier2", "tick 0.1");
			}
			finally
			{
				Billing.Store.AcceptPurchases = false;
			}
			// Tier 2 grants 650 premium on top of the 50 at start.
			Assert.Equal(50 + 650, s.Number("PremiumCurrency"));
		}

		[Fact]
		public void RandomLootRollsOnUseIsRefusedWithoutItAndNotInThrees()
		{
			var s = Session.Running("demo");
			// With none owned, using random loot with the false argument buys nothing and spends
			// nothing.
			s.Run("call PremiumItems.4.OnUseRandomItem false", "tick 0.1");
			Assert.Equal(50, s.Number("PremiumCurrency"));

			// Buying one costs 10; random loot refuses use in threes, leaving count 1 and premium
			// 40.
			s.Run("call PremiumItems.4.OnBuyItem", "call PremiumItems.4.OnUseItemX3", "tick 0.1");
			Assert.Equal("1", s.Get("PremiumItems.4.ItemCount"));
			Assert.Equal(40, s.Number("PremiumCurrency"));

			// Using the owned one rolls a reward: premium stays 40, or rises to 55 when the roll
			// is 15 premium.
			s.Run("call PremiumItems.4.OnUseItem", "tick 0.1");
			Assert.Equal("0", s.Get("PremiumItems.4.ItemCount"));
			// rolled one of: a 5 min boost, a conversion, 15 premium
			Assert.Contains(s.Number("PremiumCurrency"), new double[] { 40, 55 });

			// none owned: bought and used at once for its premium price
			double premium = s.Number("PremiumCurrency");
			// With none owned, use buys one at 10 and rolls, netting -10 or +5.
			s.Run("call PremiumItems.4.OnUseItem", "tick 0.1");
			Assert.Equal("0", s.Get("PremiumItems.4.ItemCount"));
			Assert.Contains(s.Number("PremiumCurrency") - premium, new double[] { -10, 5 });
		}

		[Fact]
		public void BoughtRandomLootIsNotDoubledByTheNextStart()
		{
			var s = Session.Running("demo");
			// Restarting after a purchase must not grant it again: count 1 and premium 40 remain.
			s.Run("call PremiumItems.4.OnBuyItem", "tick 0.1");
			Assert.Equal("1", s.Get("PremiumItems.4.ItemCount"));
			var s2 = s.Restart();
			Assert.Equal("1", s2.Get("PremiumItems.4.ItemCount"));
			Assert.Equal(40, s2.Number("PremiumCurrency"));
		}

		[Fact]
		public void UsingThreeWithFewerOwnedBuysAllThreeWithPremium()
		{
			var s = Session.Running("demo");
			s.Run("call PremiumItems.0.OnBuyItem", "call PremiumItems.0.OnBuyItem", "tick 0.1");
			// With two owned, use-three buys all three with premium, 15 at 5 each, and keeps the
			// owned two; three boosts give 15 minutes.
			s.Run("call PremiumItems.0.OnUseItemX3", "tick 0.1");
			Assert.Equal("2", s.Get("PremiumItems.0.ItemCount"));
			Assert.Equal(50 - 10 - 15, s.Number("PremiumCurrency"));
			Assert.Equal("15min", s.Get("BoostRemaining"));
		}

		[Fact]
		public void MoneyConversionPaysTheCycleIncomeTimesItsAmountOnce()
		{
			var s = Session.Running("demo");
			// After one upgrade, 1.5 seconds let a cycle finish; the conversion then pays about 60
			// at once.
			s.Run("call Factories.0.OnUpgrade", "tick 1.5");
			double money = s.Number("CurrentMoney");
			s.Run("call PremiumItems.2.OnUseItem", "tick 0.1");
			Assert.InRange(s.Number("CurrentMoney") - money, 60, 61);
			// MoneyConversionEffect is back at 0, so the next half second adds at most one
			// ordinary cycle.
			Assert.Equal(0, s.Item("MoneyConversionEffect"));
			money = s.Number("CurrentMoney");
			s.Run("tick 0.5");
			Assert.InRange(s.Number("CurrentMoney") - money, 0, 1);
		}
	}
}
