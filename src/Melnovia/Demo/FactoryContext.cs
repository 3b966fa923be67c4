/*
 * A data-binding view of one factory that mirrors its upgrade level, next price, revenue and
 * affordability from the game's save data. Update is polled every frame and recomputes values only
 * when the money or this factory's level has changed since the last call. OnUpgrade passes the
 * purchase to the game, and the next Update then picks up the new level and balance.
 */
using Slash.Unity.DataBind.Core.Data;

namespace Melnovia.Demo {
	public class FactoryContext : Context {
		//== Read-Only: you suppose to call UpgradeLevel instead.
		private readonly DoubleProperty baseRevenueProperty = new DoubleProperty(0);
		private readonly DoubleProperty factoryRevenueProperty = new DoubleProperty(0);
		private readonly DoubleProperty upgradePriceProperty = new DoubleProperty(0);
		private readonly BoolProperty canUpgradeProperty = new BoolProperty(false);
		private readonly Property<string> clickTextProperty = new Property<string>();
		/// <summary>
		/// Starts at -1, which no stored level matches, so the first Update fills in the price,
		/// CanUpgrade and revenue.
		/// </summary>
		private readonly IntProperty upgradeLevelProperty = new IntProperty(-1);

		private readonly DemoGame model;
		private readonly int factoryIndex;

		private double currentMoney=-1;

		public FactoryContext(DemoGame game, int factoryIndex) {
			// Constant Income for our demo
			this.model = game;
			this.factoryIndex = factoryIndex;
			BaseRevenue = DemoGame.INCOME_BASE[factoryIndex];
		}

		//== Properties

		public double BaseRevenue {
			get { return baseRevenueProperty.Value; }
			set { baseRevenueProperty.Value = value; }
		}

		public double FactoryRevenue {
			get { return factoryRevenueProperty.Value; }
			set { factoryRevenueProperty.Value = value; }
		}

		public double UpgradePrice {
			get { return upgradePriceProperty.Value; }
			set { upgradePriceProperty.Value = value; }
		}

		public bool CanUpgrade {
			get { return canUpgradeProperty.Value; }
			set { canUpgradeProperty.Value = value; }
		}

		public string ClickText {
			get { return clickTextProperty.Value; }
			set { clickTextProperty.Value = value; }
		}

		public int UpgradeLevel {
			get { return upgradeLevelProperty.Value; }
			set { upgradeLevelProperty.Value = value; }
		}

		//== Update

		public void Update(float elapsed) {
			//== Money
			var testMoney = model.SaveData.Money;
			if (currentMoney!=testMoney) {
				currentMoney = testMoney;
				// On the very first call UpgradePrice is still 0 here, so CanUpgrade is briefly
				// true until the upgrade block below sets it in the same call.
				CanUpgrade = UpgradePrice <= currentMoney;
			}

			//== Upgrades
			var testUpgrade = model.SaveData.UpgradeLevel[factoryIndex];
			if (UpgradeLevel != testUpgrade) {
				UpgradeLevel = testUpgrade;
				// For example, factory 0 at level 2 costs round(10 * 1.06^2) = round(11.236) = 11.
				UpgradePrice = model.CalcUpgradePrice(factoryIndex);
				CanUpgrade = UpgradePrice <= currentMoney;
				// Gives the same per-cycle income that DemoGame adds for this factory, for example
				// 4 * 3 = 12 for factory 1 at level 3.
				FactoryRevenue = BaseRevenue * testUpgrade;
			}
		}

		//== UI Commands

		public void OnUpgrade() {
			// Upgrade deducts the price without checking the balance, so whether the player can
			// afford it depends on the bound CanUpgrade value.
			model.Upgrade(factoryIndex);
			ClickText = "+1 => " + model.SaveData.UpgradeLevel[factoryIndex];
		}
	}
}
