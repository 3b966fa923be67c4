/*
 * Holds the bindable data for one list row: icon, name, a nested resource list, normal and premium
 * prices, and three button-visibility flags. Initialized is fixed to true and Update is empty, so
 * a row never changes by itself. Its values change only when outside code sets the properties,
 * each of which writes through to a data-binding Property field.
 */
using UnityEngine;
using System;
using Slash.Unity.DataBind.Core.Data;
using Melnovia;

namespace IdleRocket
{
	public class ListEntryContext : UpdatedContext
	{
		/// <summary>
		/// Reports true at all times, even before any property has been assigned.
		/// </summary>
		public override bool Initialized
		{
			get { return true; }
		}

		/// <summary>
		/// None of the arguments is stored, so every property starts at its default value (null, 0
		/// or false) until a caller sets it.
		/// </summary>
		public ListEntryContext(String icon, String name, double BuyPrice, double PremiumBuyPrice, IdleRocketGame game)
		{}

		private readonly Property<string> iconProperty = new Property<string>();

		public string Icon
		{
			get { return this.iconProperty.Value; }
			set { this.iconProperty.Value = value; }
		}

		private readonly Property<string> nameProperty = new Property<string>();

		public string Name
		{
			get { return this.nameProperty.Value; }
			set { this.nameProperty.Value = value; }
		}

		private readonly Property<ResourceListContext> resourceListPropertyProperty = new Property<ResourceListContext>();

		public ResourceListContext ResourceListProperty
		{
			get { return this.resourceListPropertyProperty.Value; }
			set { this.resourceListPropertyProperty.Value = value; }
		}

		private readonly DoubleProperty buyPriceProperty = new DoubleProperty();

		public double BuyPrice
		{
			get { return this.buyPriceProperty.Value; }
			set { this.buyPriceProperty.Value = value; }
		}

		private readonly DoubleProperty premiumBuyPriceProperty = new DoubleProperty();

		public double PremiumBuyPrice
		{
			get { return this.premiumBuyPriceProperty.Value; }
			set { this.premiumBuyPriceProperty.Value = value; }
		}

		/// <summary>
		/// The buy, premium and keep flags are set independently of each other. Nothing in this
		/// class keeps them consistent with one another.
		/// </summary>
		private readonly BoolProperty buyButtonDisplayedProperty = new BoolProperty();

		public bool BuyButtonDisplayed
		{
			get { return this.buyButtonDisplayedProperty.Value; }
			set { this.buyButtonDisplayedProperty.Value = value; }
		}

		private readonly BoolProperty premiumButtonDisplayedProperty = new BoolProperty();

		public bool PremiumButtonDisplayed
		{
			get { return this.premiumButtonDisplayedProperty.Value; }
			set { this.premiumButtonDisplayedProperty.Value = value; }
		}

		private readonly BoolProperty keepButtonDisplayedProperty = new BoolProperty();

		public bool KeepButtonDisplayed
		{
			get { return this.keepButtonDisplayedProperty.Value; }
			set { this.keepButtonDisplayedProperty.Value = value; }
		}

		/// <summary>
		/// There is no per-frame work. The row is driven entirely through its setters.
		/// </summary>
		public override void Update(float elapsed)
		{
		}

	
	}
}
