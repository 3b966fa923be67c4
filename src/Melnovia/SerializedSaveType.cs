using System.Collections.Generic;

namespace Melnovia
{
    /// <summary>
    /// The part of a save the framework reads and writes without knowing the game's own data: the
    /// save counter, the unbiased time of the last update and the promotions already shown.
    /// </summary>
    public interface SerializedSaveType
    {
        long SaveCount { get; set; }

        double LastUpdateTime { get; set; }

        Dictionary<string, double> PastPromotions { get; set; }
    }
}
