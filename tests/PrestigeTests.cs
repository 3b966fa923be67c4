/*
 * Check prestige on a game that has flown once, collected the first goal and upgraded the engine:
 * confirming runs the reset inside the prestige animation, aborting changes nothing, and a
 * prestige uses up the Prestige item until an hour away returns it. PlayedGame builds that state
 * and asserts it, so each test starts from engine level 2, tier 1.
 */
using Xunit;

namespace Game.Tests
{
	/// <summary>Prestige: the confirmation, the PrestigeAnimation view's reset, and the Prestige timer.</summary>
	public class PrestigeTests
	{
		const string Engine = "RocketHUD.UpgradeableComponents.1.";

		/// <summary>A new game with the first goal collected and the engine upgraded once.</summary>
		static Session PlayedGame()
		{
			var s = Session.Running();
			s.Run("call SelectedStructureContext.OnClicked", "tick 12", "call RocketHUD.Map.DestinationSelection.DestinationContexts.0.OnClickReward", "tick 0.1");
			s.Run("call " + Engine + "OnUpgrade", "tick 0.1");
			Assert.Equal("2", s.Get(Engine + "Level"));
			Assert.Equal("1", s.Get(Engine + "Tier"));
			return s;
		}

		[Fact]
		public void ConfirmedPrestigeRunsTheResetInTheAnimationAndRaisesTheBonus()
		{
			var s = PlayedGame();
			s.Run("call TogglePrestigeDisplayed", "tick 0.1");
			Assert.Equal("True", s.Get("PrestigeDisplayed"));
			Assert.Equal("True", s.Get("PrestigeContext.CanPrestige"));
			// Before prestiging the bonus is 1 and the next one would raise it to 1.01.
			Assert.Equal("Now", s.Get("PrestigeContext.TimeToNextPrestige"));
			Assert.Equal("1", s.Get("PrestigeContext.CurrentMultiplier"));
			Assert.Equal("1.01", s.Get("PrestigeContext.NewMultiplier"));
			double score = s.Number("Model.PrestigeScore");

			s.Run("call PrestigeContext.Prestige");
			Assert.Equal("True", s.Get("GenericConfirmPopupDisplayed"));
			s.Run("call GenericConfirmPopup.OnConfirm");
			Assert.Equal("True", s.Get("PrestigeContext.EffectRunning"));
			// Right after confirming, the animation shows while the engine is still level 2; the
			// reset waits for it to end.
			s.Run("tick 0.1");
			Assert.Equal("True", s.Get("PrestigeAnimation.isActiveAndEnabled"));
			Assert.Equal("False", s.Get("PrestigeDisplayed"));
			Assert.Equal("2", s.Get(Engine + "Level"));

			// Three seconds on, the effect has ended, the engine is back to level 1 tier 0, money
			// is 0, the score read before is kept as the maximum and the bonus is 1.01.
			s.Run("tick 3");
			Assert.Equal("False", s.Get("PrestigeContext.EffectRunning"));
			Assert.Equal("False", s.Get("PrestigeAnimation.isActiveAndEnabled"));
			Assert.Equal("1", s.Get(Engine + "Level"));
			Assert.Equal("0", s.Get(Engine + "Tier"));
			Assert.Equal("0", s.Get("Money"));
			Assert.Equal(score, s.Number("Model.SaveData.MaxPrestigeScore"));
			Assert.Equal("1.01", s.Get("PrestigeContext.CurrentMultiplier"));
		}

		[Fact]
		public void ADeclinedPrestigeChangesNothing()
		{
			var s = PlayedGame();
			// Aborting and then waiting three seconds leaves the engine and the single Prestige
			// item as they were.
			s.Run("call TogglePrestigeDisplayed", "call PrestigeContext.Prestige", "call GenericConfirmPopup.OnAbort", "tick 3");
			Assert.Equal("False", s.Get("GenericConfirmPopupDisplayed"));
			Assert.Equal("False", s.Get("PrestigeContext.EffectRunning"));
			Assert.Equal("2", s.Get(Engine + "Level"));
			Assert.Equal(1, s.Item("Prestige"));
		}

		[Fact]
		public void AfterAPrestigeTheNextOneWaitsAnHour()
		{
			var s = PlayedGame();
			s.Run("call TogglePrestigeDisplayed", "call PrestigeContext.Prestige", "call GenericConfirmPopup.OnConfirm", "tick 3");
			// The prestige used up the Prestige item, so the next one shows about an hour left.
			Assert.Equal(0, s.Item("Prestige"));
			Assert.Equal("False", s.Get("PrestigeContext.CanPrestige"));
			Assert.StartsWith("59min", s.Get("PrestigeContext.TimeToNextPrestige"));

			// Away(3600) returns an hour later with the item back and the 1.01 bonus kept.
			s = s.Away(3600);
			Assert.Equal(1, s.Item("Prestige"));
			Assert.Equal("True", s.Get("PrestigeContext.CanPrestige"));
			Assert.Equal("1.01", s.Get("PrestigeContext.CurrentMultiplier"));
		}
	}
}
