using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Events from the settings' Events key (announcement for the first hour, then Event1 runs),
	/// processed once the three core slots are owned.
	/// </summary>
	public class EventTests
	{
		const string Destination = "RocketHUD.Map.DestinationSelection.DestinationContexts.0.";

		/// <summary>A new game that has bought its third slot.</summary>
		static Session ThreeSlots()
		{
			var s = Session.Running();
			s.Run("call SelectedStructureContext.OnClicked", "tick 12", "call " + Destination + "OnClickReward");
			s.Give("Money", 5000);
			s.Run("call AllSlots.2.OnSelectNewStructure", "call StructureUnlock.BuyStructure", "tick 1");
			Assert.Equal("3", s.Get("Model.SaveData.Slots.Count"));
			return s;
		}

		[Fact]
		public void TheRunningEventIsJoinedPlayedAndClaimed()
		{
			var s = ThreeSlots();
			s = s.Away(3600);
			Assert.Equal("True", s.Get("Model.EventRunning"));
			Assert.Equal("Event1", s.Get("Model.SaveData.CurrentEvent"));

			s.Run("call ToggleEventInformationDisplay");
			Assert.Equal("True", s.Get("EventInformationDisplayed"));
			Assert.Equal("True", s.Get("EventInformation.InEvent"));
			s.Run("call EventInformation.JoinEvent", "tick 0.2");
			Assert.Equal("4", s.Get("Model.Structures.Count"));
			Assert.Equal("Event1", s.Get("SelectedStructureContext.Model.Slot.StructureId"));
			Assert.Equal("True", s.Get("SelectedStructureContext.IsEventSlot"));

			// Fly to the first two event destinations; the second is the third reward's goal.
			s.Run("call SelectedStructureContext.OnClicked", "tick 20", "call " + Destination + "OnClickReward", "tick 0.2");
			Assert.Equal("Event1EventCurrency02", s.Get(Destination + "DestinationId"));
			s.Run("call " + Destination + "OnClickSelect", "tick 25");
			Assert.Equal("True", s.Get(Destination + "CanCollect"));
			s.Run("call " + Destination + "OnClickReward", "tick 0.2");
			Assert.Equal("Event1Reward3", s.Get("EventInformation.Rewards.2.TransactionName"));
			Assert.Equal("True", s.Get("EventInformation.Rewards.2.IsReached"));
			Assert.Equal("False", s.Get("EventInformation.Rewards.0.IsReached"));
			Assert.Equal("True", s.Get("EventInformation.CanCollect"));

			// Only the reached reward pays (Event1Reward3: 10 premium; Event1Reward2 would add a loot token).
			int premium = s.Item("Premium");
			int loot = s.Item("LootToken1");
			s.Run("call EventInformation.ClaimReward");
			Assert.Equal(premium + 10, s.Item("Premium"));
			Assert.Equal(loot, s.Item("LootToken1"));
			Assert.Equal("3", s.Get("Model.Structures.Count"));
			Assert.Equal("False", s.Get("EventInformationDisplayed"));
			Assert.Equal("Rocket1", s.Get("SelectedStructureContext.Model.Slot.StructureId"));
		}

		[Fact]
		public void TheEventIsAnnouncedFirstAndCannotBeJoinedBeforeItRuns()
		{
			var s = Session.Running();
			s.Run("tick 1");
			// Two slots: events are not processed yet.
			Assert.Equal("null", s.Get("Model.SaveData.AnnouncedEvent"));

			s = ThreeSlots();
			Assert.Equal("Event1", s.Get("Model.SaveData.AnnouncedEvent"));
			Assert.Equal("True", s.Get("Model.EventAnnounced"));
			Assert.Equal("False", s.Get("Model.EventRunning"));

			s.Run("call ToggleEventInformationDisplay");
			Assert.Equal("True", s.Get("EventTeaserDisplayed"));
			Assert.Equal("False", s.Get("EventInformationDisplayed"));
			Assert.StartsWith("Starts in 59min", s.Get("EventInformation.TimeLeft"));
			s.Run("call EventInformation.JoinEvent", "tick 0.2");
			Assert.Equal("3", s.Get("Model.Structures.Count"));
		}
	}
}
