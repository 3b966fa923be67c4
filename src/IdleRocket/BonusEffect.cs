namespace IdleRocket
{
	/// <summary>
	/// Effect index of a bonus in IdleRocketBonusManager: which income or attribute it multiplies.
	/// </summary>
	public enum BonusEffect
	{
		GlobalMoney = 0,
		GlobalScience = 1,
		RocketAttribute = 2,
		SpaceStationAttribute = 3,
		SpaceBaseAttribute = 4,
		Other = 5,
		EventCurrency = 6
	}
}
