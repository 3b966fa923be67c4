/*
 * Keeps the runtime state of every crew character: its XP-derived level, prestige, equipped
 * artefacts, summed flight attribute effects, and whether it sits in a launch structure, a mission
 * or the free pool. The constructor builds characters from definitions and save data, derives
 * their levels through UpdateCharacter, then builds character sets, rebuilds structure crew lists
 * from saved launch slots, applies mission assignments and finally fills the counters. A level
 * change on a Character makes each of its CharacterSets recount, and a set whose tier changes
 * makes the manager rebuild the per-attribute set bonuses. The assignment methods keep three views
 * in step: charactersInStructure, the saved slot crew ids and each character's AssignedStructure.
 * CompareFlightAttributes turns two characters' attributes, plus skill boosts from crew in the
 * same structure, into a list of non-zero differences.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Melnovia;
using UnityEngine;

namespace IdleRocket
{
  public class CharacterManager
  {
    #region Static fields

    /// <summary>
    /// Marks a free crew slot and the free pool. It is the key of the available-character list, and
    /// it equals UnassignedCharacter's Id, so Id checks against it also catch that placeholder.
    /// </summary>
    public static string UNASSIGNED_CREW_SLOT = "None";

    #endregion
    /// <summary>
    /// Groups characters whose unlocked count raises a completion tier; the tier picks one value
    /// from Definition.Effects, which becomes a percentage bonus on one flight attribute.
    /// </summary>
    public class CharacterSet
    {
      /// <summary>
      /// None is -1, so Bronze, Silver and Gold get 0, 1 and 2, which are their indices into
      /// Definition.Effects.
      /// </summary>
      public enum Tier
      {
        None = -1,
        Bronze,
        Silver,
        Gold
      }

      public string Id;

      public CharacterSetDefinition Definition;

      public Character[] Characters;

      // Stats //
      public int UnlockedCount;

      /// <summary>
      /// Recomputed by Update; it starts at None until the first Update runs.
      /// </summary>
      public Tier CompletionTier = Tier.None;
      public double CurrentEffect
      {
        // Tier None yields 0.0; otherwise the tier's int value indexes Effects, so Silver reads
        // Effects[1].
        get { return CompletionTier >= Tier.Bronze ? Definition.Effects[(int) CompletionTier] : 0.0; }
      }
      
      // References //
      private CharacterManager characterManager;

    

      /// <summary>
      /// Must run after every character exists, because it resolves the definition's ids through
      /// GetCharacterById and registers itself in each character's CharacterSets list.
      /// </summary>
      public CharacterSet(string characterSetId, CharacterSetDefinition definition, CharacterManager characterManager)
      {
        Id = characterSetId;
        Definition = definition;
        this.characterManager = characterManager;
        
        Characters = new Character[definition.Characters.Length];

        for (int i = 0; i < Characters.Length; i++)
        {
          // Each id in the definition has to name a loaded character, or the next line fails on a
          // null entry.
          Characters[i] = characterManager.GetCharacterById(definition.Characters[i]);
          Characters[i].CharacterSets.Add(this);
        }

        
      }

      /// <summary>
      /// Called from Character.setLevel on every level change and from UpdateCharacterSets; it
      /// recounts from scratch instead of adjusting a stored count.
      /// </summary>
      public void Update()
      {
        Tier oldTier = CompletionTier;

        UnlockedCount = 0;
        CompletionTier = Tier.None;

        // An empty set keeps tier None after the reset above.
        if(Characters.Length == 0)
          return;
        
        for (int i = 0; i < Characters.Length; i++)
        {
          if (Characters[i].Unlocked)
            UnlockedCount++;
        }

        // Thresholds are looked up by the tier's name, so UnlockedCounts needs "Gold", "Silver"
        // and "Bronze" keys. The highest met tier wins: with thresholds 3/6/9 and 7 unlocked, Gold
        // fails and Silver is chosen.
        if(UnlockedCount >= Definition.UnlockedCounts[Tier.Gold.ToString()])
          CompletionTier = Tier.Gold;
        else if (UnlockedCount >= Definition.UnlockedCounts[Tier.Silver.ToString()])
          CompletionTier = Tier.Silver;
        else if (UnlockedCount >= Definition.UnlockedCounts[Tier.Bronze.ToString()])
          CompletionTier = Tier.Bronze;

        // The manager only rebuilds its bonus table when the tier actually moves, not on every
        // unlock.
        if (oldTier != CompletionTier)
          characterManager.CharacterSetsChanged();

      }
    }

    /// <summary>
    /// Runtime state for one crew member; Definition holds the static data, while level, XP,
    /// prestige and artefacts change during play.
    /// </summary>
    public class Character
    {
      
        public enum CharacterRarity
        {
          /// <summary>
          /// Starting at 1 lets Rarity values cast straight to this enum and index
          /// RarityPrestigeProbabilities directly.
          /// </summary>
          Common = 1,
          Uncommon,
          Rare,
          Epic,
          Max
        }

        public string Id;
        public CharacterDefinition Definition;

        /// <summary>
        /// Written only through the Level setter so that set updates fire on change.
        /// </summary>
        private int level = 0;
        /// <summary>
        /// XP left over within the current level, recomputed by UpdateCharacter as the item amount
        /// minus totalXP.
        /// </summary>
        public int XP = 0;
        /// <summary>
        /// XP already spent on level-ups; subtracting it from the item amount keeps repeated
        /// UpdateCharacter calls from counting the same XP twice.
        /// </summary>
        public int totalXP = 0;

        /// <summary>
        /// Indexed by rarity value: Common (1) gives 4.0 and Epic (4) gives 0.5; index 0 is never
        /// reached by a defined rarity.
        /// </summary>
        public static readonly double[] RarityPrestigeProbabilities = {0.0, 4.0, 2.0, 1.0, .5};

        public string AssignedStructure
        {
          get { return assignedStructure; }
          private set { assignedStructure = value; }
        }

        /// <summary>
        /// Holds a structure id, a mission id, or UNASSIGNED_CREW_SLOT for the free pool.
        /// </summary>
        private string assignedStructure = UNASSIGNED_CREW_SLOT;

        /// <summary>
        /// Index into Definition.RaritySkills and an offset added to StartRarity; the value is
        /// persisted in SaveData.CharacterPrestigeLevels.
        /// </summary>
        public int CharacterPrestige = 0;
        /// <summary>
        /// Null when no artefact is equipped; when set, it is the same list object stored in
        /// SaveData.CharacterArtefacts, so edits to it change the save data.
        /// </summary>
        public List<string> AssignedArtefacts;

        /// <summary>
        /// Per-attribute totals rebuilt by UpdateCharacter from the current skills, level and
        /// artefact boosts.
        /// </summary>
        public Dictionary<string, double> AggregatedFlightAttributes = new Dictionary<string, double>();

        // Temporary for UI display
        public string TempStructure;

        /// <summary>
        /// Filled by the CharacterSet constructor; setLevel walks it to refresh those sets.
        /// </summary>
        public List<CharacterSet> CharacterSets = new List<CharacterSet>();

        public Character(string id, CharacterDefinition definition)
        {
          Id = id;
          Definition = definition;
        }

        public int Level
        {
          get { return getLevel(); }
          set { setLevel(value); }
        }
        /// <summary>
        /// A character counts as unlocked from level 1; level 0 means locked.
        /// </summary>
        public bool Unlocked
        {
          get { return Level >= 1; }
        }
        public int Rarity
        {
          // Prestige raises rarity one step each time: StartRarity 2 with prestige 1 gives 3
          // (Rare).
          get { return CharacterPrestige + Definition.StartRarity; }
        }

        public List<string> Skills
        {
          // RaritySkills holds one skill list per prestige step, so prestige picks the current
          // list.
          get { return Definition.RaritySkills[CharacterPrestige]; }
        }
        public bool CanPrestige
        {
          // Prestige may rise until it reaches the last RaritySkills index: with 3 lists, prestige
          // 0 and 1 can advance, 2 cannot.
          get { return CharacterPrestige < Definition.RaritySkills.Length - 1; }
        }
        public double PrestigeProbability
        {
          get { return GetPrestigeProbability((CharacterRarity)Rarity); }
        }

        public string RarityLocaString
        {
          // Pads to two digits, so rarity 3 gives "Tier03".
          get { return "Tier" + Rarity.ToString("D2"); }
        }


        /// <summary>
        /// Builds a sprite name from the enum member name: rarity 2 gives
        /// "Character-CharacterBGUncommon".
        /// </summary>
        public string GetBackground()
        {
          CharacterRarity r = (CharacterRarity)(Rarity);
          return "Character-CharacterBG" + r.ToString();
        }

        /// <summary>
        /// Same as GetBackground but shifted, e.g. rarity 2 with offset 1 gives the Rare
        /// background; a sum with no enum member prints as its number.
        /// </summary>
        public string GetBackgroundWithOffset(int offset)
        {
          CharacterRarity r = (CharacterRarity)(Rarity + offset);
          return "Character-CharacterBG" + r.ToString();
        }

        /// <summary>
        /// Every assignment change goes through here so the manager's UnassignedCount is recounted
        /// right away.
        /// </summary>
        public void SetAssignedStructure(string structureId, CharacterManager characterManager)
        {
          AssignedStructure = structureId;
          characterManager.CharacterUnassignedCountChanged();
        }

        public static double GetPrestigeProbability(CharacterRarity rarity)
        {
          return RarityPrestigeProbabilities[(int) rarity];
        }

        /// <summary>
        /// Sums, per skill id, each equipped artefact's boost times the artefact level. Two
        /// artefacts boosting one skill by 2 at level 3 and by 1 at level 2 give 8. Callers check
        /// AssignedArtefacts for null before calling.
        /// </summary>
        public Dictionary<string, double> GetSkillsBoostedByArtefacts(ArtefactManager artefactManager)
        {
          
          Dictionary<string, double> boostedSkills = new Dictionary<string, double>();
          
          for (int i = 0; i < AssignedArtefacts.Count; i++)
          {
            // Each stored id has to resolve to an artefact through the ArtefactManager.
            ArtefactManager.Artefact a = artefactManager.GetArtefact(AssignedArtefacts[i]);

            foreach (var boost in a.Definition.BoostedSkills)
            {
              if (!boostedSkills.ContainsKey(boost.Key))
              {
                boostedSkills.Add(boost.Key, boost.Value * a.Level);
              }
              else
              {
                boostedSkills[boost.Key] += boost.Value * a.Level;
              }
            }


          }


          return boostedSkills;
        }

        /// <summary>
        /// Scores how well this character fits a set of attribute ids, using its own skills and its
        /// artefacts' skill boosts, each part weighted by its bias.
        /// </summary>
        public double GetCharacterScoreInContext(ArtefactManager artefactManager, List<string> attributes, double skillSkillBias = 1.0, double boostSkillBias = 1.0, double artefactBias = 1.0)
        {


          double negativeSum = 0.0f;

          double skillSum = 0.0;

          double skillBoostSum = 0.0;

          double artefactSum = 0.0;
          double artefactBoostSum = 0.0;

          // Artefact parts only count when something is equipped; otherwise both artefact sums
          // stay 0.
          if (AssignedArtefacts != null)
          {
            for (int i = 0; i < AssignedArtefacts.Count; i++)
            {
              ArtefactManager.Artefact a = artefactManager.GetArtefact(AssignedArtefacts[i]);

              foreach (var boost in a.Definition.BoostedSkills)
              {
                SkillDefinition sd = Definitions.GetSkillDefinition(boost.Key);

                if (sd.FlightAttributeEffects != null)
                {
                  foreach (var attribute in sd.FlightAttributeEffects)
                  {
                    // The artefact's boost value is added once per positive effect of the boosted
                    // skill that appears in attributes.
                    if (attributes.Contains(attribute.Key))
                    {
                      if (attribute.Value > 0)
                        artefactSum += boost.Value;
                    }
                  }
                }

                if (sd.SkillBoostEffect != null)
                {
                  foreach (var boostedSkill in sd.SkillBoostEffect.Keys)
                  {
                    // Here the boosted skill's own id is matched against attributes, not the
                    // attributes it affects.
                    if (attributes.Contains(boostedSkill))
                    {
                      artefactBoostSum += boost.Value;
                    }
                  }
                }

              }

            }
          }
          



          // Positive effects go into skillSum; negative ones are stored as positive amounts in
          // negativeSum and subtracted at the end.
          for (int i = 0; i < Skills.Count; i++)
          {
            SkillDefinition sd = Definitions.GetSkillDefinition(Skills[i]);

            if (sd.FlightAttributeEffects != null)
            {
              foreach (var attribute in sd.FlightAttributeEffects)
              {
                if (attributes.Contains(attribute.Key))
                {
                  if (attribute.Value > 0)
                    skillSum += attribute.Value;
                  else
                    negativeSum -= attribute.Value;
                }
                
              }
            }

            if (sd.SkillBoostEffect != null)
            {
              foreach (var boostedSkill in sd.SkillBoostEffect.Keys)
              {
                SkillDefinition boostedSkillDef = Definitions.GetSkillDefinition(boostedSkill);
                // Adds the raw effects of every skill this skill boosts, negative ones included,
                // when the attribute is in the list.
                foreach (var attribute in boostedSkillDef.FlightAttributeEffects)
                {
                  if (attributes.Contains(attribute.Key))
                  {
                    skillBoostSum += attribute.Value;
                  }
                }
              }
            }
          }
          
          // All weighted sums scale with Level but the penalty does not: skillSum 3 with all other
          // sums 0, biases 1, Level 2 and negativeSum 1 gives 3*2-1 = 5. At level 0 only the
          // penalty remains.
          return (skillSum * skillSkillBias + skillBoostSum * boostSkillBias + artefactSum * artefactBias + artefactBoostSum * boostSkillBias * artefactBias) * Level - negativeSum;

        }


        private int getLevel()
        {
          return level;
        }

        /// <summary>
        /// Each actual change makes all sets containing this character recount, so a multi-level
        /// gain in UpdateCharacter triggers one recount per level.
        /// </summary>
        private void setLevel(int val)
        {
          int oldLevel = level;

          level = val;

          if (level != oldLevel)
          {

            for (int i = 0; i < CharacterSets.Count; i++)
            {
              CharacterSets[i].Update();
            }

          }
        }

        public int GetXPNeededForLevelUp()
        {
          return GetXPNeededForLevelUp(Level);
        }

        public static int GetXPNeededForLevelUp(int level)
        {
          // Cost of leaving the given level: level 1 needs 30, level 2 needs 70, level 3 needs
          // 110; a level of zero or less needs 0.
          return level <= 0 ? 0 : 40 * level - 10;
        }


    }

    /// <summary>
    /// Placeholder that fills empty crew slots in charactersInStructure. Its Definition is null, so
    /// code that reads Definition must skip it by its Id first, as CompareFlightAttributes does.
    /// </summary>
    public readonly Character UnassignedCharacter = new Character("None", null);
    /// <summary>
    /// All Characters in an IEnumerable.
    /// Characters that haven't been unlocked are also in this list, check for Character.Unlocked to be sure.
    /// </summary>
    public readonly Character[] AllCharacters;

    /// <summary>
    /// Attribute id to summed set bonus as a fraction; CharacterSetsChanged replaces the whole
    /// dictionary each time.
    /// </summary>
    public Dictionary<string, double> CharacterSetFlightAttributeEffects = new Dictionary<string, double>();

    /// <summary>
    /// Keyed by set id; built in the constructor after all characters exist.
    /// </summary>
    public readonly Dictionary<string, CharacterSet> AllCharacterSets;


    

    // Statistics //

    /// <summary>
    /// Returns unlocked character count
    /// </summary>
    public int UnlockedCount;

    /// <summary>
    /// Returns number of characters that are not assigned to anything and are available for launches.
    /// </summary>
    public int UnassignedCount;

    /// <summary>
    /// Sum of levels of unlocked characters, recomputed with UnlockedCount and used for the average
    /// level.
    /// </summary>
    public int CharacterLevelSum;

    // References //
    /// <summary>
    /// Core game reference
    /// </summary>
    private IdleRocketGame game;

    // Data //
    /// <summary>
    /// Dictionary of the above characters that can be accessed by character ID
    /// </summary>
    private Dictionary<string, Character> charactersById = new Dictionary<string, Character>();

    /// <summary>
    /// Dictionary of characters currently assigned to either slot, empty slots are filled by UnassignedCharacter
    /// </summary>
    private Dictionary<string, List<Character>> charactersInStructure = new Dictionary<string, List<Character>>();

    /// <summary>
    /// Dictionary of characters by their tags on their transaction definition, form the List of all Definitions.Characters
    /// </summary>
    private Dictionary<string, List<Character>> charactersByTag = new Dictionary<string, List<Character>>();


    /// <summary>
    /// Constructor for this manager. Saves a reference to the core game and initializes all characters and character sets.
    /// </summary>
    public CharacterManager(IdleRocketGame game)
    {
      // The game reference has to be set before UpdateCharacter runs below, since that reads
      // game.Artefacts.
      this.game = game;

      // The placeholder "None" list is created first because UpdateCharacter adds newly unlocked
      // characters to it.
      var characterDefinitions = Definitions.GetAllCharacters();

      charactersInStructure[UNASSIGNED_CREW_SLOT] = new List<Character>();

      // Sized to the definition count; the placeholder is kept only in charactersById, not in this
      // array.
      AllCharacters = new Character[characterDefinitions.Count];
      // Initializing all characters //

      charactersById[UnassignedCharacter.Id] = UnassignedCharacter;
      // Characters go in sorted order, so AllCharacters lists them by start rarity and then by id.
      int i = 0;
      foreach (var pair in characterDefinitions.OrderBy(characterSort))
      {
        Character c = new Character(pair.Key, pair.Value);
        // Prestige and artefacts are restored before UpdateCharacter, because it reads both to
        // pick skills and boosts.
        if (game.SaveData.CharacterPrestigeLevels.ContainsKey(pair.Key))
        {
          c.CharacterPrestige = game.SaveData.CharacterPrestigeLevels[pair.Key];
        }

        if (game.SaveData.CharacterArtefacts.ContainsKey(pair.Key))
        {
          c.AssignedArtefacts = game.SaveData.CharacterArtefacts[pair.Key];
        }
        AllCharacters[i++] = c;

        charactersById[pair.Key] = c;

        // Derives level from XP; a character that becomes unlocked here also joins the free pool
        // and its tag lists. No sets exist yet, so level changes here do not update any set.
        UpdateCharacter(pair.Key);

        TransactionDefinition def = MelnoviaMain.Instance.DataManager.GetTransactionDefinition(c.Id);

        // Creates empty lists for all tags, locked characters included, so GetCharactersWithTag
        // finds a list for every defined tag.
        for (int j = 0; j < def.Tags.Count; j++)
        {
          string tag = def.Tags[j];

          if (!charactersByTag.ContainsKey(tag))
          {
            charactersByTag.Add(tag, new List<Character>());
          }
        }



      }

      AllCharacterSets = new Dictionary<string, CharacterSet>();
      foreach (var pair in Definitions.GetAllCharacterSets())
      {
        AllCharacterSets.Add(pair.Key, new CharacterSet(pair.Key, pair.Value, this));
      }
      // Sets are only linked to characters now, so this first recount gives them tiers and fills
      // the bonus table.
      UpdateCharacterSets();

      // Runs after the unlock pass so that AddSlot can take saved crew out of the free pool.
      for (int j = 0; j < game.SaveData.Slots.Count; j++)
      {
        AddSlot(j);
      }
      for (int j = 0; j < game.SaveData.CharacterMissions.Count; j++)
      {

        if (game.SaveData.CharacterMissions[j].CharactersOnMission == null)
          continue;

        for (int k = 0; k < game.SaveData.CharacterMissions[j].CharactersOnMission.Length; k++)
        {
          // First throws if a mission names an id that no character has. Only AssignedStructure
          // changes here; charactersInStructure is left as it is.
          AllCharacters.Where(x => x.Id.Equals(game.SaveData.CharacterMissions[j].CharactersOnMission[k])).First()
            .SetAssignedStructure(game.SaveData.CharacterMissions[j].MissionId, this);
        }

      }

      // Counters are filled last, once levels and assignments are settled; both calls below
      // recount, and the second one is repeated inside the first.
      CharacterCountChanged();
      CharacterUnassignedCountChanged();

      Debug.Log("Characters initialized " + AllCharacters.Length + " characters available");
    }

    string characterSort(KeyValuePair<string, CharacterDefinition> pair)
    {
      // Pads rarity to two digits so the string sort follows the number: StartRarity 1 and id
      // "abc" give "01abc", which sorts before "10..." entries.
      return pair.Value.StartRarity.ToString("D2") + pair.Key;
    }

    /// <summary>
    /// Recomputes the unlocked count and level sum from scratch, then the free-crew count, which
    /// depends on unlocks too.
    /// </summary>
    public void CharacterCountChanged()
    {
      UnlockedCount = 0;
      CharacterLevelSum = 0;
      for (int i = 0; i < AllCharacters.Length; i++)
      {

        if (!AllCharacters[i].Unlocked)
          continue;
        
        UnlockedCount++;
        CharacterLevelSum += AllCharacters[i].Level;
      }

      CharacterUnassignedCountChanged();
    }

    public void CharacterUnassignedCountChanged()
    {
      UnassignedCount = 0;
      for (int i = 0; i < AllCharacters.Length; i++)
      {
        
        // Counts only unlocked characters whose AssignedStructure is the free marker; characters
        // in a structure or on a mission are skipped.
        if (!AllCharacters[i].Unlocked || !AllCharacters[i].AssignedStructure.Equals(UNASSIGNED_CREW_SLOT))
          continue;

        UnassignedCount++;

      }
    }

    /// <summary>
    /// Rebuilds the bonus table from all sets, so several sets boosting one attribute add up.
    /// Effects are percentages: two sets giving 5 and 3 on one attribute store 0.08.
    /// </summary>
    public void CharacterSetsChanged()
    {
      CharacterSetFlightAttributeEffects = new Dictionary<string, double>();

      foreach (var set in AllCharacterSets.Values)
      {
        if(!CharacterSetFlightAttributeEffects.ContainsKey(set.Definition.BoostedAttribute))
          CharacterSetFlightAttributeEffects[set.Definition.BoostedAttribute] = 0.0;

        CharacterSetFlightAttributeEffects[set.Definition.BoostedAttribute] += set.CurrentEffect * 0.01;
      }
    }

    /// <summary>
    /// Returns a multiplier: 1.0 when no set boosts the resource, otherwise 1 plus the stored
    /// fraction, e.g. 1.08.
    /// </summary>
    public double GetCharacterSetInfluenceForResource(string resource)
    {
      if(!CharacterSetFlightAttributeEffects.ContainsKey(resource))
        return 1.0;

      return CharacterSetFlightAttributeEffects[resource] + 1.0;
    }

    /// <summary>
    /// Throws for a structure id with no list, since the dictionary indexer is used; AddSlot
    /// creates these lists.
    /// </summary>
    public ReadOnlyCollection<Character> GetCharactersInStructure(string structureId)
    {
      return charactersInStructure[structureId].AsReadOnly();
    }

    public ReadOnlyCollection<Character> GetAvailableCharacters()
    {
      return charactersInStructure[UNASSIGNED_CREW_SLOT].AsReadOnly();
    }

    public ReadOnlyCollection<Character> GetCharactersWithTag(string tag)
    {
      return charactersByTag[tag].AsReadOnly();
    }

    /// <summary>
    /// Scans every list, the free pool included, so a free character yields UNASSIGNED_CREW_SLOT;
    /// an id found nowhere, such as a locked character, yields an empty string.
    /// </summary>
    public string GetStructureOfCharacter(string characterId)
    {
      foreach (var pair in charactersInStructure)
      {
        for (int i = 0; i < pair.Value.Count; i++)
        {
          if (pair.Value[i].Id.Equals(characterId))
            return pair.Key;
        }
      }
      return string.Empty;
    }


    public bool AreCharactersAvailable()
    {
      return charactersInStructure[UNASSIGNED_CREW_SLOT].Count > 0;
    }

    /// <summary>
    /// This method is necessary because assigning a character to a structure needs to remove it from the none-list.
    /// Thus it is decoupled from the other assignments.
    /// This also allows for character swapping as the currently assigned character will just be put into the UnassignedList
    /// </summary>
    private void unassignCharacter(Character character)
    {
      // The character's current structure names the list to edit; its AssignedStructure must have
      // a list in charactersInStructure and a launch slot.
      string structureId = character.AssignedStructure;

      int i = charactersInStructure[structureId].IndexOf(character);
      // The placeholder takes the same index, so the slot list keeps its length and other crew
      // keep their positions.
      charactersInStructure[structureId][i] = UnassignedCharacter;

      IdleRocketSave.LaunchSlot slot = game.GetSlotForStructure(structureId);

      // Clears only the first matching crew id in the saved slot, mirroring the in-memory change.
      for (int j = 0; j < slot.AssignedCrew.Count; j++)
      {
        if (slot.AssignedCrew[j].Equals(character.Id))
        {
          slot.AssignedCrew[j] = UNASSIGNED_CREW_SLOT;
          break;
        }
      }

      charactersInStructure[UNASSIGNED_CREW_SLOT].Add(character);
      character.SetAssignedStructure(UNASSIGNED_CREW_SLOT, game.Characters);
    }

    /// <summary>
    /// Assign methods are used to iterate over all slots by the management of launch lock logic
    /// Each character can only be assigned to one slot and one slot can only be assigned to one launch slot.
    /// Thus, the character and slot are removed from the respectively other list when being assigned.
    /// </summary>
    private void assignCharacter(Character character, string structureId, int index)
    {
      // Removes the character from the free pool; the saved slot and the structure list are then
      // written at the same index.
      bool removedSuccessfully = charactersInStructure[UNASSIGNED_CREW_SLOT].Remove(character);

      IdleRocketSave.LaunchSlot slot = game.GetSlotForStructure(structureId);
      slot.AssignedCrew[index] = character.Id;
      // Index must already exist in the structure list; AddSlot fills one entry per saved crew
      // slot, so index ranges over those entries.
      charactersInStructure[structureId][index] = character;

      character.SetAssignedStructure(structureId, game.Characters);
    }

    /// <summary>
    /// Moves a character: it first leaves its current structure, then joins structureId at index if
    /// one is given. A null or empty structureId therefore only returns the character to the free
    /// pool. Moving from A to B leaves the placeholder in A and puts the character at B[index].
    /// </summary>
    public void AssignCharacter(string characterId, string structureId = null, int index = -1)
    {
      Character character = charactersById[characterId];

        
      if (!character.AssignedStructure.Equals(UNASSIGNED_CREW_SLOT))
      {
        unassignCharacter(character);
      }

      if (!string.IsNullOrEmpty(structureId))
      {
        assignCharacter(character, structureId, index);
      }

    }

    public Character GetCharacterById(string characterId)
    {

      Character character = null;

      // Unknown ids return null instead of throwing; "None" returns UnassignedCharacter, which is
      // registered in the constructor.
      if (charactersById.ContainsKey(characterId))
      {
        character = charactersById[characterId];
      }

      return character;
    }

    public void UpdateCharacterSets()
    {

      foreach (var set in AllCharacterSets.Values)
      {
        set.Update();
      }

    }

    /// <summary>
    /// Is called on construction, after purchasing xp boosts and after a level up.
    /// Updates a character manually with the Melnovia APIs.
    /// </summary>
    public void UpdateCharacter(string transactionId)
    {
      // Unknown transaction ids are ignored.
      if (charactersById.ContainsKey(transactionId))
      {
        UpdateCharacter(charactersById[transactionId]);
      }
    }

    public void UpdateCharacter(Character character)
    {

      // Updating Character Level //
      bool wasUnlocked = character.Unlocked;
      // The stored item amount is the total XP earned so far; level and leftover XP are derived
      // from it.
      int currentXP = MelnoviaMain.Instance.DataManager.GetItemAmount(character.Id, 0, 0);
      character.XP = currentXP - character.totalXP;
      // Spends XP level by level: from level 1 with totalXP 0 and an amount of 100, it pays 30
      // (level 2) and then 70 (level 3), leaving 0 XP and totalXP 100, since 0 is below the 110
      // for level 4.
      while (character.XP >= character.GetXPNeededForLevelUp())
      {
        int neededXP = character.GetXPNeededForLevelUp();

        character.XP -= neededXP;
        character.totalXP += neededXP;
        character.Level++;
      }

      // Artefact Skill Boosts //
      Dictionary<string, double> boostedSkills = new Dictionary<string, double>();
      // Artefact boosts are keyed by skill id.
      if (character.AssignedArtefacts != null)
      {
        boostedSkills = character.GetSkillsBoostedByArtefacts(game.Artefacts);
      }

      // Updating Character Skills //
      character.AggregatedFlightAttributes.Clear();
      for (int i = 0; i < character.Definition.RaritySkills[character.CharacterPrestige].Count; i++)
      {
        var skillDef = Definitions.GetSkillDefinition(character.Definition.RaritySkills[character.CharacterPrestige][i]);

        if (skillDef.FlightAttributeEffects != null)
        {
          foreach (var skillEffect in skillDef.FlightAttributeEffects)
          {
            if (!character.AggregatedFlightAttributes.ContainsKey(skillEffect.Key))
            {
              character.AggregatedFlightAttributes.Add(skillEffect.Key, 0.0);
            }

            // Positive effects grow with level, negative ones stay flat: effect +2 at level 3 with
            // boost 1 adds (2+1)*3 = 9, effect -1 adds -1 plus its boost, unscaled.
            int factor = skillEffect.Value < 0 ? 1 : character.Level;

            double artefactBoost = 0.0;
            // The boost table is looked up by the attribute key here.
            if (boostedSkills.ContainsKey(skillEffect.Key))
            {
              artefactBoost += boostedSkills[skillEffect.Key];
            }

            character.AggregatedFlightAttributes[skillEffect.Key] += (skillEffect.Value + artefactBoost) * factor;

          }
        }
      }

      // Only the locked-to-unlocked transition adds to the free pool and tag lists, so repeated
      // calls do not add duplicates.
      if (!wasUnlocked && character.Unlocked)
      {
        charactersInStructure[UNASSIGNED_CREW_SLOT].Add(character);

        TransactionDefinition def = MelnoviaMain.Instance.DataManager.GetTransactionDefinition(character.Id);

        for (int j = 0; j < def.Tags.Count; j++)
        {
          string tag = def.Tags[j];

          if (!charactersByTag.ContainsKey(tag))
          {
            charactersByTag.Add(tag, new List<Character>());
          }
          charactersByTag[tag].Add(character);
        }
      }
    }

    /// <summary>
    /// Update *all* characters in an existing structure. Fetches new character from database if necessary.
    /// This is also necessary to handle locked structures properly as all memory previously allocated is considered invalid after locking a structure.
    /// </summary>
    /// <param name="slotIndex"></param>
    public void AddSlot(int slotIndex)
    {
      // Rebuilds one structure's crew list from the saved slot, replacing any previous list for
      // that structure.
      IdleRocketSave.LaunchSlot slot = game.SaveData.Slots[slotIndex];

      List<Character> prevSlotList;
      charactersInStructure[slot.StructureId] = new List<Character>();
      prevSlotList = charactersInStructure[slot.StructureId];

      // One entry per saved crew slot: a real character, or the placeholder for an empty slot, so
      // list indices match slot indices.
      for (int j = 0; j < slot.AssignedCrew.Count; j++)
      {
        string charId = slot.AssignedCrew[j];
        if (!charId.Equals(UNASSIGNED_CREW_SLOT))
        {
          // Saved crew ids other than the free marker must name a known character, since the
          // indexer throws otherwise.
          Character character = charactersById[charId];
          // Takes the character out of the free pool it may have joined when it was unlocked.
          bool removedSuccessfully = charactersInStructure[UNASSIGNED_CREW_SLOT].Remove(character);
          character.SetAssignedStructure(slot.StructureId, this);
          prevSlotList.Add(character);
        }
        else
        {
          prevSlotList.Add(UnassignedCharacter);
        }
      }
    }

    public void PrestigeCharacter(string characterId)
    {
      Character character = GetCharacterById(characterId);
      PrestigeCharacter(character);
    }

    public void PrestigeCharacter(Character character)
    {
      // Does nothing once prestige has reached the last skill list.
      if (!character.CanPrestige)
        return;

      character.CharacterPrestige++;

      // Persists the new prestige value, adding the entry on first prestige.
      if (game.SaveData.CharacterPrestigeLevels.ContainsKey(character.Id))
      {
        game.SaveData.CharacterPrestigeLevels[character.Id] = character.CharacterPrestige;
      }
      else
      {
        game.SaveData.CharacterPrestigeLevels.Add(character.Id, character.CharacterPrestige);

      }

      // Recomputes skills and attributes from the new skill list; the level stays the same because
      // it is derived from the unchanged item amount and totalXP.
      UpdateCharacter(character.Id);
    }

    public double GetAverageCrewMemberLevel()
    {
      // Guards the division: with no unlocked characters the average is 0.0; a level sum of 12
      // over 4 gives 3.0.
      if (UnlockedCount == 0)
        return 0.0;
      else
      {
        return (double) CharacterLevelSum / UnlockedCount;
      }
    }

    /// <summary>
    /// Collects the attribute list and the structure's crew, then uses the overload below to build
    /// the actual comparison.
    /// </summary>
    public ResourceListContext CompareFlightAttributes(Character character, Character other, string structureID, bool ignoreOtherStructureChars = false)
    {
      bool structureIDAvailable = !string.IsNullOrEmpty(structureID);

      List<string> allAttributes = new List<string>();

      for (int i = 0; i < game.Structures.Count; i++)
      {

        // A non-target structure is skipped only when the target is an event structure, so event
        // structures compare just their own components while other targets use all structures.
        if (structureIDAvailable && !game.Structures[i].GetStructureDefinition().StructureId.Equals(structureID))
        {
          if (Definitions.GetStructureDefinition(structureID).IsEventStructure)
            continue;
        }

        for (int j = 0; j < game.Structures[i].Components.Count; j++)
        {
          allAttributes.Add(Definitions.GetComponentDefinition(game.Structures[i].Components[j].ComponentId).ResourceName);

        }
      }

      // Reversed so the later components' resources come first in the result.
      allAttributes.Reverse();

      ReadOnlyCollection<Character> structureCharacters = structureIDAvailable ? game.Characters.GetCharactersInStructure(structureID) :
        new ReadOnlyCollection<Character>(new List<Character>());

      // With ignoreOtherStructureChars a null crew list is passed, which the overload turns into
      // an empty list, so no crew skill boosts apply.
      return CompareFlightAttributes(character, other, ignoreOtherStructureChars ? null : structureCharacters, allAttributes);
    }

    /// <summary>
    /// Compares character against other on allAttributes. Base values come from
    /// AggregatedFlightAttributes, then artefact boosts, boosts from the structure's other crew and
    /// each character's own boosts to that crew's skills are added; only non-zero differences are
    /// returned.
    /// </summary>
    public ResourceListContext CompareFlightAttributes(Character character, Character other, IEnumerable<Character> structureCharacters, List<string> allAttributes)
    {
      // Null characters become the placeholder, which contributes zeros because its skill loops
      // are skipped by Id below.
      if (character == null)
        character = UnassignedCharacter;
      if (other == null)
        other = UnassignedCharacter;

      if (structureCharacters == null)
        structureCharacters = new List<Character>();

      if (allAttributes == null)
        allAttributes = new List<string>();

      // An empty list means every structure's components are used, in reversed order as in the
      // overload above.
      if (allAttributes.Count == 0)
      {
        for (int i = 0; i < game.Structures.Count; i++)
        {

          for (int j = 0; j < game.Structures[i].Components.Count; j++)
          {
            allAttributes.Add(Definitions.GetComponentDefinition(game.Structures[i].Components[j].ComponentId).ResourceName);

          }
        }

        allAttributes.Reverse();
      }

      // Character Skill List Compilation //

      Dictionary<string, int> structureSkillCount = new Dictionary<string, int>();

      Dictionary<string, double> structureSkillBoostEffect = new Dictionary<string, double>();


      foreach (var structureChar in structureCharacters)
      {
        // Placeholders and the two compared characters are left out, so neither boosts itself
        // through the structure tables.
        if (structureChar.Id.Equals(UNASSIGNED_CREW_SLOT) || structureChar == other || structureChar == character)
          continue;



        // Remember: Handle structure skills before structureBoostSkills!
        Dictionary<string, double> boostedSkills = new Dictionary<string, double>();
        if (structureChar.AssignedArtefacts != null)
        {
          boostedSkills = structureChar.GetSkillsBoostedByArtefacts(game.Artefacts);
        }

        // structureSkillCount counts how many of the other crew have each skill;
        // structureSkillBoostEffect sums, per boosted skill, (boost value plus that crew member's
        // artefact boost) times their level.
        for (int i = 0; i < structureChar.Definition.RaritySkills[structureChar.CharacterPrestige].Count; i++)
        {
          if (structureSkillCount.ContainsKey(structureChar.Definition.RaritySkills[structureChar.CharacterPrestige][i]))
          {
            structureSkillCount[structureChar.Definition.RaritySkills[structureChar.CharacterPrestige][i]]++;
          }
          else
          {
            structureSkillCount.Add(structureChar.Definition.RaritySkills[structureChar.CharacterPrestige][i], 1);
          }

          SkillDefinition sd = Definitions.GetSkillDefinition(structureChar.Definition.RaritySkills[structureChar.CharacterPrestige][i]);

          if (sd.SkillBoostEffect != null)
          {
            foreach (var boostedSkill in sd.SkillBoostEffect)
            {
              double artefactBoost = 0.0;
              if (boostedSkills.ContainsKey(boostedSkill.Key))
              {
                artefactBoost += boostedSkills[boostedSkill.Key];

              }

              if (structureSkillBoostEffect.ContainsKey(boostedSkill.Key))
              {

                structureSkillBoostEffect[boostedSkill.Key] += (boostedSkill.Value + artefactBoost) * structureChar.Level;
              }
              else
              {
                structureSkillBoostEffect.Add(boostedSkill.Key, (boostedSkill.Value + artefactBoost) * structureChar.Level);
              }

            }

          }




        }
      }




      // Dictionaries for display //
      Dictionary<string, double> charAttributes = new Dictionary<string, double>();
      Dictionary<string, double> otherCharAttributes = new Dictionary<string, double>();
      

      // Every listed attribute gets an entry, 0 when absent, so both dictionaries share keys and
      // the difference loop below can index the other dictionary safely.
      for (int i = 0; i < allAttributes.Count; i++)
      {
        string attribute = allAttributes[i];

        bool contained = character.AggregatedFlightAttributes.ContainsKey(attribute);
        bool containedOther = other.AggregatedFlightAttributes.ContainsKey(attribute);

        if (contained)
          charAttributes[attribute] = character.AggregatedFlightAttributes[attribute];

        else
          charAttributes[attribute] = 0;

        if (containedOther)
          otherCharAttributes[attribute] = other.AggregatedFlightAttributes[attribute];

        else
          otherCharAttributes[attribute] = 0;
      }

      Dictionary<string, double> charBoostedSkills = new Dictionary<string, double>();
      Dictionary<string, double> otherCharBoostedSkills = new Dictionary<string, double>();


      if (character.AssignedArtefacts != null)
      {
        charBoostedSkills = character.GetSkillsBoostedByArtefacts(game.Artefacts);
      }

      if (other.AssignedArtefacts != null)
      {
        otherCharBoostedSkills = other.GetSkillsBoostedByArtefacts(game.Artefacts);
      }


      if (!character.Id.Equals(UNASSIGNED_CREW_SLOT))
      {
        for (int i = 0; i < character.Definition.RaritySkills[character.CharacterPrestige].Count; i++)
        {
          string skill = character.Definition.RaritySkills[character.CharacterPrestige][i];
          SkillDefinition sd = Definitions.GetSkillDefinition(skill);
          // Adds the character's artefact boost for this skill again, scaled by level, to each
          // listed attribute of the skill.
          if (sd.FlightAttributeEffects != null && charBoostedSkills.ContainsKey(skill))
          {
            foreach (var skillEffect in sd.FlightAttributeEffects)
            {


              if (!allAttributes.Contains(skillEffect.Key))
              {
                continue;
              }
              charAttributes[skillEffect.Key] += charBoostedSkills[skill] * character.Level;

            }
          }

          // When other crew boost one of this character's skills, their summed boost is added flat
          // to each listed attribute of that skill, not scaled by this character's level.
          if (structureSkillBoostEffect.ContainsKey(skill))
          {
            double artefactBoost = structureSkillBoostEffect[skill];
            foreach (var skillEffect in sd.FlightAttributeEffects)
            {

              if (!allAttributes.Contains(skillEffect.Key))
              {
                continue;

              }
              charAttributes[skillEffect.Key] += (artefactBoost);

            }
          }


          //This is irrelevant for cross-structure boosts! Diff has to be applied after creating the list.
          if (sd.SkillBoostEffect != null)
          {
            foreach (var boostedSkill in sd.SkillBoostEffect)
            {
              // Boosts aimed at skills that no other crew member has are skipped.
              if (!structureSkillCount.ContainsKey(boostedSkill.Key))
                continue;



              SkillDefinition bSd = Definitions.GetSkillDefinition(boostedSkill.Key);

              double artefactBoost = 0;
              if (charBoostedSkills.ContainsKey(boostedSkill.Key))
              {
                artefactBoost += charBoostedSkills[boostedSkill.Key];
              }

              foreach (string attribute in bSd.FlightAttributeEffects.Keys)
              {
                // Scaled by how many crew have the boosted skill: boost 2, no artefact boost,
                // level 3 and two holders add 12.
                if (allAttributes.Contains(attribute))
                  charAttributes[attribute] += (boostedSkill.Value + artefactBoost) * character.Level * structureSkillCount[boostedSkill.Key];
              }

            }
          }

        }
      }

      // Applies the same three additions as above, with other's skills and artefacts.
      if (!other.Id.Equals(UNASSIGNED_CREW_SLOT))
      {
        for (int i = 0; i < other.Definition.RaritySkills[other.CharacterPrestige].Count; i++)
        {
          string skill = other.Definition.RaritySkills[other.CharacterPrestige][i];
          SkillDefinition sd = Definitions.GetSkillDefinition(skill);
          if (sd.FlightAttributeEffects != null && otherCharBoostedSkills.ContainsKey(skill))
          {
            foreach (var skillEffect in sd.FlightAttributeEffects)
            {
              if (!allAttributes.Contains(skillEffect.Key))
              {
                continue;

              }
              otherCharAttributes[skillEffect.Key] += otherCharBoostedSkills[skill] * other.Level;

            }
          }

          if (structureSkillBoostEffect.ContainsKey(skill))
          {
            double artefactBoost = structureSkillBoostEffect[skill];
            foreach (var skillEffect in sd.FlightAttributeEffects)
            {
              if (!allAttributes.Contains(skillEffect.Key))
              {
                continue;
              }
              otherCharAttributes[skillEffect.Key] += (artefactBoost);

            }
          }



          if (sd.SkillBoostEffect != null)
          {
            foreach (var boostedSkill in sd.SkillBoostEffect)
            {
              if (!structureSkillCount.ContainsKey(boostedSkill.Key))
                continue;

              SkillDefinition bSd = Definitions.GetSkillDefinition(boostedSkill.Key);

              double artefactBoost = 0.0;

              if (otherCharBoostedSkills.ContainsKey(boostedSkill.Key))
              {
                artefactBoost += otherCharBoostedSkills[boostedSkill.Key];
              }

              foreach (string attribute in bSd.FlightAttributeEffects.Keys)
              {
                if (allAttributes.Contains(attribute))
                  otherCharAttributes[attribute] += (boostedSkill.Value + artefactBoost) * other.Level * structureSkillCount[boostedSkill.Key];
              }


            }
          }
        }
      }


      // Resource List Compilation //
      ResourceListContext ratesContext = new ResourceListContext();



      foreach (var pair in charAttributes)
      {
        // Positive means character gives more: 6 against 4 yields +2; equal values produce no
        // entry.
        double diff = pair.Value - otherCharAttributes[pair.Key];

        if (diff != 0)
        {
          ratesContext.Add(new ResourceContext(Definitions.GetResourceDefinition(pair.Key).Icon, pair.Key, diff));
        }
      }

      return ratesContext;

    }

    /// <summary>
    /// Unknown character ids are ignored.
    /// </summary>
    public void AssignArtefact(string characterId, string artefactLongId)
    {
      Character character = GetCharacterById(characterId);

      if (character == null)
        return;

      AssignArtefact(character, artefactLongId);
    }

    public void AssignArtefact(Character character, string artefactLongId)
    {
      // The artefact must be in inventory; otherwise an error is logged and nothing changes.
      if (!game.SaveData.ArtefactInventory.ContainsKey(artefactLongId))
      {
        Debug.LogError("Tried to assign " + artefactLongId + " to " + character.Id + " that is not in inventory!");
        return;
      }

      Melnovia.Tracking.TrackEvent("ArtefactEquipped");




      // The first equip creates one list and stores it both on the character and in the save data,
      // so later adds update both.
      if (character.AssignedArtefacts == null)
      {
        List<string> assigned = new List<string>();
        character.AssignedArtefacts = assigned;
        game.SaveData.CharacterArtefacts.Add(character.Id, assigned);
      }

      character.AssignedArtefacts.Add(artefactLongId);
      // Equipping takes one from the inventory count, and the key is removed at zero: a count of 1
      // becomes 0 and the entry disappears. AggregatedFlightAttributes is not recomputed here.
      game.SaveData.ArtefactInventory[artefactLongId]--;

      if (game.SaveData.ArtefactInventory[artefactLongId] <= 0)
      {
        game.SaveData.ArtefactInventory.Remove(artefactLongId);
      }

    }

    /// <summary>
    /// Unknown character ids are ignored.
    /// </summary>
    public void UnassignCharacterArtefact(string characterId, string artefactLongId)
    {
      Character character = GetCharacterById(characterId);

      if (character == null)
        return;

      UnassignCharacterArtefact(character, artefactLongId);
    }


    public void UnassignCharacterArtefact(Character character, string artefactLongId)
    {
      // Both checks read the save data's list, which is the same object as AssignedArtefacts when
      // set through this manager.
      if (!game.SaveData.CharacterArtefacts.ContainsKey(character.Id))
      {
        Debug.LogError("Tried to acces " + character.Id + " in CharacterArtefacts without existing!");
        return;
      }

      if (!game.SaveData.CharacterArtefacts[character.Id].Contains(artefactLongId))
      {
        Debug.LogError("Tried to unassign " + artefactLongId + " from " + character.Id + " that is not in character!");
        return;
      }

      // Removes one matching occurrence.
      character.AssignedArtefacts.Remove(artefactLongId);

      // When the list empties, the save entry is dropped and the field reset to null, so the next
      // AssignArtefact creates a fresh list.
      if (game.SaveData.CharacterArtefacts[character.Id].Count <= 0)
      {
        game.SaveData.CharacterArtefacts.Remove(character.Id);
        character.AssignedArtefacts = null;
      }
    }
  }
}
