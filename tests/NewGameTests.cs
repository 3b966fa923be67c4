/*
 * Start a session from nothing and tick it 5 seconds to check that a new game reaches RUNNING with
 * two structures in four slots, the first rocket selected, money and science at zero, and an
 * unaffordable slot purchase refused.
 */
using Xunit;

namespace Game.Tests
{
	public class NewGameTests
	{
		[Fact]
		public void GameStartReachesRunningWithANewGame()
		{
			var session = new Session();
			session.Run("tick 5");
			Assert.Equal("RUNNING", session.Get("Main.LoadingState"));
			Assert.Equal("2", session.Get("AllStructures.Count"));
			Assert.Equal("4", session.Get("AllSlots.Count"));
			Assert.Equal("Rocket1", session.Get("AllStructures.0.Definition.StructureId"));
			Assert.Equal("SpaceStationEarth", session.Get("AllStructures.1.Definition.StructureId"));
			Assert.Equal("Rocket1", session.Get("SelectedStructureContext.Definition.StructureId"));
			Assert.Equal("Money", session.Get("MoneyContext.Name"));
			Assert.Equal("0", session.Get("MoneyContext.Amount"));
			Assert.Equal("Science", session.Get("ScienceContext.Name"));
			Assert.Equal("0", session.Get("ScienceContext.Amount"));
			// The third slot costs 2000 money: with none it is refused and stays unowned.
			session.Run("call AllSlots.2.BuyStructure", "tick 0.1");
			// The refused purchase leaves the structure count at two and slot 2 unowned.
			Assert.Equal("2", session.Get("AllStructures.Count"));
			Assert.Equal("False", session.Get("AllSlots.2.IsOwned"));
		}
	}
}
