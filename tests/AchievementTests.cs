/*
 * Drives a running session through commands and checks that reaching money and component-tier
 * thresholds raises achievement levels, their bonuses and the achievement overview, and that
 * progress reaches Social only while signed in. Each test builds its own session with
 * Session.Running and issues "call" and "tick" commands through Run. It then reads state back as
 * strings through dotted paths with Get, or as numbers with Number and Item. Sign-in state decides
 * whether a level rise is sent to Social at once or held until the next sign-in.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Achievements: thresholds raise an achievement's level and bonus, the overview shows them and
	/// progress goes to the sign-in stand-in (Social) once signed in.
	/// </summary>
	public class AchievementTests
	{
		/// <summary>
		/// Path prefix for the first resource achievement, which the assertions show to be the
		/// maximum-money one; field names are appended to it.
		/// </summary>
		const string MaxMoney = "AchievementOverview.ResourceAchievements.0.";
		/// <summary>
		/// Prefix for the first component-tier achievement, whose level follows the lowest tier
		/// among the rocket's components.
		/// </summary>
		const string RocketTier = "AchievementOverview.ComponentTierAchievements.0.";

		[Fact]
		public void AMoneyThresholdRaisesTheAchievementAndItsBonusAndIsReportedToSignIn()
		{
			var s = Session.Running();
			// Signing in first means the level rise below is reported to Social at once rather
			// than held back.
			s.Run("call Options.AuthProviders.0.OnSignIn");
			Assert.Equal("0", s.Get(MaxMoney + "AchievementLevel"));

			// 5000 money crosses the first threshold: level 1, Roman numeral text, a
			// level-specific icon and an income multiplier of 1.05, which becomes 1.1 at level 2.
			s.Give("Money", 5000);
			Assert.Equal("1", s.Get(MaxMoney + "AchievementLevel"));
			Assert.Equal("- I", s.Get(MaxMoney + "AchievementLevelText"));
			Assert.Equal("UI-AchievementMaxMoney1", s.Get(MaxMoney + "Icon"));
			Assert.Equal(1.05, s.Number("MoneyIncomeAchievementsMultiplier"), 6);
			Assert.Equal(100, Social.Achievements["ach_money_1"]);

			// A further 200000 reaches level 2 but not 3, so ach_money_2 is reported and
			// ach_money_3 is not.
			s.Give("Money", 200000);
			Assert.Equal("2", s.Get(MaxMoney + "AchievementLevel"));
			Assert.Equal(1.1, s.Number("MoneyIncomeAchievementsMultiplier"), 6);
			Assert.True(Social.Achievements.ContainsKey("ach_money_2"));
			Assert.False(Social.Achievements.ContainsKey("ach_money_3"));

			s.Run("call OpenAchievements");
			Assert.Equal("True", s.Get("AchievementOverviewDisplayed"));
			Assert.Equal("AchievementMaxMoney", s.Get("AchievementOverview.ChangedAchievement.Achievement.Name"));
		}

		[Fact]
		public void ProgressMadeSignedOutIsKeptAndReportedOnSignIn()
		{
			var s = Session.Running();
			// Signing in and then out leaves the session signed out, so the level reached next is
			// stored but nothing is sent to Social.
			s.Run("call Options.AuthProviders.0.OnSignIn", "call Options.AuthProviders.0.OnSignOut");
			s.Give("Money", 5000);
			Assert.Equal("1", s.Get(MaxMoney + "AchievementLevel"));
			Assert.Empty(Social.Achievements);

			// The tick lets the sign-in finish; the stored level is then reported along with a
			// money leaderboard score of 3.
			s.Run("call Options.AuthProviders.0.OnSignIn", "tick 0.1");
			Assert.Equal("True", s.Get("Options.SignedIn"));
			Assert.Equal(100, Social.Achievements["ach_money_1"]);
			Assert.Equal(3, Social.Scores["lb_Money"]);
		}

		[Fact]
		public void OpeningThePlatformScreensSignsInFirst()
		{
			var s = Session.Running();
			// Opening the leaderboards while signed out signs in first; the tick lets that
			// complete before the flags are read.
			s.Run("call AchievementOverview.AuthProviderAchievements.0.OpenSocialLeaderboards", "tick 0.1");
			Assert.Equal("True", s.Get("AchievementOverview.AuthProviderAchievements.0.SignedIn"));
			Assert.Equal("True", s.Get("Options.SignedIn"));
			s.Run("call AchievementOverview.AuthProviderAchievements.0.OpenSocialAchievements");
			Assert.Equal("Local Player", s.Get("AchievementOverview.AuthProviderAchievements.0.Username"));
		}

		[Fact]
		public void TheTierAchievementFollowsTheLowestComponentTier()
		{
			var s = Session.Running();
			s.Model.SaveData.Resources["Money"] = 10000000;
			s.Give("Science", 10000000);
			// HUD row 0 is the fins, row 2 the cockpit, both at tier 0; the engine is at tier 1.
			s.Run("call RocketHUD.UpgradeableComponents.0.OnUpgrade", "tick 6");
			// HUD row 0 maps to save component 2 here; the tier achievement stays at 0 because the
			// cockpit is still at tier 0, and the row's effect reads 1, meaning no boost.
			Assert.Equal("1", s.Get("Model.SaveData.Slots.0.Components.2.Tier"));
			Assert.Equal("0", s.Get(RocketTier + "AchievementLevel"));
			Assert.Equal("1", s.Get("RocketHUD.UpgradeableComponents.0.AchievementsEffect"));

			// Upgrading the cockpit lifts the lowest tier to 1, so the tier achievement reaches
			// level 1, MaxTierRocket records it and row 0's effect becomes 1.1.
			s.Run("call RocketHUD.UpgradeableComponents.2.OnUpgrade", "tick 6");
			Assert.Equal("1", s.Get(RocketTier + "AchievementLevel"));
			Assert.Equal("1", s.Get("Model.SaveData.MaxTierRocket"));
			Assert.Equal("1.1", s.Get("RocketHUD.UpgradeableComponents.0.AchievementsEffect"));
		}
	}
}
