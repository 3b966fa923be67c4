/*
 * Plain leaderboard data: a title, a type name and a social leaderboard id.
 */
namespace IdleRocket
{
	public class LeaderboardDefinition
	{
		public string LeaderboardTitle;
		public string TypeName;
		public string SocialLeaderboardId;
	}
}
