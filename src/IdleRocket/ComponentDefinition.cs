/*
 * Plain data holder for a component: its resource, type, icon and name, its resource usage, a tier
 * price offset, and an ordered list of tier definitions.
 */
using System.Collections.Generic;

namespace IdleRocket
{
    public class ComponentDefinition
    {
        public string ResourceName;
        public string ComponentType;
        public string Icon;
        public string ComponentName;
        public double ResourceUsage;
        public int TierPriceOffset;
        public List<ComponentTierDefinition> Tiers;
    }
}
