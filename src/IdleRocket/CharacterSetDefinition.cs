/*
 * Plain data holder for a character set: character names, the attribute it boosts, unlock counts
 * keyed by string, and an array of effect values.
 */
using System.Collections.Generic;

namespace IdleRocket
{
    public class CharacterSetDefinition
    {
        public string[] Characters;
        public string BoostedAttribute;
        public Dictionary<string, int> UnlockedCounts;
        public double[] Effects;
    }
}
