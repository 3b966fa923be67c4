namespace IdleRocket
{
	/// <summary>
	/// Where an item feedback text flies to; ItemShopItemFeedbackSetter maps each to a transform.
	/// </summary>
	public enum ItemFeedbackTarget
	{
		TopBar,
		ShopInventory,
		Inventory,
		Money,
		Science,
		Premium,
		Crew,
		TownView,
		StartButton,
		Component1,
		Component2,
		Component3
	}
}
