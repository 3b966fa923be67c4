/*
 * Drives one crew slot of a structure panel. Event structures show their fixed default character,
 * set once in the constructor, and skip Update and clicks. For other structures, Update reads the
 * structure's character list at this slot's index every frame. It refreshes name, icon and
 * background when the occupant changes, and rebuilds skill rows when the occupant or its level
 * changes. It then has the parent's upgradeable components refresh slider maxima and crew
 * influence. Clicks open character selection on unlocked slots, or show the unlock requirement
 * otherwise.
 */
using System;
using System.Linq;
using Slash.Unity.DataBind.Core.Data;
using UnityEngine;

namespace IdleRocket
{
	public class AssignedCrewContext : Melnovia.UpdatedContext
	{
		private int crewIndex;
		private IdleRocketGame game;
		private Structure structure;
		/// <summary>
		/// Set only for non-event structures; Update indexes it by crewIndex, so it needs an entry
		/// for this slot.
		/// </summary>
		private System.Collections.ObjectModel.ReadOnlyCollection<CharacterManager.Character> characters;
		/// <summary>
		/// Starts null, so the first Update always counts as a change of occupant.
		/// </summary>
		private CharacterManager.Character currentCharacter;
		private StructureHUDContext parentContext;
		/// <summary>
		/// The character level seen at the last rebuild, compared each frame to detect level-ups.
		/// </summary>
		private int level;

		private readonly BoolProperty characterAvailableProperty = new BoolProperty();
		private readonly BoolProperty unlockedProperty = new BoolProperty();
		private readonly BoolProperty displayLockProperty = new BoolProperty();
		private readonly Property<string> iconProperty = new Property<string>();
		private readonly Property<string> backgroundProperty = new Property<string>();
		private readonly Property<string> characterNameProperty = new Property<string>();
		private readonly Property<Collection<SkillContext>> skillsProperty = new Property<Collection<SkillContext>>();
		private readonly BoolProperty upgradeAvailableProperty = new BoolProperty();
		private readonly Property<int> unlockAtProperty = new Property<int>();

		public AssignedCrewContext(IdleRocketGame game, Structure structureModel, int crewIndex, int unlockAt, StructureHUDContext parentContext)
		{
			this.crewIndex = crewIndex;
			this.game = game;
			this.parentContext = parentContext;
			this.structure = structureModel;
			UnlockAt = unlockAt;

			Skills = new Collection<SkillContext>();

			if (structure.Slot.IsEvent)
			{
				//event structures only use the default character
				var eventCharacterId = Definitions.GetEventType(structureModel.GetStructureDefinition().StructureId).DefaultCharacter;
				CharacterManager.Character defaultCharacter = game.Characters.GetCharacterById(eventCharacterId);
				Icon = defaultCharacter.Definition.Icon;
				Background = defaultCharacter.GetBackground();
				CharacterName = Lean.LeanLocalization.GetTranslationText(eventCharacterId);
				CharacterAvailable = false;
			}
			else
			{
				characters = game.Characters.GetCharactersInStructure(structureModel.GetStructureDefinition().StructureId);
			}
		}

		public override bool Initialized
		{
			get
			{
				return true;
			}
		}

		public bool CharacterAvailable
		{
			get { return this.characterAvailableProperty.Value; }
			set { this.characterAvailableProperty.Value = value; }
		}

		public bool Unlocked
		{
			get { return this.unlockedProperty.Value; }
			set { this.unlockedProperty.Value = value; }
		}

		public bool DisplayLock
		{
			get { return this.displayLockProperty.Value; }
			set { this.displayLockProperty.Value = value; }
		}

		public string Icon
		{
			get { return this.iconProperty.Value; }
			set { this.iconProperty.Value = value; }
		}

		public string Background
		{
			get { return this.backgroundProperty.Value; }
			set { this.backgroundProperty.Value = value; }
		}

