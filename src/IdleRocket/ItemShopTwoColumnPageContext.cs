/*
 * Defines a shop page that holds two bound columns of item tiles and a title. The constructor
 * starts both columns empty and passes only the parent context and game to the base class. Update
 * forwards each tick to the tiles of both columns in pairs.
 */
using Slash.Unity.DataBind.Core.Data;

namespace IdleRocket
{
	public class ItemShopTwoColumnPageContext : ItemShopPageContext
	{
		private readonly Property<Collection<ItemShopItemContext>> leftColumnProperty = new Property<Collection<ItemShopItemContext>>();
		private readonly Property<Collection<ItemShopItemContext>> rightColumnProperty = new Property<Collection<ItemShopItemContext>>();
		private readonly Property<string> titleProperty = new Property<string>();

		public ItemShopTwoColumnPageContext(string type, IdleRocketGame game, ItemShopContext parentContext) 
			: base(parentContext, game)
		{
			this.LeftColumn = new Collection<ItemShopItemContext>();
			this.RightColumn = new Collection<ItemShopItemContext>();
		}

		public Collection<ItemShopItemContext> LeftColumn
		{
			get { return this.leftColumnProperty.Value; }
			set { this.leftColumnProperty.Value = value; }
		}

		public Collection<ItemShopItemContext> RightColumn
		{
			get { return this.rightColumnProperty.Value; }
			set { this.rightColumnProperty.Value = value; }
		}

		public string Title
		{
			get { return this.titleProperty.Value; }
			set { titleProperty.Value = value; }
		}

		public override void Update(float elapsed)
		{
			// One index walks both columns and is bounded by LeftColumn.Count, so RightColumn has
			// to hold at least as many tiles as LeftColumn.
			for (int i = 0; i < LeftColumn.Count; ++i)
			{
				LeftColumn[i].Update(elapsed);
				RightColumn[i].Update(elapsed);
			}
		}
	}
}
