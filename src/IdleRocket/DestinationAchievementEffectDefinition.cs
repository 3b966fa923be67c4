/*
 * Tracks a destination achievement. The count is the number of listed destinations, taken in
 * order, whose tier is at or below the tier of the best destination saved for one structure type.
 * The first transaction id chooses the saved destination. An id containing "Rocket" uses
 * MaxRocketMoneyDestination, "SpaceStation" uses MaxSpaceStationScienceDestination, and
 * "SpaceBase" uses MaxSpaceBaseMoneyDestination. Any other id counts nothing. The count maps to an
 * effect value, with 1.0 at zero.
 */
using Melnovia;

namespace IdleRocket
{
    public class DestinationAchievementEffectDefinition : AchievementEffectDefinition
    {
        public string AchievementTitle;
        private string[] transactionIds;
        private double[] effectValues;
        private IdleRocketGame game;

        private int currentAchievementValue { get; set; }

        /// <summary>
        /// Unlike its sibling classes, this constructor takes effectIndex before title. It computes
        /// the count at once.
        /// </summary>
        public DestinationAchievementEffectDefinition(IdleRocketGame game, int effectIndex, string title, string[] transactionIds, double[] effectValues, string[] socialAchievementIds, string socialLeaderboardId)
            : base(title, effectIndex, 1, socialAchievementIds, socialLeaderboardId)
        {
            this.game = game;
            this.transactionIds = transactionIds;
            this.AchievementTitle = title;
            this.effectValues = effectValues;
            this.UpdateAchievementValue();
        }

        public override int GetCurrentAchievementValue() { return currentAchievementValue; }

        public override int GetMaxAchievementValue() { return this.transactionIds.Length; }

        public override double GetAchievementEffectForValue(int newValue)
        {
            // A value n reads effectValues[n - 1], so effectValues needs at least as many entries
            // as transactionIds.
            return newValue == 0 ? 1.0 : this.effectValues[newValue - 1];
        }

        public void UpdateAchievementValue()
        {
            int index = 0;
            bool reached;
            do
            {
                // Only transactionIds[0] decides the branch, so every listed id is compared with
                // the same saved destination. The array must not be empty. Example: ids with tiers
                // 1, 3 and 6 against a saved destination of tier 4 count 2.
                if (transactionIds[0].Contains("Rocket"))
                    reached = Definitions.GetDestinationDefinition(transactionIds[index]).Tier <= Definitions.GetDestinationDefinition(game.SaveData.MaxRocketMoneyDestination).Tier;
                else if (transactionIds[0].Contains("SpaceStation"))
                    reached = Definitions.GetDestinationDefinition(transactionIds[index]).Tier <= Definitions.GetDestinationDefinition(game.SaveData.MaxSpaceStationScienceDestination).Tier;
                else
                    reached = transactionIds[0].Contains("SpaceBase") && Definitions.GetDestinationDefinition(transactionIds[index]).Tier <= Definitions.GetDestinationDefinition(game.SaveData.MaxSpaceBaseMoneyDestination).Tier;
                if (reached)
                {
                    ++index;
                    if (index > transactionIds.Length)
                        break;
                }
                else
                    reached = false;
            }
            while (reached && index < this.transactionIds.Length);
            currentAchievementValue = index;
        }
    }
}
