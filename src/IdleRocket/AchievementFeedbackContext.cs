/*
 * Data-bound holder that exposes one AchievementContext to the UI and returns the game context it
 * was created with; its Update does no per-frame work.
 */
namespace IdleRocket
{
	using Slash.Unity.DataBind.Core.Data;
	using Slash.Unity.DataBind.Core.Presentation;
	using Melnovia;

	public class AchievementFeedbackContext : UpdatedContext
	{
		public AchievementFeedbackContext(AchievementContext achievement, IdleRocketGameContext gameContext)
		{
			this.gameContext = gameContext;
			this.Achievement = achievement;
		}

		private IdleRocketGameContext gameContext;
		private Property<AchievementContext> achievementProperty = new Property<AchievementContext>();
		public AchievementContext Achievement
		{
			get
			{
				return this.achievementProperty.Value;
			}
			set
			{
				this.achievementProperty.Value = value;
			}
		}

		/// <summary>
		/// Gives bound UI code access to the game context passed at construction.
		/// </summary>
		public IdleRocketGameContext GetParentContext()
		{
			return this.gameContext;
		}

		public override void Update(float elapsed)
		{
		}
	}
}
