/*
 * Check screen navigation by sending commands and key presses to a running session and reading
 * flags back: overviews, the town view and the menu replace one another, the confirm popup reports
 * to its caller, popups close singly or all at once, and the back key unwinds popups, then
 * overviews, then the town view before it asks to quit. The quit path is also shown to save, by
 * starting a second session on the same data directory. The last tests follow the tutorial's steps
 * as the rocket progresses and the closing rules of the advice popup.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Overviews, popups, the back key and the new game's tutorial, driven through the player's
	/// commands.
	/// </summary>
	public class NavigationTests
	{
		[Fact]
		public void OverviewsAndTheTownViewReplaceEachOther()
		{
			var s = Session.Running();
			s.Run("call ToggleTownView");
			Assert.Equal("True", s.Get("TownViewDisplayed"));
			// with the town view open the overview button only closes it
			s.Run("call ToggleOverview");
			Assert.Equal("False", s.Get("TownViewDisplayed"));
			Assert.Equal("False", s.Get("ShowOverview"));
			s.Run("call ToggleOverview");
			Assert.Equal("True", s.Get("ShowOverview"));
			// An open overview hides the promo buttons; closing every overview brings them back,
			// as checked at the end.
			Assert.Equal("False", s.Get("PromoButtonsDisplayed"));

			s.Run("call ToggleMenu");
			Assert.Equal("True", s.Get("MenuDisplayed"));
			Assert.Equal("False", s.Get("ShowOverview"));
			// OpenOverview from the menu closes the menu rather than stacking on it.
			s.Run("call OpenOverview");
			Assert.Equal("True", s.Get("ShowOverview"));
			Assert.Equal("False", s.Get("MenuDisplayed"));

			// from an overview the town view button closes the overview and opens the town view
			s.Run("call ToggleTownView");
			Assert.Equal("False", s.Get("ShowOverview"));
			Assert.Equal("True", s.Get("TownViewDisplayed"));
			// CloseAllOverviews closes the options and the town view together.
			s.Run("call OpenOptions", "call CloseAllOverviews");
			Assert.Equal("False", s.Get("ShowOptions"));
			Assert.Equal("False", s.Get("TownViewDisplayed"));
			Assert.Equal("True", s.Get("PromoButtonsDisplayed"));
		}

		[Fact]
		public void TheConfirmPopupReportsConfirmOrAbortToItsCaller()
		{
			var s = Session.Running();
			// Prestige asks for confirmation first, and the popup blocks other input until
			// answered.
			s.Run("call PrestigeContext.Prestige");
			Assert.Equal("True", s.Get("GenericConfirmPopupDisplayed"));
			Assert.Equal("True", s.Get("BlockForPopup"));
			s.Run("call GenericConfirmPopup.OnAbort");
			Assert.Equal("False", s.Get("GenericConfirmPopupDisplayed"));
			Assert.Equal("False", s.Get("BlockForPopup"));
			// Aborting leaves the prestige effect unstarted; confirming starts it.
			Assert.Equal("False", s.Get("PrestigeContext.EffectRunning"));

			s.Run("call PrestigeContext.Prestige", "call GenericConfirmPopup.OnConfirm");
			Assert.Equal("False", s.Get("GenericConfirmPopupDisplayed"));
			Assert.Equal("True", s.Get("PrestigeContext.EffectRunning"));
		}

		[Fact]
		public void CloseAllPopupsClosesEveryOpenPopup()
		{
			var s = Session.Running();
			// Opens four popups at once, so CloseAllPopups must close each of them, including the
			// prestige confirmation, whose effect must not start.
			s.Run("call OpenHardReset", "call Options.OnPrivacyPolicy", "call Rating.OnOpenRatingPopup", "call PrestigeContext.Prestige");
			s.Run("call CloseAllPopups");
			Assert.Equal("False", s.Get("HardResetDisplayed"));
			Assert.Equal("False", s.Get("Options.ShowPrivacyPolicy"));
			Assert.Equal("False", s.Get("Rating.ShowRatingPopup"));
			Assert.Equal("False", s.Get("GenericConfirmPopupDisplayed"));
			Assert.Equal("False", s.Get("BlockForPopup"));
			Assert.Equal("False", s.Get("PrestigeContext.EffectRunning"));
		}

		[Fact]
		public void TheBackKeyClosesTheTopPopupThenTheOverviewAndTwiceQuits()
		{
			var s = Session.Running();
			// The back key closes the most recently opened popup first: the privacy policy, then
			// the hard reset, leaving the options overview open.
			s.Run("call OpenOptions", "call OpenHardReset", "call Options.OnPrivacyPolicy");
			s.Run("key Escape");
			Assert.Equal("False", s.Get("Options.ShowPrivacyPolicy"));
			Assert.Equal("True", s.Get("HardResetDisplayed"));
			s.Run("key Escape");
			Assert.Equal("False", s.Get("HardResetDisplayed"));
			Assert.Equal("False", s.Get("BlockForPopup"));
			Assert.Equal("True", s.Get("ShowOptions"));

			// an overview closes back to the town view, which closes next
			s.Run("key Escape");
			Assert.Equal("False", s.Get("ShowOptions"));
			Assert.Equal("True", s.Get("TownViewDisplayed"));
			s.Run("key Escape");
			Assert.Equal("False", s.Get("TownViewDisplayed"));
			// Closing the town view does not yet arm quitting.
			Assert.Equal("False", s.Get("WaitForQuit"));

			// a second press only quits within 3 s of the first
			s.Run("key Escape");
			// With nothing left to close, a press only arms quitting.
			Assert.Equal("True", s.Get("WaitForQuit"));
			s.Run("tick 3.5");
			Assert.Equal("False", s.Get("WaitForQuit"));
			Assert.False(Application.QuitRequested);

			// Money is set directly in the save data so the second session can tell whether
			// quitting saved it.
			s.Model.SaveData.Resources["Money"] = 777;
			s.Run("key Escape", "tick 1", "key Escape");
			Assert.True(Application.QuitRequested);
			// A new session on the same data directory reads back 777, so the quit wrote the save.
			var s2 = Session.Running("game", s.DataDir);
			Assert.Equal(777, s2.Number("Money"));
		}

		[Fact]
		public void TheTutorialAdvancesWithTheRocketsProgress()
		{
			var s = Session.Running();
			Assert.Equal("FTUE_StartRocket", s.Get("TutorialContext.CurrentStep"));
			// Two seconds after launch the tutorial moves from starting the rocket to upgrading
			// acceleration.
			s.Run("call SelectedStructureContext.OnClicked", "tick 2");
			Assert.Equal("FTUE_UpgradeAcceleration", s.Get("TutorialContext.CurrentStep"));

			// too little money: the engine isn't upgraded and the step stays
			s.Run("call RocketHUD.UpgradeableComponents.1.OnUpgrade", "tick 0.1");
			Assert.Equal("1", s.Get("Model.SaveData.Slots.0.Components.1.Level"));
			Assert.Equal("FTUE_UpgradeAcceleration", s.Get("TutorialContext.CurrentStep"));

			// With 1000 money the same upgrade goes through and the tutorial moves on to step 3.
			s.Give("Money", 1000);
			s.Run("call RocketHUD.UpgradeableComponents.1.OnUpgrade", "tick 0.1");
			Assert.Equal("FTUE_ReachStratosphere", s.Get("TutorialContext.CurrentStep"));
			Assert.Equal("3", s.Get("TutorialContext.CurrentStepNumber"));

			// Landing, collecting the reward and selecting the second goal each advance one step,
			// reaching step 6 of 9.
			s.Run("tick 12");
			Assert.Equal("FTUE_CollectReward", s.Get("TutorialContext.CurrentStep"));
			s.Run("call RocketHUD.Map.DestinationSelection.DestinationContexts.0.OnClickReward", "tick 0.1");
			Assert.Equal("FTUE_SelectSecondGoal", s.Get("TutorialContext.CurrentStep"));
			s.Run("call RocketHUD.Map.DestinationSelection.DestinationContexts.1.OnClickSelect", "tick 0.1");
			Assert.Equal("FTUE_BuyManeuver", s.Get("TutorialContext.CurrentStep"));
			Assert.Equal("6", s.Get("TutorialContext.CurrentStepNumber"));
			Assert.Equal("9", s.Get("TutorialContext.MaxStepNumber"));
		}

		[Fact]
		public void TheTutorialAdvicePopupOpensAndCloses()
		{
			var s = Session.Running();
			// The advice popup blocks input like other popups while it shows.
			s.Run("call TutorialContext.OnTutorialAdvice");
			Assert.Equal("True", s.Get("TutorialContext.ShowPostTutorialStep"));
			Assert.Equal("True", s.Get("BlockForPopup"));
			s.Run("call TutorialContext.OnPopupClosed");
			Assert.Equal("False", s.Get("TutorialContext.ShowPostTutorialStep"));
			Assert.Equal("False", s.Get("BlockForPopup"));

			// CloseAllPopups leaves the advice open unless forced; the back key forces it
			s.Run("call TutorialContext.OnTutorialAdvice", "call CloseAllPopups");
			Assert.Equal("True", s.Get("TutorialContext.ShowPostTutorialStep"));
			s.Run("key Escape");
			Assert.Equal("False", s.Get("TutorialContext.ShowPostTutorialStep"));
			Assert.Equal("False", s.Get("WaitForQuit"));
		}
	}
}
