/*
 * Keeps one cached Artefact object per long id and edits the artefact counts stored in
 * game.SaveData.ArtefactInventory. A long id is the artefact id with "_level" appended, except at
 * level 1, where it is the bare id. The constructor pre-registers every artefact found in the
 * saved character artefact lists and in the inventory, and GetArtefact registers any unseen id on
 * demand, so lookups never miss. An upgrade takes two copies of one long id and adds one copy at
 * the next level.
 */
using System;
using System.Collections.Generic;
using Melnovia;
using IdleRocket;
using UnityEngine;

namespace IdleRocket
{
    public class ArtefactManager
    {
        private IdleRocketGame game;

        /// <summary>
        /// Keyed by long id, so "drill" and "drill_2" are separate entries holding different Level
        /// values.
        /// </summary>
        private Dictionary<string, Artefact> allArtefacts = new Dictionary<string, Artefact>();

        public ArtefactManager(IdleRocketGame game)
        {
            this.game = game;

            foreach (KeyValuePair<string, List<string>> entry in game.SaveData.CharacterArtefacts)
            {
                for (int i = 0; i < entry.Value.Count; i++)
                {
                    KeyValuePair<string, int> pair = RevertLongArtefactId(entry.Value[i]);
                    Artefact artefact = new Artefact(pair.Key, pair.Value);

                    RegisterArtefact(artefact.Id, artefact.Level);
                }
            }

            foreach (KeyValuePair<string, int> entry in game.SaveData.ArtefactInventory)
            {
                KeyValuePair<string, int> pair = RevertLongArtefactId(entry.Key);
                Artefact artefact = new Artefact(pair.Key, pair.Value);

                RegisterArtefact(artefact.Id, artefact.Level);
            }
        }

        //returns a pair artefactID, itemLevel from long artefactID
        public static KeyValuePair<string, int> RevertLongArtefactId(string longArtefactId)
        {
            // An id with no underscore, such as "drill", has no level suffix and is level 1.
            string[] parts = longArtefactId.Split(new[] { '_' });
            if (parts.Length == 1)
            {
                return new KeyValuePair<string, int>(longArtefactId, 1);
            }

            // Drops only the last segment, so ids that contain underscores keep them, e.g. "a_b_3"
            // gives "a_b" and 3. A last segment that is not a number means a level 1 id with no suffix.
            int level;
            if (!int.TryParse(parts[parts.Length - 1], out level))
            {
                return new KeyValuePair<string, int>(longArtefactId, 1);
            }
            // Remove(startIndex) drops everything from that index on. For "a_b_3" (length 5), the
            // start is 5 - (1 + 1) = 3, which leaves "a_b".
            string id = longArtefactId.Remove(longArtefactId.Length - (parts[parts.Length - 1].Length + 1)); //The + 1 is for the underscore character
            return new KeyValuePair<string, int>(id, level);
        }

        //return a long artefactID from artefactID and itemLevel
        public static string GetLongArtefactId(string artefactId, int level)
        {
            // Level 1 gets no suffix, so ("x", 1) gives "x" and ("x", 3) gives "x_3".
            // RevertLongArtefactId turns both back into the same pairs.
            if (level == 1)
            {
                return artefactId;
            }
            return artefactId + "_" + level;
        }

        //registers an artefact with the long artefactID
        public Artefact RegisterArtefact(string artefactLongId)
        {
            // An id registered earlier returns the same instance, so every caller shares one
            // Artefact per long id.
            if (allArtefacts.ContainsKey(artefactLongId))
            {
                return allArtefacts[artefactLongId];
            }
            var pair = RevertLongArtefactId(artefactLongId);
            return RegisterArtefact(artefactLongId, pair.Key, pair.Value);
        }

        //registers an artefact with the artefactID and itemLevel
        public Artefact RegisterArtefact(string artefactId, int level)
        {
            // Normalises to the long form first, so ("x", 1) and ("x", 1) from different sources
            // land on one key.
            var longId = GetLongArtefactId(artefactId, level);

            if (allArtefacts.ContainsKey(longId))
            {
                return allArtefacts[longId];
            }

            return RegisterArtefact(longId, artefactId, level);
        }

