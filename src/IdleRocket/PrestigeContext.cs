/*
 * Feeds the prestige panel: whether a prestige is possible and when, whether the feature is
 * unlocked, and the current and resulting money multipliers. It also shows the per-structure tiers
 * before and after a prestige. The constructor reads the structure names and the unlock
 * destination once. Update recomputes everything else each frame from the data manager, the save
 * data and the structures' component tiers. Prestige asks for confirmation through the game
 * context, and a confirmed answer toggles the prestige display and marks the effect as running.
 */
using System;
using Lean;
using Melnovia;
using Slash.Unity.DataBind.Core.Data;

namespace IdleRocket {
    public class PrestigeContext : UpdatedContext {
        IdleRocketGameContext gameContext;

        readonly BoolProperty canPrestigeProperty = new BoolProperty();
        readonly BoolProperty isUnlockedProperty = new BoolProperty();

        readonly Property<string> unlockDestinationProperty = new Property<string>();
        readonly Property<string> unlockDestinationTierProperty = new Property<string>();
        readonly Property<string> timeToNextPrestigeProperty = new Property<string>();

        readonly DoubleProperty currentMultiplierProperty = new DoubleProperty();
        readonly DoubleProperty newMultiplierProperty = new DoubleProperty();

        readonly DoubleProperty currentRocketTierProperty = new DoubleProperty();
        readonly DoubleProperty currentSpaceStationTierProperty = new DoubleProperty();
        readonly DoubleProperty currentSpaceBaseTierProperty = new DoubleProperty();
        readonly DoubleProperty newRocketTierProperty = new DoubleProperty();
        readonly DoubleProperty newSpaceStationTierProperty = new DoubleProperty();
        readonly DoubleProperty newSpaceBaseTierProperty = new DoubleProperty();

        readonly Property<string> rocketNameProperty = new Property<string>();
        readonly Property<string> spaceStationNameProperty = new Property<string>();
        readonly Property<string> spaceBaseNameProperty = new Property<string>();
        /// <summary>
        /// Set to true after a confirmed prestige. This class never sets it back to false.
        /// </summary>
        readonly Property<bool> EffectRunningProperty = new Property<bool>();


        /// <summary>
        /// Used as a destination id, not as a transaction: its destination definition supplies the
        /// unlock title and the tier threshold that IsUnlocked compares against.
        /// </summary>
        private const string unlockTransaction = "RocketMoney10";


        public PrestigeContext (IdleRocketGameContext parentContext) {
            gameContext = parentContext;

            UnlockDestination = Definitions.GetDestinationDefinition(unlockTransaction).Title;
            // Stored as the tier number followed by ": ", so tier 3 becomes "3: ".
            UnlockDestinationTier = Definitions.GetDestinationDefinition(unlockTransaction).Tier + ": ";

            // Each structure sets the name for its own slot kind. If several structures share a
            // kind, the last one in the list wins.
            for (int i = 0; i < parentContext.Model.Structures.Count; i++) {
                if (parentContext.Model.Structures[i].Slot.IsRocket) {
                    RocketName = parentContext.Model.Structures[i].GetStructureDefinition().StructureId;
                } else if (parentContext.Model.Structures[i].Slot.IsSpaceStation) {
                    SpaceStationName = parentContext.Model.Structures[i].GetStructureDefinition().StructureId;
                } else if (parentContext.Model.Structures[i].Slot.IsSpaceBase) {
                    SpaceBaseName = parentContext.Model.Structures[i].GetStructureDefinition().StructureId;
                }
            }
        }
        
        public bool CanPrestige {
            get { return this.canPrestigeProperty.Value; }
            set { this.canPrestigeProperty.Value = value; }
        }
        public bool IsUnlocked {
            get { return this.isUnlockedProperty.Value; }
            set { this.isUnlockedProperty.Value = value; }
        }
        public string UnlockDestination {
            get { return this.unlockDestinationProperty.Value; }
            set { this.unlockDestinationProperty.Value = value; }
        }
        public string UnlockDestinationTier {
            get { return this.unlockDestinationTierProperty.Value; }
            set { this.unlockDestinationTierProperty.Value = value; }
        }
        public string TimeToNextPrestige {
            get { return this.timeToNextPrestigeProperty.Value; }
            set { this.timeToNextPrestigeProperty.Value = value; }
        }
        public double CurrentMultiplier {
            get { return this.currentMultiplierProperty.Value; }
            set { this.currentMultiplierProperty.Value = value; }
        }
        public double NewMultiplier {
            get { return this.newMultiplierProperty.Value; }
            set { this.newMultiplierProperty.Value = value; }
        }
        public double CurrentRocketTier {
            get { return this.currentRocketTierProperty.Value; }
            set { this.currentRocketTierProperty.Value = value; }
        }
        public double CurrentSpaceStationTier {
            get { return this.currentSpaceStationTierProperty.Value; }
            set { this.currentSpaceStationTierProperty.Value = value; }
        }
        public double CurrentSpaceBaseTier {
            get { return this.currentSpaceBaseTierProperty.Value; }
            set { this.currentSpaceBaseTierProperty.Value = value; }
        }
        public double NewRocketTier {
            get { return this.newRocketTierProperty.Value; }
            set { this.newRocketTierProperty.Value = value; }
        }
        public double NewSpaceStationTier {
            get { return this.newSpaceStationTierProperty.Value; }
            set { this.newSpaceStationTierProperty.Value = value; }
        }
        public double NewSpaceBaseTier {
            get { return this.newSpaceBaseTierProperty.Value; }
            set { this.newSpaceBaseTierProperty.Value = value; }
        }
        public string RocketName {
            get { return this.rocketNameProperty.Value; }
            set { this.rocketNameProperty.Value = value; }
        }
        public string SpaceStationName {
            get { return this.spaceStationNameProperty.Value; }
            set { this.spaceStationNameProperty.Value = value; }
        }
        public string SpaceBaseName {
            get { return this.spaceBaseNameProperty.Value; }
            set { this.spaceBaseNameProperty.Value = value; }
        }
        public bool EffectRunning {
            get { return this.EffectRunningProperty.Value; }
            set { this.EffectRunningProperty.Value = value; }
        }

