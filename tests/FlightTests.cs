/*
 * Drive a running game through player commands and simulated time to check flights end to end: a
 * launch makes the selected structure busy, landing pays and stops it, and assigning crew turns on
 * autostart so it relaunches by itself. Other tests cover destination rewards and selection on the
 * map, the speed-up popup paid in contract resource or premium with its clamped steps and refund,
 * the supernova that pays only while active, and the background object that pays a few seconds of
 * income. Each test starts from its own new session, and each "tick" advances the simulation by
 * the given seconds before the next assertion.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>Flights: launch, landing and pay, destinations, speed-up, supernova and background objects.</summary>
	public class FlightTests
	{
		[Fact]
		public void ALaunchedRocketFliesLandsPaysAndLaunchesAgainWithCrew()
		{
			var s = Session.Running();
			s.Run("call SelectedStructureContext.OnClicked", "tick 1");
			// One second after launch the rocket is busy and has left the ground, so its height is
			// above zero.
			Assert.Equal("True", s.Get("SelectedStructureContext.Model.IsBusy"));
			Assert.True(s.Number("SelectedStructureContext.Height") > 0);

			// Twelve more seconds are enough for the first flight to land: it stops being busy,
			// marks its destination reached and pays money.
			s.Run("tick 12");
			Assert.Equal("False", s.Get("SelectedStructureContext.Model.IsBusy"));
			Assert.Equal("True", s.Get("SelectedStructureContext.Model.ReachedDestination"));
			double paid = s.Resource("Money");
			Assert.True(paid > 0);
			// Without crew it waits for the next launch.
			s.Run("tick 5");
			Assert.Equal("False", s.Get("SelectedStructureContext.Model.IsBusy"));
			// Money unchanged after five idle seconds shows that no second flight started without
			// crew.
			Assert.Equal(paid, s.Resource("Money"));

			// Opens the first crew slot's selection, picks the first offered crew member and
			// closes the popup; one tick later autostart is on and the rocket is flying again.
			s.Run("call RocketHUD.AssignedCrew.0.OnCrewSelection", "call RocketHUD.CrewSelection.PageSelection.SelectableObjects.0.OnClick", "call RocketHUD.HideCrewSelection", "tick 1");
			Assert.Equal("True", s.Get("SelectedStructureContext.Model.IsAutostart"));
			Assert.Equal("True", s.Get("SelectedStructureContext.Model.IsBusy"));
			s.Run("tick 30");
			// Total money passing twice the first payout shows that the autostarted flights keep
			// paying while no command is given.
			Assert.True(s.Resource("Money") > 2 * paid);
		}

		[Fact]
		public void TheHudLaunchButtonStartsTheSelectedStructure()
		{
			var s = Session.Running();
			// Selecting slot 1 and using the HUD button launches that structure only; slot 0's
			// rocket stays idle.
			s.Run("call AllSlots.1.OnSelectNewStructure", "call RocketHUD.OnLaunchRocket", "tick 1");
			Assert.Equal("True", s.Get("SelectedStructureContext.Model.IsBusy"));
			Assert.Equal("False", s.Get("AllSlots.0.Model.IsBusy"));
			s.Run("tick 25");
			// Slot 1's structure pays science rather than money, so positive science after 25 s
			// shows its flight landed.
			Assert.True(s.Resource("Science") > 0);
		}

		[Fact]
		public void DestinationRewardUnlocksTheNextDestinationsToSelect()
		{
			var s = Session.Running();
			s.Run("call RocketHUD.Map.OnOpenDestinationSelection", "tick 0.1");
			Assert.Equal("True", s.Get("RocketHUD.Map.ShowDestinationSelection"));
			// A new game offers a single destination, and it cannot be collected before any
			// flight.
			Assert.Equal("1", s.Get("RocketHUD.Map.DestinationSelection.DestinationContexts.Count"));
			Assert.Equal("False", s.Get("RocketHUD.Map.DestinationSelection.DestinationContexts.0.CanCollect"));
			s.Run("call RocketHUD.Map.OnCloseDestinationSelection");
			Assert.Equal("False", s.Get("RocketHUD.Map.ShowDestinationSelection"));

			// Reaching it opens the selection by itself.
			s.Run("call SelectedStructureContext.OnClicked", "tick 12");
			Assert.Equal("True", s.Get("RocketHUD.Map.ShowDestinationSelection"));
			Assert.Equal("True", s.Get("RocketHUD.Map.DestinationSelection.DestinationContexts.0.CanCollect"));
			s.Run("call RocketHUD.Map.DestinationSelection.DestinationContexts.0.OnClickReward", "tick 0.1");
			// Collecting the first reward gives 30 science and replaces the list with two newly
			// unlocked destinations, in this order.
			Assert.Equal(30, s.Resource("Science"));
			Assert.Equal("RocketMoney02", s.Get("RocketHUD.Map.DestinationSelection.DestinationContexts.0.DestinationId"));
			Assert.Equal("RocketScience01", s.Get("RocketHUD.Map.DestinationSelection.DestinationContexts.1.DestinationId"));

			// Selecting a destination makes it the rocket's current one; selecting the other from
			// the reopened map switches again and closes the selection.
			s.Run("call RocketHUD.Map.DestinationSelection.DestinationContexts.1.OnClickSelect", "tick 0.1");
			Assert.Equal("RocketScience01", s.Get("SelectedStructureContext.Model.CurrentDestination"));
			s.Run("call RocketHUD.Map.OnOpenDestinationSelection", "call RocketHUD.Map.DestinationSelection.DestinationContexts.0.OnClickSelect", "tick 0.1");
			Assert.Equal("RocketMoney02", s.Get("SelectedStructureContext.Model.CurrentDestination"));
			Assert.Equal("False", s.Get("RocketHUD.Map.ShowDestinationSelection"));
		}

		[Fact]
		public void SpeedUpIsPaidInContractResourceAndRefundsNinetyPercent()
		{
			var s = Session.Running();
			s.Run("call RocketHUD.OpenSpeedUp");
			Assert.Equal("True", s.Get("SpeedUpDisplayed"));
			// it opens at its lowest step, a 2x boost; without contract resource it is refused
			Assert.Equal("1", s.Get("SpeedUp.Multiplier"));
			// Stepping the time up and back leaves the offer at its opening step, so the boost
			// tried next is priced as at opening.
			s.Run("call SpeedUp.AddTimeStep", "call SpeedUp.ReduceTimeStep");
			s.Run("call SpeedUp.ApplyBoost", "tick 0.1");
			// With no contract resource the boost is refused and the speed multiplier stays 1.
			Assert.Equal("1", s.Get("SelectedStructureContext.Model.CurrentSpeedMultiplier"));

			s.Give("ContractResource", 1000);
			s.Run("call RocketHUD.OpenSpeedUp", "call SpeedUp.ApplyBoost", "tick 1");
			Assert.Equal("2", s.Get("SelectedStructureContext.Model.CurrentSpeedMultiplier"));
			// The boost, shown as step 1, doubles the speed and costs 100 of the 1000 given.
			Assert.Equal(900, s.Resource("ContractResource"));

			// Aborting the confirmation keeps the boost running.
			s.Run("call RocketHUD.OpenSpeedUp", "call SpeedUp.OnRefundBoost", "call GenericConfirmPopup.OnAbort");
			Assert.Equal("2", s.Get("SelectedStructureContext.Model.CurrentSpeedMultiplier"));
			// Confirming cancels the boost and refunds 90 percent of its 100 cost, bringing 900 up
			// to 990.
			s.Run("call SpeedUp.OnRefundBoost", "call GenericConfirmPopup.OnConfirm", "tick 0.1");
			Assert.Equal("1", s.Get("SelectedStructureContext.Model.CurrentSpeedMultiplier"));
			Assert.Equal(990, s.Resource("ContractResource"));
		}

		[Fact]
		public void SpeedUpStepsStayInTheirRanges()
		{
			var s = Session.Running();
			// Eight presses go past both limits, so the values read show the clamps: the
			// multiplier runs from 1 to 4 and the time step from 0 to 5.
			for (int i = 0; i < 8; i++) s.Run("call SpeedUp.AddMultipler", "call SpeedUp.AddTimeStep");
			Assert.Equal("4", s.Get("SpeedUp.Multiplier"));
			Assert.Equal("5", s.Get("SpeedUp.TimeStep"));
			for (int i = 0; i < 8; i++) s.Run("call SpeedUp.ReduceMultiplier", "call SpeedUp.ReduceTimeStep");
			Assert.Equal("1", s.Get("SpeedUp.Multiplier"));
			Assert.Equal("0", s.Get("SpeedUp.TimeStep"));
		}

		[Fact]
		public void SpeedUpByPremiumConvertsPremiumIntoTheBoost()
		{
			var s = Session.Running();
			// The popup's ContextHolderUpdater prices the offer while it shows.
			s.Run("call RocketHUD.OpenSpeedUp", "tick 0.1");
			Assert.Equal("35", s.Get("SpeedUp.IapPrice"));
			// The price of 35 premium taken from the starting 50 leaves the 15 asserted after the
			// purchase.
			s.Run("call SpeedUp.OnIAPSpeedUp", "tick 0.1");
			Assert.Equal("2", s.Get("SelectedStructureContext.Model.CurrentSpeedMultiplier"));
			Assert.Equal(15, s.Item("Premium"));

			// With 15 premium the price of 35 can't be met: the purchase box opens instead and no
			// premium is taken.
			s.Run("call RocketHUD.OpenSpeedUp", "tick 0.1", "call SpeedUp.OnIAPSpeedUp");
			Assert.Equal("True", s.Get("IapBoxDisplayed"));
			Assert.Equal(15, s.Item("Premium"));
		}

		[Fact]
		public void SupernovaPaysContractResourceOnlyWhileItShows()
		{
			var s = Session.Running();
			// Clicking the supernova before it shows pays nothing.
			s.Run("call AllSlots.1.OnSelectNewStructure", "call SelectedStructureContext.Supernova.OnClick");
			Assert.Equal(0, s.Resource("ContractResource"));
			// Relaunches up to 200 times, one second apart, until a supernova becomes active; the
			// assertion after the loop fails if none appears.
			for (int i = 0; i < 200 && s.Get("SelectedStructureContext.Supernova.ActiveSupernova") != "True"; i++)
			{
				s.Run("call SelectedStructureContext.OnClicked", "tick 1");
			}
			Assert.Equal("True", s.Get("SelectedStructureContext.Supernova.ActiveSupernova"));
			double before = s.Resource("ContractResource");
			// Tapping the active supernova pays once and ends it.
			s.Run("call SelectedStructureContext.Supernova.OnClick", "tick 0.1");
			Assert.InRange(s.Resource("ContractResource") - before, 28, 43); // tier 1, slot 1: 80% to 120% of 36
			Assert.Equal("False", s.Get("SelectedStructureContext.Supernova.ActiveSupernova"));
		}

		[Fact]
		public void BackgroundObjectPaysFiveToTenSecondsOfIncome()
		{
			var s = Session.Running();
			// the scene's view of the object, handed to its context; a tap puts the flying object back
			var view = s.Game.SelectedStructureContext.BgObjectContext.AnimationSetter;
			view.transform.localPosition = new Vector3(300, 0, 0);
			s.Run("call SelectedStructureContext.BgObjectContext.OnClick");
			Assert.Equal(Vector3.zero, view.transform.localPosition);
			// The payout lies between 5 and 10 seconds of the maximum money income.
			Assert.InRange(s.Resource("Money"), 5 * s.Number("Model.MaxMoneyPerSecond"), 10 * s.Number("Model.MaxMoneyPerSecond"));
			Assert.Equal("True", s.Get("SelectedStructureContext.BgObjectContext.HasBeenClicked"));
			s.Run("call AllSlots.1.OnSelectNewStructure", "tick 0.1");
			// Switching to slot 1 hands the same scene view to the new context, and that
			// structure's object pays science instead of money.
			Assert.Same(view, s.Game.SelectedStructureContext.BgObjectContext.AnimationSetter);
			s.Run("call SelectedStructureContext.BgObjectContext.OnClick");
			Assert.InRange(s.Resource("Science"), 5 * s.Number("Model.MaxSciencePerSecond"), 10 * s.Number("Model.MaxSciencePerSecond"));
		}
	}
}
