/*
 * A space station subtype that adds only a shared speed multiplier.
 */
using UnityEngine;

namespace IdleRocket
{
    public class SpaceBaseModel : SpaceStationModel
    {
        public SpaceBaseModel(IdleRocketGame game, int SlotIdx) : base(game, SlotIdx) { }

        /// <summary>
        /// Static, so one value serves every instance; starts at 1.
        /// </summary>
        public static float SpaceBaseSpeedMultiplier = 1f;
    }
}
