/*
 * Tracks a tiered achievement for one structure as a count of the minTiers thresholds it has
 * reached. The structure definition's Type ("Rocket", "SpaceStation" or "SpaceBase") chooses which
 * maximum tier saved in SaveData is checked. UpdateAchievementValue takes the lowest tier among
 * the structure's first three components and raises that saved maximum if the new tier is higher.
 * It then counts thresholds from the first until one is not met. GetAchievementEffectForValue
 * turns the count into an effect value. When the structure passed in is null, a flag is set and no
 * count is computed, so the value stays 0.
 */
using Melnovia;
using System;
using UnityEngine;

namespace IdleRocket
{
    public class ComponentTierEffectDefinition : AchievementEffectDefinition
    {
        public string AchievementTitle;
        private StructureModel structure;
        private int[] minTiers;
        private double[] effectValues;
        private BonusEffect effect;
        private bool structureWasNull;

        private int currentAchievementValue { get; set; }

        /// <summary>
        /// The third base argument is 1. averageTiers is stored as minTiers, and only the leading
        /// run of met thresholds is counted, so an entry is checked only after every earlier one
        /// has passed.
        /// </summary>
        public ComponentTierEffectDefinition(StructureModel structure, string title, int effectIndex, int[] averageTiers, double[] effectValues, string[] socialAchievementIds, string socialLeaderboardId)
            : base(title, effectIndex, 1, socialAchievementIds, socialLeaderboardId)
        {
            this.structure = structure;
            this.minTiers = averageTiers;
            this.effectValues = effectValues;
            this.AchievementTitle = title;
            if (structure != null)
            {
                string type = structure.GetStructureDefinition().Type;
                if (type.Equals("Rocket"))
                    effect = BonusEffect.RocketAttribute;
                else if (type.Equals("SpaceStation"))
                    effect = BonusEffect.SpaceStationAttribute;
                else if (type.Equals("SpaceBase"))
                    effect = BonusEffect.SpaceBaseAttribute;
                // Computes the starting count at once. This can already raise the saved maximum
                // tier in SaveData during construction.
                UpdateAchievementValue();
            }
            else
                structureWasNull = true;
        }

        public override int GetCurrentAchievementValue() { return currentAchievementValue; }

        public override int GetMaxAchievementValue() { return minTiers.Length; }

        public override double GetAchievementEffectForValue(int newValue)
        {
            // A value of 0 maps to a neutral 1.0, and a value n reads effectValues[n - 1], so 2
            // reads effectValues[1]. effectValues needs at least as many entries as minTiers.
            return newValue == 0 ? 1.0 : effectValues[newValue - 1];
        }

        public StructureModel GetStructure() { return structure; }

        public void UpdateAchievementValue()
        {
            if (this.structure != null)
            {
                // Applies the same Type-to-effect mapping as the constructor, for an instance
                // whose constructor saw a null structure.
                if (this.structureWasNull)
                {
                    string type = this.structure.GetStructureDefinition().Type;
                    if (type.Equals("Rocket"))
                        this.effect = BonusEffect.RocketAttribute;
                    else if (type.Equals("SpaceStation"))
                        this.effect = BonusEffect.SpaceStationAttribute;
                    else if (type.Equals("SpaceBase"))
                        this.effect = BonusEffect.SpaceBaseAttribute;
                }
                // The structure tier is the lowest of components 0, 1 and 2. Tiers 4, 6 and 5 give
                // 4. The structure needs at least three components.
                int lowestOfFirstTwo = Mathf.Min(this.structure.Components[0].Tier, this.structure.Components[1].Tier);
                int structureTier = Mathf.Min(lowestOfFirstTwo, this.structure.Components[2].Tier);
                int index = 0;
                bool reached;
                // minTiers must hold at least one entry, because the first comparison runs before
                // any length test. Each pass compares the saved maximum for the chosen effect with
                // minTiers[index]. The loop stops at the first unmet threshold or after the last
                // one.
                do
                {
                    if (this.effect == BonusEffect.RocketAttribute)
                    {
                        // The saved maximum only moves up. A current tier below it leaves it
                        // unchanged, so progress is judged against the highest tier recorded.
                        if (structureTier > this.structure.Game.SaveData.MaxTierRocket)
                            this.structure.Game.SaveData.MaxTierRocket = structureTier;
                        reached = this.structure.Game.SaveData.MaxTierRocket >= this.minTiers[index];
                    }
                    else if (this.effect == BonusEffect.SpaceStationAttribute)
                    {
                        if (structureTier > this.structure.Game.SaveData.MaxTierSpaceStation)
                            this.structure.Game.SaveData.MaxTierSpaceStation = structureTier;
                        reached = this.structure.Game.SaveData.MaxTierSpaceStation >= this.minTiers[index];
                    }
                    else if (this.effect == BonusEffect.SpaceBaseAttribute)
                    {
                        if (structureTier > this.structure.Game.SaveData.MaxTierSpaceBase)
                            this.structure.Game.SaveData.MaxTierSpaceBase = structureTier;
                        reached = this.structure.Game.SaveData.MaxTierSpaceBase >= this.minTiers[index];
                    }
                    else
                        reached = false;
                    if (reached)
                    {
                        ++index;
                        if (index > this.minTiers.Length)
                            break;
                    }
                    else
                        reached = false;
                }
                while (reached && index < this.minTiers.Length);
                // Example: thresholds {2, 5, 8} with a saved maximum of 6 pass 2 and 5 and fail 8,
                // which stores 2.
                this.currentAchievementValue = index;
            }
        }
    }
}