		public string CharacterName
		{
			get { return this.characterNameProperty.Value; }
			set { this.characterNameProperty.Value = value; }
		}

		public Collection<SkillContext> Skills
		{
			get { return this.skillsProperty.Value; }
			set { this.skillsProperty.Value = value; }
		}

		public bool UpgradeAvailable
		{
			get { return this.upgradeAvailableProperty.Value; }
			set { this.upgradeAvailableProperty.Value = value; }
		}

		public int UnlockAt
		{
			get { return this.unlockAtProperty.Value; }
			set { this.unlockAtProperty.Value = value; }
		}

		public override void Update(float elapsed)
		{
			if (structure.Slot.IsEvent)
				return;

			CharacterManager.Character updatedCharacter = characters[crewIndex];
			bool characterChanged = false;

			// Reference comparison; the unassigned sentinel character marks an empty slot.
			if (currentCharacter != updatedCharacter)
			{
				currentCharacter = updatedCharacter;
				characterChanged = true;

				if (currentCharacter == game.Characters.UnassignedCharacter)
				{
					Icon = null;
					Background = null;
					CharacterName = null;
				}
				else
				{
					Icon = updatedCharacter.Definition.Icon;
					Background = updatedCharacter.GetBackground();
					CharacterName = Lean.LeanLocalization.GetTranslationText(updatedCharacter.Id);
					// Cleared for occupied slots; it is recomputed below only while the name is
					// null, which means an empty slot.
					CharacterAvailable = false;
				}
			}

			// level starts at 0, so stats are built whenever the slot's character changes (and
			// cleared when it is emptied) and whenever the level changes, and slider maxima and
			// crew influence are refreshed to match.
			if (characterChanged || currentCharacter.Level != level && currentCharacter != game.Characters.UnassignedCharacter)
			{
				if (currentCharacter == game.Characters.UnassignedCharacter)
					Skills.Clear();
				else
					UpdateCharacterStats();
				for (int i = 0; i < parentContext.UpgradeableComponents.Count; i++)
				{
					parentContext.UpgradeableComponents[i].UpdateSliderMax();
					parentContext.UpgradeableComponents[i].UpdateCrewInfluenceInfo();
				}
				// Stored even for the sentinel, so level always matches whatever occupies the
				// slot.
				level = updatedCharacter.Level;
			}

			if (CharacterName == null)
			{
				CharacterAvailable = game.Characters.AreCharactersAvailable();
			}
			// True only for an empty slot while at least one unlocked character has "None" as its
			// assigned structure.
			UpgradeAvailable = Icon == null && game.Characters.AllCharacters.Where(x => x.Unlocked && x.AssignedStructure.Equals("None")).Count() > 0;
		}

		private void UpdateCharacterStats()
		{
			Skills.Clear();
			// Uses the skill list for the current prestige, and passes each row the first assigned
			// artefact, or null when there is none.
			var skills = currentCharacter.Definition.RaritySkills[currentCharacter.CharacterPrestige];
			for (int i = 0; i < skills.Count; i++)
			{
				Skills.Add(new SkillContext(this.parentContext, skills[i], currentCharacter.Level, 
					currentCharacter.AssignedArtefacts == null || currentCharacter.AssignedArtefacts.Count == 0? 
					null :
					currentCharacter.AssignedArtefacts[0])
				);
			}
		}

		public void OnCrewSelection()
		{
			if (structure.Slot.IsEvent)
				return;

			if (Unlocked)
			{
				// Passes the slot index and the current occupant, which can be the unassigned
				// sentinel.
				parentContext.DisplayCharacterSelection(crewIndex, currentCharacter);
			}
			else
			{
				// UnlockAt is passed as text for the popup to show.
				parentContext.GetGameContext().ShowGenericPopup("CharacterSlotUnlockTitle", "CharacterSlotUnlockText", UnlockAt.ToString());
			}
		}
	}
}
