/*
 * Tracks an achievement based on how many characters are owned. UpdateAchievementValue also runs
 * in the constructor. It asks the data manager for the transaction definitions matching five
 * character tags and counts those whose item amount is not negative. It then counts
 * characterAmounts thresholds from the first until one is above that total. For each threshold
 * reached, it executes the effect transaction at the same position if that transaction's item
 * amount is above zero.
 */
using Melnovia;
using System.Collections.Generic;

namespace IdleRocket
{
    public class CrewAmountAchievementEffectDefinition : AchievementEffectDefinition
    {
        public string AchievementTitle;
        private IdleRocketGame game;
        private int[] characterAmounts;
        private string[] effectTransactions;
        private BonusEffect effect;

        private int currentAchievementValue { get; set; }

        public CrewAmountAchievementEffectDefinition(IdleRocketGame game, string title, int effectIndex, int[] characterAmounts, string[] effectTransactions, string[] socialAchievementIds, string socialLeaderboardId)
            : base(title, effectIndex, 1, socialAchievementIds, socialLeaderboardId)
        {
            this.game = game;
            this.characterAmounts = characterAmounts;
            this.effectTransactions = effectTransactions;
            this.AchievementTitle = title;
            // Computing the value here means effect transactions can already be executed while the
            // object is being constructed.
            this.UpdateAchievementValue();
        }

        public override int GetCurrentAchievementValue() { return currentAchievementValue; }

        public override int GetMaxAchievementValue() { return this.characterAmounts.Length; }

        public void UpdateAchievementValue()
        {
            int index = 0;
            bool reached;
            int ownedCharacters = 0;
            List<string> characterTags = new List<string>();
            characterTags.Add("FTUECharacter");
            characterTags.Add("Common");
            characterTags.Add("Uncommon");
            characterTags.Add("Rare");
            characterTags.Add("Event");
            TransactionDefinition[] transactionDefinitionsWithTags = MelnoviaMain.Instance.DataManager.GetTransactionDefinitionsWithTags(characterTags);
            for (int i = 0; i < transactionDefinitionsWithTags.Length; ++i)
            {
                // An amount of exactly 0 passes this test, so only negative amounts are left out
                // of the count.
                if (MelnoviaMain.Instance.DataManager.GetItemAmount(transactionDefinitionsWithTags[i].TransactionId, 0.0, 0.0) >= 0)
                    ++ownedCharacters;
            }
            // characterAmounts must be non-empty, and effectTransactions must be at least as long.
            // Example: amounts {1, 5, 10} with 6 owned reach the first two thresholds, which may
            // execute effectTransactions[0] and [1], and store 2.
            do
            {
                reached = this.characterAmounts[index] <= ownedCharacters;
                if (reached)
                {
                    ++index;
                    // index has just been incremented, so index - 1 is the threshold that just
                    // passed. Its transaction runs only while its item amount is above zero.
                    if (MelnoviaMain.Instance.DataManager.GetItemAmount(this.effectTransactions[index - 1], 0.0, 0.0) > 0.0)
                        MelnoviaMain.Instance.DataManager.ExecuteTransaction(this.effectTransactions[index - 1], false, true, 1);
                    if (index > this.characterAmounts.Length)
                        break;
                }
                else
                    reached = false;
            }
            while (reached && index < this.characterAmounts.Length);
            currentAchievementValue = index;
        }
    }
}
