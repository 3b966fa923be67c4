/*
 * View models for a crew character's data bindings. CharacterBaseContext copies the icon,
 * background, localized name and level from a CharacterManager.Character when it is built and on
 * every Update, and hands flight-attribute comparisons to the model's character manager.
 * CharacterContext adds the detail view. ReassignCharacter builds the skills, the artefact, the XP
 * resources and one attribute row per structure component, and Update then refreshes XP,
 * assignment state and whether an upgrade is possible. The constructor runs ReassignCharacter
 * before Update, because Update writes into ExperienceResourceContext and FlightAttributeList,
 * which ReassignCharacter creates. OnLevelUp spends XP through a transaction and pushes the new
 * level to the model, the assigned structure, the skills and the character overview.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using Melnovia;
using Slash.Unity.DataBind.Core.Presentation;
using Slash.Unity.DataBind.Core.Data;
using Slash.Unity.DataBind.Core.Utils;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using DG.Tweening;
using TMPro;

namespace IdleRocket
{
	/// <summary>
	/// Minimal character view with name, icon, background and level, kept in sync with the wrapped
	/// character on each Update.
	/// </summary>
	public class CharacterBaseContext : UpdatedContext
	{

		/// <summary>
		/// One static placeholder character with the id "None" and a default CharacterDefinition,
		/// shared by every instance.
		/// </summary>
		static protected CharacterManager.Character noneCharacter = new CharacterManager.Character("None", new CharacterDefinition());

		protected IdleRocketGameContext gameContext;
		protected CharacterManager.Character character;

		#region Properties

        #region flightAttributeList
		private readonly Property<ResourceListContext> flightAttributeListProperty = new Property<ResourceListContext> ();
		public ResourceListContext FlightAttributeList
		{
			get
			{
				return flightAttributeListProperty.Value;
			}
			set
			{
				flightAttributeListProperty.Value = value;
			}
		}
        #endregion

        #region allFlightAttributeList
		private readonly Property<ResourceListContext> allFlightAttributeListProperty = new Property<ResourceListContext> ();
		public ResourceListContext AllFlightAttributeList
		{
			get
			{
				return allFlightAttributeListProperty.Value;
			}
			set
			{
				allFlightAttributeListProperty.Value = value;
			}
		}
        #endregion



        #region attributeList
		private readonly Property<Collection<CharacterResourceContext>> attributeListProperty = new Property<Collection<CharacterResourceContext>> ();
		public Collection<CharacterResourceContext> AttributeList
		{
			get
			{
				return attributeListProperty.Value;
			}
			set
			{
				attributeListProperty.Value = value;
			}
		}
        #endregion

        #region level
		private readonly IntProperty levelProperty = new IntProperty ();
		public int Level
		{
			get
			{
				return levelProperty.Value;
			}
			set
			{
				levelProperty.Value = value;
			}
		}
        #endregion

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

        #region characterName
		private readonly Property<string> characterNameProperty = new Property<string> ();
		public string CharacterName
		{
			get
			{
				return characterNameProperty.Value;
			}
			set
			{
				characterNameProperty.Value = value;
			}
		}
        #endregion

        #region background
		private readonly Property<string> backgroundProperty = new Property<string> ();
		public string Background
		{
			get
			{
				return backgroundProperty.Value;
			}
			set
			{
				backgroundProperty.Value = value;
			}
		}
        #endregion

		#endregion

		/// <summary>
		/// Both fields are stored before RefreshBaseInformation runs, because that call reads the
		/// character.
		/// </summary>
		public CharacterBaseContext (CharacterManager.Character character, IdleRocketGameContext gameContext)
		{
			this.gameContext = gameContext;
			this.character = character;
            RefreshBaseInformation ();
		}

		public CharacterManager.Character GetCharacter()
		{
			return character;
		}

		/// <summary>
		/// Builds a fresh detail context for this character, not selected and with no parent
		/// selection, using the game context's RocketHUD as its HUD context. It then records the
		/// event, hands the context to the game context and toggles the character info panel.
		/// </summary>
		public void OnClickIcon ()
		{
            CharacterContext characterContext = null;
            characterContext = new CharacterContext (character, false, null, gameContext.RocketHUD);
			if(characterContext != null)
			{
                Tracking.TrackEvent ("CharacterDetailsOpened");
                gameContext.SetCharacterInfo (characterContext);
				gameContext.ToggleCharacterInfo ();
			}
		}
            
		/// <summary>
		/// The display name comes from Lean localization, using the character id as the translation
		/// key.
		/// </summary>
		public void RefreshBaseInformation()
		{
            
            Icon = character.Definition.Icon;
            Background = character.GetBackground();
            CharacterName = Lean.LeanLocalization.GetTranslationText (character.Id, true);
			this.Level = character.Level;
		}
            
        /// <summary>
        /// The elapsed time is ignored; each tick simply re-reads the base fields so level or
        /// background changes in the model show up.
        /// </summary>
        public override void Update (float elapsed)
		{
            RefreshBaseInformation ();
		}

		/// <summary>
		/// Compares this character against another within the given structure, delegating to the
		/// model's character manager.
		/// </summary>
		public ResourceListContext CompareFlightAttributes( CharacterManager.Character other, string structureID, bool ignoreOtherStructureChars = false )
		{
            return gameContext.Model.Characters.CompareFlightAttributes (character, other, structureID, ignoreOtherStructureChars);
		}

		/// <summary>
		/// Overload with an explicit crew and attribute key list; ReassignCharacter calls it with
		/// null for the other character and the crew to get this character's full aggregated
		/// attribute list.
		/// </summary>
		public ResourceListContext CompareFlightAttributes( CharacterManager.Character other, IEnumerable<CharacterManager.Character> structureCharacters, List<string> allAttributes)
		{
			return gameContext.Model.Characters.CompareFlightAttributes (character, other, structureCharacters, allAttributes);
		}
	}

	/// <summary>
	/// Detail and selection view of one character, adding XP progress, assignment state, skills,
	/// artefact and per-component attribute rows.
	/// </summary>
	public class CharacterContext : CharacterBaseContext
	{

		private CrewSelectionContext parentSelectionContext;

		/// <summary>
		/// Tier label built in ReassignCharacter, for example rarity 3 gives "Tier03".
		/// </summary>
		public string Rarity;

		private string structure;
		private StructureDefinition structureDefinition;

		/// <summary>
		/// Level captured at the end of ReassignCharacter.
		/// </summary>
		private int oldLevel;

		private StructureHUDContext hudContext;

		private bool inMissionSelection;

		#region Properties

		#region experienceNeeded
		private readonly DoubleProperty experienceNeededProperty = new DoubleProperty ();

		/// <summary>
		/// Amount of the "XP" item held by the player, read from DataManager in Update and
		/// ReassignCharacter and compared with the XP still needed to set CanUpgrade.
		/// </summary>
		private double xpAvailable;

		public double ExperienceNeeded
		{
			get
			{
				return experienceNeededProperty.Value;
			}
			set
			{
				experienceNeededProperty.Value = value;
			}
		}
		#endregion

		#region isSelected
		private readonly BoolProperty isSelectedProperty = new BoolProperty ();
		public bool IsSelected
		{
			get
			{
				return isSelectedProperty.Value;
			}
			set
			{
				isSelectedProperty.Value = value;
			}
		}
		#endregion

		#region isUnlocked
		private readonly BoolProperty isUnlockedProperty = new BoolProperty ();
		public bool IsUnlocked
		{
			get
			{
				return isUnlockedProperty.Value;
			}
			set
			{
				isUnlockedProperty.Value = value;
			}
		}
		#endregion

		#region isEventCharacter
		private readonly BoolProperty isEventCharacterProperty = new BoolProperty ();
		public bool IsEventCharacter
		{
			get
			{
				return isEventCharacterProperty.Value;
			}
			set
			{
				isEventCharacterProperty.Value = value;
			}
		}
		#endregion

		#region canUpgrade
		private readonly BoolProperty canUpgradeProperty = new BoolProperty ();
		public bool CanUpgrade
		{
			get
			{
				return canUpgradeProperty.Value;
			}
			set
			{
				canUpgradeProperty.Value = value;
			}
		}
		#endregion

		#region upgradeButtonDisplayed
		private readonly BoolProperty upgradeButtonDisplayedProperty = new BoolProperty ();
		public bool UpgradeButtonDisplayed
		{
			get
			{
				return upgradeButtonDisplayedProperty.Value;
			}
			set
			{
				upgradeButtonDisplayedProperty.Value = value;
			}
		}
		#endregion

		#region isUsed
		private readonly BoolProperty isUsedProperty = new BoolProperty ();
		public bool IsUsed
		{
			get
			{
				return isUsedProperty.Value;
			}
			set
			{
				isUsedProperty.Value = value;
			}
		}
		#endregion

		#region structureIcon
		private readonly Property<string> structureIconProperty = new Property<string> ();
		public string StructureIcon
		{
			get
			{
				return structureIconProperty.Value;
			}
			set
			{
				structureIconProperty.Value = value;
			}
		}
		#endregion

		#region flashCantUpgrade
		private readonly BoolProperty flashCantUpgradeProperty = new BoolProperty ();
		public bool FlashCantUpgrade
		{
			get
			{
				return flashCantUpgradeProperty.Value;
			}
			set
			{
				flashCantUpgradeProperty.Value = value;
			}
		}

		#endregion

		#region experienceResourceContext
		private readonly Property<StructureResourceContext> experienceResourceContextProperty = new Property<StructureResourceContext> ();
		public StructureResourceContext ExperienceResourceContext
		{
			get
			{
				return experienceResourceContextProperty.Value;
			}
			set
			{
				experienceResourceContextProperty.Value = value;
			}
		}
		#endregion

		#region experienceNeededContext
		private readonly Property<ResourceContext> experienceNeededContextProperty = new Property<ResourceContext> ();
		public ResourceContext ExperienceNeededContext
		{
			get
			{
				return experienceNeededContextProperty.Value;
			}
			set
			{
				experienceNeededContextProperty.Value = value;
			}
		}
		#endregion

		#region assignButtonText
		private readonly Property<string> assignButtonTextProperty = new Property<string> ();
		public string AssignButtonText
		{
			get
			{
				return assignButtonTextProperty.Value;
			}
			set
			{
				assignButtonTextProperty.Value = value;
			}
		}
		#endregion

        #region boostSkill
        private readonly Property<SkillContext> boostSkillProperty = new Property<SkillContext> ();
        public SkillContext BoostSkill
        {
            get
            {
                return boostSkillProperty.Value;
            }
            set
            {
                boostSkillProperty.Value = value;
            }
        }
        #endregion
        
        #region skills
        private readonly Property<Collection<SkillContext>> skillsProperty = new Property<Collection<SkillContext>> ();
		public Collection<SkillContext> Skills
		{
			get
			{
				return skillsProperty.Value;
			}
			set
			{
				skillsProperty.Value = value;
			}
		}
		#endregion

        #region artefact
        private readonly Property<ArtefactContext> artefactProperty = new Property<ArtefactContext> ();
        public ArtefactContext Artefact
        {
            get
            {
                return artefactProperty.Value;
            }
            set
            {
                artefactProperty.Value = value;
            }
        }
        #endregion

		#region artefactButtonActive
        private readonly BoolProperty artefactButtonActiveProperty = new BoolProperty ();
		public bool ArtefactButtonActive
		{
			get
			{
				return artefactButtonActiveProperty.Value;
			}
			set
			{
				artefactButtonActiveProperty.Value = value;
			}
		}
        #endregion
        
        #region rebuildLayout
        private readonly BoolProperty rebuildLayoutProperty = new BoolProperty ();
        public bool RebuildLayout
        {
            get
            {
                return rebuildLayoutProperty.Value;
            }
            set
            {
                rebuildLayoutProperty.Value = value;
            }
        }
        #endregion

		#endregion

		/// <summary>
		/// The base constructor receives hudContext.GetGameContext(), so hudContext must not be
		/// null. A character counts as an event character when its transaction definition carries
		/// the "Event" tag.
		/// </summary>
		public CharacterContext (CharacterManager.Character character, bool isSelected, CrewSelectionContext parentSelectionContext, StructureHUDContext hudContext) : base (character, hudContext.GetGameContext())
		{
			IsSelected = isSelected;

			this.hudContext = hudContext;

			this.parentSelectionContext = parentSelectionContext;

			IsEventCharacter = Melnovia.MelnoviaMain.Instance.DataManager.GetTransactionDefinition (character.Id).Tags.Contains("Event");

			UpdateWithSkills ();
		}

		/// <summary>
		/// Refreshes every display field from the model; it relies on ExperienceResourceContext,
		/// ExperienceNeededContext and FlightAttributeList having been created by
		/// ReassignCharacter.
		/// </summary>
		public override void Update (float elapsed)
		{
            RefreshBaseInformation ();
			ExperienceNeeded = character.GetXPNeededForLevelUp();
			IsUnlocked = character.Unlocked;

			xpAvailable = Melnovia.MelnoviaMain.Instance.DataManager.GetItemAmount ("XP", 0, 0);

			// The upgrade button hides once the level reaches Definitions.MAX_CHARACTER_LEVEL.
			UpgradeButtonDisplayed = Level < Definitions.MAX_CHARACTER_LEVEL;

			// The structure id the character is assigned to; an empty string means unassigned,
			// which drives IsUsed below.
			structure = gameContext.Model.Characters.GetStructureOfCharacter (character.Id);

			structureDefinition = Definitions.GetStructureDefinition(structure);

			// Cleared first so a character that left its structure loses the old icon.
			StructureIcon = null;
			if (structureDefinition != null)
			{
				StructureIcon = Definitions.GetStructureDefinition(structure).Icon;
			}

			// Selected in this selection shows "Unassign", assigned to some other structure shows
			// "Reassign", otherwise "Assign".
			if (IsSelected)
			{
				AssignButtonText = "Unassign";
			}
			else
			{
				if(structureDefinition != null)
				{
					AssignButtonText = "Reassign";
				}
				else
				{
					AssignButtonText = "Assign";
				}
			}

			IsUsed = !structure.Equals(string.Empty);

            // XP bar: for example XP 30 with 100 needed gives Percent 0.3 and a remaining amount
            // of 70, so CanUpgrade is true only when xpAvailable is at least 70.
            ExperienceResourceContext.Amount = character.XP;
            ExperienceResourceContext.Max = ExperienceNeeded;
            ExperienceResourceContext.Percent = ExperienceResourceContext.Amount / ExperienceResourceContext.Max;
            ExperienceNeededContext.Amount = ExperienceResourceContext.Max - ExperienceResourceContext.Amount;
            
			CanUpgrade = xpAvailable >= ExperienceNeededContext.Amount;

            // Attributes the HUD's structure does not use are greyed out at once instead of being
            // removed.
            foreach (var fa in FlightAttributeList.ResourceContexts) {
                fa.InstantlyDisable = !hudContext.IsFlightAttributeRelevantInStructure(fa.Name);
            }

		}

		/// <summary>
		/// Rebuilds everything for the current character and then refreshes. RebuildLayout is set
		/// true and then false so bound views see a change and lay themselves out again.
		/// </summary>
		public void UpdateWithSkills()
		{
			ReassignCharacter(character);
			Update (0);
			RebuildLayout = true;
			RebuildLayout = false;
		}

		/// <summary>
		/// Toggles this character's assignment through the parent selection context, which must be
		/// set, and mirrors the result in IsSelected.
		/// </summary>
		public void OnClick ()
		{
			if (IsSelected)
			{
				//Unassign
				parentSelectionContext.UnassignCrewMember ();
				AssignButtonText = "Assign";
				IsSelected = false;
			}
			else
			{
				parentSelectionContext.AssignCrewMember (character);
				IsSelected = true;
			}
		}

		/// <summary>
		/// Rebinds the context to a character and recreates all derived collections; Update must
		/// follow it to fill in the XP values.
		/// </summary>
		public void ReassignCharacter(CharacterManager.Character character)
		{
			this.character = character;

            Rarity = "Tier" + character.Rarity.ToString("D2");

			structure = gameContext.Model.Characters.GetStructureOfCharacter (character.Id);
			IsUsed = !structure.Equals(string.Empty);
			structureDefinition = Definitions.GetStructureDefinition(structure);
			if(structureDefinition != null)
			{
				StructureIcon = Definitions.GetStructureDefinition(structure).Icon;
			}

			if (IsSelected)
			{
				AssignButtonText = "Unassign";
			}
			else
			{
				if(structureDefinition != null)
				{
					AssignButtonText = "Reassign";
				}
				else
				{
					AssignButtonText = "Assign";
				}
			}

			xpAvailable = Melnovia.MelnoviaMain.Instance.DataManager.GetItemAmount ("XP", 0, 0);


			// Replaced with a new list here and filled only at the end of this method with the
			// attributes relevant to the HUD's structure.
			FlightAttributeList = new ResourceListContext();


			// Both XP contexts start from whatever ExperienceNeeded the last Update stored; the
			// next Update overwrites their amounts.
			ExperienceResourceContext = new StructureResourceContext (null, Definitions.GetResourceDefinition ("XP").Icon, "XP", ExperienceNeeded);
            ExperienceNeededContext = new ResourceContext(Definitions.GetResourceDefinition("XP").Icon, "XP", ExperienceNeeded - character.XP, -1, null, false);

			// An existing Skills collection is cleared in place rather than replaced, so bindings
			// keep the same collection instance.
			if (this.Skills != null) {
				this.Skills.Clear ();
			} else {
				this.Skills = new Collection<SkillContext> ();
			}

            // The skill set depends on prestige. Each SkillContext gets the first assigned
            // artefact when there is one, and null otherwise.
            var skillList = character.Definition.RaritySkills[character.CharacterPrestige];
            for (int i = 0; i < skillList.Count; ++i)
			{
                Skills.Add(new SkillContext (hudContext, skillList[i], character.Level,  character.AssignedArtefacts != null && character.AssignedArtefacts.Count > 0 ? character.AssignedArtefacts [0]: null));
			}
			// A level of 0 is shown as level 1.
			if (Level == 0) {
				Level = 1;
			}
            this.oldLevel = this.Level;

            //Artefact
            Artefact = null;
            // Only the first artefact id saved for this character is shown.
            if (gameContext.Model.SaveData.CharacterArtefacts.ContainsKey (character.Id))
            {
                var longId = gameContext.Model.SaveData.CharacterArtefacts [character.Id] [0];
                Artefact = new ArtefactContext (longId, 1, gameContext, this);
            }
			// The artefact button is active when at least one artefact is available for this
			// character.
			ArtefactButtonActive = ArtefactSelectionContext.GetArtefactsForCharacter (this, gameContext).Count > 0;


           AllFlightAttributeList = CompareFlightAttributes(null, null, character.AggregatedFlightAttributes.Keys.ToList());
            
            

            //Boost skills stuffs
            List<string> skillsThatAddFA			= new List<string>();
            List<ResourceContext>	boostsPerLevel		= new List<ResourceContext>();
            string		boostsMultiplier	= string.Empty;//String describing the multiplier applied to (FAs added by skills/ (perLevel))


            for (int i = 0; i < character.Definition.RaritySkills[character.CharacterPrestige].Count; ++i)
            {
                SkillDefinition def = Definitions.GetSkillDefinition(character.Definition.RaritySkills[character.CharacterPrestige][i]);


                if (def.SkillBoostEffect != null)
                {
                    BoostSkill = new SkillContext (hudContext, character.Definition.RaritySkills[character.CharacterPrestige][i], character.Level, Artefact != null ? Artefact.GetLongId() : null);
                    foreach (KeyValuePair<string, double> effect in def.SkillBoostEffect)
                    {
                        SkillDefinition affectedSkill = Definitions.GetSkillDefinition(effect.Key);

                        foreach (var faKey in affectedSkill.FlightAttributeEffects.Keys)
                        {
                            var faDef = Definitions.GetResourceDefinition(faKey);
                            boostsPerLevel.Add(new ResourceContext(faDef.Icon, faKey, effect.Value, -1, null, false));
                            skillsThatAddFA.Add(effect.Key);
                        }
                    }
                }
            }

            
            //This is a pretty bad way of doing things,
            // cycling every structure components assigned to crew with
            // every FA in the character def, but oh well
            AttributeList = new Collection<CharacterResourceContext> ();
            var structDefs = Definitions.GetStructureDefinitions ();

			// Covers at most the first three structure definitions, one row per component type.
			// The row uses the type's first component unless the model has a structure at that
			// index, in which case the installed component is used.
			for (int j = 0; j < structDefs.Count && j < 3; ++j)
			{
				
				StructureDefinition structDef = structDefs [j];
				for (int i = 0; i < structDef.ComponentTypes.Count; ++i)
				{
					
					string compId = Definitions.GetComponentsForType(structDef.ComponentTypes[i])[0];
					if(j < gameContext.Model.Structures.Count)
					{
						compId = gameContext.Model.Structures [j].Components [i].ComponentId;
					}

					string attName = Definitions.GetComponentDefinition(compId).ResourceName;

					//Boosted by artefact
					double artefactBoost = 0;
					bool isSkillBuff = false;
					bool isInnerFA = false;

					// The first artefact-boosted skill that affects this attribute adds
					// PercentBoost × artefact level and ends the search. It counts as inner when
					// the skill affects the attribute directly, and as a skill buff when it
					// affects it through a skill it boosts.
					if(Artefact != null)
					{
						foreach (var skill in Artefact.AllBoostedSkills)
						{
							var skillDef = skill.GetDefinition();
							
							if(skillDef.FlightAttributeEffects != null && skillDef.FlightAttributeEffects.ContainsKey( attName ))
							{
								artefactBoost += skill.PercentBoost * Artefact.Level;
								isInnerFA = true;
								break;
							}
							else if(skillDef.SkillBoostEffect != null && skillDef.SkillBoostEffect.Where(x => Definitions.GetSkillDefinition(x.Key).FlightAttributeEffects.ContainsKey(attName)).Count() > 0)
							{
								artefactBoost += skill.PercentBoost * Artefact.Level;
								isSkillBuff = true;
								break;
							}
						}
					}


                    ResourceContext aggregatedAttribute = AllFlightAttributeList.ResourceContexts.FirstOrDefault(x=>x.Name.Equals(attName));
                    // Skill-buff artefact boosts scale with character level into the base: for
                    // example aggregated 50, artefactBoost 2 and level 5 gives 60.
                    double baseAmount = (aggregatedAttribute != null ? aggregatedAttribute.Amount : 0) + (isSkillBuff ? artefactBoost * character.Level : 0);


                    string skillId = null;

                    double skillBoost = 0;
                    // Sums every per-level boost for this attribute, adding the inner artefact
                    // boost once per match; skillId ends up as the last matching skill. For
                    // example a boost of 1.5 with inner artefactBoost 0.5 at level 4 shows 2 × 4 =
                    // 8.
                    for (int k = 0; k < boostsPerLevel.Count; ++k)
                    {
                        if (boostsPerLevel [k].Name.Equals (attName))
                        {
                            skillId = skillsThatAddFA [k];
                            skillBoost += boostsPerLevel [k].Amount + (isInnerFA ? artefactBoost : 0);
                        }
                    }

                    CharacterResourceContext context = new CharacterResourceContext (attName, baseAmount, skillBoost * character.Level, skillId);

					AttributeList.Add (context);
				}
			}
            
            //Flight stuffs
            foreach (KeyValuePair<string, double> rc in character.AggregatedFlightAttributes)
            {
                if( hudContext.IsFlightAttributeRelevantInStructure(rc.Key) )
                {
                    FlightAttributeList.Add(new ResourceContext (Definitions.GetResourceDefinition(rc.Key).Icon, rc.Key, rc.Value, -1, null, !hudContext.IsFlightAttributeRelevantInStructure(rc.Key)));
                }
            }

            // Lets the overview screen pick up the rebuilt character data.
            if (hudContext.GetGameContext().CharacterOverview != null)
            {
                hudContext.GetGameContext().CharacterOverview.UpdateCharacters();
			}
		}

		public void OnLevelUp()
		{
            bool cheat = false;

			// The level-up transaction uses the character id and the remaining XP, truncated to
			// int.
			if(CanUpgrade || cheat)
			{
				if(cheat)
				{
                    Melnovia.MelnoviaMain.Instance.DataManager.ExecuteTransaction("CheatXP", true, true, (int)ExperienceNeededContext.Amount);
				}
				Melnovia.MelnoviaMain.Instance.DataManager.ExecuteTransaction(character.Id, true, false, (int)ExperienceNeededContext.Amount);
				Dictionary<string, object> paramDict = new Dictionary<string, object>();
				paramDict["CharacterId"] = character.Id;
				paramDict["Level"] = character.Level;
				Tracking.TrackEvent("TrainCharacter", paramDict);
                
				// Model-side follow-ups: the character record, the maximum character level and the
				// bonus manager's reaction to it.
				gameContext.Model.Characters.UpdateCharacter (character);
                
				gameContext.Model.UpdateCharacterMaxLevel ();
				gameContext.Model.BonusManager.CharacterMaxLevelChange ();

				SoundManager.PlaySound("ButtonClick");

				// Update structure directly if applicable to get the correct reward map per hour now
				if (!character.AssignedStructure.Equals ("None") && !character.AssignedStructure.Contains ("Mission")) {
					for (int i = 0; i < gameContext.Model.Structures.Count; i++) {
						if (character.AssignedStructure.Equals (gameContext.Model.Structures [i].GetStructureDefinition ().StructureId)) {
							gameContext.Model.Structures [i].UpdateStats ();
						}
					}
				}

				// Not yet updated through Level!
				this.Level = character.Level;

                // Each skill context is told the new level so its displayed effect scales with it.
                for (int k = 0; k < Skills.Count; ++k)
                    Skills [k].SetCharacterLevel(this.Level);

				if(hudContext.GetGameContext().CharacterOverview != null)
				{
					hudContext.GetGameContext().CharacterOverview.UpdateCharacters();
				}
			}
			else
			{
				// Pulsed true and then false so the bound view plays the "can't upgrade" flash
				// once.
				FlashCantUpgrade = true;
				FlashCantUpgrade = false;
			}
		}

        /// <summary>
        /// Opens artefact selection for this character, replacing the game context's current
        /// selection context.
        /// </summary>
        public void OnClickReplaceArtefact() {
            gameContext.ArtefactSelection        = new ArtefactSelectionContext (this, gameContext);
            gameContext.OpenArtefactSelection ();
        }
	}
}
