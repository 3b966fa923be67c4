/*
 * Drives a running game session through text commands, where "call" invokes a member by path and
 * "tick" advances game time by the given seconds, then reads state back as text with Get or as
 * numbers with Resource, Item and Number. Each test builds its own session with Session.Running,
 * so no state passes between tests. A Run call executes its commands in order, and most checks
 * come after a short tick that follows the action. The Engine prefix addresses HUD component 1
 * throughout.
 */
using IdleRocket;
using Xunit;

namespace Game.Tests
{
	/// <summary>Structures: selecting, unlocking a slot, buy mode, upgrades, tier ups and premium upgrades.</summary>
	public class StructureTests
	{
		// HUD components are listed in reverse: 0 Fins1 (tier 0), 1 Engine1 (tier 1), 2 Cockpit1 (tier 0).
		const string Engine = "RocketHUD.UpgradeableComponents.1.";

		[Fact]
		public void SelectingASlotChangesTheSelectedStructure()
		{
			// Slot 1 holds SpaceStationEarth and slot 0 holds Rocket1. The HUD component list is
			// read only after a 0.1 s tick, and index 0 then reports the station, so the list
			// follows the selected structure.
			var s = Session.Running();
			s.Run("call AllSlots.1.OnSelectNewStructure");
			Assert.Equal("1", s.Get("Model.SelectedStructure"));
			Assert.Equal("SpaceStationEarth", s.Get("SelectedStructureContext.Model.Slot.StructureId"));
			s.Run("tick 0.1");
			Assert.Equal("SpaceStationEarth", s.Get("RocketHUD.UpgradeableComponents.0.StructureId"));
			s.Run("call AllSlots.0.OnSelectNewStructure");
			Assert.Equal("0", s.Get("Model.SelectedStructure"));
			Assert.Equal("Rocket1", s.Get("SelectedStructureContext.Model.Slot.StructureId"));
		}

		[Fact]
		public void ALockedSlotIsBoughtOnlyAfterItsDestinationAndWithEnoughMoney()
		{
			var s = Session.Running();
			// Locked until the RocketMoney01 reward is collected: the unlock screen has no buy option.
			s.Run("call AllSlots.2.OnSelectNewStructure");
			Assert.Equal("True", s.Get("StructureUnlockDisplayed"));
			Assert.Equal("False", s.Get("StructureUnlock.BuyOptionDisplayed"));
			s.Run("call CloseAllPopups");

			// Clicking the selected structure, waiting 12 s and collecting destination 0's reward
			// is the step that makes the buy option appear when the slot is selected again.
			s.Run("call SelectedStructureContext.OnClicked", "tick 12", "call RocketHUD.Map.DestinationSelection.DestinationContexts.0.OnClickReward", "tick 0.1");
			s.Run("call AllSlots.2.OnSelectNewStructure");
			Assert.Equal("True", s.Get("StructureUnlock.BuyOptionDisplayed"));
			Assert.Equal("2000", s.Get("StructureUnlock.Price"));
			// Buying before any Money is given is refused: the count stays at 2 and the unlock
			// screen stays open.
			s.Run("call StructureUnlock.BuyStructure");
			Assert.Equal("2", s.Get("AllStructures.Count"));
			Assert.Equal("True", s.Get("StructureUnlockDisplayed"));

			// The expected 3000 is this 5000 minus the 2000 price, so Money must be exactly 5000
			// after Give. A successful purchase also closes the unlock screen.
			s.Give("Money", 5000);
			s.Run("call StructureUnlock.BuyStructure", "tick 0.1");
			Assert.Equal("False", s.Get("StructureUnlockDisplayed"));
			Assert.Equal("3", s.Get("AllStructures.Count"));
			Assert.Equal(3000, s.Resource("Money"));
			s.Run("call AllSlots.2.OnSelectNewStructure");
			Assert.Equal("SpaceBaseMoon", s.Get("SelectedStructureContext.Model.Slot.StructureId"));
		}

