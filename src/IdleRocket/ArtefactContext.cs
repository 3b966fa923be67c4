/*
 * Binds one artefact stack from the save inventory to the UI. SetArtefact looks up the artefact
 * and its definition and fills the bound title, icon, level and boosted-skill list. When the
 * context is built for a character, it also picks the first of that character's skills the
 * artefact boosts. Update keeps Amount in step with the saved count and sets it to 0 when the
 * entry is gone. Click handlers pass work to the game context (selection, confirm and apply, skill
 * tooltip, info panel, upgrade), and an upgrade rebinds this context to the returned artefact id.
 */
using System.Collections.Generic;
using Slash.Unity.DataBind.Core.Data;
using UnityEngine;

namespace IdleRocket
{
	public class ArtefactContext : Melnovia.UpdatedContext
	{
		/// <summary>
		/// Created on the first OnClickSkill and reused afterwards; SetArtefact does not replace
		/// it, so it keeps the skill id it was built with.
		/// </summary>
		public SkillContext SkillPopupContext;

		/// <summary>
		/// Key for save-inventory lookups, assignment and upgrade checks; SetArtefact overwrites
		/// it, so it follows the id returned by an upgrade.
		/// </summary>
		private string artefactLongId;
		private ArtefactManager.Artefact artefact;
		private ArtefactDefinition definition;
		private IdleRocketGameContext gameContext;
		/// <summary>
		/// Null when built for the plain inventory; the replace and apply handlers then return
		/// early and no character skill is matched.
		/// </summary>
		private CharacterContext characterContext;

		/// <summary>
		/// Set only when a character context is present and one of its skills is boosted; otherwise
		/// it keeps its previous value, which is null on a fresh instance.
		/// </summary>
		private string skillId;
		private SkillDefinition skill;

		private readonly IntProperty amountProperty = new IntProperty();
		private readonly IntProperty levelProperty = new IntProperty();
		private readonly Property<string> TitleProperty = new Property<string>();
		private readonly Property<string> iconProperty = new Property<string>();
		private readonly Property<string> levelStringProperty = new Property<string>();
		private readonly Property<Collection<ArtefactSkillContext>> allBoostedSkillsProperty = new Property<Collection<ArtefactSkillContext>>();
		private readonly Property<SkillContext> boostedSkillProperty = new Property<SkillContext>();
		private readonly Property<ResourceListContext> resourceListProperty = new Property<ResourceListContext>();
		private readonly BoolProperty skillTooltipDisplayedProperty = new BoolProperty();
		private readonly BoolProperty canUpgradeProperty = new BoolProperty();

		public ArtefactContext(string artefactLongId, int amount, IdleRocketGameContext gameContext, CharacterContext characterContext = null)
		{
			this.gameContext = gameContext;
			this.characterContext = characterContext;
			this.SetArtefact(artefactLongId, amount);
		}

		public int Amount
		{
			get { return this.amountProperty.Value; }
			set { this.amountProperty.Value = value; }
		}

		public int Level
		{
			get { return this.levelProperty.Value; }
			set { this.levelProperty.Value = value; }
		}

		public string Title
		{
			get { return this.TitleProperty.Value; }
			set { this.TitleProperty.Value = value; }
		}

		public string Icon
		{
			get { return this.iconProperty.Value; }
			set { this.iconProperty.Value = value; }
		}

		public string LevelString
		{
			get { return this.levelStringProperty.Value; }
			set { this.levelStringProperty.Value = value; }
		}

		public Collection<ArtefactSkillContext> AllBoostedSkills
		{
			get { return this.allBoostedSkillsProperty.Value; }
			set { this.allBoostedSkillsProperty.Value = value; }
		}

		public SkillContext BoostedSkill
		{
			get { return this.boostedSkillProperty.Value; }
			set { this.boostedSkillProperty.Value = value; }
		}

		public ResourceListContext ResourceList
		{
			get { return this.resourceListProperty.Value; }
			set { this.resourceListProperty.Value = value; }
		}

		public bool SkillTooltipDisplayed
		{
			get { return this.skillTooltipDisplayedProperty.Value; }
			set { this.skillTooltipDisplayedProperty.Value = value; }
		}

		public bool CanUpgrade
		{
			get { return this.canUpgradeProperty.Value; }
			set { this.canUpgradeProperty.Value = value; }
		}

