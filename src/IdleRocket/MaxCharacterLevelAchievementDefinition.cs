/*
 * Plain data holder for a character-level achievement: title, next-level text, level thresholds,
 * effect transaction ids, social achievement and leaderboard ids, effect index and icons.
 */
namespace IdleRocket
{
    public class MaxCharacterLevelAchievementDefinition
    {
        public string AchievementTitle;
        public string NextLevelText;
        public int[] MaxLevels;
        public string[] EffectTransactions;
        public string[] SocialAchievementIds;
        public string SocialLeaderboardId;
        public string EffectIndex;
        public string[] Icon;
    }
}
