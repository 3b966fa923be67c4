/*
 * Plain data holder for a resource achievement: title, next-level text, resource name, amount
 * thresholds, effect values, social achievement and leaderboard ids, effect index and icons.
 */
namespace IdleRocket
{
    public class ResourceAchievementDefinition
    {
        public string AchievementTitle;
        public string NextLevelText;
        public string Resource;
        public double[] ResourceAmounts;
        public double[] EffectValues;
        public string[] SocialAchievementIds;
        public string SocialLeaderboardId;
        public string EffectIndex;
        public string[] Icon;
    }
}
