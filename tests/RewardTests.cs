using System;
using System.Globalization;
using System.IO;
using System.Text.Json.Nodes;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Wheel of fortune, daily reward and video boost, driven through the player's commands.
	/// </summary>
	public class RewardTests
	{
		// Days are listed in reverse: Days.6 is day 1, Days.5 day 2.
		const string Day1 = "DailyReward.Days.6.";
		const string Day2 = "DailyReward.Days.5.";

		internal static Session NewGame(string dataDir = null)
		{
			var s = new Session("game", dataDir);
			// the dependency check answers on another thread: tick until the game runs
			for (int i = 0; i < 300 && s.Get("Main.LoadingState") != "RUNNING"; i++)
			{
				System.Threading.Thread.Sleep(10);
				s.Run("tick 0.1");
			}
			Assert.Equal("RUNNING", s.Get("Main.LoadingState"));
			s.Run("tick 0.5");
			return s;
		}

		/// <summary>Quits, stays away for the given time (the stored wall clock moves back), and starts again.</summary>
		internal static Session Away(Session s, double seconds)
		{
			// a save within a second of the last one is skipped on pause: let the game save first
			s.Run("tick 1.5", "quit");
			// the old scene is torn down first, as the app's process would end, so nothing saves over the edit
			UnityEngine.EngineLoop.Reset();
			string path = Path.Combine(s.DataDir, "PlayerPrefs.json");
			var prefs = JsonNode.Parse(File.ReadAllText(path));
			long ticks = long.Parse((string)prefs["Strings"]["UnbiasedTime.WallClockTicks"], CultureInfo.InvariantCulture);
			prefs["Strings"]["UnbiasedTime.WallClockTicks"] = (ticks - (long)(seconds * TimeSpan.TicksPerSecond)).ToString(CultureInfo.InvariantCulture);
			File.WriteAllText(path, prefs.ToJsonString());
			return NewGame(s.DataDir);
		}

		internal static int Item(Session s, string item) => int.Parse(s.Run("call Main.DataManager.GetItemAmount " + item), CultureInfo.InvariantCulture);

		// ---- Wheel of fortune ----

		[Fact]
		public void TheFreeSpinRollsAPrizeTheWheelTurnsToItAndThePrizeIsGranted()
		{
			var s = NewGame();
			s.Run("call WheelOfFortune.OpenWheelPopup");
			Assert.Equal("True", s.Get("WheelOfFortuneDisplayed"));
			Assert.Equal("True", s.Get("WheelOfFortune.FreeSpinAvailable"));
			Assert.Equal("Wheel1", s.Get("WheelOfFortune.Transaction.TransactionId"));

			var before = new int[8];
			for (int i = 0; i < 8; i++) before[i] = Item(s, s.Get("WheelOfFortune.Transaction.RandomResults.0.Chances." + i + ".Type"));
			s.Run("call WheelOfFortune.Spin");
			int roll = int.Parse(s.Get("WheelOfFortune.Roll"));
			Assert.InRange(roll, 0, 7);
			string chance = "WheelOfFortune.Transaction.RandomResults.0.Chances." + roll + ".";
			Assert.Equal(before[roll] + int.Parse(s.Get(chance + "Amount")), Item(s, s.Get(chance + "Type")));
			Assert.Equal(0, Item(s, "WheelFreeSpin"));

			// The view turns two full turns to the rolled slot (45 degrees a slot, off-centre) and shows the highlight.
			s.Run("tick 6");
			float angle = float.Parse(s.Get("WheelOfFortuneSetter.transform.eulerAngles.z"), CultureInfo.InvariantCulture);
			float slot = ((roll - 1) * 45f + 22.5f + 360f) % 360f;
			float offset = ((angle - slot) % 360f + 540f) % 360f - 180f;
			Assert.InRange(offset, -45f / 2.2f - 0.01f, 45f / 2.8f + 0.01f);
			Assert.Equal("True", s.Get("WheelOfFortuneSetter.Highlight.gameObject.activeSelf"));
			Assert.Equal("False", s.Get("WheelOfFortune.FreeSpinAvailable"));
		}

		[Fact]
		public void WithoutASpinTheRollFailsAndAVideoSpinGivesOneSpinOnly()
		{
			var s = NewGame();
			s.Run("call ToggleWheelOfFortune", "call WheelOfFortune.Spin", "tick 6");
			int premium = Item(s, "Premium");

			s.Run("call WheelOfFortune.Spin");
			Assert.Equal("-1", s.Get("WheelOfFortune.Roll"));
			Assert.Equal("True", s.Get("RollFailDisplayed"));
			Assert.Equal(premium, Item(s, "Premium"));

			// Once the free spin is used, the video spin is offered; after the video it gives a spin.
			s.Run("tick 0.1");
			Assert.Equal("True", s.Get("WheelOfFortune.VideoAvailable"));
			s.Run("call WheelOfFortune.VideoSpin", "tick 0.1");
			Assert.Equal(1, Item(s, "WheelFreeSpin"));
			Assert.Equal(0, Item(s, "WheelVideoSpin"));
			Assert.Equal("False", s.Get("WheelOfFortune.VideoAvailable"));
			s.Run("call WheelOfFortune.Spin");
			Assert.InRange(int.Parse(s.Get("WheelOfFortune.Roll")), 0, 7);

			// A second video without a video spin left grants nothing.
			s.Run("tick 6", "call WheelOfFortune.VideoSpin", "tick 0.1");
			Assert.Equal(0, Item(s, "WheelFreeSpin"));
		}

		// ---- Daily reward ----

		[Fact]
		public void ClaimingTodaysRewardGrantsItOnceAndOnlyTodayIsClaimable()
		{
			var s = NewGame();
			s.Run("call ToggleDailyReward", "tick 0.1");
			Assert.Equal("True", s.Get("DailyRewardDisplayed"));
			Assert.Equal("1", s.Get("DailyReward.SelectedDay.Index"));
			Assert.Equal("True", s.Get(Day1 + "Claimable"));
			Assert.Equal("False", s.Get(Day2 + "Claimable"));
			Assert.Equal("True", s.Get(Day2 + "SwitchClaim"));

			int premium = Item(s, "Premium");
			s.Run("call " + Day1 + "OnClaim");
			Assert.Equal("True", s.Get("DailyReward.OpenPopUp"));
			s.Run("call " + Day1 + "ClaimNow", "tick 0.1");
			Assert.Equal("False", s.Get("DailyReward.OpenPopUp"));
			Assert.Equal(premium + 5, Item(s, "Premium"));
			Assert.Equal("True", s.Get(Day1 + "IsAlreadyClaimed"));
			Assert.Equal("False", s.Get(Day1 + "Claimable"));
			Assert.Equal("True", s.Get(Day2 + "IsNextInLine"));

			// Claiming the same day again is refused: its item is used up.
			s.Run("call " + Day1 + "ClaimNow", "tick 0.1");
			Assert.Equal(premium + 5, Item(s, "Premium"));

			s.Run("call DailyReward.OpenRewardInfo");
			Assert.Equal("True", s.Get("DailyReward.IsDailyRewardPopUpClosed"));
			s.Run("call DailyReward.CloseRewardInfo");
			Assert.Equal("False", s.Get("DailyReward.IsDailyRewardPopUpClosed"));
			s.Run("call " + Day1 + "OnClaim", "call " + Day1 + "ClosePopUp");
			Assert.Equal("False", s.Get("DailyReward.OpenPopUp"));
		}

		[Fact]
		public void TheVideoClaimGrantsTheDoubledReward()
		{
			var s = NewGame();
			int premium = Item(s, "Premium");
			s.Run("call ToggleDailyReward", "call " + Day1 + "OnClaim", "call " + Day1 + "VideoClaimNow", "tick 0.2");
			Assert.Equal(premium + 10, Item(s, "Premium"));
			Assert.Equal("True", s.Get(Day1 + "IsAlreadyClaimed"));
			Assert.Equal(0, Item(s, "DailyReward1Double"));
		}

		[Fact]
		public void TheNextDayBecomesClaimableAndAMissedDayRestartsTheCycle()
		{
			var s = NewGame();
			s.Run("call " + Day1 + "ClaimNow", "tick 0.1");
			Assert.StartsWith("23h", s.Get("DailyReward.TimeUntilDaySwitch"));

			s = Away(s, 86400);
			Assert.Equal("2", s.Get("DailyReward.SelectedDay.Index"));
			Assert.Equal("True", s.Get(Day2 + "Claimable"));
			Assert.Equal("True", s.Get(Day1 + "IsAlreadyClaimed"));

			// Day 2 is left unclaimed: on day 3 the cycle starts over at day 1.
			s = Away(s, 86400);
			Assert.Equal("1", s.Get("DailyReward.SelectedDay.Index"));
			Assert.Equal("True", s.Get(Day1 + "Claimable"));
			Assert.Equal(1, Item(s, "DailyReward1"));
		}

		// ---- Video boost ----

		/// <summary>Offers unlock once the third rocket goal is collected; its reward item is used as collecting does.</summary>
		static void UnlockOffers(Session s)
		{
			s.Run("call Main.DataManager.ExecuteTransaction RocketMoney03", "tick 0.1");
			Assert.Equal("True", s.Get("TutorialContext.OffersUnlocked"));
		}

		[Fact]
		public void TheVideoBoostDoublesIncomeWhileItLasts()
		{
			var s = NewGame();
			UnlockOffers(s);
			Assert.Equal("True", s.Get("VideoBoost.VideoBoostAvailable"));
			Assert.Equal("1", s.Get("MoneyIncomeBoostMultiplier"));

			s.Run("call VideoBoost.OnVideoBoostIconClicked");
			Assert.Equal("True", s.Get("VideoBoost.ShowVideoBoostPopup"));
			s.Run("call VideoBoost.OnShowVideo", "tick 0.6");
			Assert.Equal("False", s.Get("VideoBoost.ShowVideoBoostPopup"));
			Assert.InRange(Item(s, "MoneyBoostEffect"), 1798, 1800);
			Assert.InRange(Item(s, "ScienceBoostEffect"), 1798, 1800);
			Assert.Equal(1, Item(s, "VideoBoost"));
			Assert.Equal("2", s.Get("MoneyIncomeBoostMultiplier"));
			Assert.Equal("2", s.Get("ScienceIncomeBoostMultiplier"));
			Assert.Matches("^(29|30)min", s.Get("MoneyBoostRemaining"));

			s = Away(s, 1801);
			Assert.Equal("1", s.Get("MoneyIncomeBoostMultiplier"));
			Assert.Equal("null", s.Get("MoneyBoostRemaining"));
		}

		[Fact]
		public void TheBoostNeedsOffersAndACharge()
		{
			var s = NewGame();
			// Before offers unlock, no video is shown and nothing is granted.
			s.Run("call VideoBoost.OnShowVideo", "tick 0.2");
			Assert.Equal("True", s.Get("GenericPopupDisplayed"));
			Assert.Equal("NoVideoTitle", s.Get("GenericPopup.Title"));
			Assert.Equal(0, Item(s, "MoneyBoostEffect"));

			s.Run("call CloseGenericPopup");
			UnlockOffers(s);
			s.Run("call VideoBoost.OnShowVideo", "tick 0.2", "call VideoBoost.OnShowVideo", "tick 0.2");
			Assert.InRange(Item(s, "MoneyBoostEffect"), 3590, 3600);
			Assert.Equal(0, Item(s, "VideoBoost"));
			Assert.Equal("False", s.Get("VideoBoost.VideoBoostAvailable"));
			s.Run("call VideoBoost.OnShowVideo", "tick 0.2");
			Assert.Equal("True", s.Get("GenericPopupDisplayed"));
			Assert.InRange(Item(s, "MoneyBoostEffect"), 3590, 3600);

			// A charge comes back each hour.
			s = Away(s, 3601);
			Assert.Equal(1, Item(s, "VideoBoost"));
			Assert.Equal("True", s.Get("VideoBoost.VideoBoostAvailable"));
		}
	}
}
