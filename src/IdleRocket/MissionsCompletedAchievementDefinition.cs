/*
 * Plain data holder for a missions-completed achievement: title, next-level text, mission
 * thresholds, effect values, social achievement and leaderboard ids, effect index and icons.
 */
namespace IdleRocket
{
    public class MissionsCompletedAchievementDefinition
    {
        public string AchievementTitle;
        public string NextLevelText;
        public int[] MissionsCompleted;
        public double[] EffectValues;
        public string[] SocialAchievementIds;
        public string SocialLeaderboardId;
        public string EffectIndex;
        public string[] Icon;
    }
}