        //registers an artefact with the long artefact ID, artefactID and itemLevel
        public Artefact RegisterArtefact(string artefactLongId, string artefactId, int level)
        {
            var artifact = new Artefact (artefactId, level);

            // Dictionary.Add throws if the key already exists, which is why both other overloads
            // check ContainsKey before reaching here.
            allArtefacts.Add(artefactLongId, artifact);
            return artifact;
        }

        public Artefact GetArtefact(string artefactLongId)
        {
            if (!allArtefacts.ContainsKey(artefactLongId))
            {
                return RegisterArtefact(artefactLongId);
            }
            return allArtefacts[artefactLongId];
        }

        public void RemoveArtifact(string artefactLongId, int amount = 1)
        {
            if (!game.SaveData.ArtefactInventory.ContainsKey(artefactLongId))
            {
                return;
            }

            // Clamps the removal to what is held, so the count never goes below zero. For example,
            // holding 1 and removing 2 takes 1.
            int actualAmountTaken = Math.Min(game.SaveData.ArtefactInventory[artefactLongId], amount);
            game.SaveData.ArtefactInventory[artefactLongId] -= actualAmountTaken;

            // An entry is deleted once it reaches zero, so holding at least one copy is what a
            // present key stands for elsewhere in this class.
            if (game.SaveData.ArtefactInventory[artefactLongId] <= 0)
            {
                game.SaveData.ArtefactInventory.Remove(artefactLongId);
            }
        }

        public void AddArtefact(string artefactLongId, int amount = 1)
        {
            // Registers first so that a later GetArtefact or an upgrade finds a cached Artefact
            // for the new id.
            RegisterArtefact(artefactLongId);
            if (!game.SaveData.ArtefactInventory.ContainsKey(artefactLongId))
            {
                game.SaveData.ArtefactInventory.Add(artefactLongId, amount);
            }
            else
            {
                game.SaveData.ArtefactInventory[artefactLongId] += amount;
            }
        }

        public string UpgradeArtefactLevel(string artefactLongId)
        {
            // Level and Id come from parsing the long id, so the next level is computed from it.
            Artefact artefact = GetArtefact(artefactLongId);

            if (game.SaveData.ArtefactInventory.ContainsKey(artefactLongId))
            {
                // Needs two copies. With fewer, or with the id not held at all, the input id comes
                // back unchanged.
                if (game.SaveData.ArtefactInventory[artefactLongId] < 2)
                {
                    return artefactLongId;
                }
                // With "drill_2": 3 held, this leaves "drill_2": 1, adds one "drill_3", and
                // returns "drill_3".
                RemoveArtifact(artefactLongId, 2);

                string upgradedArtefact = GetLongArtefactId(artefact.Id, artefact.Level + 1);
                AddArtefact(upgradedArtefact);
                return upgradedArtefact;
            }

            return artefactLongId;
        }

        /// <summary>
        /// Applies the same two-copy test as UpgradeArtefactLevel but leaves the inventory
        /// unchanged.
        /// </summary>
        public bool CanArtefactUpgrade(string artefactLongId)
        {
            Artefact artefact = GetArtefact(artefactLongId);

            if (game.SaveData.ArtefactInventory.ContainsKey(artefactLongId))
            {
                if (game.SaveData.ArtefactInventory[artefactLongId] < 2)
                {
                    return false;
                }

                string upgradedArtefact = GetLongArtefactId(artefact.Id, artefact.Level + 1);

                return true;
            }

            return false;
        }

        /// <summary>
        /// A single artefact at one level. Its definition is looked up once, when the object is
        /// built.
        /// </summary>
        public class Artefact
        {
            public string Id;
            public ArtefactDefinition Definition;
            public int Level;

            public Artefact(string id, int level)
            {
                Id = id;
                Definition = Definitions.Instance.GetArtefactDefinition(id);
                Level = level;
            }

            public string GetLongId()
            {
                return ArtefactManager.GetLongArtefactId(Id, Level);
            }
        }
    }
}