        public override void Update(float elapsed) {
            // This value is overwritten three lines below. After Update, CanPrestige reflects only
            // whether the time to the next change is -1.
            CanPrestige = MelnoviaMain.Instance.DataManager.GetItemAmount("Prestige", 0, 0) == 1;
            double timeToNextPrestige = MelnoviaMain.Instance.DataManager.GetTimeToNextChange("Prestige");
            TimeToNextPrestige = LocaHelper.AsTimeString((float)timeToNextPrestige, true, false);
            // A time of -1 counts as ready. TimeToNextPrestige then shows "Now" instead of the
            // formatted time.
            CanPrestige = timeToNextPrestige == -1;
            if (CanPrestige) {
                this.TimeToNextPrestige = "Now";
            }

            // Highest tier among slot 0's unlocked destinations. It stays 0 when the list is
            // empty.
            int unlockedDestinationTier = 0;
            for (int i = 0; i < this.gameContext.Model.SaveData.Slots[0].UnlockedDestinations.Count; i++) {
                DestinationDefinition destDef = Definitions.GetDestinationDefinition(this.gameContext.Model.SaveData.Slots[0].UnlockedDestinations[i]);
                if (destDef.Tier > unlockedDestinationTier) {
                    unlockedDestinationTier = destDef.Tier;
                }
            }
            // Strictly less than: with an unlock destination of tier 3, a highest unlocked tier of
            // 4 unlocks the feature, while tier 3 does not.
            this.IsUnlocked = Definitions.GetDestinationDefinition(unlockTransaction).Tier < unlockedDestinationTier;
            // Both multipliers are rounded to two decimals.
            this.CurrentMultiplier = Math.Round(this.gameContext.Model.BonusManager.MoneyPrestigeEffect.GetValueForScore(this.gameContext.Model.SaveData.MaxPrestigeScore), 2);
            // The new multiplier differs only when the current prestige score beats the saved
            // maximum. Otherwise both show the same value.
            if (this.gameContext.Model.SaveData.MaxPrestigeScore < this.gameContext.Model.PrestigeScore) {
                this.NewMultiplier = Math.Round(this.gameContext.Model.BonusManager.MoneyPrestigeEffect.GetValueForScore(this.gameContext.Model.PrestigeScore), 2);
            } else {
                this.NewMultiplier = this.CurrentMultiplier;
            }
            
            for (int i = 0; i < this.gameContext.Model.Structures.Count; i++) {
                double avgParts = 0;
                for (int j = 0; j < this.gameContext.Model.Structures[i].Components.Count; j++) {
                    avgParts += this.gameContext.Model.Structures[i].Components[j].Tier;
                }
                // Average tier of the structure's components. With no components this is 0/0,
                // which is NaN in double arithmetic.
                avgParts /= this.gameContext.Model.Structures[i].Components.Count;

                if (this.gameContext.Model.Structures[i].Slot.IsRocket) {
                    // Current tier is the floored average, but the new tier truncates 20% of the
                    // unfloored average. Components 13 and 14 average 13.5, giving current 13 and
                    // new (int)2.7 = 2.
                    this.CurrentRocketTier = Math.Floor(avgParts);
                    // 20% of current tier = Prestige to new tier
                    this.NewRocketTier  = (int)(avgParts * 0.2);
                } else if (this.gameContext.Model.Structures[i].Slot.IsSpaceStation) {
                    this.CurrentSpaceStationTier = Math.Floor(avgParts);
                    this.NewSpaceStationTier = (int)(avgParts * 0.2);
                } else if (this.gameContext.Model.Structures[i].Slot.IsSpaceBase) {
                    this.CurrentSpaceBaseTier = Math.Floor(avgParts);
                    this.NewSpaceBaseTier = (int)(avgParts * 0.2);
                }
            }
        }
        public void Prestige() {
            // The popup only reports back through ConfirmedPrestige. Nothing changes until the
            // player answers.
            this.gameContext.ShowGenericConfirmPopup("PrestigeConformationTitleFormat", "PrestigeConformationTextFormat",
                    ConfirmedPrestige);
        }

        public void ConfirmedPrestige(bool confirmed) {
            // A declined popup leaves the display and EffectRunning untouched.
            if (!confirmed)
                return;

            this.gameContext.TogglePrestigeDisplayed();
            this.EffectRunning = true;
        }
    }
}
