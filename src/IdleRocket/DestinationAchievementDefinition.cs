/*
 * Plain data holder for a destination achievement: title, next-level text, destination transaction
 * ids, effect values, social achievement ids, leaderboard id, effect index and icons.
 */
namespace IdleRocket
{
    public class DestinationAchievementDefinition
    {
        public string AchievementTitle;
        public string NextLevelText;
        public string[] TransactionIds;
        public double[] EffectValues;
        public string[] SocialAchievementId;
        public string SocialLeaderboardId;
        public string EffectIndex;
        public string[] Icon;
    }
}
