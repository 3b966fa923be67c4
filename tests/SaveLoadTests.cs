using System.IO;
using Xunit;

namespace Game.Tests
{
	public class SaveLoadTests
	{
		// A new game's rocket, launched once: its Stratosphere reward is collected (600 money, 30
		// science, the next destination unlocked), the new destination chosen and one component
		// upgraded (530 money), so money, science, a level and a destination differ from a new game.
		static Session PlayedGame()
		{
			var s = Session.Running();
			s.Run("call RocketHUD.OnLaunchRocket", "tick 15",
				"call RocketHUD.Map.DestinationSelection.DestinationContexts.0.OnClickReward", "tick 0.1",
				"call RocketHUD.Map.DestinationSelection.DestinationContexts.1.OnClickSelect",
				"call RocketHUD.UpgradeableComponents.1.OnUpgrade", "tick 0.1");
			return s;
		}

		// A new game with a crew member on the rocket, so it flies on its own.
		static Session CrewedGame()
		{
			var s = Session.Running();
			s.Run("call RocketHUD.AssignedCrew.0.OnCrewSelection",
				"call RocketHUD.CrewSelection.PageSelection.SelectableObjects.0.OnClick", "tick 3");
			return s;
		}

		static void Tamper(string file) => File.AppendAllText(file, "x");

		[Fact]
		public void QuitSavesAndTheNextStartShowsTheSameResourcesLevelsAndDestination()
		{
			var s = PlayedGame();
			Assert.Equal("RocketScience01", s.Get("RocketHUD.Map.Destination"));
			Assert.Equal("2", s.Get("RocketHUD.UpgradeableComponents.1.Level"));
			// The third component costs more than the 70 money left: refused, it stays at level 1.
			s.Run("call RocketHUD.UpgradeableComponents.2.OnUpgrade");
			Assert.Equal("1", s.Get("RocketHUD.UpgradeableComponents.2.Level"));

			var loaded = s.Restart();
			Assert.True(File.Exists(Path.Combine(s.DataDir, "save.dat")));
			Assert.True(File.Exists(Path.Combine(s.DataDir, "save.dat.hash")));
			Assert.Equal(s.Get("MoneyContext.Amount"), loaded.Get("MoneyContext.Amount"));
			Assert.Equal("30", loaded.Get("ScienceContext.Amount"));
			Assert.Equal("RocketScience01", loaded.Get("RocketHUD.Map.Destination"));
			Assert.Equal("2", loaded.Get("RocketHUD.Map.DestinationSelection.DestinationContexts.Count"));
			Assert.Equal("2", loaded.Get("RocketHUD.UpgradeableComponents.1.Level"));
			Assert.Equal("1", loaded.Get("RocketHUD.UpgradeableComponents.2.Level"));
			Assert.Equal("False", loaded.Get("ShowOfflineProgress"));
		}

		[Fact]
		public void SavesEveryMinuteWhileRunningAndOnPause()
		{
			var s = Session.Running();
			string save = Path.Combine(s.DataDir, "save.dat");
			s.Run("tick 30");
			Assert.False(File.Exists(save));
			s.Run("tick 35");
			Assert.True(File.Exists(save));
			Assert.False(File.Exists(save + ".bak"));
			s.Run("quit");
			Assert.True(File.Exists(save + ".bak"));
		}

		[Fact]
		public void ASaveWhoseHashDoesNotMatchIsNotTakenTheBackupIs()
		{
			var first = PlayedGame();
			string money = first.Get("MoneyContext.Amount");
			// The second start picks the other new destination before it quits: the save holds
			// that, the backup the first start's save.
			var second = first.Restart();
			second.Run("call RocketHUD.Map.DestinationSelection.DestinationContexts.0.OnClickSelect", "tick 0.1");
			Assert.Equal("RocketMoney02", second.Get("RocketHUD.Map.Destination"));
			string save = Path.Combine(first.DataDir, "save.dat");
			second.Run("quit");
			// The data is left readable: only its hash no longer matches.
			Tamper(save + ".hash");

			var fromBackup = Session.Running("game", first.DataDir);
			Assert.Equal(money, fromBackup.Get("MoneyContext.Amount"));
			Assert.Equal("2", fromBackup.Get("RocketHUD.UpgradeableComponents.1.Level"));
			Assert.Equal("RocketScience01", fromBackup.Get("RocketHUD.Map.Destination"));

			// Both pairs tampered: nothing is taken, a new game starts.
			fromBackup.Run("quit");
			Tamper(save + ".hash");
			Tamper(save + ".bak.hash");
			var fresh = Session.Running("game", first.DataDir);
			Assert.Equal("0", fresh.Get("MoneyContext.Amount"));
			Assert.Equal("1", fresh.Get("RocketHUD.UpgradeableComponents.1.Level"));
			Assert.Equal("RocketMoney01", fresh.Get("RocketHUD.Map.Destination"));
		}

