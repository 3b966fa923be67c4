/*
 * Describes one skill boosted by an artefact for display: icon, title, percent boost, a translated
 * sentence, a color tag, and a row of resource icons with values. Everything is computed once in
 * the constructor from the skill definition and the artefact's level and per-level boost. Update
 * does nothing, so a level change needs a new instance, which ArtefactContext.SetArtefact creates.
 * Skills with a SkillBoostEffect are described through the skills they boost; other skills are
 * described through their own flight attribute effects.
 */
using System.Linq;
using Slash.Unity.DataBind.Core.Data;

namespace IdleRocket
{
	public class ArtefactSkillContext : Melnovia.UpdatedContext
	{
		private readonly Property<string> iconProperty = new Property<string>();
		private readonly Property<string> titleProperty = new Property<string>();
		private readonly Property<string> skillStatsProperty = new Property<string>();
		private readonly DoubleProperty percentBoostProperty = new DoubleProperty();
		private readonly Property<ResourceListContext> resourceListProperty = new Property<ResourceListContext>();
		private readonly BoolProperty tooltipDisplayedProperty = new BoolProperty();
		private readonly Property<string> skillTextProperty = new Property<string>();
		private readonly BoolProperty isBoostSkillProperty = new BoolProperty();
		private readonly Property<string> colorPrefixProperty = new Property<string>();

		private string skillId;
		private string artefactLongId;
		private ArtefactManager artefactManager;
		private SkillDefinition skill;
		private ArtefactManager.Artefact artefact;

		public ArtefactSkillContext(string skillId, string artefactLongId, ArtefactManager artefactManager)
		{
			this.skillId = skillId;
			this.artefactLongId = artefactLongId;
			skill = Definitions.GetSkillDefinition(skillId);

			this.artefactManager = artefactManager;
			this.artefact = artefactManager.GetArtefact(artefactLongId);

			this.Icon = this.skill.Icon;
			this.Title = this.skill.Title;
			// The per-level boost times the level: a boost of 5 at level 3 gives 15. The skill id
			// is expected to be a key in the artefact's BoostedSkills.
			this.PercentBoost = this.artefact.Level * this.artefact.Definition.BoostedSkills[skillId];
			// Cleared here and filled by UpdateStats at the end of the constructor.
			this.SkillStats = string.Empty;

			this.IsBoostSkill = this.skill.SkillBoostEffect == null ? false : true;
			if (IsBoostSkill)
			{
				// Only the first boosted skill, in the dictionary's enumeration order, is
				// described in the text.
				var definition = Definitions.GetSkillDefinition(skill.SkillBoostEffect.Keys.ToArray()[0]);
				formatText(definition);
			}
			else
			{
				formatText();
			}

			this.ResourceList = new ResourceListContext();
			if (this.skill.FlightAttributeEffects != null)
			{
				foreach (var item in this.skill.FlightAttributeEffects)
				{
					this.ResourceList.Add(new ResourceContext
						(
							Definitions.GetResourceDefinition(item.Key).Icon,
							item.Key,
							this.artefact.Definition.BoostedSkills[skillId] * this.artefact.Level
						)
					);
				}
			}
			// Appended after the own-effect entries, so a skill with both kinds of effect gets
			// both sets at the same value.
			if (this.skill.SkillBoostEffect != null)
			{
				foreach (var item in this.skill.SkillBoostEffect)
				{
					foreach (var resource in Definitions.GetSkillDefinition(item.Key).FlightAttributeEffects.Keys)
					{
						this.ResourceList.Add(new ResourceContext
							(
								Definitions.GetResourceDefinition(resource).Icon,
								resource,
								this.artefact.Definition.BoostedSkills[skillId] * this.artefact.Level
							)
						);
					}
				}
			}
			UpdateStats();
		}

		public string Icon
		{
			get { return this.iconProperty.Value; }
			set { this.iconProperty.Value = value; }
		}

		public string Title
		{
			get { return this.titleProperty.Value; }
			set { this.titleProperty.Value = value; }
		}

		public string SkillStats
		{
			get { return this.skillStatsProperty.Value; }
			set { this.skillStatsProperty.Value = value; }
		}

		public double PercentBoost
		{
			get { return this.percentBoostProperty.Value; }
			set { this.percentBoostProperty.Value = value; }
		}

