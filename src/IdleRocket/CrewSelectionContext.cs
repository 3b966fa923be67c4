/*
 * Builds the data-bound list for picking which character fills one crew slot of a structure, and
 * applies the chosen assignment. The constructor collects the candidates, orders them by a score
 * that counts only the flight attributes the parent HUD marks as relevant, and hands them to a
 * paged selection. Assign and unassign go through the Structure model first. They then refresh the
 * parent map, every upgradeable component's crew influence info and each listed entry. The parent
 * HUD context is shared by every entry and by the scoring.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melnovia;
using Slash.Unity.DataBind.Core.Data;

namespace IdleRocket
{
    public class CrewSelectionContext : UpdatedContext
    {
        private IdleRocketGame game;
        private Structure model;
        private CharacterManager.Character currentCharacter;
        private StructureHUDContext parentContext;
        /// <summary>
        /// Slot position inside the structure's crew, passed unchanged to every AssignCrew and
        /// UnassignCrew call.
        /// </summary>
        private int crewIndex;
        private readonly Property<PageSelectionContext<CharacterContext>> pageSelectionProperty =
            new Property<PageSelectionContext<CharacterContext>>();

        public CrewSelectionContext(IdleRocketGame game, Structure structureModel, int crewIndex, CharacterManager.Character currentCharacter, StructureHUDContext parentContext)
        {
            this.game = game;
            this.model = structureModel;
            this.crewIndex = crewIndex;
            this.parentContext = parentContext;

            // Candidates must be unlocked and must not be the current occupant. They must also not
            // be assigned to this structure, nor to any structure id containing "Mission". They
            // are ordered best-first by getRankPos.
            IEnumerable<CharacterManager.Character> characterList = game.Characters.AllCharacters
                .OrderByDescending(x => getRankPos(x))
                .Where(x => x.Unlocked && 
                            !currentCharacter.Id.Equals(x.Id) && 
                            !x.AssignedStructure.Equals(structureModel.Slot.StructureId) &&
                            !x.AssignedStructure.Contains("Mission"));
            this.currentCharacter = currentCharacter;

            List<CharacterContext> list = new List<CharacterContext>();
            // The current occupant, if it has a definition, is listed first and marked selected so
            // CompareCharacters keeps it at the top.
            if (currentCharacter != null && currentCharacter.Definition != null)
            {
                list.Add(new CharacterContext(currentCharacter, true, this, parentContext));
            }
            foreach (CharacterManager.Character character in characterList)
            {
                list.Add(new CharacterContext(character, false, this, parentContext));
            }

            PageSelection = new PageSelectionContext<CharacterContext>(list, 5, CompareCharacters);
            // The callback is set before the first UpdateList call.
            PageSelection.OnPageChanged = OnPageChanged;
            PageSelection.UpdateList();
            UpdateCharacters();
        }

        public Melnovia.PageSelectionContext<CharacterContext> PageSelection
        {
            get { return this.pageSelectionProperty.Value; }
            set { this.pageSelectionProperty.Value = value; }
        }

        public int CompareCharacters(CharacterContext characterContext1, CharacterContext characterContext2)
        {
            // Any selected entry sorts before the other one, whichever side it is on. Only between
            // two unselected entries does the comparison swap arguments to sort by descending rank
            // score.
            if (characterContext1.IsSelected) return -1;
            if (characterContext2.IsSelected) return 1;
            return getRankPos(characterContext2.GetCharacter()).CompareTo(getRankPos(characterContext1.GetCharacter()));
        }

        public override void Update(float elapsed)
        {
            
        }

        public void OnPageChanged()
        {
            // On each page change, each visible entry recomputes its flight attribute comparison
            // against the current occupant for this structure's definition id, then redraws.
            foreach (var currCharacter in PageSelection.SelectableObjects)
            {
                currCharacter.FlightAttributeList = currCharacter.CompareFlightAttributes(currentCharacter, model.GetStructureDefinition().StructureId, false);
                currCharacter.Update(0);
            }
        }

        public void UpdateCharacters()
        {
            foreach (var currCharacter in PageSelection.SelectableObjects)
            {
                currCharacter.Update(0);
            }
        }

        public CharacterManager.Character GetCurrentCharacter()
        {
            return currentCharacter;
        }

        /// <summary>
        /// Walks the relevant attributes in dictionary order. Example with values 3, 3, 2: the
        /// first 3 beats 0 and gives 3, the second equals floor(3) and gives 3.01, and 2 changes
        /// nothing. Ties at the running whole-number top add 0.01, and each negative value that no
        /// earlier branch catches subtracts 0.001.
        /// </summary>
        private double getRankPos(CharacterManager.Character character)
        {
            double rankPos = 0;
            foreach (var pair in character.AggregatedFlightAttributes)
            {
                if (!parentContext.IsFlightAttributeRelevantInStructure(pair.Key)) continue;
                else if (pair.Value == Math.Floor(rankPos)) rankPos += 0.01;
                else if (pair.Value > rankPos) rankPos = pair.Value;
                else if (pair.Value < 0) rankPos -= 0.001;
            }
            return rankPos;
        }

        public void UnassignCrewMember()
        {
            model.UnassignCrew(crewIndex, currentCharacter.Id);
            // Entries are matched by translated name, so the sort that follows can move the now
            // unselected entry.
            setCrewMemberStateByName(currentCharacter.Id, false);
            PageSelection.SortList();
            parentContext.Map.OnUpgrade();
            
            foreach (var compartmentComponent in parentContext.UpgradeableComponents)
            {
                compartmentComponent.UpdateCrewInfluenceInfo();
            }
            UpdateCharacters();
        }

        public void AssignCrewMember(CharacterManager.Character character)
        {
            // A previous occupant is released only when it has a definition, and this happens
            // before the new one takes the slot.
            if (currentCharacter != null && currentCharacter.Definition != null)
            {
                model.UnassignCrew(crewIndex, currentCharacter.Id);
            }
            model.AssignCrew(crewIndex, character.Id);
            currentCharacter = character;
            // The selection panel is hidden before the map and components refresh.
            parentContext.HideCrewSelection();
            parentContext.Map.OnUpgrade();

            foreach (var compartmentComponent in parentContext.UpgradeableComponents)
            {
                compartmentComponent.UpdateCrewInfluenceInfo();
            }
            UpdateCharacters();
        }

        private void setCrewMemberStateByName(string name, bool state)
        {
            foreach (var currCharacter in this.PageSelection.SelectableObjects)
            {
                // Compares the displayed name with the translation of the given id. Only the first
                // match changes.
                if (currCharacter.CharacterName.Equals(Lean.LeanLocalization.GetTranslationText(name)))
                {
                    currCharacter.IsSelected = state;
                    break;
                }
            }
        }


    }
}
