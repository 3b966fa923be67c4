/*
 * Bonus effect that grows with the best prestige score, amounting to 1 + score / 25000. UpdateTo
 * recomputes the amount only when SaveData.MaxPrestigeScore changes. GetAchievementEffectForValue
 * instead uses the current score that UpdateAchievementValue copies from game.PrestigeScore.
 */
using Melnovia;

namespace IdleRocket
{
	public class PrestigeEffectDefinition : AchievementEffectDefinition
	{
		IdleRocketGame game;
		public PrestigeEffectDefinition(string title, int effectIndex, int effectCategory, IdleRocketGame game) : base(title, effectIndex, effectCategory)
		{

			lastPrestigeScore = game.SaveData.MaxPrestigeScore; 
			EffectAmount = GetValueForScore(lastPrestigeScore);
			this.game = game;
		}



		private double currentPrestigeScore { get; set; }
		private double lastPrestigeScore { get; set; }

		#region AchievementEffectDefinition
		public double GetCurrentAchievementValue1()
		{
			return currentPrestigeScore;
		}

		public override double GetAchievementEffectForValue(int newValue)
		{
			return GetValueForScore(currentPrestigeScore);
		}

		public double GetValueForScore(double prestigeScore)
		{
			// A score of 50,000 gives 1 + 2 = 3, and a score of 0 gives 1.
			return 1 + (prestigeScore / 25000d);
		}

		public void UpdateAchievementValue()
		{
			currentPrestigeScore = game.PrestigeScore;
		}

		public override bool UpdateTo(double absTimeInGame)
		{
			if (lastPrestigeScore != game.SaveData.MaxPrestigeScore)
			{
				lastPrestigeScore = game.SaveData.MaxPrestigeScore;
				EffectAmount = GetValueForScore(lastPrestigeScore);
				return true;
			}
			return false;
		}
		#endregion
	}
}
