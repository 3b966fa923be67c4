/*
 * Plain data holder for a character's icon, its starting rarity, and an array of skill-name lists
 * (RaritySkills).
 */
using System.Collections.Generic;

namespace IdleRocket
{
    public class CharacterDefinition
    {
        public string Icon;
        public int StartRarity;
        public List<string>[] RaritySkills;
    }
}