		[Fact]
		public void TimeAwayWithACrewOpensTheOfflineReportAndOnSimplePaysOnce()
		{
			var s = CrewedGame().Away(600);
			Assert.Equal("True", s.Get("ShowOfflineProgress"));
			Assert.StartsWith("10min", s.Get("OfflineContext.ElapsedTime"));
			double earned = s.Number("OfflineContext.Money");
			// paid at about the online rate: 630 a flight of 12 s, 52.5 a second
			Assert.InRange(earned, 0.9 * 600 * 52.5, 1.1 * 600 * 52.5);
			double before = s.Number("Model.SaveData.Resources.0.Value");

			// No save while the report is open: not on the minute, not on pause.
			Assert.Equal("False", s.Get("Main.IsReadyForSave"));
			string save = Path.Combine(s.DataDir, "save.dat");
			string saved = File.ReadAllText(save);
			s.Run("tick 61");
			Assert.Equal(saved, File.ReadAllText(save));

			before = s.Number("Model.SaveData.Resources.0.Value");
			earned = s.Number("Model.CurrentOfflineProgress.EarnedMoney");
			s.Run("call OfflineContext.OnSimple");
			Assert.Equal(before + earned, s.Number("Model.SaveData.Resources.0.Value"));
			Assert.Equal("False", s.Get("ShowOfflineProgress"));
			// A second claim finds no report and pays nothing.
			s.Run("call OfflineContext.OnSimple");
			Assert.Equal(before + earned, s.Number("Model.SaveData.Resources.0.Value"));

			// Saving resumes: the minute that passed with the report open saves at once.
			s.Run("tick 1");
			Assert.Equal("True", s.Get("Main.IsReadyForSave"));
			Assert.NotEqual(saved, File.ReadAllText(save));
		}

		[Fact]
		public void OnDoubleWatchesTheVideoAndPaysTwice()
		{
			var s = CrewedGame().Away(600);
			double before = s.Number("Model.SaveData.Resources.0.Value");
			double earned = s.Number("Model.CurrentOfflineProgress.EarnedMoney");
			s.Run("call OfflineContext.OnDouble", "tick 0.1");
			double paid = s.Number("Model.SaveData.Resources.0.Value") - before;
			// The frame of the video adds a little of the running income.
			Assert.InRange(paid, 2 * earned, 2.1 * earned);
			Assert.Equal("null", s.Get("Model.CurrentOfflineProgress"));
			Assert.Equal("False", s.Get("ShowOfflineProgress"));
		}

		[Fact]
		public void NoOfflineReportForShortAbsencesOrWithoutEarnings()
		{
			// 100 s away is under the 150 s limit: the time is paid at once, without a report.
			var crewed = CrewedGame();
			var back = crewed.Away(100);
			Assert.Equal("False", back.Get("ShowOfflineProgress"));
			Assert.Equal("True", back.Get("Main.IsReadyForSave"));

			// Without crew nothing flies while away, so an hour earns nothing and opens nothing.
			var idle = Session.Running();
			var later = idle.Away(3600);
			Assert.Equal("False", later.Get("ShowOfflineProgress"));
			Assert.Equal("null", later.Get("Model.CurrentOfflineProgress"));
		}

		[Fact]
		public void InfoPopupShowsItsTranslatedTextAndHideInfoClosesAllPopups()
		{
			var s = new Session();
			// Before the game is running the request is dropped.
			s.Run("call Main.ShowInfoPopup VIDEO_FAILED");
			s.TickToRunning();
			Assert.Equal("False", s.Get("InfoPopup.ShowInfoPopup"));
			s.Run("call Main.ShowPrivacyPolicy", "call Main.ShowInfoPopup VIDEO_FAILED");
			Assert.Equal("True", s.Get("InfoPopup.ShowInfoPopup"));
			Assert.Equal("Video failed", s.Get("InfoPopup.Header"));
			Assert.Equal("The video could not be shown to the end, so there is no reward this time.", s.Get("InfoPopup.Text"));
			Assert.Equal("True", s.Get("BlockForPopup"));

			s.Run("call Main.ShowInfoPopup HIDE_INFO");
			Assert.Equal("False", s.Get("InfoPopup.ShowInfoPopup"));
			Assert.Equal("False", s.Get("Options.ShowPrivacyPolicy"));
			Assert.Equal("False", s.Get("BlockForPopup"));
			// the hidden popup stays hidden in the new game's popup context
			s.Run("call OpenHardReset", "call HardReset");
			s.TickToRunning();
			Assert.Equal("False", s.Get("InfoPopup.ShowInfoPopup"));
		}
	}
}
