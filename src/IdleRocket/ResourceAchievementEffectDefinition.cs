/*
 * Tracks an achievement against one resource's saved maximum, either SaveData.MaxMoney or
 * SaveData.MaxScience. The resource name is matched once in the constructor.
 * UpdateAchievementValue counts resourceAmounts thresholds from the first until one is above that
 * maximum. GetAchievementEffectForValue maps the count to an effect value, with 1.0 at zero.
 */
using Melnovia;

namespace IdleRocket
{
    public class ResourceAchievementEffectDefinition : AchievementEffectDefinition
    {
        public string AchievementTitle;
        private double[] resourceAmounts;
        private double[] effectValues;
        private bool isMoneyResource;
        private bool isScienceResource;
        private IdleRocketGame game;

        private int currentAchievementValue { get; set; }

        public ResourceAchievementEffectDefinition(IdleRocketGame game, string title, string resource, int effectIndex, double[] resourceAmounts, double[] effectValues, string[] socialAchievementIds, string socialLeaderboardId)
            : base(title, effectIndex, 1, socialAchievementIds, socialLeaderboardId)
        {
            this.game = game;
            // The match is exact and case-sensitive. Any name other than "Money" or "Science"
            // leaves both flags false, so the first pass fails without reading resourceAmounts and
            // the count stays 0.
            this.isMoneyResource = resource.Equals("Money");
            this.isScienceResource = resource.Equals("Science");
            this.AchievementTitle = title;
            this.resourceAmounts = resourceAmounts;
            this.effectValues = effectValues;
            this.UpdateAchievementValue();
        }

        public override int GetCurrentAchievementValue() { return currentAchievementValue; }

        public override int GetMaxAchievementValue() { return this.resourceAmounts.Length; }

        public override double GetAchievementEffectForValue(int newValue)
        {
            // A value n reads effectValues[n - 1], so effectValues needs as many entries as
            // resourceAmounts.
            return newValue == 0 ? 1.0 : this.effectValues[newValue - 1];
        }

        public void UpdateAchievementValue()
        {
            int index = 0;
            bool reached;
            do
            {
                // For Money or Science, resourceAmounts must not be empty, since the first
                // threshold is read before any length test. Example: thresholds {1e3, 1e6, 1e9}
                // with a saved maximum of 5e6 store 2.
                if (this.isMoneyResource)
                    reached = this.resourceAmounts[index] <= this.game.SaveData.MaxMoney;
                else if (this.isScienceResource)
                    reached = this.resourceAmounts[index] <= this.game.SaveData.MaxScience;
                else
                    reached = false;
                if (reached)
                {
                    ++index;
                    if (index > this.resourceAmounts.Length)
                        break;
                }
                else
                    reached = false;
            }
            while (reached && index < this.resourceAmounts.Length);
            currentAchievementValue = index;
        }
    }
}
