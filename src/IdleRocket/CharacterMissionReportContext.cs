/*
 * Shows the result of a finished character mission in a popup through data-bound properties. The
 * constructor copies title, level, column count and artefacts from the mission context, and stores
 * the chance and contract resource values exactly as passed. It wraps each crew character in a
 * report entry flagged by the reward's upgraded list, and refreshes the character overview and,
 * when a shop exists, the artefact inventory. Closing starts blocked in two places, on the game
 * context and locally, and RemoveBackBlock lifts both. Close has no effect until that has
 * happened.
 */
using UnityEngine;
using Slash.Unity.DataBind.Core.Data;
using TMPro;
using System;
using DG.Tweening;
using Melnovia;

namespace IdleRocket
{
    public class CharacterMissionReportContext : UpdatedContext
    {
        /// <summary>
        /// Static, so one value is shared by every report instance; each constructor sets it to
        /// true and nothing in this class sets it back to false.
        /// </summary>
        public static bool FirstTick = false;
        private CharacterMissionContext missionContext;
        private IdleRocketGameContext parentContext;
        private readonly Property<Collection<CharacterMissionReportCharacterContext>> charactersProperty = new Property<Collection<CharacterMissionReportCharacterContext>>();
        public Collection<CharacterMissionReportCharacterContext> Characters
        {
            get { return this.charactersProperty.Value; }
            set { this.charactersProperty.Value = value; }
        }
        private readonly Property<string> missionTitleProperty = new Property<string>();
        public string MissionTitle
        {
            get { return this.missionTitleProperty.Value; }
            set { this.missionTitleProperty.Value = value; }
        }
        private readonly DoubleProperty chanceProperty = new DoubleProperty();
        public double Chance
        {
            get { return this.chanceProperty.Value; }
            set { this.chanceProperty.Value = value; }
        }
        private readonly BoolProperty completedChanceProperty = new BoolProperty();
        public bool CompletedChance
        {
            get { return this.completedChanceProperty.Value; }
            set { this.completedChanceProperty.Value = value; }
        }
        private readonly DoubleProperty bonusChanceProperty = new DoubleProperty();
        public double BonusChance
        {
            get { return this.bonusChanceProperty.Value; }
            set { this.bonusChanceProperty.Value = value; }
        }
        private readonly BoolProperty completedBonusChanceProperty = new BoolProperty();
        public bool CompletedBonusChance
        {
            get { return this.completedBonusChanceProperty.Value; }
            set { this.completedBonusChanceProperty.Value = value; }
        }
        private readonly Property<string> completedImageProperty = new Property<string>();
        public string CompletedImage
        {
            get { return this.completedImageProperty.Value; }
            set { this.completedImageProperty.Value = value; }
        }
        private readonly Property<string> bonusImageProperty = new Property<string>();
        public string BonusImage
        {
            get { return this.bonusImageProperty.Value; }
            set { this.bonusImageProperty.Value = value; }
        }
        private readonly DoubleProperty contractResource1Property = new DoubleProperty();
        public double ContractResource1
        {
            get { return this.contractResource1Property.Value; }
            set { this.contractResource1Property.Value = value; }
        }
        private readonly DoubleProperty contractResource2Property = new DoubleProperty();
        public double ContractResource2
        {
            get { return this.contractResource2Property.Value; }
            set { this.contractResource2Property.Value = value; }
        }
        private readonly Property<ArtefactContext> completedArtefactProperty = new Property<ArtefactContext>();
        public ArtefactContext CompletedArtefact
        {
            get { return this.completedArtefactProperty.Value; }
            set { this.completedArtefactProperty.Value = value; }
        }
        private readonly Property<ArtefactContext> bonusArtefactProperty = new Property<ArtefactContext>();
        public ArtefactContext BonusArtefact
        {
            get { return this.bonusArtefactProperty.Value; }
            set { this.bonusArtefactProperty.Value = value; }
        }
        private readonly IntProperty levelProperty = new IntProperty();
        public int Level
        {
            get { return this.levelProperty.Value; }
            set { this.levelProperty.Value = value; }
        }
        /// <summary>
        /// The backing field is named maxColumns but is exposed as ColumnCount; the constructor
        /// fills it from the mission context's ColumnCount.
        /// </summary>
        private readonly IntProperty maxColumnsProperty = new IntProperty();
        public int ColumnCount
        {
            get { return this.maxColumnsProperty.Value; }
            set { this.maxColumnsProperty.Value = value; }
        }
        private readonly BoolProperty canClosePopupProperty = new BoolProperty();
        public bool CanClosePopup
        {
            get { return this.canClosePopupProperty.Value; }
            set { this.canClosePopupProperty.Value = value; }
        }
        /// <summary>
        /// The chance, bonus chance and contract resource arguments are stored unchanged, with no
        /// recalculation here, so the caller must pass final values; only reward.UpgradedCharacters
        /// is read from the reward.
        /// </summary>
        public CharacterMissionReportContext(CharacterMissionContext missionContext, IdleRocketGameContext parentContext, Collection<CharacterBaseContext> characters, CharacterMissionManager.CharacterMissionReward reward, double chance, bool completedChance, double bonusChance, bool completedBonusChance, double contractResource1, double contractResource2)
        {
            this.missionContext = missionContext;
            this.parentContext = parentContext;
            this.MissionTitle = missionContext.Title;
            this.Characters = new Collection<CharacterMissionReportCharacterContext>();
            this.Level = missionContext.Level;

            // Runs on the game context before the report entries are built, so the overview is
            // refreshed once per report opened.
            this.parentContext.CharacterOverview.UpdateCharacters();

            // Both close blocks start set: Close needs DontClosePopup false on the game context
            // and CanClosePopup true here. Within this class only RemoveBackBlock changes them,
            // and the game-context flag is shared state that stays set until it is cleared.
            this.parentContext.DontClosePopup = true;
            this.CanClosePopup = false;

            this.ColumnCount = missionContext.ColumnCount;

            // Entries keep the order of the passed collection and are flagged by id lookup in the
            // upgraded list: crew [A, B] with upgraded ids [B] yields entries A(false), B(true).
            foreach (var character in characters)
            {
                if (reward.UpgradedCharacters.Contains(character.GetCharacter().Id))
                {
                    this.Characters.Add(new CharacterMissionReportCharacterContext(character.GetCharacter(), this.parentContext, true));
                }
                else
                {
                    this.Characters.Add(new CharacterMissionReportCharacterContext(character.GetCharacter(), this.parentContext, false));
                }
            }
            
            this.Chance = chance;
            this.CompletedChance = completedChance;
            this.BonusChance = bonusChance;
            this.CompletedBonusChance = completedBonusChance;
            this.ContractResource1 = contractResource1;
            this.ContractResource2 = contractResource2;

            this.CompletedArtefact = missionContext.CompletedArtefact;
            this.BonusArtefact = missionContext.BonusArtefact;

            FirstTick = true;

            // With no item shop the artefact refresh is skipped and the rest of the report is
            // unaffected.
            if (this.parentContext.ItemShop != null)
            {
                this.parentContext.ItemShop.ArtefactInventory.RefreshArtefacts();
            }
        }

        /// <summary>
        /// Closes every popup, passing false, only when both blocks have been lifted by
        /// RemoveBackBlock; otherwise the call does nothing.
        /// </summary>
        public void Close()
        {
            if(!parentContext.DontClosePopup && CanClosePopup) parentContext.CloseAllPopups(false);
        }

        /// <summary>
        /// Clears the game-context flag and allows local closing, which is the only path in this
        /// class that lets Close take effect.
        /// </summary>
        public void RemoveBackBlock()
        {
            this.parentContext.DontClosePopup = false;
            this.CanClosePopup = true;
        }

        /// <summary>
        /// No per-frame work; all values are set once in the constructor or by RemoveBackBlock.
        /// </summary>
        public override void Update(float elapsed)
        {

        }
    }
}