		/// <summary>
		/// Runs again on the same instance after an upgrade. AllBoostedSkills is rebuilt from
		/// scratch each time, while BoostedSkill and ResourceList are replaced only when a
		/// character skill matches.
		/// </summary>
		public void SetArtefact(string artefactLongId, int amount)
		{
			artefact = this.gameContext.Model.Artefacts.GetArtefact(artefactLongId);
			this.artefactLongId = artefactLongId;
			definition = Definitions.Instance.GetArtefactDefinition(artefact.Id);

			Amount = amount;
			Level = artefact.Level;
			// The formatted level string is reused below as the title suffix.
			LevelString = ((double)Level).ToRomanFormat();
			// Falls back to the raw title key when the translation lookup returns null, then
			// appends the level string after a space.
			Title = (Lean.LeanLocalization.GetTranslationText(definition.Title) ?? definition.Title) + " " + LevelString;
			Icon = definition.Icon;

			AllBoostedSkills = new Collection<ArtefactSkillContext>();
			foreach (var boostedSkill in definition.BoostedSkills)
			{
				AllBoostedSkills.Add(new ArtefactSkillContext(boostedSkill.Key, artefactLongId, gameContext.Model.Artefacts));
			}

			if (characterContext != null)
			{
				// Skills come from the character definition's list for its current prestige, so
				// the match can differ after a prestige change.
				List<string> temp = characterContext.GetCharacter().Definition.RaritySkills[characterContext.GetCharacter().CharacterPrestige];
				for (int i = 0; i < temp.Count; i++)
				{
					// The first skill in list order that this artefact boosts wins; the break
					// below ends the search.
					if (definition.BoostedSkills.ContainsKey(temp[i]))
					{
						skillId = temp[i];
						skill = Definitions.GetSkillDefinition(temp[i]);
						BoostedSkill = new SkillContext(this.gameContext.RocketHUD, skillId, 1, artefact.GetLongId());

						ResourceList = new ResourceListContext();

						if (skill.FlightAttributeEffects != null)
						{
							foreach (var flightAttributeEffect in skill.FlightAttributeEffects)
							{
								// Each entry shows the per-level boost for this skill times the
								// artefact level: a boost of 5 at level 3 shows 15 for every
								// affected resource.
								ResourceList.Add(new ResourceContext(
									Definitions.GetResourceDefinition(flightAttributeEffect.Key).Icon,
									flightAttributeEffect.Key,
									definition.BoostedSkills[temp[i]] * artefact.Level));
							}
						}

						if (skill.SkillBoostEffect != null)
						{
							foreach (var boostedSkillId in skill.SkillBoostEffect)
							{
								// A boost skill lists the flight attributes of each skill it
								// boosts, all at the same boost value.
								foreach (var attribute in Definitions.GetSkillDefinition(boostedSkillId.Key).FlightAttributeEffects.Keys)
								{
									ResourceList.Add(new ResourceContext(
										Definitions.GetResourceDefinition(attribute).Icon,
										attribute,
										definition.BoostedSkills[temp[i]] * artefact.Level));
								}
							}
						}

						break;
					}
				}
			}
			this.CanUpgradeArtefact();
		}

		public override void Update(float elapsed)
		{
			// Reads the saved count every frame. A missing key means the stack is used up, and
			// ArtefactInventory drops items whose Amount is 0.
			if (gameContext.Model.SaveData.ArtefactInventory.ContainsKey(artefactLongId))
			{
				Amount = gameContext.Model.SaveData.ArtefactInventory[artefactLongId];
			}
			else
			{
				Amount = 0;
			}
		}

		public void OnClickReplace()
		{
			if (this.characterContext == null)
				return;
			this.gameContext.ArtefactSelection = new ArtefactSelectionContext(characterContext, gameContext);
			this.gameContext.OpenArtefactSelection();
		}

		public void OnClickApply()
		{
			if (this.characterContext == null)
				return;
			// Asks for confirmation only when the character already holds an artefact; otherwise
			// it applies straight away.
			if (this.characterContext.Artefact != null && this.characterContext.GetCharacter().AssignedArtefacts.Count > 0)
				this.gameContext.ShowGenericConfirmPopup("ArtefactReplaceConfirmationTitle", "ArtefactReplaceConfirmationTextFormat", this.OnConfirmReplace);
			else
				OnConfirmReplace(true);
		}

		/// <summary>
		/// Used as the confirm popup callback and has no null check on characterContext, so it
		/// depends on the guard in OnClickApply. Only the first assigned artefact is removed before
		/// this one is assigned. The character's skills are then rebuilt and the selection closes.
		/// </summary>
		public void OnConfirmReplace(bool confirmed)
		{
			if (!confirmed)
			{
				return;
			}
			if (this.characterContext.GetCharacter().AssignedArtefacts != null && this.characterContext.GetCharacter().AssignedArtefacts.Count > 0)
			{
				this.gameContext.Model.Characters.UnassignCharacterArtefact(this.characterContext.GetCharacter(), this.characterContext.GetCharacter().AssignedArtefacts[0]);
			}
			this.gameContext.Model.Characters.AssignArtefact(this.characterContext.GetCharacter(), artefactLongId);
			this.characterContext.UpdateWithSkills();
			this.gameContext.CloseArtefactSelection();
		}

		public void OnClickSkill()
		{
			if (this.SkillPopupContext == null)
			{
				// The popup skill level follows the character when there is one, and is 1
				// otherwise.
				if (this.characterContext != null)
					this.SkillPopupContext = new SkillContext(this.gameContext.RocketHUD, skillId, artefactLongId, this.characterContext.Level);
				else
					this.SkillPopupContext = new SkillContext(this.gameContext.RocketHUD, skillId, artefactLongId, 1);
			}
			// Flips the bound flag and asks the game context to toggle the tooltip using the same
			// popup context.
			this.SkillTooltipDisplayed = !this.SkillTooltipDisplayed;
			gameContext.ToggleSkillTooltip(SkillPopupContext);
		}

		public void OnClickIcon()
		{
			this.gameContext.SetArtefactInfo(this);
			this.gameContext.ToggleArtefactInfo();
			// Rechecks whether an upgrade is possible each time the info panel is toggled, since
			// inventory counts may have changed.
			this.CanUpgradeArtefact();
		}

		public void OnClickUpgrade()
		{
			// An upgrade can return a different long id, and the rest of the method works with
			// that id.
			string artefactUpgrade = this.gameContext.Model.Artefacts.UpgradeArtefactLevel(artefactLongId);
			this.gameContext.ItemShop.ArtefactInventory.RefreshArtefacts();
			// The returned id must be a key in the saved inventory, or this indexer lookup throws.
			SetArtefact(artefactUpgrade, this.gameContext.Model.SaveData.ArtefactInventory[artefactUpgrade]);
			// Syncs Amount from the save data right away instead of waiting for the next frame.
			this.Update(0f);
		}

		void CanUpgradeArtefact()
		{
			this.CanUpgrade = this.gameContext.Model.Artefacts.CanArtefactUpgrade(this.artefactLongId);
		}

		public string GetLongId()
		{
			return artefactLongId;
		}
	}
}
