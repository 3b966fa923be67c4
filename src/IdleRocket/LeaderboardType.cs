namespace IdleRocket
{
	/// <summary>
	/// What a leaderboard scores; parsed by name from LeaderboardEffectDefinition.TypeName.
	/// </summary>
	public enum LeaderboardType
	{
		Money,
		Science,
		MinTierRocket,
		MinTierSpaceStation,
		MinTierSpaceBase,
		CharactersOwned,
		MaxCharacterLevel,
		MissionsCompleted,
		RocketMoneyDestinationsUnlocked,
		SpaceStationMoneyDestinationsUnlocked,
		SpaceBaseMoneyDestinationsUnlocked,
		RocketScienceDestinationsUnlocked,
		SpaceStationScienceDestinationsUnlocked,
		SpaceBaseScienceDestinationsUnlocked
	}
}
