namespace IdleRocket
{
	/// <summary>
	/// Effect category of a bonus: effects in one category add up, categories multiply together.
	/// </summary>
	public enum BonusCategories
	{
		Boost = 0,
		Achievements = 1,
		Prestige = 2,
		Premium = 3
	}
}
