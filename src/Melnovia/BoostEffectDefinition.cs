/*
 * Provides a timed multiplier that is active while the player holds a positive amount of a given
 * transaction item, with that item amount doubling as the remaining time.
 */
using UnityEngine;

namespace Melnovia
{
    public class BoostEffectDefinition : IEffectDefinition
    {
        private string transactionId;
        private int boostStrength;
        private int effectIndex;
        private int effectCategory;

        public BoostEffectDefinition(int effectIndex, int effectCategory, string transactionId, int boostStrength)
        {
            this.effectIndex = effectIndex;
            this.effectCategory = effectCategory;
            this.transactionId = transactionId;
            this.boostStrength = boostStrength;
        }

        public int EffectIndex { get { return effectIndex; } }
        public int EffectCategory { get { return effectCategory; } }

        public double EffectAmount { get; private set; }

        public float GetTimeRemaining(double absTimeInGame)
        {
            // Inactive boosts return float.MaxValue, so they never win the minimum in
            // TimeToNextBoostEnd.
            float timeleft = MelnoviaMain.Instance.DataManager.GetItemAmount(transactionId, 0, absTimeInGame);
            if (timeleft > 0) return timeleft;
            return float.MaxValue;
        }

        public bool UpdateTo(double absTimeInGame)
        {
            bool isActive = MelnoviaMain.Instance.DataManager.GetItemAmount(transactionId, 0, absTimeInGame) > 0;
            double oldAmount = EffectAmount;
            // 1 is the neutral amount in the bonus sum. EffectAmount starts at 0, so the first
            // call reports a change unless the boost strength is 0.
            EffectAmount = isActive ? boostStrength : 1;
            return EffectAmount != oldAmount;
        }
    }
}