		[Fact]
		public void UnlockingASlotNeedsMoreMoneyThanItsPrice()
		{
			var s = Session.Running();
			s.Run("call SelectedStructureContext.OnClicked", "tick 12", "call RocketHUD.Map.DestinationSelection.DestinationContexts.0.OnClickReward");
			// Exactly the 2000 price is given, so this checks the boundary: an equal balance is
			// refused, the count stays at 2 and nothing is deducted.
			s.Give("Money", 2000);
			s.Run("call AllSlots.2.OnSelectNewStructure", "call StructureUnlock.BuyStructure", "tick 0.1");
			Assert.Equal("2", s.Get("AllStructures.Count"));
			Assert.Equal(2000, s.Resource("Money"));
		}

		[Fact]
		public void BuyModeChangesHowManyLevelsOneUpgradeBuys()
		{
			var s = Session.Running();
			s.Give("Money", 1000000);
			s.Run("call BuyModeContext.OnSelectTen", "tick 0.1");
			Assert.Equal("10", s.Get(Engine + "LevelsToUpgrade"));
			// The engine starts at level 1, so ten levels take it to 11.
			s.Run("call " + Engine + "OnUpgrade", "tick 0.1");
			Assert.Equal("11", s.Get(Engine + "Level"));

			s.Run("call BuyModeContext.OnSelectSingle", "tick 0.1", "call " + Engine + "OnUpgrade", "tick 0.1");
			Assert.Equal("12", s.Get(Engine + "Level"));

			// In Info mode OnUpgrade buys nothing, so the level stays at 12.
			s.Run("call BuyModeContext.OnSelectInfo", "tick 0.1", "call " + Engine + "OnUpgrade", "tick 0.1");
			Assert.Equal("12", s.Get(Engine + "Level"));

			s.Run("call BuyModeContext.OnSelectMax", "tick 0.1");
			// 38 is 50 minus the current 12: with this much money, Max stops at level 50, the cap
			// of the tier.
			Assert.Equal("38", s.Get(Engine + "LevelsToUpgrade"));
			s.Run("call " + Engine + "OnUpgrade", "tick 0.1");
			Assert.Equal("50", s.Get(Engine + "Level"));
		}

		[Fact]
		public void TenLevelsNearTheCapBuyOnlyTheLevelsLeftInTheTier()
		{
			var s = Session.Running();
			s.Give("Money", 10000000);
			s.Give("Science", 100000);
			s.Run("call BuyModeContext.OnSelectTen", "tick 0.1");
			// Four buys of ten go 1, 11, 21, 31, 41. The fifth can only add 9 before the cap.
			for (int i = 0; i < 4; i++) s.Run("call " + Engine + "OnUpgrade", "tick 0.1");
			Assert.Equal("41", s.Get(Engine + "Level"));
			s.Run("call " + Engine + "OnUpgrade", "tick 0.1");
			Assert.Equal("50", s.Get(Engine + "Level"));
			// Reaching the cap with Money neither locks the component nor spends Science. The tier
			// up is a separate step.
			Assert.Equal("False", s.Get(Engine + "IsLocked"));
			Assert.Equal(100000, s.Resource("Science"));
		}

		[Fact]
		public void UpgradeRaisesLevelAndStatsPaidInMoneyAndIsRefusedWithout()
		{
			var s = Session.Running();
			// At level 1 the selected structure's Acceleration is 8, and it doubles to 16 at level
			// 2.
			Assert.Equal(8, s.Game.SelectedStructureContext.Model.GetUpgradedAttribute("Acceleration"));
			// No Money has been given, so this upgrade is refused and the level stays at 1.
			s.Run("call " + Engine + "OnUpgrade", "tick 0.1");
			Assert.Equal("1", s.Get(Engine + "Level"));

			s.Give("Money", 1000);
			Assert.Equal("530", s.Get(Engine + "UpgradeCost"));
			s.Run("call " + Engine + "OnUpgrade", "tick 0.1");
			Assert.Equal("2", s.Get(Engine + "Level"));
			Assert.Equal(470, s.Resource("Money"));
			Assert.Equal(16, s.Game.SelectedStructureContext.Model.GetUpgradedAttribute("Acceleration"));

			// The 470 left is not enough for the next level, so the level and Money stay
			// unchanged.
			s.Run("call " + Engine + "OnUpgrade", "tick 0.1");
			Assert.Equal("2", s.Get(Engine + "Level"));
			Assert.Equal(470, s.Resource("Money"));
		}

