/*
 * Check the options screen and the rating and cross promo popups through player commands on a
 * running session. Two helpers support them: Logged captures the debug log written while commands
 * run, so tests can check which URLs were opened, and Reach applies destination rewards straight
 * to the model to unlock the rating and the cross promo without flying. Several tests tick two
 * seconds and call Restart to show that a setting or a used-up popup survives a reload. The
 * language test restores English in a finally block because the localization instance is shared
 * across tests.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The options screen (sound, music, language, privacy, support, cloud save, sign-in, hard
	/// reset) and the rating and cross promo popups, driven through the player's commands.
	/// </summary>
	public class OptionsTests
	{
		/// <summary>Debug log lines written while the commands run.</summary>
		static List<string> Logged(Session s, params string[] lines)
		{
			// The handler is subscribed only while the commands run; the finally block removes it
			// even when a command throws, so later log output is not collected.
			var log = new List<string>();
			Application.LogCallback collect = (text, stack, type) => log.Add(text);
			Application.logMessageReceived += collect;
			try { s.Run(lines); }
			finally { Application.logMessageReceived -= collect; }
			return log;
		}

		/// <summary>Collects the reward of the given destinations as the map does, unlocking what they gate.</summary>
		static void Reach(Session s, params string[] destinations)
		{
			// Rewards go to the model directly, and a short tick follows before any flag is read.
			foreach (var d in destinations) s.Model.ApplyReward(d);
			s.Run("tick 0.1");
		}

		[Fact]
		public void SoundAndMusicTogglesFlipTheSavedFlags()
		{
			var s = Session.Running();
			s.Run("call OpenOptions");
			Assert.Equal("True", s.Get("ShowOptions"));
			Assert.Equal("True", s.Get("Options.SoundEnabled"));
			// Sound is toggled once and music three times, so both end off.
			s.Run("call Options.ToggleSound", "call Options.ToggleMusic", "call Options.ToggleMusic", "call Options.ToggleMusic");
			Assert.Equal("False", s.Get("Model.SaveData.SoundEnabled"));
			Assert.Equal("False", s.Get("Model.SaveData.MusicEnabled"));

			s.Run("tick 2"); // a save within the last second holds back the one on quit
			// Restart reloads from the saved data, so the options read back off; one toggle turns
			// sound on again.
			var s2 = s.Restart();
			Assert.Equal("False", s2.Get("Options.SoundEnabled"));
			Assert.Equal("False", s2.Get("Options.MusicEnabled"));
			s2.Run("call Options.ToggleSound");
			Assert.Equal("True", s2.Get("Model.SaveData.SoundEnabled"));
		}

		[Fact]
		public void TheLanguageDropdownSwitchesTheLanguageAndTheTextsFollow()
		{
			try
			{
				var s = Session.Running();
				Assert.Equal("English", s.Get("Options.CurrentLanguage"));
				Assert.StartsWith("Privacy Policy:", s.Get("Options.PrivacyPolicy"));

				// Dropdown index 1 selects German; the saved language, the shared localization and
				// the privacy text all follow.
				s.Run("call LanguageDropdownSetter.Dropdown.set_value 1", "tick 0.1");
				Assert.Equal("German", s.Get("Options.CurrentLanguage"));
				Assert.Equal("1", s.Get("Options.CurrentLanguageInAvailable"));
				Assert.Equal("German", s.Get("Model.SaveData.Language"));
				Assert.Equal("German", Lean.LeanLocalization.Instance.CurrentLanguage);
				Assert.StartsWith("Datenschutzerklärung:", s.Get("Options.PrivacyPolicy"));

				s.Run("tick 2"); // a save within the last second holds back the one on quit
			var s2 = s.Restart();
				// The restarted session keeps German in both the options and the localization.
				Assert.Equal("German", s2.Get("Options.CurrentLanguage"));
				Assert.Equal("German", Lean.LeanLocalization.Instance.CurrentLanguage);
			}
			finally
			{
				// the localization lives for the whole test run; later tests start in English
				Lean.LeanLocalization.Instance.CurrentLanguage = "English";
			}
		}

		[Fact]
		public void PrivacyAndSupportOpenThePolicyTheWebAndTheSupportMail()
		{
			var s = Session.Running();
			// The privacy popup blocks input until it is closed.
			s.Run("call Options.OnPrivacyPolicy");
			Assert.Equal("True", s.Get("Options.ShowPrivacyPolicy"));
			Assert.Equal("True", s.Get("BlockForPopup"));
			s.Run("call Options.OnClosePrivacyPolicy");
			Assert.Equal("False", s.Get("BlockForPopup"));

			// Opening the web page and mailing support are checked through the URLs the platform
			// logs.
			var log = Logged(s, "call Options.OnPrivacyWeb", "call Options.OnContactSupport");
			Assert.Contains("Application.OpenURL: http://game.example/privacy.html", log);
			Assert.Contains(log, l => l.StartsWith("Application.OpenURL: mailto:support@gamestudio.example?body=Please%20describe"));

			// the advertisement settings ask for privacy consent again; with no privacy choices shipped it passes at once
			s.Run("call Options.OpenAdvertisementSettings");
			Assert.Equal("True", s.Get("Model.PrivacySettingChanged"));
			s.Run("tick 0.1");
			// After the consent pass the game is running again and the player is not opted in.
			Assert.Equal("RUNNING", s.Get("Main.LoadingState"));
			Assert.Equal("False", s.Get("Options.OptedIn"));
		}

		[Fact]
		public void CloudSaveSavesOnTheDeviceAndShowsTheResult()
		{
			var s = Session.Running();
			// Money is set so the save has content; the cloud save shows a loading flag until the
			// next tick.
			s.Model.SaveData.Resources["Money"] = 1234;
			s.Run("call Options.CloudSave");
			Assert.Equal("True", s.Get("IsLoading"));
			s.Run("tick 0.1");
			Assert.Equal("True", s.Get("CloudSaveResultDisplayed"));
			// Only the local save succeeds, and save.dat exists in the session's data directory.
			Assert.Equal("True", s.Get("CloudSaveResult.LocalSaveDone"));
			Assert.Equal("False", s.Get("CloudSaveResult.CloudSaveDone"));
			Assert.Equal("False", s.Get("IsLoading"));
			Assert.True(File.Exists(Path.Combine(s.DataDir, "save.dat")));

			s.Run("call CloudSaveResult.CloseWindow");
			Assert.Equal("False", s.Get("CloudSaveResultDisplayed"));
			Assert.Equal("False", s.Get("BlockForPopup"));
		}

		[Fact]
		public void SignInAndOutGoThroughThePlatformToTheSignInStandIn()
		{
			var s = Session.Running();
			const string google = "Options.AuthProviders.0.";
			Assert.Equal("GooglePlay", s.Get(google + "AuthMethod"));
			// Signing out first makes the test start signed out whatever the platform's state.
			s.Run("call " + google + "OnSignOut", "tick 0.1");
			Assert.Equal("False", s.Get("Options.SignedIn"));

			// Toggling signs in through the platform's Social API, so its local user and the
			// options both report signed in; toggling again signs out and clears the username.
			s.Run("call " + google + "ToggleSignInOut", "tick 0.1");
			Assert.True(Social.localUser.authenticated);
			Assert.Equal("True", s.Get(google + "SignedIn"));
			Assert.Equal("Local Player", s.Get(google + "Username"));
			Assert.Equal("True", s.Get("Options.SignedIn"));

			s.Run("call " + google + "ToggleSignInOut", "tick 0.1");
			Assert.False(Social.localUser.authenticated);
			Assert.Equal("False", s.Get(google + "SignedIn"));
			Assert.Equal("null", s.Get(google + "Username"));
			Assert.Equal("False", s.Get("Options.SignedIn"));
		}

		[Fact]
		public void HardResetStartsANewGame()
		{
			var s = Session.Running();
			// Money and a tutorial step past the first make the reset visible.
			s.Model.SaveData.Resources["Money"] = 5000;
			s.Run("call SelectedStructureContext.OnClicked", "tick 2");
			Assert.Equal("FTUE_UpgradeAcceleration", s.Get("TutorialContext.CurrentStep"));
			s.Run("call OpenHardReset");
			Assert.Equal("True", s.Get("BlockForPopup"));

			// HardReset reloads the game: the state drops to WAIT_FOR_LOAD until the session is
			// brought back to RUNNING.
			s.Run("call HardReset");
			Assert.Equal("WAIT_FOR_LOAD", s.Get("Main.LoadingState"));
			s.TickToRunning();
			// Money, the money high score and the tutorial all start over, and the reset popup is
			// closed.
			Assert.Equal("0", s.Get("Money"));
			Assert.Equal("0", s.Get("Model.SaveData.MaxMoney"));
			Assert.Equal("FTUE_StartRocket", s.Get("TutorialContext.CurrentStep"));
			Assert.Equal("False", s.Get("HardResetDisplayed"));

			s.Run("tick 2"); // a save within the last second holds back the one on quit
			var s2 = s.Restart();
			// A restart still reads zero, so the reset reached the saved data.
			Assert.Equal("0", s2.Get("Model.SaveData.MaxMoney"));
		}

		[Fact]
		public void RatingWithFewStarsAsksForFeedbackAndRewardsIt()
		{
			var s = Session.Running();
			// Rating is unavailable until the goals RocketMoney03 and RocketMoney04 are reached.
			Assert.Equal("False", s.Get("Rating.RatingAvailable"));
			Reach(s, "RocketMoney03", "RocketMoney04");
			Assert.Equal("True", s.Get("Rating.RatingAvailable"));

			s.Run("call Rating.OnOpenRatingPopup");
			Assert.Equal("True", s.Get("Rating.ShowStars"));
			Assert.Equal("True", s.Get("BlockForPopup"));
			// Three stars lead to the feedback form, not the store.
			s.Run("call Rating.OnStars 3", "call Rating.OnConfirmStars");
			Assert.Equal("True", s.Get("Rating.ShowFeedback"));
			Assert.Equal("False", s.Get("Rating.ShowStoreRating"));
			// Sending feedback pays 20 premium (50 to 70), closes the rating, shows a generic
			// popup and ends rating availability; no RatingReward item is left over.
			s.Run("call Rating.OnFeedback 2", "call Rating.OnSendFeedback", "tick 0.1");
			Assert.Equal("70", s.Get("Premium"));
			Assert.Equal("False", s.Get("Rating.ShowRatingPopup"));
			Assert.Equal("True", s.Get("GenericPopupDisplayed"));
			Assert.Equal("False", s.Get("Rating.RatingAvailable"));
			Assert.Equal(0, s.Item("RatingReward"));
		}

		[Fact]
		public void FiveStarsOpenTheStoreAndRewardAfterASecond()
		{
			var s = Session.Running();
			Reach(s, "RocketMoney03", "RocketMoney04");
			s.Run("call Rating.OnOpenRatingPopup", "call Rating.OnStars 5", "call Rating.OnConfirmStars");
			Assert.Equal("True", s.Get("Rating.ShowStoreRating"));
			Assert.Equal("False", s.Get("Rating.ShowFeedback"));

			// Opening the store rating logs a store URL; half a second later premium is still 50.
			var log = Logged(s, "call Rating.OnStoreRating", "tick 0.5");
			Assert.Contains(log, l => l.StartsWith("Application.OpenURL: market://details?id="));
			Assert.Equal("50", s.Get("Premium"));
			// One more second pays the 20 premium and closes the rating.
			s.Run("tick 1");
			Assert.Equal("70", s.Get("Premium"));
			Assert.Equal("False", s.Get("Rating.ShowRatingPopup"));
			Assert.Equal("False", s.Get("Rating.RatingAvailable"));
		}

		[Fact]
		public void DecliningCountsAndTheThirdDeclineEndsTheRating()
		{
			var s = Session.Running();
			Reach(s, "RocketMoney03", "RocketMoney04");
			// Two declines each close the popup and count up to 2, after which a never option is
			// offered while rating stays available.
			s.Run("call Rating.OnOpenRatingPopup", "call Rating.OnDecline", "call Rating.OnOpenRatingPopup", "call Rating.OnDecline");
			Assert.Equal("False", s.Get("Rating.ShowRatingPopup"));
			Assert.Equal(2, s.Item("RatingDeclined"));
			Assert.Equal("True", s.Get("Rating.ShowNeverOption"));
			s.Run("tick 0.1");
			Assert.Equal("True", s.Get("Rating.RatingAvailable"));

			// The third decline ends the rating for good without paying premium.
			s.Run("call Rating.OnOpenRatingPopup", "call Rating.OnDecline", "tick 0.1");
			Assert.Equal("False", s.Get("Rating.RatingAvailable"));
			Assert.Equal("False", s.Get("Rating.ShowStars"));
			Assert.Equal("50", s.Get("Premium"));
		}

		[Fact]
		public void TheCrossPromoShowsOnceAfterItsUnlockAndIsUsedUpByTheLink()
		{
			var s = Session.Running();
			Assert.Equal("False", s.Get("CrossPromo.CrossPromoAvailable"));
			Reach(s, "RocketMoney03");
			Assert.Equal("True", s.Get("CrossPromo.CrossPromoAvailable"));

			// the tutorial's hint popup opens with that goal: closed first
			s.Run("call TutorialContext.OnPopupClosed", "call CrossPromo.OnOpenPopup");
			Assert.Equal("True", s.Get("CrossPromo.ShowCrossPromoPopup"));
			Assert.Equal("True", s.Get("BlockForPopup"));
			// Following the link logs the promo URL, closes the popup and uses the promo up; the
			// restart shows that this is saved.
			var log = Logged(s, "call CrossPromo.OnOpenLink", "tick 0.1");
			Assert.Contains("Application.OpenURL: https://promo.example/iscpromo?test=1", log);
			Assert.Equal("False", s.Get("CrossPromo.ShowCrossPromoPopup"));
			Assert.Equal("False", s.Get("BlockForPopup"));
			Assert.Equal("False", s.Get("CrossPromo.CrossPromoAvailable"));

			s.Run("tick 2"); // a save within the last second holds back the one on quit
			var s2 = s.Restart();
			Assert.Equal("False", s2.Get("CrossPromo.CrossPromoAvailable"));
		}

		[Fact]
		public void CancellingTheCrossPromoAlsoUsesItUp()
		{
			var s = Session.Running();
			Reach(s, "RocketMoney03");
			// Cancelling has the same effect as following the link.
			s.Run("call CrossPromo.OnOpenPopup", "call CrossPromo.OnCancelPromo", "tick 0.1");
			Assert.Equal("False", s.Get("CrossPromo.ShowCrossPromoPopup"));
			Assert.Equal("False", s.Get("CrossPromo.CrossPromoAvailable"));
		}
	}
}
