/*
 * Tracks an achievement based on the highest level any character has reached.
 * UpdateAchievementValue scans game.Characters.AllCharacters for that top level. It then counts
 * maxLevels thresholds from the first until one is above the top level. For each threshold
 * reached, it executes the effect transaction at the same position if that transaction's item
 * amount is above zero. The constructor calls it, so game and its character list must already be
 * set up.
 */
using Melnovia;

namespace IdleRocket
{
    public class MaxCharacterLevelAchievementEffectDefinition : AchievementEffectDefinition
    {
        public string AchievementTitle;
        private IdleRocketGame game;
        private int[] maxLevels;
        private string[] effectTransactions;
        private BonusEffect effect;

        private int currentAchievementValue { get; set; }

        public MaxCharacterLevelAchievementEffectDefinition(IdleRocketGame game, string title, int effectIndex, int[] maxLevels, string[] effectTransactions, string[] socialAchievementIds, string socialLeaderboardId)
            : base(title, effectIndex, 1, socialAchievementIds, socialLeaderboardId)
        {
            this.game = game;
            this.maxLevels = maxLevels;
            this.effectTransactions = effectTransactions;
            this.AchievementTitle = title;
            this.UpdateAchievementValue();
        }

        public override int GetCurrentAchievementValue() { return currentAchievementValue; }

        public override int GetMaxAchievementValue() { return this.maxLevels.Length; }

        public void UpdateAchievementValue()
        {
            int index = 0;
            bool reached;
            int topLevel = 0;
            // topLevel starts at 0. With no characters, or none above level 0, only thresholds of
            // 0 or less are met.
            for (int i = 0; i < this.game.Characters.AllCharacters.Length; ++i)
            {
                if (this.game.Characters.AllCharacters[i].Level > topLevel)
                    topLevel = this.game.Characters.AllCharacters[i].Level;
            }
            // maxLevels must hold at least one entry. Example: thresholds {10, 25, 50} with a top
            // level of 30 pass two, which may execute effectTransactions[0] and [1], and store 2.
            do
            {
                reached = this.maxLevels[index] <= topLevel;
                if (reached)
                {
                    ++index;
                    // index - 1 is the threshold that just passed. Its transaction runs only when
                    // its item amount is above zero.
                    if (MelnoviaMain.Instance.DataManager.GetItemAmount(this.effectTransactions[index - 1], 0.0, 0.0) > 0.0)
                        MelnoviaMain.Instance.DataManager.ExecuteTransaction(this.effectTransactions[index - 1], false, true, 1);
                    if (index > this.maxLevels.Length)
                        break;
                }
                else
                    reached = false;
            }
            while (reached && index < this.maxLevels.Length);
            currentAchievementValue = index;
        }
    }
}
