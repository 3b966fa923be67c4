/*
 * Plain prestige data: for rocket, space station and space base, a tier plus a money destination
 * and a science destination.
 */
using Melnovia;

namespace IdleRocket
{
	public class PrestigeDefinition
	{
		public int RocketTier;
		public string RocketMoneyDestination;
		public string RocketScienceDestination;
		public int SpaceStationTier;
		public string SpaceStationMoneyDestination;
		public string SpaceStationScienceDestination;
		public int SpaceBaseTier;
		public string SpaceBaseMoneyDestination;
		public string SpaceBaseScienceDestination;
	}
}