		public ResourceListContext ResourceList
		{
			get { return this.resourceListProperty.Value; }
			set { this.resourceListProperty.Value = value; }
		}

		public bool TooltipDisplayed
		{
			get { return this.tooltipDisplayedProperty.Value; }
			set { this.tooltipDisplayedProperty.Value = value; }
		}

		public string SkillText
		{
			get { return this.skillTextProperty.Value; }
			set { this.skillTextProperty.Value = value; }
		}

		public bool IsBoostSkill
		{
			get { return this.isBoostSkillProperty.Value; }
			set { this.isBoostSkillProperty.Value = value; }
		}

		public string ColorPrefix
		{
			get { return this.colorPrefixProperty.Value; }
			set { this.colorPrefixProperty.Value = value; }
		}

		/// <summary>
		/// Reads flight attribute entries 0 and 1 of the described skill, so that skill needs at
		/// least two; any further entries are ignored. With a boost definition, the template's
		/// first argument is the boosted skill's translated title wrapped in a color tag.
		/// </summary>
		void formatText(SkillDefinition boostSkillDefinition = null)
		{
			if (boostSkillDefinition != null)
			{
				this.SkillText = Lean.LeanLocalization.GetTranslationText("SkillBoostText");
				var flightAttributeEffects = boostSkillDefinition.FlightAttributeEffects.Keys.ToList();
				this.SkillText = string.Format(SkillText,
				   "<color=#07CA47>" + Lean.LeanLocalization.GetTranslationText(boostSkillDefinition.Title) + "</color>" ,
				   Lean.LeanLocalization.GetTranslationText(flightAttributeEffects[0]),
				   Lean.LeanLocalization.GetTranslationText(flightAttributeEffects[1])
			   );
				// The two branches set different color prefixes, so boost skills and plain skills
				// can be styled apart.
				this.ColorPrefix = "<color=#F5F57D>";
			}
			else
			{
				this.SkillText = Lean.LeanLocalization.GetTranslationText("SkillText");
				var flightAttributeEffects = this.skill.FlightAttributeEffects.Keys.ToList();
				this.SkillText = string.Format(SkillText,
					Lean.LeanLocalization.GetTranslationText(flightAttributeEffects[0]),
					Lean.LeanLocalization.GetTranslationText(flightAttributeEffects[1])
				);

				this.ColorPrefix = "<color=#07CA47>";
			}
		}

		public override void Update(float elapsed)
		{
		}

		public SkillDefinition GetDefinition()
		{
			return this.skill;
		}

		/// <summary>
		/// Builds the stats line as rich text, one chunk per attribute: a boost of 5 at level 3
		/// gives "+15%" followed by a sprite tag for that attribute's resource icon.
		/// </summary>
		public void UpdateStats()
		{
			if (this.skill.SkillBoostEffect != null)
			{
				SkillStats = "<color=#F5F57D>";
				foreach (var item in this.skill.SkillBoostEffect)
				{
					foreach (var resource in Definitions.GetSkillDefinition(item.Key).FlightAttributeEffects)
					{
						// For a positive boost entry, the artefact's total boost is shown with the
						// icon of each attribute the boosted skill affects.
						if (item.Value > 0)
							SkillStats += "+" + this.artefact.Definition.BoostedSkills[skillId] * this.artefact.Level + "%<sprite name=\"" + Definitions.GetResourceDefinition(resource.Key).Icon + "\"> ";
						else
							SkillStats += item.Value + "%<sprite name=\"" + Definitions.GetResourceDefinition(item.Key).Icon + "\"> ";
					}
				}
				SkillStats += "</color>";
			}

			// Runs after the boost block and resets SkillStats, so for a skill with flight effects
			// only these entries remain.
			if (this.skill.FlightAttributeEffects != null)
			{
				SkillStats = string.Empty;
				foreach (var item in this.skill.FlightAttributeEffects)
				{
					if (item.Value > 0)
						SkillStats += "+" + this.artefact.Definition.BoostedSkills[skillId] * this.artefact.Level + "%<sprite name=\"" + Definitions.GetResourceDefinition(item.Key).Icon + "\"> ";
					else
						SkillStats += item.Value + "%<sprite name=\"" + Definitions.GetResourceDefinition(item.Key).Icon + "\"> ";
				}
			}
		}
	}
}
