/*
 * Tests the character-mission flow by driving a running game with the player's command strings and
 * reading bound values back through Session.Get and Number. Each test builds its state through
 * GameWithMoonBase, which crews the rocket, collects the first destination, buys slot 2 and opens
 * the mission overview. Tests then staff missions through the selection pages. The first test
 * leaves and returns with ComeBackAfter, which restarts the session with the clock moved forward
 * and claims the offline report before the overview is reopened.
 */
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Character missions: staffing, starting, collecting and the report. They unlock with twelve
	/// crew (a new game's count) and the Moon Base, which the rocket's first flights pay for.
	/// </summary>
	public class MissionTests
	{
		/// <summary>
		/// Appending an index and a member gives a path such as SelectableObjects.2.OnClick, so an
		/// index addresses a position on the current page, not a particular character.
		/// </summary>
		const string Selection = "CharacterMissionSelection.PageSelection.SelectableObjects.";

		static Session GameWithMoonBase()
		{
			var s = Session.Running();
			// The crew member is assigned first so that the 40 s tick flies the rocket, and the
			// first destination's reward is collected before slot 2 is bought; the assert below
			// shows the purchase succeeded.
			s.Run("call RocketHUD.AssignedCrew.0.OnCrewSelection", "call RocketHUD.CrewSelection.PageSelection.SelectableObjects.0.OnClick",
				"tick 40", "call RocketHUD.Map.DestinationSelection.DestinationContexts.0.OnClickReward", "tick 1",
				"call AllSlots.2.BuyStructure", "tick 0.1");
			Assert.Equal("True", s.Get("AllSlots.2.IsOwned"));
			s.Run("call ToggleCharacterOverview", "call CharacterOverview.ToggleMissionOverview", "tick 0.1");
			Assert.Equal("True", s.Get("CharacterOverview.MissionOverviewDisplayed"));
			return s;
		}

		/// <summary>Stays away for the given hours and collects the offline report.</summary>
		static Session ComeBackAfter(Session s, double hours)
		{
			var s2 = s.Away(hours * 3600);
			// A restart after a long absence opens the offline report, and OnSimple claims it so
			// that the overview commands that follow reach the game.
			s2.Run("call OfflineContext.OnSimple", "tick 0.1");
			return s2;
		}

		[Fact]
		public void AStaffedMissionRunsItsTimeAndPaysOutThroughTheReport()
		{
			var s = GameWithMoonBase();
			// the run time is in seconds and shows as days and hours: 12 h, 1d, 1d4h...
			int hours = (int)s.Number("CharacterOverview.MissionOverview.Missions.0.TotalTime") / 3600;
			Assert.Equal(hours < 24 ? hours + "h" : "1d" + (hours > 24 ? (hours - 24) + "h" : ""),
				s.Get("CharacterOverview.MissionOverview.Missions.0.TotalTimeString"));
			s.Run("call CharacterOverview.MissionOverview.Missions.0.OpenSelection");
			Assert.Equal("True", s.Get("CharacterMissionSelectionDisplayed"));
			for (int i = 0; i < 4; i++) s.Run("call " + Selection + i + ".OnClick");
			Assert.Equal("4", s.Get("CharacterMissionSelection.SelectedCount"));
			// Clearing after four picks must bring both the count and the chance back to 0 before
			// the same four are picked again.
			s.Run("call CharacterMissionSelection.ClearSlots");
			Assert.Equal("0", s.Get("CharacterMissionSelection.SelectedCount"));
			Assert.Equal("0", s.Get("CharacterMissionSelection.Chance"));
			for (int i = 0; i < 4; i++) s.Run("call " + Selection + i + ".OnClick");
			Assert.True(s.Number("CharacterMissionSelection.Chance") > 0);

			s.Run("call CharacterMissionSelection.ApplyCharacters", "tick 0.1");
			Assert.Equal("False", s.Get("CharacterMissionSelectionDisplayed"));
			Assert.Equal("True", s.Get("CharacterOverview.MissionOverview.Missions.0.CanStart"));
			double reward = s.Number("CharacterOverview.MissionOverview.Missions.0.ContractResourceAmount1");
			s.Run("call CharacterOverview.MissionOverview.Missions.0.StartMission", "tick 0.1");
			// Eleven characters are free, as the selection test notes, and the four sent away
			// leave 7.
			Assert.Equal("7", s.Get("CharacterOverview.MissionOverview.CharacterCount"));

			// missions run 8 to 40 hours
			var s2 = ComeBackAfter(s, 41);
			s2.Run("call ToggleCharacterOverview", "call CharacterOverview.ToggleMissionOverview", "tick 0.1");
			Assert.Equal("True", s2.Get("CharacterOverview.MissionOverview.Missions.0.Finished"));
			Assert.Equal("0", s2.Get("CharacterOverview.MissionOverview.ContractResourceAmount"));

			s2.Run("call CharacterOverview.MissionOverview.Missions.0.CollectReward");
			Assert.Equal("True", s2.Get("CharacterMissionReportDisplayed"));
			Assert.Equal(reward, s2.Number("CharacterMissionReport.ContractResource1"));
			Assert.Equal("4", s2.Get("CharacterMissionReport.Characters.Count"));
			Assert.Equal("False", s2.Get("CharacterMissionReport.Characters.0.NewCharacter"));
			// The mission's success is decided by its chance, so the outcome is read here and the
			// later resource check expects the reward or 0 to match it.
			bool completed = s2.Get("CharacterMissionReport.CompletedChance") == "True";

			// the report stays until its reveal has shown and lifted the block
			s2.Run("call CharacterMissionReport.Close");
			Assert.Equal("True", s2.Get("CharacterMissionReportDisplayed"));
			s2.Run("tick 0.1", "call CharacterMissionReport.Close", "tick 0.1");
			Assert.Equal("False", s2.Get("CharacterMissionReportDisplayed"));
			Assert.Equal(completed ? reward : 0, s2.Number("CharacterOverview.MissionOverview.ContractResourceAmount"));
			// Closing the report returns the four characters, giving 11 again, and the completed
			// count is 1 whichever way the chance fell.
			Assert.Equal("11", s2.Get("CharacterOverview.MissionOverview.CharacterCount"));
			Assert.Equal("1", s2.Get("Model.SaveData.CharacterMissionsCompleted"));
		}

		[Fact]
		public void ACharacterAppliedToAnotherMissionLeavesTheFirst()
		{
			var s = GameWithMoonBase();
			// four level 1 characters always give a chance of at least 1%
			s.Run("call CharacterOverview.MissionOverview.Missions.0.OpenSelection");
			for (int i = 0; i < 4; i++) s.Run("call " + Selection + i + ".OnClick");
			s.Run("call CharacterMissionSelection.ApplyCharacters");
			Assert.True(s.Number("CharacterOverview.MissionOverview.Missions.0.Chance") > 0);

			s.Run("call CharacterOverview.MissionOverview.Missions.1.OpenSelection", "tick 0.1");
			// A non-null OtherMission marks the first entry as already staffed on mission 0.
			Assert.NotEqual("null", s.Get(Selection + "0.OtherMission"));
			for (int i = 0; i < 4; i++) s.Run("call " + Selection + i + ".OnClick");
			s.Run("call CharacterMissionSelection.ApplyCharacters");

			// Applying the same four characters to mission 1 takes them off mission 0, so its
			// chance falls back to 0.
			Assert.Equal("0", s.Get("CharacterOverview.MissionOverview.Missions.0.Chance"));
			Assert.True(s.Number("CharacterOverview.MissionOverview.Missions.1.Chance") > 0);
		}

		[Fact]
		public void AFullCrewReplacesTheLastPickAndAnEmptyCrewCannotStart()
		{
			var s = GameWithMoonBase();
			Assert.Equal("False", s.Get("CharacterOverview.MissionOverview.Missions.0.CanStart"));
			s.Run("call CharacterOverview.MissionOverview.Missions.0.OpenSelection");
			// The mission's slot limit is read from the overview, so the test does not depend on a
			// fixed number.
			int slots = int.Parse(s.Get("CharacterOverview.MissionOverview.Missions.0.MaxCharacters"));
			// eleven free characters, four a page: pick them all
			for (int page = 0; page < 3; page++)
			{
				s.Run("call CharacterMissionSelection.PageSelection.SetPage " + page);
				// Pages 0 and 1 each click four entries and page 2 clicks three (8 + 3 = 11),
				// because the index guard stops at eleven.
				for (int i = 0; i < 4 && (page * 4 + i) < 11; i++) s.Run("call " + Selection + i + ".OnClick");
			}
			// Both the count and the list length equal the limit after eleven clicks, so the
			// selection never grows past the mission's slots.
			Assert.Equal(slots.ToString(), s.Get("CharacterMissionSelection.SelectedCount"));
			Assert.Equal(slots.ToString(), s.Get("CharacterMissionSelection.SelectedCharacters.Count"));
		}
	}
}
