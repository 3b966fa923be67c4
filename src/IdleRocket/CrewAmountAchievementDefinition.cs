/*
 * Plain data holder for a crew-size achievement: title, next-level text, required character
 * counts, effect transaction ids, social achievement and leaderboard ids, effect index and icons.
 */
namespace IdleRocket
{
    public class CrewAmountAchievementDefinition
    {
        public string AchievementTitle;
        public string NextLevelText;
        public int[] CharacterAmounts;
        public string[] EffectTransactions;
        public string[] SocialAchievementIds;
        public string SocialLeaderboardId;
        public string EffectIndex;
        public string[] Icon;
    }
}
