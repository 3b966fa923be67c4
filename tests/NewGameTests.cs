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
		}
	}
}
