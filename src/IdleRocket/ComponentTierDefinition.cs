/*
 * Holds one component tier's unlock cost, base price, attribute values, per-level increases and
 * maximum level. The unlock duration is stored exactly as it was set, but reads go through remote
 * configuration. The read returns zero when the remote flag NoTierVideos is true. Otherwise it is
 * capped at the remote UnlockDuration value.
 */
using Melnovia;
using System.Collections.Generic;

namespace IdleRocket
{
    public class ComponentTierDefinition
    {
        public CurrencyDefinition UnlockCost;
        public CurrencyDefinition BasePrice;
        public Dictionary<string, double> Attributes = new Dictionary<string, double>();
        public Dictionary<string, double> LevelIncrease = new Dictionary<string, double>();
        private double originalUnlockDuration;
        public int MaxLevel;

        public double UnlockDuration
        {
            get
            {
                if (Constants.Instance.GetRemoteBool("NoTierVideos", false, true))
                    return 0.0;
                // Example: a stored 30 with a remote cap of 20 reads as 20, and a stored 5 with
                // the same cap reads as 5.
                double remoteDouble = Constants.Instance.GetRemoteDouble("UnlockDuration", false, true);
                if (originalUnlockDuration > remoteDouble)
                    return remoteDouble;
                if (originalUnlockDuration < 10.0)
                    return originalUnlockDuration;
                return originalUnlockDuration;
            }
            set
            {
                originalUnlockDuration = value;
            }
        }
    }
}
