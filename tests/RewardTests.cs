/*
 * Tests the wheel of fortune, the daily reward calendar and the video income boost by starting a
 * fresh Session and driving it with the player's own command lines. Item counts are read through
 * Session.Item, and other state through Session.Get, which returns printed strings such as "True",
 * "1" or "null". Session.Away quits, moves the stored clock back and restarts on the same data
 * folder, so every test reassigns s and later assertions read the reloaded game.
 */
using System.Globalization;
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
		/// <summary>
		/// The trailing dot lets a member name be appended directly, so Day1 + "Claimable" reads
		/// DailyReward.Days.6.Claimable.
		/// </summary>
		const string Day2 = "DailyReward.Days.5.";

		// ---- Wheel of fortune ----

		[Fact]
		public void TheFreeSpinRollsAPrizeTheWheelTurnsToItAndThePrizeIsGranted()
		{
			var s = Session.Running();
			s.Run("call WheelOfFortune.OpenWheelPopup");
			Assert.Equal("True", s.Get("WheelOfFortuneDisplayed"));
			Assert.Equal("True", s.Get("WheelOfFortune.FreeSpinAvailable"));
			Assert.Equal("Wheel1", s.Get("WheelOfFortune.Transaction.TransactionId"));

			// Records every slot's prize item amount before the spin, so the rolled slot's gain
			// can be checked whatever item type it grants.
			var before = new int[8];
			for (int i = 0; i < 8; i++) before[i] = s.Item(s.Get("WheelOfFortune.Transaction.RandomResults.0.Chances." + i + ".Type"));
			s.Run("call WheelOfFortune.Spin");
			// A granted spin prints a slot index from 0 to 7; the next test shows that a refused
			// spin prints -1.
			int roll = int.Parse(s.Get("WheelOfFortune.Roll"));
			Assert.InRange(roll, 0, 7);
			string chance = "WheelOfFortune.Transaction.RandomResults.0.Chances." + roll + ".";
			// The rolled slot's item rises by exactly its Amount (for example, 40 before and
			// Amount 5 gives 45), and the WheelFreeSpin item is used up.
			Assert.Equal(before[roll] + int.Parse(s.Get(chance + "Amount")), s.Item(s.Get(chance + "Type")));
			Assert.Equal(0, s.Item("WheelFreeSpin"));

			// The view turns two full turns to the rolled slot (45 degrees a slot, off-centre) and shows the highlight.
			s.Run("tick 6");
			float angle = float.Parse(s.Get("WheelOfFortuneSetter.transform.eulerAngles.z"), CultureInfo.InvariantCulture);
			// Gives the centre angle of the rolled slot. Adding 360 keeps the % operand positive,
			// because C# % keeps the dividend's sign: roll 0 gives (-45 + 22.5 + 360) % 360 =
			// 337.5, and roll 3 gives 112.5.
			float slot = ((roll - 1) * 45f + 22.5f + 360f) % 360f;
			// Wraps the difference into a signed range from -180 to 180. For example, angle 10
			// against slot 337.5 gives -327.5 % 360 = -327.5, then +540 = 212.5, %360 = 212.5, and
			// -180 = 32.5 degrees.
			float offset = ((angle - slot) % 360f + 540f) % 360f - 180f;
			// The allowed band is asymmetric, about 20.45 degrees on one side of the centre and
			// 16.07 on the other, with 0.01 added for float rounding.
			Assert.InRange(offset, -45f / 2.2f - 0.01f, 45f / 2.8f + 0.01f);
			Assert.Equal("True", s.Get("WheelOfFortuneSetter.Highlight.gameObject.activeSelf"));
			Assert.Equal("False", s.Get("WheelOfFortune.FreeSpinAvailable"));
		}

		[Fact]
		public void WithoutASpinTheRollFailsAndAVideoSpinGivesOneSpinOnly()
		{
			var s = Session.Running();
			// The first spin uses the free spin, and tick 6 lets its turn finish before the
			// refused spin is tried.
			s.Run("call ToggleWheelOfFortune", "call WheelOfFortune.Spin", "tick 6");
			// The premium snapshot shows that a refused roll charges nothing.
			int premium = s.Item("Premium");

			s.Run("call WheelOfFortune.Spin");
			Assert.Equal("-1", s.Get("WheelOfFortune.Roll"));
			Assert.Equal("True", s.Get("RollFailDisplayed"));
			Assert.Equal(premium, s.Item("Premium"));

			// Once the free spin is used, the video spin is offered; after the video it gives a spin.
			s.Run("tick 0.1");
			Assert.Equal("True", s.Get("WheelOfFortune.VideoAvailable"));
			// The video turns the WheelVideoSpin item into one WheelFreeSpin, leaving 1 and 0.
			s.Run("call WheelOfFortune.VideoSpin", "tick 0.1");
			Assert.Equal(1, s.Item("WheelFreeSpin"));
			Assert.Equal(0, s.Item("WheelVideoSpin"));
			Assert.Equal("False", s.Get("WheelOfFortune.VideoAvailable"));
			s.Run("call WheelOfFortune.Spin");
			Assert.InRange(int.Parse(s.Get("WheelOfFortune.Roll")), 0, 7);

			// A second video without a video spin left grants nothing.
			s.Run("tick 6", "call WheelOfFortune.VideoSpin", "tick 0.1");
			Assert.Equal(0, s.Item("WheelFreeSpin"));
		}

		// ---- Daily reward ----

		[Fact]
		public void ClaimingTodaysRewardGrantsItOnceAndOnlyTodayIsClaimable()
		{
			var s = Session.Running();
			// On a new game the selected day is day 1. Day 2 shows SwitchClaim rather than being
			// claimable.
			s.Run("call ToggleDailyReward", "tick 0.1");
			Assert.Equal("True", s.Get("DailyRewardDisplayed"));
			Assert.Equal("1", s.Get("DailyReward.SelectedDay.Index"));
			Assert.Equal("True", s.Get(Day1 + "Claimable"));
			Assert.Equal("False", s.Get(Day2 + "Claimable"));
			Assert.Equal("True", s.Get(Day2 + "SwitchClaim"));

			int premium = s.Item("Premium");
			// OnClaim only opens the confirmation popup. ClaimNow grants the reward and closes the
			// popup.
			s.Run("call " + Day1 + "OnClaim");
			Assert.Equal("True", s.Get("DailyReward.OpenPopUp"));
			s.Run("call " + Day1 + "ClaimNow", "tick 0.1");
			Assert.Equal("False", s.Get("DailyReward.OpenPopUp"));
			// Day 1 pays 5 premium.
			Assert.Equal(premium + 5, s.Item("Premium"));
			Assert.Equal("True", s.Get(Day1 + "IsAlreadyClaimed"));
			Assert.Equal("False", s.Get(Day1 + "Claimable"));
			Assert.Equal("True", s.Get(Day2 + "IsNextInLine"));

			// Claiming the same day again is refused: its item is used up.
			s.Run("call " + Day1 + "ClaimNow", "tick 0.1");
			Assert.Equal(premium + 5, s.Item("Premium"));

			// Opening the reward info sets IsDailyRewardPopUpClosed, and closing the info clears
			// it again.
			s.Run("call DailyReward.OpenRewardInfo");
			Assert.Equal("True", s.Get("DailyReward.IsDailyRewardPopUpClosed"));
			s.Run("call DailyReward.CloseRewardInfo");
			Assert.Equal("False", s.Get("DailyReward.IsDailyRewardPopUpClosed"));
			// ClosePopUp dismisses the confirmation without claiming.
			s.Run("call " + Day1 + "OnClaim", "call " + Day1 + "ClosePopUp");
			Assert.Equal("False", s.Get("DailyReward.OpenPopUp"));
		}

		[Fact]
		public void TheVideoClaimGrantsTheDoubledReward()
		{
			var s = Session.Running();
			int premium = s.Item("Premium");
			// VideoClaimNow pays twice day 1's 5, so premium rises by 10, and the
			// DailyReward1Double item is used up.
			s.Run("call ToggleDailyReward", "call " + Day1 + "OnClaim", "call " + Day1 + "VideoClaimNow", "tick 0.2");
			Assert.Equal(premium + 10, s.Item("Premium"));
			Assert.Equal("True", s.Get(Day1 + "IsAlreadyClaimed"));
			Assert.Equal(0, s.Item("DailyReward1Double"));
		}

		[Fact]
		public void TheNextDayBecomesClaimableAndAMissedDayRestartsTheCycle()
		{
			var s = Session.Running();
			s.Run("call " + Day1 + "ClaimNow", "tick 0.1");
			// Right after a claim, fewer than 24 hours remain until the day switch.
			Assert.StartsWith("23h", s.Get("DailyReward.TimeUntilDaySwitch"));

			// 86400 s is one full day away.
			s = s.Away(86400);
			Assert.Equal("2", s.Get("DailyReward.SelectedDay.Index"));
			Assert.Equal("True", s.Get(Day2 + "Claimable"));
			Assert.Equal("True", s.Get(Day1 + "IsAlreadyClaimed"));

			// Day 2 is left unclaimed: on day 3 the cycle starts over at day 1.
			s = s.Away(86400);
			Assert.Equal("1", s.Get("DailyReward.SelectedDay.Index"));
			Assert.Equal("True", s.Get(Day1 + "Claimable"));
			Assert.Equal(1, s.Item("DailyReward1"));
		}

		// ---- Video boost ----

		/// <summary>Offers unlock once the third rocket goal is collected; its reward item is used as collecting does.</summary>
		static void UnlockOffers(Session s)
		{
			// Runs the transaction through the data manager directly, which the player's commands
			// cannot reach.
			s.Main.DataManager.ExecuteTransaction("RocketMoney03");
			s.Run("tick 0.1");
			Assert.Equal("True", s.Get("TutorialContext.OffersUnlocked"));
		}

		[Fact]
		public void TheVideoBoostDoublesIncomeWhileItLasts()
		{
			var s = Session.Running();
			UnlockOffers(s);
			Assert.Equal("True", s.Get("VideoBoost.VideoBoostAvailable"));
			// The multiplier reads 1 until a boost runs.
			Assert.Equal("1", s.Get("MoneyIncomeBoostMultiplier"));

			s.Run("call VideoBoost.OnVideoBoostIconClicked");
			Assert.Equal("True", s.Get("VideoBoost.ShowVideoBoostPopup"));
			// OnShowVideo plays the video and grants the boost, and tick 0.6 covers the video and
			// closes the popup.
			s.Run("call VideoBoost.OnShowVideo", "tick 0.6");
			Assert.Equal("False", s.Get("VideoBoost.ShowVideoBoostPopup"));
			// The effect counts down the boost's 1800 s, so the range allows for the seconds
			// already ticked.
			Assert.InRange(s.Item("MoneyBoostEffect"), 1798, 1800);
			Assert.InRange(s.Item("ScienceBoostEffect"), 1798, 1800);
			// One VideoBoost charge remains; the next test shows that two videos use up both.
			Assert.Equal(1, s.Item("VideoBoost"));
			Assert.Equal("2", s.Get("MoneyIncomeBoostMultiplier"));
			Assert.Equal("2", s.Get("ScienceIncomeBoostMultiplier"));
			Assert.Matches("^(29|30)min", s.Get("MoneyBoostRemaining"));

			// 1801 s is one second past the 1800 s effect, so the multiplier drops back to 1 and
			// the remaining time prints "null".
			s = s.Away(1801);
			Assert.Equal("1", s.Get("MoneyIncomeBoostMultiplier"));
			Assert.Equal("null", s.Get("MoneyBoostRemaining"));
		}

		[Fact]
		public void TheBoostNeedsOffersAndACharge()
		{
			var s = Session.Running();
			// Before offers unlock, no video is shown and nothing is granted.
			s.Run("call VideoBoost.OnShowVideo", "tick 0.2");
			Assert.Equal("True", s.Get("GenericPopupDisplayed"));
			Assert.Equal("NoVideoTitle", s.Get("GenericPopup.Title"));
			Assert.Equal(0, s.Item("MoneyBoostEffect"));

			s.Run("call CloseGenericPopup");
			UnlockOffers(s);
			// Two videos stack their effects to about 2 × 1800 s and spend both charges.
			s.Run("call VideoBoost.OnShowVideo", "tick 0.2", "call VideoBoost.OnShowVideo", "tick 0.2");
			Assert.InRange(s.Item("MoneyBoostEffect"), 3590, 3600);
			Assert.Equal(0, s.Item("VideoBoost"));
			Assert.Equal("False", s.Get("VideoBoost.VideoBoostAvailable"));
			// A third video with no charge left only shows the generic popup, and the effect is
			// unchanged.
			s.Run("call VideoBoost.OnShowVideo", "tick 0.2");
			Assert.Equal("True", s.Get("GenericPopupDisplayed"));
			Assert.InRange(s.Item("MoneyBoostEffect"), 3590, 3600);

			// A charge comes back each hour.
			s = s.Away(3601);
			Assert.Equal(1, s.Item("VideoBoost"));
			Assert.Equal("True", s.Get("VideoBoost.VideoBoostAvailable"));
		}
	}
}
