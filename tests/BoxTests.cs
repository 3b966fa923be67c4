using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Pods: opening them (random rewards rolled locally, shown in Unlocks) and buying them.
	/// </summary>
	public class BoxTests
	{
		[Fact]
		public void OpeningAPodRollsItsRewardsShowsThemAndIsRefusedWithoutAPod()
		{
			var s = Session.Running();
			int xp = s.Item("XP");
			s.Run("call ItemShop.AllPodsBuy.0.OpenContainer");
			Assert.Equal(0, s.Item("LootToken1"));
			Assert.Equal("True", s.Get("CharacterUnlocked"));
			Assert.Equal("2", s.Get("Unlocks.Unlocks.Count"));
			// first a crew member (10 of one, by rarity tag), then XP or premium
			Assert.StartsWith("Character-Human", s.Get("Unlocks.Unlocks.0.Icon"));
			Assert.Equal("10", s.Get("Unlocks.Unlocks.0.Amount"));
			Assert.NotEqual("null", s.Get("Unlocks.Unlocks.0.Name"));
			string rarity = s.Get("Unlocks.Unlocks.0.Rarity");
			Assert.Contains(rarity, new[] { "Common", "Uncommon", "Rare" });
			// A new game owns every Common member; the Uncommon (Human02, Human16) and Rare (Human03)
			// ones are new. A new one is the 13th crew member: the crew amount achievement's first
			// level pays its CrewAmountReward1, 10 premium, once.
			bool newMember = s.Get("Unlocks.Unlocks.0.NewUnlock") == "True";
			Assert.Equal(rarity != "Common", newMember);
			int crewReward = newMember ? 10 : 0;
			Assert.Equal(newMember ? 0 : 1, s.Item("CrewAmountReward1"));
			string second = s.Get("Unlocks.Unlocks.1.Icon");
			Assert.Contains(second, new[] { "UI-ResourceExperience", "UI-ResourceStardust" });
			int amount = int.Parse(s.Get("Unlocks.Unlocks.1.Amount"));
			bool xpReward = second == "UI-ResourceExperience";
			Assert.Equal(xp + (xpReward ? amount : 0), s.Item("XP"));
			Assert.Equal(50 + (xpReward ? 0 : amount) + crewReward, s.Item("Premium"));

			s.Run("call Unlocks.OnClick");
			Assert.Equal("False", s.Get("CharacterUnlocked"));

			// no pod left: nothing is rolled and nothing shows
			int xpNow = s.Item("XP");
			s.Run("call ItemShop.AllPodsBuy.0.OpenContainer");
			Assert.Equal("False", s.Get("CharacterUnlocked"));
			Assert.Equal(xpNow, s.Item("XP"));
			Assert.Equal(0, s.Item("LootToken1"));
		}

		[Fact]
		public void BuyingPodsPaysPremiumAndTwelveAreRefusedWithTooLittle()
		{
			var s = Session.Running();
			s.Run("call ToggleItemShop", "call ItemShop.AllPodsBuy.0.Buy1");
			Assert.Equal("True", s.Get("ItemShop.ConfirmationDisplayed"));
			Assert.Equal("30", s.Get("ItemShop.Confirmation.Price"));
			s.Run("call ItemShop.Confirmation.OnClickBuy", "tick 0.1");
			Assert.Equal("False", s.Get("ItemShop.ConfirmationDisplayed"));
			Assert.Equal(20, s.Item("Premium"));
			Assert.Equal(2, s.Item("LootToken1"));
			Assert.Equal("2", s.Get("ItemShop.AllPodsBuy.0.Amount"));

			s.Run("call ItemShop.AllPodsBuy.0.Buy12");
			Assert.Equal("False", s.Get("ItemShop.ConfirmationDisplayed"));
			Assert.Equal("True", s.Get("IapBoxDisplayed"));
			Assert.Equal("300", s.Get("IapBox.NeededAmount"));
			Assert.Equal(2, s.Item("LootToken1"));
		}

		[Fact]
		public void AnInventoryPodOpensFromItsConfirmationAndTheDialogStaysWithoutOne()
		{
			var s = Session.Running();
			s.Run("call ToggleInventory", "tick 0.1");
			Assert.Equal("LootToken1", s.Get("ItemShop.AllPodsOpen.0.BoxType"));
			Assert.Equal("1", s.Get("ItemShop.AllPodsOpen.0.Amount"));
			s.Run("call ItemShop.AllPodsOpen.0.OpenConfirmation", "call ItemShop.Confirmation.OnClickUse");
			Assert.Equal(0, s.Item("LootToken1"));
			Assert.Equal("2", s.Get("Unlocks.Unlocks.Count"));
			Assert.Equal("False", s.Get("ItemShop.ConfirmationDisplayed"));
			s.Run("call Unlocks.OnClick");

			s.Run("call ItemShop.AllPodsOpen.0.OpenConfirmation", "call ItemShop.Confirmation.OnClickUse");
			Assert.Equal("True", s.Get("ItemShop.ConfirmationDisplayed"));
			Assert.Equal("False", s.Get("CharacterUnlocked"));
		}

		[Fact]
		public void TheTutorialPodTakesTheFirstInventorySlotAndUnlocksItsNewCrewMember()
		{
			var s = Session.Running();
			s.Main.DataManager.ExecuteTransaction("MissionTutorial");
			s.Run("call ToggleInventory", "tick 0.1");
			Assert.Equal("LootTokenTutorial", s.Get("ItemShop.AllPodsOpen.0.BoxType"));
			// its count includes the LootToken1 held
			Assert.Equal("2", s.Get("ItemShop.AllPodsOpen.0.Amount"));

			s.Run("call ItemShop.AllPodsOpen.0.OpenContainer");
			Assert.Equal("1", s.Get("Unlocks.Unlocks.Count"));
			Assert.Equal("Character-Human01", s.Get("Unlocks.Unlocks.0.Icon"));
			Assert.Equal("True", s.Get("Unlocks.Unlocks.0.NewUnlock"));
			Assert.Equal(9, s.Item("Human01"));
			Assert.Equal(0, s.Item("LootTokenTutorial"));
			Assert.Equal(1, s.Item("LootToken1"));
			// the slot turns back to the regular pod
			Assert.Equal("LootToken1", s.Get("ItemShop.AllPodsOpen.0.BoxType"));
		}
	}
}
