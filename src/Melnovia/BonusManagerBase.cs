/*
 * Combines effect definitions into one multiplier per effect index. Effects are stored by index
 * and then by category. Within a category the amounts add as bonuses over 1, and the category
 * totals are multiplied together. UpdateTo drives every registered definition each tick and
 * recomputes an index's cached multiplier whenever one of its definitions reports a changed
 * amount, so GetMultiplier(int) is a plain lookup. Boost effects are also kept in a separate list
 * so the next boost expiry can be found.
 */
using System.Collections.Generic;
using System.Linq;
using System;

namespace Melnovia
{
    public class BonusManagerBase
    {
        int maxEffects;
        int maxCategories;
        /// <summary>
        /// Cached result per effect index, written only by recalculateModifier.
        /// </summary>
        double[] multiplierValues;
        Dictionary<int, Dictionary<int, List<IEffectDefinition>>> multipliers = new Dictionary<int, Dictionary<int, List<IEffectDefinition>>>();
        List<IEffectDefinition> allEffects = new List<IEffectDefinition>();
        List<BoostEffectDefinition> allBoostEffects = new List<BoostEffectDefinition>();

        public BonusManagerBase(int maxEffects, int maxCategories)
        {
            this.maxEffects = maxEffects;
            this.maxCategories = maxCategories;
            multiplierValues = new double[maxEffects];
            // Runs during construction, so populateModifierValues overrides execute before any
            // subclass constructor body.
            initEffects();
        }

        private void initEffects()
        {
            for (int i = 0; i < maxEffects; ++i)
            {
                var e = new Dictionary<int, List<IEffectDefinition>>();
                multipliers.Add(i, e);
                for (int j = 0; j < maxCategories; ++j)
                {
                    var l = new List<IEffectDefinition>();
                    e.Add(j, l);
                }
                populateModifierValues(i);
                recalculateModifier(i);
            }
        }

        /// <summary>
        /// With all categories empty the result is 1. Example: category 0 holds amounts 1.5 and 2,
        /// giving 1 + 0.5 + 1 = 2.5, and category 1 holds 1.2. The multiplier is then 2.5 × 1.2 =
        /// 3.0.
        /// </summary>
        private void recalculateModifier(int effectIndex)
        {
            // Definitions with a negative index have no slot and are skipped.
            if (effectIndex < 0)
                return;

            double baseModifier = 1;

            var d = GetMultipliersForEffect(effectIndex);

            foreach (var kvp in d)
            {
                double catModifier = 1;
                var l = kvp.Value;
                for (int j = 0; j < l.Count; ++j)
                {
                    catModifier += l[j].EffectAmount - 1;
                }
                baseModifier *= catModifier;
            }

            multiplierValues[effectIndex] = baseModifier;
        }

        public double GetMultiplier(int effectIndex)
        {
            return multiplierValues[effectIndex];
        }

        /// <summary>
        /// Computed fresh from the current amounts rather than read from the cache, so it reflects
        /// a category even before the next UpdateTo.
        /// </summary>
        public double GetMultiplier(int effectIndex, int effectCategory)
        {
            double mod = 1;
            var l = GetMultipliersForEffect(effectIndex)[effectCategory];
            for (int i = 0; i < l.Count; ++i)
            {
                mod += l[i].EffectAmount - 1;
            }
            return mod;
        }

        public Dictionary<int, List<IEffectDefinition>> GetMultipliersForEffect(int effectIndex)
        {
            return multipliers[effectIndex];
        }

        public void UpdateTo(double absTimeInGame)
        {
            for (int i = 0; i < allEffects.Count; ++i)
            {
                // Recalculation runs once per reported change, so an index with several changed
                // definitions is recomputed once for each.
                bool needsRecalc = allEffects[i].UpdateTo(absTimeInGame);
                if (needsRecalc)
                {
                    recalculateModifier(allEffects[i].EffectIndex);
                }
            }
        }

        protected virtual void populateModifierValues(int effectIndex)
        {
        }

        /// <summary>
        /// Registers the definition for ticking and achievement resubmission only. It never enters
        /// the multiplier tables.
        /// </summary>
        public void AddScoreWithoutEffect(IEffectDefinition def)
        {
            allEffects.Add(def);
        }

        /// <summary>
        /// The new entry is not folded into the cached multiplier until its UpdateTo reports a
        /// change. Its category must lie in 0..maxCategories-1, or the dictionary lookup throws.
        /// </summary>
        public void AddEffect(int effectIndex, IEffectDefinition def)
        {
            AddScoreWithoutEffect(def);
            multipliers[effectIndex][def.EffectCategory].Add(def);
        }

        public void AddBoostEffect(int effectIndex, BoostEffectDefinition def)
        {
            AddEffect(effectIndex, def);
            allBoostEffects.Add(def);
        }

        /// <summary>
        /// Inactive boosts report float.MaxValue, so only running boosts pull the minimum down. For
        /// example, remaining times of 30 and inactive with maxTime 60 give 30.
        /// </summary>
        public float TimeToNextBoostEnd(double absTimeInGame, float maxTime)
        {
            if (allBoostEffects.Count == 0)
                return maxTime;
            return Math.Min(allBoostEffects.Min(e => e.GetTimeRemaining(absTimeInGame)), maxTime);
        }

        public void ReSubmitAchievement() {
            for (int i = 0; i < allEffects.Count; ++i) {
                if (allEffects[i] is AchievementEffectDefinition) {
                    (allEffects[i] as AchievementEffectDefinition).ReSubmitAchievement();
                }
            }
        }
    }
}
