/*
 * Prepares the display data for one skill icon and its tooltip, either for a character's skill at
 * a given level or for a skill boosted by an artefact. Both constructors load the skill definition
 * and build the localized description. For a skill that boosts another skill, the first boosted
 * skill supplies the icon and the attribute names. The stats line is then built as rich text with
 * sprite tags: SetCharacterLevel uses level-scaled values and any artefact bonus, while
 * SetArtifact uses only the artefact's boost. Clicking toggles the tooltip flag and tells the game
 * context.
 */
using UnityEngine;
using System.Linq;
using Melnovia;
using Slash.Unity.DataBind.Core.Data;

namespace IdleRocket
{
    public class SkillContext : UpdatedContext
    {
        private readonly Property<string> iconProperty = new Property<string>();
        private readonly Property<string> titleProperty = new Property<string>();
        private readonly Property<string> textProperty = new Property<string>();
        private readonly Property<string> skillStatsProperty = new Property<string>();
        private readonly Property<Vector3> positionProperty = new Property<Vector3>();
        private readonly Property<int> levelProperty = new Property<int>();
        private readonly BoolProperty tooltipDisplayedProperty = new BoolProperty();
        private readonly Property<string> boostedSkillIconProperty = new Property<string>();
        private readonly DoubleProperty effectProperty = new DoubleProperty();
        private readonly BoolProperty isBoostSkillProperty = new BoolProperty();
        private readonly Property<string> colorPrefixProperty = new Property<string>();
        private StructureHUDContext hudContext;
        private SkillDefinition skill;
        private string skillId;
        /// <summary>
        /// Stays null unless given to the first constructor. SetCharacterLevel reads it to decide
        /// whether an artefact bonus applies.
        /// </summary>
        private string artefactLongId;
        private bool updateSkill = true;

        public SkillContext(StructureHUDContext hudContext, string skillId, int characterLevel, string artefactLongId = null)
        {
            this.skillId = skillId;
            skill = Definitions.GetSkillDefinition(skillId);
            Icon = skill.Icon;
            Title = skill.Title;
            Text = skill.Text;
            this.hudContext = hudContext;
            this.artefactLongId = artefactLongId;

            // A skill counts as a boost skill when it has any SkillBoostEffect entries, and then
            // it describes another skill instead of attributes.
            IsBoostSkill = skill.SkillBoostEffect != null;

            if (IsBoostSkill)
            {
                // Only the first key in the boost map's enumeration order is used for the icon and
                // the text.
                var boostedSkillId =
                    skill.SkillBoostEffect.Keys.ToArray()[0];
                var boostedSkill = Definitions.GetSkillDefinition(boostedSkillId);
                this.BoostedSkillIcon = boostedSkill.Icon;
                formatText(boostedSkill);
            }
            else
            {
                formatText();
            }
            
            SkillStats = string.Empty;
            // SetCharacterLevel runs after SkillStats is reset, because its boost branch appends
            // to the current value.
            SetCharacterLevel(characterLevel);
            TooltipDisplayed = false;
        }