		[Fact]
		public void TierUpAtTheCapLocksThenEndsInTheNextTierByItem()
		{
			var s = Session.Running();
			s.Give("Money", 1000000);
			s.Give("Science", 1000);
			// Max buys up to level 50. Switching back to Single makes the next buy the tier
			// upgrade, priced at 500.
			s.Run("call BuyModeContext.OnSelectMax", "tick 0.1", "call " + Engine + "OnUpgrade", "call BuyModeContext.OnSelectSingle", "tick 0.1");
			Assert.Equal("True", s.Get(Engine + "IsTierUpgrade"));
			Assert.Equal("500", s.Get(Engine + "UpgradeCost"));

			// The tier upgrade takes 500 of the 1000 Science and locks the component. Tier reads 1
			// until the lock ends.
			s.Run("call " + Engine + "OnUpgrade", "tick 0.1");
			Assert.Equal("True", s.Get(Engine + "IsLocked"));
			Assert.Equal(500, s.Resource("Science"));
			Assert.Equal("1", s.Get(Engine + "Tier"));
			// tier 2 unlocks in its own 150 s, under the remote cap of an hour
			Assert.Equal("2min30s", s.Get(Engine + "LockedTimerMax"));

			// A locked component opens the tier upgrade popup instead of upgrading.
			s.Run("call " + Engine + "OnUpgrade", "tick 0.1");
			Assert.Equal("True", s.Get("RocketHUD.TierUpgradePopupDisplayed"));
			Assert.Equal("True", s.Get("RocketHUD.TierUpgrade.VideoAvailable"));
			s.Run("call RocketHUD.TierUpgrade.OnClickAbort");
			Assert.Equal("False", s.Get("RocketHUD.TierUpgradePopupDisplayed"));

			// Without an InstantEvolve item the popup sends to the shop.
			s.Run("call " + Engine + "OnUpgrade", "tick 0.1", "call RocketHUD.TierUpgrade.OnClickIAP", "tick 0.1");
			Assert.Equal("True", s.Get("ItemShopDisplayed"));
			Assert.Equal("True", s.Get(Engine + "IsLocked"));
			s.Run("call CloseAllPopups");

			// After this transaction the popup's IAP button ends the lock, and the InstantEvolve
			// count afterwards is 0, so the item is consumed. The tier becomes 2 and the level
			// restarts at 1.
			s.Main.DataManager.ExecuteTransaction("InstantEvolve", true, false);
			s.Run("call " + Engine + "OnUpgrade", "tick 0.1", "call RocketHUD.TierUpgrade.OnClickIAP", "tick 0.1");
			Assert.Equal("False", s.Get(Engine + "IsLocked"));
			Assert.Equal("2", s.Get(Engine + "Tier"));
			Assert.Equal("1", s.Get(Engine + "Level"));
			Assert.Equal(0, s.Item("InstantEvolve"));
		}

