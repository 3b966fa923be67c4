/*
 * Tracks an achievement based on SaveData.MissionsCompleted. It counts missionsCompleted
 * thresholds from the first until one is above the saved number. The count is computed in the
 * constructor and again on each UpdateAchievementValue call. GetAchievementEffectForValue maps it
 * to an effect value, with 1.0 at zero.
 */
using Melnovia;

namespace IdleRocket
{
    public class MissionsCompletedAchievementEffectDefinition : AchievementEffectDefinition
    {
        public string AchievementTitle;
        private IdleRocketGame game;
        private int[] missionsCompleted;
        private double[] effectValues;
        private BonusEffect effect;

        private int currentAchievementValue { get; set; }

        public MissionsCompletedAchievementEffectDefinition(IdleRocketGame game, string title, int effectIndex, int[] missionsCompleted, double[] effectValues, string[] socialAchievementIds, string socialLeaderboardId)
            : base(title, effectIndex, 1, socialAchievementIds, socialLeaderboardId)
        {
            this.game = game;
            this.missionsCompleted = missionsCompleted;
            this.effectValues = effectValues;
            this.AchievementTitle = title;
            this.UpdateAchievementValue();
        }

        public override int GetCurrentAchievementValue() { return currentAchievementValue; }

        public override int GetMaxAchievementValue() { return this.missionsCompleted.Length; }

        public override double GetAchievementEffectForValue(int newValue)
        {
            // A value n reads effectValues[n - 1], so 3 reads effectValues[2]. effectValues needs
            // as many entries as there are thresholds.
            return newValue == 0 ? 1.0 : this.effectValues[newValue - 1];
        }

        public void UpdateAchievementValue()
        {
            int index = 0;
            bool reached;
            // The first comparison runs before any length test, so missionsCompleted must not be
            // empty. Example: thresholds {5, 20, 100} with 42 missions completed store 2.
            do
            {
                reached = this.missionsCompleted[index] <= this.game.SaveData.MissionsCompleted;
                if (reached)
                {
                    ++index;
                    if (index > this.missionsCompleted.Length)
                        break;
                }
                else
                    reached = false;
            }
            while (reached && index < this.missionsCompleted.Length);
            currentAchievementValue = index;
        }
    }
}