        public SkillContext(StructureHUDContext hudContext, string skillId, string artifact, int artefactLevel)
        {
            var skillDefinition = Definitions.GetSkillDefinition(skillId);
            Icon = skillDefinition.Icon;
            Title = skillDefinition.Title;
            Text = skillDefinition.Text;
            this.hudContext = hudContext;
            this.skillId = skillId;
            skill = Definitions.GetSkillDefinition(skillId);

            if (skill.SkillBoostEffect != null)
            {
                var boostedSkillId =
                    skill.SkillBoostEffect.Keys.ToArray()[0];
                var boostedSkill = Definitions.GetSkillDefinition(boostedSkillId);
                this.BoostedSkillIcon = boostedSkill.Icon;
                formatText(boostedSkill);
            }
            else
            {
                formatText();
            }

            SkillStats = string.Empty;
            // This constructor builds the stats from the artefact's boost alone, with no character
            // level.
            SetArtifact(skillId,artifact, artefactLevel);
            
            
            TooltipDisplayed = false;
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

        public string Text
        {
            get { return this.textProperty.Value; }
            set { this.textProperty.Value = value; }
        }

        public string SkillStats
        {
            get { return this.skillStatsProperty.Value; }
            set { this.skillStatsProperty.Value = value; }
        }

        public Vector3 Position
        {
            get { return this.positionProperty.Value; }
            set { this.positionProperty.Value = value; }
        }

        public int Level
        {
            get { return this.levelProperty.Value; }
            set { this.levelProperty.Value = value; }
        }

        public bool TooltipDisplayed
        {
            get { return this.tooltipDisplayedProperty.Value; }
            set { this.tooltipDisplayedProperty.Value = value; }
        }

        public string BoostedSkillIcon
        {
            get { return this.boostedSkillIconProperty.Value; }
            set { this.boostedSkillIconProperty.Value = value; }
        }

        public double Effect
        {
            get { return this.effectProperty.Value; }
            set { this.effectProperty.Value = value; }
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
        /// Both branches fill a localized template with the first two flight attribute keys, so the
        /// definition used needs at least two of them or the list indexing throws. The boost branch
        /// also inserts the boosted skill's localized title, wrapped in a color tag, as the first
        /// argument.
        /// </summary>
        private void formatText(SkillDefinition boostSkillDefinition = null)
        {
            if (boostSkillDefinition != null)
            {
                Text = Lean.LeanLocalization.GetTranslationText("SkillBoostText");
                var attr = boostSkillDefinition.FlightAttributeEffects.Keys.ToList();
                Text = string.Format(Text, "<color=#07CA47>" + Lean.LeanLocalization.GetTranslationText(boostSkillDefinition.Title)  + "</color>", Lean.LeanLocalization.GetTranslationText(attr[0]), Lean.LeanLocalization.GetTranslationText(attr[1]));
                return;
            }
            Text = Lean.LeanLocalization.GetTranslationText("SkillText");
            var attributeKeys = skill.FlightAttributeEffects.Keys.ToList();
            Text = string.Format(Text, Lean.LeanLocalization.GetTranslationText(attributeKeys[0]), Lean.LeanLocalization.GetTranslationText(attributeKeys[1]));
        }
        
        public void OnClick()
        {
            TooltipDisplayed = !TooltipDisplayed;
            // The local flag flips first, then the game context is handed this skill.
            hudContext.GetGameContext().ToggleSkillTooltip(this);
        }

        public void SetArtifact(string skillId, string artefactLongId,int level)
        {
            ArtefactManager.Artefact artefact = hudContext.GetGame().Artefacts.GetArtefact(artefactLongId);
            // The same boost is shown for every attribute. Example: a boost of 2 per level at
            // level 3 shows "+6%" with each attribute's sprite.
            var boost = artefact.Definition.BoostedSkills[skillId] * level;
            skill = Definitions.GetSkillDefinition(skillId);

            if (skill.SkillBoostEffect != null)
            {
                SkillStats = "<color=#F5F57D>";
                foreach (var boostEffect in skill.SkillBoostEffect)
                {
                    foreach (var pair in Definitions.GetSkillDefinition(boostEffect.Key).FlightAttributeEffects)
                    {
                        // The sign of the configured effect only decides whether a "+" is written;
                        // the number shown is always the artefact boost.
                        if (boostEffect.Value > 0)
                        {
                            SkillStats += "+" + boost + "%"+ "<sprite name=\"" + Definitions.GetResourceDefinition(pair.Key).Icon + "\"> ";
                        }
                        else
                        {
                            SkillStats += boost + "%" + "<sprite name=\"" + Definitions.GetResourceDefinition(pair.Key).Icon + "\"> ";
                        }
                    }
                }
                SkillStats += "</color>";
            }

            if (skill.FlightAttributeEffects != null)
            {
                // For a skill with attribute effects, the text is rebuilt from empty, so any boost
                // text built above is replaced.
                SkillStats = string.Empty;
                foreach (var pair in skill.FlightAttributeEffects)
                {
                    if (pair.Value > 0)
                    {
                        SkillStats += "+" + boost + "%"+ "<sprite name=\"" + Definitions.GetResourceDefinition(pair.Key).Icon + "\"> ";
                    }
                    else
                    {
                        SkillStats += boost + "%" + "<sprite name=\"" + Definitions.GetResourceDefinition(pair.Key).Icon + "\"> ";
                    }
                }
            }
        }

        public void SetCharacterLevel(int characterLevel)
        {
            var artefactBoost = 0.0;
            if (artefactLongId != null)
            {
                var artefact = hudContext.GetGame().Artefacts.GetArtefact(artefactLongId);
                if (artefact.Definition.BoostedSkills.ContainsKey(skillId))
                {
                    // The artefact's per-level boost for this skill times the artefact's own level
                    // is added to each raw effect value.
                    artefactBoost = artefact.Definition.BoostedSkills[skillId] * artefact.Level;
                }
            }
            
            // Level must be set before formatting, because formatAttributeForSkill scales by Level
            // rather than by the argument.
            Level = characterLevel;

            if (skill.SkillBoostEffect != null)
            {
                SkillStats = "<color=#F5F57D>";
                ColorPrefix = "<color=#F5F57D>";
                foreach (var boost in skill.SkillBoostEffect)
                {
                    // Effect is overwritten on each entry, so it ends up holding the value of the
                    // last boost entry enumerated.
                    Effect = characterLevel * (boost.Value + artefactBoost);
                    foreach (var pair in Definitions.GetSkillDefinition(boost.Key).FlightAttributeEffects)
                    {
                        var icon = "<sprite name=\"" + Definitions.GetResourceDefinition(pair.Key).Icon + "\">";
                        SkillStats += formatAttributeForSkill(boost.Value, artefactBoost, icon);
                    }
                }
                SkillStats.Remove(SkillStats.Length - 4, 4);
                SkillStats += "</color>";
            }

            if (skill.FlightAttributeEffects != null)
            {
                SkillStats = string.Empty;
                foreach (var pair in skill.FlightAttributeEffects)
                {
                    Effect = characterLevel * (pair.Value + artefactBoost);
                    var icon = "<sprite name=\"" + Definitions.GetResourceDefinition(pair.Key).Icon + "\">";
                    // Each attribute gets its own color span, chosen by the sign of its raw value.
                    // ColorPrefix ends up matching the last attribute.
                    SkillStats += pair.Value > 0 ? "<color=#07CA47>" : "<color=#DA0E0E>";
                    SkillStats += formatAttributeForSkill(pair.Value, artefactBoost, icon);
                    SkillStats += "</color>";
                    ColorPrefix = pair.Value > 0 ? "<color=#07CA47>" : "<color=#DA0E0E>";
                }
                SkillStats.Remove(SkillStats.Length - 4, 4);
            }
        }

        /// <summary>
        /// Example: rawValue 1.5, Level 4 and artefactBoost 0.5 give "+6%" then the icon, then "
        /// (+2%" and the icon and ")", then "&lt;br&gt;". A raw value of zero or below is written
        /// as it stands, with no level scaling and no artefact part.
        /// </summary>
        private string formatAttributeForSkill(double rawValue, double artefactBoost, string icon)
        {
            var skillStats = string.Empty;

            if (rawValue > 0)
            {
                skillStats += "+" + (rawValue * Level) + "%" + icon + (artefactBoost > 0 ? " (+" + artefactBoost * Level + "%" + icon + ")" : string.Empty);
            }
            else
            {
                skillStats += rawValue + "%" + icon;
            }

            skillStats += "<br>";
            return skillStats;
        }

        public override void Update(float elapsed)
        {
            
        }
    }
}
