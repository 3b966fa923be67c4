/*
 * Holds one resource's display state as bindable properties: icon, name, amount, percent, change,
 * color and an enough flag, plus a displayed flag for each field. Missing values are marked by
 * sentinels: an empty string, negative infinity or -1. The constructor and each Update derive the
 * icon, name, amount and percent flags from those sentinels. Change, Enough and the other flags
 * are set only by callers.
 */
using UnityEngine;
using Slash.Unity.DataBind.Core.Data;
using Melnovia;

namespace IdleRocket
{
	public class ResourceContext : UpdatedContext
	{
		/// <summary>
		/// Each public property below only reads or writes the Value of one of these bindable
		/// fields, so a bound view sees every assignment.
		/// </summary>
		private readonly Slash.Unity.DataBind.Core.Data.Property<string> iconProperty = new Slash.Unity.DataBind.Core.Data.Property<string>();
		private readonly Slash.Unity.DataBind.Core.Data.Property<string> nameProperty = new Slash.Unity.DataBind.Core.Data.Property<string>();
		private readonly Slash.Unity.DataBind.Core.Data.Property<double> amountProperty = new Slash.Unity.DataBind.Core.Data.Property<double>();
		private readonly Slash.Unity.DataBind.Core.Data.DoubleProperty percentProperty = new Slash.Unity.DataBind.Core.Data.DoubleProperty();
		/// <summary>
		/// Change and ChangeIsDisplayed are never assigned in this class, so they keep their
		/// property defaults until a caller sets them.
		/// </summary>
		private readonly Slash.Unity.DataBind.Core.Data.DoubleProperty changeProperty = new Slash.Unity.DataBind.Core.Data.DoubleProperty();
		private readonly Slash.Unity.DataBind.Core.Data.Property<Color> ColorProperty = new Slash.Unity.DataBind.Core.Data.Property<Color>();
		private readonly Slash.Unity.DataBind.Core.Data.BoolProperty enoughProperty = new Slash.Unity.DataBind.Core.Data.BoolProperty(false);
		private readonly Slash.Unity.DataBind.Core.Data.Property<bool> iconIsDisplayedProperty = new Slash.Unity.DataBind.Core.Data.Property<bool>();
		private readonly Slash.Unity.DataBind.Core.Data.Property<bool> nameIsDisplayedProperty = new Slash.Unity.DataBind.Core.Data.Property<bool>();
		private readonly Slash.Unity.DataBind.Core.Data.Property<bool> amountIsDisplayedProperty = new Slash.Unity.DataBind.Core.Data.Property<bool>();
		private readonly Slash.Unity.DataBind.Core.Data.BoolProperty percentIsDisplayedProperty = new Slash.Unity.DataBind.Core.Data.BoolProperty();
		private readonly Slash.Unity.DataBind.Core.Data.BoolProperty changeIsDisplayedProperty = new Slash.Unity.DataBind.Core.Data.BoolProperty();
		private readonly Slash.Unity.DataBind.Core.Data.BoolProperty instantlyDisableProperty = new Slash.Unity.DataBind.Core.Data.BoolProperty();

		/// <summary>
		/// Each default is the sentinel that hides its field. For example, new
		/// ResourceContext("coin", amount: 5) shows the icon and amount but hides the name and
		/// percent, because the name stays empty and the percent stays -1.
		/// </summary>
		public ResourceContext (string icon= "", string name = "", double amount = double.NegativeInfinity, double percent = -1, Color? color = null, bool instantlyDisable = false)
		{
			Icon = icon;		
			Amount = amount;
			Name = name;		
			Percent = percent;
			// A missing color becomes Color.clear, which is fully transparent.
			Color = !color.HasValue ? Color.clear : color.Value;
			IconIsDisplayed = Icon != string.Empty;
			AmountIsDisplayed = Amount != double.NegativeInfinity;
			NameIsDisplayed = Name != string.Empty;
			// Percent is hidden only when it equals -1 exactly; any other value, including 0, is
			// shown.
			PercentIsDisplayed = Percent != -1;
			InstantlyDisable = instantlyDisable;
		}

		/// <summary>
		/// Always reports itself as ready; nothing in this class waits on setup.
		/// </summary>
		public override bool Initialized {
			get {
				return true;
			}
		}

		public string Icon {
			get { return iconProperty.Value; }
			set { iconProperty.Value = value; }
		}

		public string Name {
			get { return nameProperty.Value; }
			set { nameProperty.Value = value; }
		}

		public double Amount {
			get { return amountProperty.Value; }
			set { amountProperty.Value = value; }
		}

		public double Percent {
			get { return percentProperty.Value; }
			set { percentProperty.Value = value; }
		}

		public double Change {
			get { return changeProperty.Value; }
			set { changeProperty.Value = value; }
		}

		public Color Color {
			get { return ColorProperty.Value; }
			set { ColorProperty.Value = value; }
		}

		public bool Enough{
			get { return enoughProperty.Value; }
			set { enoughProperty.Value = value; }
		
		}
			
		public bool IconIsDisplayed {
			get { return iconIsDisplayedProperty.Value; }
			set { iconIsDisplayedProperty.Value = value; }
		}

		public bool NameIsDisplayed {
			get { return nameIsDisplayedProperty.Value; }
			set { nameIsDisplayedProperty.Value = value; }
		}

		public bool AmountIsDisplayed {
			get { return amountIsDisplayedProperty.Value; }
			set { amountIsDisplayedProperty.Value = value; }
		}

		public bool PercentIsDisplayed {
			get { return percentIsDisplayedProperty.Value; }
			set { percentIsDisplayedProperty.Value = value; }
		}

		public bool ChangeIsDisplayed {
			get { return changeIsDisplayedProperty.Value; }
			set { changeIsDisplayedProperty.Value = value; }
		}

		public bool InstantlyDisable {
			get { return instantlyDisableProperty.Value; }
			set { instantlyDisableProperty.Value = value; }
		}

		/// <summary>
		/// Re-derives the four flags from the current values on each tick. A later assignment such
		/// as Amount = 3, on a context built without an amount, therefore makes the amount visible.
		/// It also overwrites any manual change made to those four flags.
		/// </summary>
		public override void Update (float elapsed)
		{
			IconIsDisplayed = Icon != string.Empty;
			AmountIsDisplayed = Amount != double.NegativeInfinity;
			NameIsDisplayed = Name != string.Empty;
			PercentIsDisplayed = Percent != -1;
		}

	}
}
