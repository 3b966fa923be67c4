/*
 * Shows one crew member in the mission report. It adds whether the character was upgraded and, if
 * so, its background before and after along with its rarity label, plus whether the character is
 * not yet unlocked.
 */
using Melnovia;
using Slash.Unity.DataBind.Core.Data;
using Slash.Unity.DataBind.Core.Presentation;

namespace IdleRocket {
    public class CharacterMissionReportCharacterContext : CharacterBaseContext {
        protected readonly BoolProperty upgradedProperty = new BoolProperty();
        protected readonly Property<string> newBackgroundProperty = new Property<string>();
        protected readonly Property<string> rarityProperty = new Property<string>();
        protected readonly BoolProperty newCharacterProperty = new BoolProperty();

        public CharacterMissionReportCharacterContext(CharacterManager.Character character, IdleRocketGameContext gameContext, bool upgraded) : base(character, gameContext) {
            this.NewCharacter = false;
            this.Upgraded = upgraded;
            if (upgraded) {
                // Background takes the background at offset -1 and NewBackground takes the current
                // one, so the report has both.
                this.Background = character.GetBackgroundWithOffset(-1);
                this.NewBackground = character.GetBackground();
                this.Rarity = character.RarityLocaString;
            }

            // This overwrites the false set at the start; only the character's Unlocked state
            // decides the final value.
            this.NewCharacter = !character.Unlocked;
        }

        public bool Upgraded {
            get {
                return this.upgradedProperty.Value;
            }
            set {
                this.upgradedProperty.Value = value;
            }
        }

        public string NewBackground {
            get {
                return this.newBackgroundProperty.Value;
            }
            set {
                this.newBackgroundProperty.Value = value;
            }
        }

        public string Rarity {
            get {
                return this.rarityProperty.Value;
            }
            set {
                this.rarityProperty.Value = value;
            }
        }

        public bool NewCharacter {
            get {
                return this.newCharacterProperty.Value;
            }
            set {
                this.newCharacterProperty.Value = value;
            }
        }

        /// <summary>
        /// Adds nothing to the base update.
        /// </summary>
        public override void Update(float elapsed) {
            base.Update(elapsed);
        }
    }
}
