/*
 * Bonus effect whose amount is the "PremiumMultiplier" item amount, plus one while an income promo
 * is set. UpdateTo recomputes the amount on each call and reports true only when it differs from
 * the last amount seen.
 */
using Melnovia;

namespace IdleRocket
{
	public class PremiumMultiplierDefinition : AchievementEffectDefinition
	{
		IdleRocketGame game;
		public PremiumMultiplierDefinition(string title, int effectIndex, int effectCategory, IdleRocketGame game) : base(title, effectIndex, effectCategory)
		{
			// This runs before game is assigned and uses only MelnoviaMain, so it does not depend on
			// game.
			UpdateAchievementValue();
			lastEffectAmount = EffectAmount;
			this.game = game;
		}

		/// <summary>
		/// Ignores newValue and returns the amount last set by UpdateAchievementValue.
		/// </summary>
		public override double GetAchievementEffectForValue(int newValue)
		{
			return EffectAmount;
		}

		public void UpdateAchievementValue()
		{
			EffectAmount = ((MelnoviaMain.Instance.DataManager.GetItemAmount("PremiumMultiplier")));

			if (!string.IsNullOrEmpty(MelnoviaMain.Instance.DataManager.GetCurrentPromo("IsIncomePromo")))
			{
				EffectAmount += 1;
			}
		}

		private double lastEffectAmount = 0;
		public override bool UpdateTo(double absTimeInGame)
		{
			UpdateAchievementValue();
			if (EffectAmount != lastEffectAmount)
			{
				lastEffectAmount = EffectAmount;
				return true;
			}
			return false;
		}
	}
}
