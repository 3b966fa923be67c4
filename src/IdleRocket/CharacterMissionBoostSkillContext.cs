/*
 * A skill icon in character mission selection that lights up when any selected character has that
 * skill. UpdateActivated scans missionSelection.SelectedCharacters, skips empty or "None" slots
 * and stops at the first match. It runs on construction, and Update does nothing, so Active
 * changes only when UpdateActivated is called again. OnClickSkill creates a level-1 SkillContext
 * with no artefact on first use and toggles its tooltip.
 */
using System.Collections.Generic;
using System;
using Melnovia;
using Slash.Unity.DataBind.Core.Presentation;
using Slash.Unity.DataBind.Core.Data;
using Slash.Unity.DataBind.Core.Utils;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using TMPro;

namespace IdleRocket
{
	public class CharacterMissionBoostSkillContext : UpdatedContext
	{
		#region Properties

		#region icon
		private readonly Property<string> iconProperty = new Property<string> ();
		public string Icon
		{
			get
			{
				return iconProperty.Value;
			}
			set
			{
				iconProperty.Value = value;
			}
		}
		#endregion

		#region active
		private readonly BoolProperty activeProperty = new BoolProperty ();
		public bool Active
		{
			get
			{
				return activeProperty.Value;
			}
			set
			{
				activeProperty.Value = value;
			}
		}
		#endregion

		#region skilltooltipDisplayed
		private readonly BoolProperty skillTooltipDisplayedProperty = new BoolProperty ();
		public bool SkillTooltipDisplayed
		{
			get
			{
				return skillTooltipDisplayedProperty.Value;
			}
			set
			{
				skillTooltipDisplayedProperty.Value = value;
			}
		}
		#endregion

		#endregion

		private string skillId;

        public SkillContext SkillPopupContext;

		private SkillDefinition definition;

		private CharacterMissionSelectionContext missionSelection;
		private IdleRocketGameContext gameContext;


		/// <summary>
		/// The skill definition is looked up before Icon reads from it.
		/// </summary>
		public CharacterMissionBoostSkillContext(string skillId, CharacterMissionSelectionContext missionSelection, IdleRocketGameContext gameContext)
		{
			this.skillId = skillId;
			definition = Definitions.GetSkillDefinition (skillId);
			this.missionSelection = missionSelection;
			this.gameContext = gameContext;

			Icon = definition.Icon;

			UpdateActivated ();
		}

		public void UpdateActivated()
		{
			Active = false;

			foreach(CharacterBaseContext cbc in missionSelection.SelectedCharacters)
			{
				// Placeholder slots with no name or the name "None" are skipped so they never
				// activate a skill.
				if(string.IsNullOrEmpty(cbc.CharacterName) || cbc.CharacterName.Equals("None"))
				{
					continue;
				}
				else
				{
					List<string> skills = cbc.GetCharacter ().Skills;
					if(skills.Contains(skillId))
					{
						Active = true;
						break;
					}
				}
			}
		}

		public override void Update(float elapsed)
		{

		}

		/// <summary>
		/// The popup context is created once and reused; every click flips the tooltip flag and
		/// asks the game context to toggle the tooltip.
		/// </summary>
		public void OnClickSkill()
		{
			if(SkillPopupContext == null)
			{
                SkillPopupContext = new SkillContext (gameContext.RocketHUD, skillId, 1, null);
			}
			SkillTooltipDisplayed = !SkillTooltipDisplayed;
			gameContext.ToggleSkillTooltip(SkillPopupContext);
		}
	}

}
