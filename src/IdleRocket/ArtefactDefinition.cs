/*
 * Plain data holder for an artefact: its title, its icon, and skill boost values keyed by skill
 * name.
 */
using System.Collections.Generic;

namespace IdleRocket
{
    public class ArtefactDefinition
    {
        public string Title;
        public string Icon;
        public Dictionary<string, double> BoostedSkills;
    }
}