		[Fact]
		public void TierUpByVideoEndsTheLockAtOnce()
		{
			var s = Session.Running();
			s.Give("Money", 1000000);
			s.Give("Science", 1000);
			s.Run("call BuyModeContext.OnSelectMax", "tick 0.1", "call " + Engine + "OnUpgrade", "call BuyModeContext.OnSelectSingle", "tick 0.1");
			// The first OnUpgrade starts the tier-up lock. The second, made on the locked
			// component, opens the popup whose video button is clicked next.
			s.Run("call " + Engine + "OnUpgrade", "tick 0.1", "call " + Engine + "OnUpgrade", "tick 0.1");
			s.Run("call RocketHUD.TierUpgrade.OnClickVideo", "tick 0.1");
			Assert.Equal("False", s.Get("RocketHUD.TierUpgradePopupDisplayed"));
			Assert.Equal("False", s.Get(Engine + "IsLocked"));
			Assert.Equal("2", s.Get(Engine + "Tier"));
		}

		[Fact]
		public void ATierOneUnlockEndsByItselfAfterItsFiveSecondsWithoutVideo()
		{
			var s = Session.Running();
			s.Give("Science", 100);
			// Fins1 starts at tier 0. Its upgrade spends 20 Science, from 100 to 80, and locks the
			// component with no video offered.
			s.Run("call RocketHUD.UpgradeableComponents.0.OnUpgrade", "tick 1");
			Assert.Equal("True", s.Get("RocketHUD.UpgradeableComponents.0.IsLocked"));
			Assert.Equal("False", s.Get("RocketHUD.UpgradeableComponents.0.UnlockVideoAvailable"));
			Assert.Equal(80, s.Resource("Science"));
			// One plus five seconds of ticks pass the five-second unlock, which leaves the
			// component at tier 1.
			s.Run("tick 5");
			Assert.Equal("False", s.Get("RocketHUD.UpgradeableComponents.0.IsLocked"));
			Assert.Equal("1", s.Get("RocketHUD.UpgradeableComponents.0.Tier"));
		}

		[Fact]
		public void NoUnlockVideoIsOfferedAtTheLastTier()
		{
			var s = Session.Running();
			var game = (IdleRocketGameContext)s.Scene.Root;
			// Tier is set directly on the equipped component, and a tick follows before the HUD
			// value is read. Run returns the called member's result as text.
			game.RocketHUD.UpgradeableComponents[1].EquippedComponent.Tier = 100;
			s.Run("tick 0.1");
			Assert.Equal("100", s.Get(Engine + "Tier"));
			Assert.Equal("False", s.Run("call " + Engine + "IsUnlockVideoAvailable"));
			game.RocketHUD.UpgradeableComponents[1].EquippedComponent.Tier = 99;
			s.Run("tick 0.1");
			// The video is offered at tier 99, so only tier 100 withholds it.
			Assert.Equal("True", s.Run("call " + Engine + "IsUnlockVideoAvailable"));
		}

		[Fact]
		public void PremiumUpgradePaysPremiumOrOpensTheShop()
		{
			var s = Session.Running();
			// At level 1 a premium upgrade costs 1 to 2 Premium. Here it raises the level to 2 and
			// leaves 49 Premium.
			Assert.InRange(s.Number(Engine + "IapPrice"), 1, 2);
			s.Run("call " + Engine + "OnIapUpgrade", "tick 0.1");
			Assert.Equal("2", s.Get(Engine + "Level"));
			Assert.Equal(49, s.Item("Premium"));
			Assert.Equal(5470, s.Resource("Money"));

			// 40 premium spent elsewhere leaves 9, less than the price of the whole tier.
			s.Main.DataManager.ExecuteTransaction("InstantEvolve", true, false);
			s.Main.DataManager.ExecuteTransaction("InstantEvolve", true, false);
			// Max mode raises the premium price above the 9 Premium held.
			s.Run("call BuyModeContext.OnSelectMax", "tick 0.1");
			Assert.True(s.Number(Engine + "IapPrice") > 9);
			// Without enough Premium the IAP box opens instead, and the level and Premium stay
			// unchanged.
			s.Run("call " + Engine + "OnIapUpgrade", "tick 0.1");
			Assert.Equal("True", s.Get("IapBoxDisplayed"));
			Assert.Equal("2", s.Get(Engine + "Level"));
			Assert.Equal(9, s.Item("Premium"));
		}
	}
}
