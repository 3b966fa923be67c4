/*
 * Represents one selectable character in the mission crew picker. The constructor builds skill
 * rows from the definition's skill list for the character's current prestige. Update follows
 * whether the character is temporarily tied to another mission through TempStructure: it clears a
 * reference to a mission that no longer exists, and otherwise shows that mission's id and a
 * difficulty icon. It rebuilds these only when the id changes. OnClick toggles selection and
 * reports it to the parent selection context, whose page refresh calls back into
 * UpdateFlightAttributes.
 */
using UnityEngine;
using System.Collections.Generic;
using Slash.Unity.DataBind.Core.Data;

namespace IdleRocket
{
    public class CharacterMissionSelectionCharacterContext : CharacterBaseContext
    {
        private readonly Property<Collection<SkillContext>> skillsProperty = new Property<Collection<SkillContext>>();

        public Collection<SkillContext> Skills
        {
            get { return this.skillsProperty.Value; }
            set { this.skillsProperty.Value = value; }
        }

        private readonly Property<bool> selectedProperty = new Property<bool>();
        private int oldLevel;
        private readonly Property<string> otherMissionProperty = new Property<string>();
		private readonly Property<string> otherMissionIconProperty = new Property<string>();

        private CharacterMissionSelectionContext parentContext;
		private CharacterMissionTypeDefinition missionType;
        public bool Selected
        {
            get { return this.selectedProperty.Value; }
            set { this.selectedProperty.Value = value; }
        }

        public string OtherMission
        {
            get { return this.otherMissionProperty.Value; }
            set { this.otherMissionProperty.Value = value; }
        }
		public string OtherMissionIcon
		{
			get { return this.otherMissionIconProperty.Value; }
			set { this.otherMissionIconProperty.Value = value; }
		}

        public CharacterMissionSelectionCharacterContext(CharacterManager.Character character, CharacterMissionSelectionContext parentContext, IdleRocketGameContext gameContext) : base(character, gameContext)
        {
            this.parentContext = parentContext;
            // Reuses a collection if one is already present, clearing it, and otherwise creates a
            // new one, so Skills is never null after construction.
            if (this.Skills != null) this.Skills.Clear();
            else this.Skills = new Collection<SkillContext>();
            // RaritySkills is indexed by the character's prestige; the list at that index decides
            // how many skill rows are created.
            var list = character.Definition.RaritySkills[character.CharacterPrestige];
            for (int i = 0; i < list.Count; ++i)
            {
                // Each skill gets the character's level and its first assigned artefact, or null
                // when the artefact list is null or empty.
                this.Skills.Add(new SkillContext(gameContext.RocketHUD, list[i], character.Level, character.AssignedArtefacts == null || character.AssignedArtefacts.Count == 0 ? null : character.AssignedArtefacts[0]));
            }
            missionType = Definitions.Instance.GetCharacterMissionTypeDefinition();
        }

        /// <summary>
        /// Caches the last TempStructure shown, so the dictionary lookup and icon choice run only
        /// when the mission id changes, not every frame.
        /// </summary>
        private string oldOtherMission;
        public override void Update(float elapsed)
        {
            // A reference to a mission missing from CharacterMissionsById is cleared first; that
            // keeps the lookup below from indexing an absent key and sends control to the clearing
            // branch in the same tick.
            if(!string.IsNullOrEmpty(this.character.TempStructure) && !gameContext.Model.CharMissionManager.CharacterMissionsById.ContainsKey(this.character.TempStructure)) {
                this.character.TempStructure = null;
            }
        
            if (!string.IsNullOrEmpty(this.character.TempStructure) && this.oldOtherMission != this.character.TempStructure)
            {
                this.oldOtherMission = this.character.TempStructure;
                this.OtherMission = this.character.TempStructure;
				var missionDifficulty = gameContext.Model.CharMissionManager.CharacterMissionsById[this.character.TempStructure].MissionDifficulty;
				// Reset to empty first, so a difficulty other than 0, 1 or 2 shows no icon; 0 maps
				// to EasyIcon, 1 to MediumIcon and 2 to HardIcon.
				this.OtherMissionIcon = string.Empty;
				if (missionDifficulty == 0 )
				{
					this.OtherMissionIcon = missionType.EasyIcon;
				}
				else if (missionDifficulty == 1)
				{
					this.OtherMissionIcon = missionType.MediumIcon;
				}
				else if (missionDifficulty == 2)
				{
					this.OtherMissionIcon = missionType.HardIcon;
				}
            }
            else if (string.IsNullOrEmpty(this.character.TempStructure))
            {
                // Clearing the cache as well means a later assignment, even to the same mission id
                // as before, shows again.
                this.oldOtherMission = null;
                this.OtherMission = null;
				this.OtherMissionIcon = null;
            }
            base.Update(elapsed);
        }

        /// <summary>
        /// Gathers the mission's required attribute names in requirement order. When selected, the
        /// character is passed in the second argument slot, otherwise in the first, with null in
        /// the other, always against the parent's current crew.
        /// </summary>
        public void UpdateFlightAttributes()
        {
            List<string> attributes = new List<string>();
            for (int i = 0; i < this.parentContext.GetMission().RewardRequirements.Length; ++i)
            {
                attributes.Add(this.parentContext.GetMission().RewardRequirements[i].Attribute);
            }

            if (Selected)
            {
                this.FlightAttributeList = this.gameContext.Model.Characters.CompareFlightAttributes(null, 
                    this.GetCharacter(), 
                    CharacterMissionContext.GetCrewForCharacterContextCollection(parentContext.SelectedCharacters), 
                    attributes);
            }
            else
            {
                this.FlightAttributeList = this.gameContext.Model.Characters.CompareFlightAttributes(this.GetCharacter(), 
                    null, 
                    CharacterMissionContext.GetCrewForCharacterContextCollection(parentContext.SelectedCharacters), 
                    attributes);
            }
        }

        /// <summary>
        /// Toggles first and then tells the parent, which sets Selected again itself and refreshes
        /// the page, boost skills and chance.
        /// </summary>
        public void OnClick()
        {
            Selected = !Selected;
            if (Selected)
            {
                parentContext.AddSelectedCharacter(this);
            }
            else
            {
                parentContext.RemoveSelectedCharacter(this);
            }
        }
    }
}
