/*
 * Drives the crew-selection popup for one character mission. SelectedCharacters is a fixed-length
 * slot list sized by the mission's slot count: chosen characters fill it and per-slot "None"
 * placeholders pad it, with SelectedCount counting only real characters. The constructor seeds the
 * slots from startCrew and builds a paged list of unlocked characters whose AssignedStructure
 * contains "None". A character already in a slot reuses that slot's context, so selection state is
 * shared. Each add or remove reruns the flight-attribute comparison for the visible page, the
 * boost-skill activation and the chance and point totals. ApplyCharacters hands the slots to the
 * mission context and closes the popup.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Melnovia;
using Slash.Unity.DataBind.Core.Data;
using System.Linq;

namespace IdleRocket
{
    public class CharacterMissionSelectionContext : UpdatedContext
    {

        /// <summary>
        /// After construction this always holds exactly slot-count entries; an empty slot holds the
        /// placeholder created for that index.
        /// </summary>
        private readonly Property<Collection<CharacterBaseContext>> selectedCharactersProperty = new Property<Collection<CharacterBaseContext>>();

        public Collection<CharacterBaseContext> SelectedCharacters
        {
            get { return this.selectedCharactersProperty.Value; }
            set { this.selectedCharactersProperty.Value = value; }
        }

        private readonly Property<PageSelectionContext<CharacterMissionSelectionCharacterContext>> pageSelectionProperty = new Property<PageSelectionContext<CharacterMissionSelectionCharacterContext>>();
        public PageSelectionContext<CharacterMissionSelectionCharacterContext> PageSelection
        {
            get { return this.pageSelectionProperty.Value; }
            set { this.pageSelectionProperty.Value = value; }
        }

        private readonly Property<Collection<CharacterMissionContext.RequirementContext>> requiredProgressProperty = new Property<Collection<CharacterMissionContext.RequirementContext>>();

        public Collection<CharacterMissionContext.RequirementContext> RequiredProgress
        {
            get { return this.requiredProgressProperty.Value; }
            set { this.requiredProgressProperty.Value = value; }
        }

        private readonly Property<Collection<CharacterMissionBoostSkillContext>> boostSkillsProperty = new Property<Collection<CharacterMissionBoostSkillContext>>();

        public Collection<CharacterMissionBoostSkillContext> BoostSkills
        {
            get { return this.boostSkillsProperty.Value; }
            set { this.boostSkillsProperty.Value = value; }
        }

        /// <summary>
        /// Counts real characters in the slots, never placeholders; AddSelectedCharacter compares
        /// it with the slot count to choose between filling a free slot and replacing the last one.
        /// </summary>
        private readonly IntProperty selectedCountProperty = new IntProperty();

        public int SelectedCount
        {
            get { return this.selectedCountProperty.Value; }
            set { this.selectedCountProperty.Value = value; }
        }

        private readonly Property<string> titleProperty = new Property<string>();

        public string Title
        {
            get { return this.titleProperty.Value; }
            set { this.titleProperty.Value = value; }
        }

        private readonly DoubleProperty chanceProperty = new DoubleProperty();

        public double Chance
        {
            get { return this.chanceProperty.Value; }
            set { this.chanceProperty.Value = value; }
        }

        private readonly DoubleProperty bonusChanceProperty = new DoubleProperty();

        public double BonusChance
        {
            get { return this.bonusChanceProperty.Value; }
            set { this.bonusChanceProperty.Value = value; }
        }

        private readonly DoubleProperty contractResourceAmount1Property = new DoubleProperty();

        public double ContractResourceAmount1
        {
            get { return this.contractResourceAmount1Property.Value; }
            set { this.contractResourceAmount1Property.Value = value; }
        }

        private readonly DoubleProperty maxPointsProperty = new DoubleProperty();

        public double MaxPoints
        {
            get { return this.maxPointsProperty.Value; }
            set { this.maxPointsProperty.Value = value; }
        }

        private readonly DoubleProperty currentPointsProperty = new DoubleProperty();

        public double CurrentPoints
        {
            get { return this.currentPointsProperty.Value; }
            set { this.currentPointsProperty.Value = value; }
        }

        private readonly DoubleProperty pointProgressProperty = new DoubleProperty();

        public double PointProgress
        {
            get { return this.pointProgressProperty.Value; }
            set { this.pointProgressProperty.Value = value; }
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

        private readonly IntProperty columnCountProperty = new IntProperty();
        public int ColumnCount
        {
            get { return this.columnCountProperty.Value; }
            set { this.columnCountProperty.Value = value; }
        }

        /// <summary>
        /// One placeholder per slot, and placeholder i belongs to slot i;
        /// sortCharactersForEmptySlots identifies them by reference and getFreeSlot by the id
        /// "None".
        /// </summary>
        private CharacterBaseContext[] noneCharacter;
        private List<CharacterMissionSelectionCharacterContext> allCharacters;
        private CharacterMissionContext missionContext;
        private IdleRocketSave.CharacterMission mission;
        private IdleRocketGameContext gameContext;

        public CharacterMissionSelectionContext(CharacterMissionContext missionContext, IdleRocketSave.CharacterMission mission, IdleRocketGameContext gameContext, Collection<CharacterBaseContext> startCrew)
        {
            this.missionContext = missionContext;
            this.mission = mission;
            this.gameContext = gameContext;
            this.CompletedArtefact = missionContext.CompletedArtefact;
            this.BonusArtefact = missionContext.BonusArtefact;
            this.Level = missionContext.Level;

            for (int i = 0; i < mission.BoostingSkills.Count; ++i)
            {
                UnityEngine.Debug.LogError("Skill: "+Definitions.GetSkillDefinition(mission.BoostingSkills[i]).Title);
            }

            SelectedCharacters = new Collection<CharacterBaseContext>();
            // startCrew is indexed per slot, so it must hold at least slot-count entries.
            noneCharacter = new CharacterBaseContext[CharacterMissionManager.GetMissionCharacterSlotCount(mission.MissionSize)];
            for (int i = 0; i < CharacterMissionManager.GetMissionCharacterSlotCount(mission.MissionSize); ++i)
            {
                noneCharacter[i] = new CharacterBaseContext(new CharacterManager.Character("None", new CharacterDefinition()), gameContext);

                // Real characters from startCrew are appended in order and the gaps are padded
                // afterwards, which pushes them to the front: with three slots, [None, A, None]
                // becomes [A, placeholder1, placeholder2].
                if (startCrew[i].GetCharacter().Id.Equals("None")) continue;
                SelectedCharacters.Add(new CharacterMissionSelectionCharacterContext(startCrew[i].GetCharacter(), this, gameContext));
                ++SelectedCount;
            }
            for (int i = SelectedCharacters.Count; i < CharacterMissionManager.GetMissionCharacterSlotCount(mission.MissionSize); ++i)
            {
                SelectedCharacters.Add(noneCharacter[i]);
            }

            RequiredProgress = new Collection<CharacterMissionContext.RequirementContext>();

            for(int i = 0; i < mission.RewardRequirements.Length; ++i)
            {
                // Each requirement row starts with amount 0; updateAttributeChances fills in the
                // real crew amounts at the end of construction.
                RequiredProgress.Add(new CharacterMissionContext.RequirementContext(mission.RewardRequirements[i].Attribute, mission.RewardRequirements[i].RequiredAmount, 0));
            }

            List<string> attributes = new List<string>();
            for(int i = 0; i < mission.RewardRequirements.Length; ++i)
            {
                attributes.Add(mission.RewardRequirements[i].Attribute);
            }

            // Sorts by Rarity + Level * 100 descending, so level outweighs small rarity gaps:
            // level 3 rarity 1 scores 301 and ranks above level 2 rarity 5 at 205. Only unlocked
            // characters whose AssignedStructure contains "None" are kept.
            var normalCharacters = gameContext.Model.Characters.AllCharacters.OrderByDescending(x => x.Rarity + x.Level * 100).Where(x => x.Unlocked && x.AssignedStructure.Contains("None"));
            this.allCharacters = new List<CharacterMissionSelectionCharacterContext>();

            foreach(var character in normalCharacters)
            {
                var context = new CharacterMissionSelectionCharacterContext(character, this, this.gameContext);
                // A character already seeded into a slot reuses that slot's context, so the page
                // list and the slot list hold the same object; IndexOf in RemoveSelectedCharacter
                // depends on this reference identity.
                for(int i = 0; i < SelectedCharacters.Count; ++i)
                {
                    if(SelectedCharacters[i].GetCharacter().Id.Equals(character.Id))
                    {
                        context = ((CharacterMissionSelectionCharacterContext)SelectedCharacters[i]);
                        context.Selected = true;
                        break;
                    }
                }
                this.allCharacters.Add(context);
            }

            // The selection context receives the full list and the page size; the page-change
            // callback is attached before UpdateList runs.
            this.PageSelection = new PageSelectionContext<CharacterMissionSelectionCharacterContext>(this.allCharacters, 4);
            this.PageSelection.OnPageChanged = this.OnPageChanged;
            this.PageSelection.UpdateList();

            this.Title = missionContext.Title;
            this.ContractResourceAmount1 = missionContext.ContractResourceAmount1;
            this.BoostSkills = new Collection<CharacterMissionBoostSkillContext>();
            for(int i = 0; i < mission.BoostingSkills.Count; ++i)
            {
                this.BoostSkills.Add(new CharacterMissionBoostSkillContext(mission.BoostingSkills[i], this, this.gameContext));
            }
            this.ColumnCount = missionContext.ColumnCount;

            // Runs last, after the slots, requirements and boost skills exist, because all three
            // updates read them.
            this.UpdateBoostingSkills();
            this.UpdateChance();
            this.UpdatePage();
        }

        public IdleRocketSave.CharacterMission GetMission()
        {
            return this.mission;
        }

        /// <summary>
        /// When every slot holds a real character, the last slot's character is deselected and
        /// replaced: slots [A, B, C] plus D give [A, B, D], with C deselected and the count still
        /// 3. Otherwise the first placeholder is swapped for the new character and the count rises.
        /// </summary>
        public void AddSelectedCharacter(CharacterMissionSelectionCharacterContext selectedCharacter)
        {
            if(SelectedCount >= CharacterMissionManager.GetMissionCharacterSlotCount(mission.MissionSize))
            {
                ((CharacterMissionSelectionCharacterContext)SelectedCharacters[SelectedCharacters.Count - 1]).Selected = false;
                SelectedCharacters.RemoveAt(SelectedCharacters.Count - 1);
                selectedCharacter.Selected = true;
                SelectedCharacters.Add(selectedCharacter);
            }
            else
            {
                // Below capacity at least one placeholder remains, so this finds a real index.
                int freeSlot = getFreeSlot();
                selectedCharacter.Selected = true;
                SelectedCharacters.RemoveAt(freeSlot);
                SelectedCharacters.Insert(freeSlot, selectedCharacter);
                ++SelectedCount;
            }
            
            this.UpdatePage();
            this.UpdateBoostingSkills();
            this.UpdateChance();
        }

        /// <summary>
        /// Puts that slot's own placeholder back and, by default, compacts the list: [A, B, C]
        /// minus A gives [placeholder0, B, C] and then [B, C, placeholder2].
        /// </summary>
        public void RemoveSelectedCharacter(CharacterMissionSelectionCharacterContext selectedCharacter, bool sort = true)
        {
            selectedCharacter.Selected = false;
            int index = SelectedCharacters.IndexOf(selectedCharacter);

            SelectedCharacters.RemoveAt(index);
            SelectedCharacters.Insert(index, noneCharacter[index]);
            --SelectedCount;

            if(sort) sortCharactersForEmptySlots();

            this.UpdatePage();
            this.UpdateBoostingSkills();
            this.UpdateChance();
        }

        /// <summary>
        /// Builds a new collection of the real characters in order, padded with placeholders that
        /// match their new indexes, and replaces the bound collection instead of editing it in
        /// place.
        /// </summary>
        private void sortCharactersForEmptySlots()
        {
            Collection<CharacterBaseContext> newSelectedCharacters = new Collection<CharacterBaseContext>();
            for(int i = 0; i < SelectedCharacters.Count; ++i)
            {
                // Reference comparison against this index's own placeholder, so a placeholder left
                // at a different index would be kept as though it were a character.
                if (SelectedCharacters[i] == noneCharacter[i]) continue;
                newSelectedCharacters.Add(SelectedCharacters[i]);
            }
            for (int i = newSelectedCharacters.Count; i < CharacterMissionManager.GetMissionCharacterSlotCount(mission.MissionSize); ++i)
            {
                newSelectedCharacters.Add(noneCharacter[i]);
            }

            SelectedCharacters = newSelectedCharacters;
        }

        public void OnPageChanged()
        {
            this.UpdatePage();
        }

        public void UpdatePage()
        {
            for(int i = 0; i < this.PageSelection.SelectableObjects.Count; ++i)
            {
                this.PageSelection.SelectableObjects[i].UpdateFlightAttributes();
            }
        }

        public void UpdateBoostingSkills()
        {
            foreach(var boostSkill in BoostSkills)
            {
                boostSkill.UpdateActivated();
            }
        }

        /// <summary>
        /// Chance is floor(100 * crew chance), and anything above 100 moves to BonusChance: a crew
        /// chance of 1.375 gives 137, which becomes Chance 100 and BonusChance 37.
        /// </summary>
        public void UpdateChance()
        {
            this.Chance = Math.Floor(100 * CharacterMissionManager.GetCrewChance(gameContext.Model, mission, CharacterMissionContext.GetCrewForCharacterContextCollection(SelectedCharacters)));
            this.MaxPoints = mission.RequiredPoints;
            this.CurrentPoints = CharacterMissionManager.GetPointsForCrew(CharacterMissionContext.GetCrewForCharacterContextCollection(SelectedCharacters));
            // The ratio of current crew points to the mission's required points, with both values
            // taken from this same update.
            this.PointProgress = this.CurrentPoints / this.MaxPoints;

            this.BonusChance = 0;
            if (Chance >= 100)
            {
                this.BonusChance = Chance - 100;
                this.Chance = 100;
            }
            updateAttributeChances();
        }

        /// <summary>
        /// Recomputes each requirement row's amount from the current slots; it runs at the end of
        /// UpdateChance, so it follows every add and remove.
        /// </summary>
        private void updateAttributeChances()
        {
            for(int i = 0; i < this.RequiredProgress.Count; ++i)
            {
                this.RequiredProgress[i].Amount = CharacterMissionManager.GetCrewAttributeAmount(gameContext.Model, this.RequiredProgress[i].Attribute, mission, CharacterMissionContext.GetCrewForCharacterContextCollection(SelectedCharacters));
            }
        }

        /// <summary>
        /// Returns the first slot whose character id is "None", or -1 when none is found;
        /// AddSelectedCharacter calls it only while below capacity.
        /// </summary>
        private int getFreeSlot()
        {
            for(int i = 0; i < SelectedCharacters.Count; ++i)
            {
                if (SelectedCharacters[i].GetCharacter().Id.Equals("None")) return i;
            }
            return -1;
        }

        /// <summary>
        /// Passes the slot list as it is, placeholders included, then closes the selection popup.
        /// </summary>
        public void ApplyCharacters()
        {
            this.missionContext.ApplyCharacters(SelectedCharacters);
            this.gameContext.CloseCharacterMissionSelection();
        }

        /// <summary>
        /// Ticks only the characters on the current page. The popup closes itself once the
        /// mission's MissionDeleteTime drops below 1.
        /// </summary>
        public override void Update(float elapsed)
        {
            for (int i = 0; i < this.PageSelection.SelectableObjects.Count; ++i)
            {
                this.PageSelection.SelectableObjects[i].Update(elapsed);
            }
            if(mission.MissionDeleteTime < 1)
            {
                gameContext.CloseCharacterMissionSelection();
            }
        }

        public void ClosePopup()
        {
            gameContext.CloseAllPopups(false);
        }

        /// <summary>
        /// Removes without compacting, so placeholders return to their own indexes and the loop
        /// index stays aligned with the unchanged collection. Each removal still reruns the page,
        /// boost-skill and chance updates.
        /// </summary>
        public void ClearSlots()
        {
            for (int i = 0; i < this.SelectedCharacters.Count; ++i)
            {
                if (this.SelectedCharacters[i] is CharacterMissionSelectionCharacterContext)
                {
                    this.RemoveSelectedCharacter((CharacterMissionSelectionCharacterContext)this.SelectedCharacters[i], false);
                }
            }
        }
    }
}
