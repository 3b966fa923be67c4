using UnityEngine;

namespace Melnovia.Demo {
	/// <summary>
	/// Save state for the demo; UpgradeLevel is indexed by factory and must match the length of the
	/// price and income tables.
	/// </summary>
	public class DemoSave {
		public int[] UpgradeLevel;          // Upgrade Level of our "Factories"
		public double Money = 100.0;        // Cached double Money (dollar)
	}

	/// <summary>
	/// Idle game model: money accrues once per CYCLE_TIME, scaled by the factory upgrade levels.
	/// </summary>
	public class DemoGame : GameInterface<DemoSave> {
		//=== Constants
		public static readonly double[] PRICE_BASE = { 10, 200, 1200, 8000, 50000 };		// Base price for each factory
		public static readonly double[] PRICE_FACTOR = { 1.06, 1.06, 1.07, 1.07, 1.08 }; 	// Price Increase Base factory
		public static readonly double[] INCOME_BASE =  { 1, 4, 15, 50, 180 };				// Base income per cycle per factory

		public const float CYCLE_TIME = 1f;     // Update Frequency of everything ingame

		public DemoSave SaveData { get; set; }
		public float Progress { get; set; }

		private float timeSinceLastMoney;       // Track elapsed time for fixed income update
		public double MoneyPerCycle { get; private set; }   // Total money per cycle based on upgrade level

		public bool Initialized { get { return true; } }    // Simple game class is always initialized without waiting for network sync

		/// <summary>
		/// Any version mismatch wipes money and upgrades, so a save from another build always
		/// starts a new game.
		/// </summary>
		public void InitFromSave(DemoSave saveData, string oldVersion) {
			if (!Constants.Instance.GetFullVersion().Equals(oldVersion)) {
				// Since main logic got no work with save in version X.Y.0, let's check for this and build a new Save object -> new Game without upgrades
				Debug.LogWarning("New Version! New Game!");
				saveData.Money = 100.0;
				saveData.UpgradeLevel = null;
			}

			// Is this the first game start or new version after update?
			SaveData = saveData;
			// A missing or wrongly sized level array is replaced by zeros, which keeps every table
			// index valid in Update and CalcUpgradePrice.
			if (SaveData.UpgradeLevel==null || SaveData.UpgradeLevel.Length != PRICE_BASE.Length) {
				SaveData.UpgradeLevel = new int[PRICE_BASE.Length];
			}

			// check demo Remote Config
			Debug.Log("RemoteConfig TestParam: "+Constants.Instance.GetRemoteLong("TestParam", true, true));
		}

		public void Update(float elapsed) {
			timeSinceLastMoney += elapsed;
			// Large elapsed values pay several cycles in one call; with levels {2,1,0,0,0} each
			// cycle pays 2*1+1*4 = 6.
			while (timeSinceLastMoney > CYCLE_TIME) {
				// Calculate Money reward per cycle
				MoneyPerCycle = 0;
				for (int i = 0; i < SaveData.UpgradeLevel.Length; i++) {
					MoneyPerCycle += SaveData.UpgradeLevel[i] * INCOME_BASE[i];
				}

				// Pay Money as fixed income
				SaveData.Money += MoneyPerCycle;
				// The leftover fraction is kept, so partial cycles carry over into the next frame.
				timeSinceLastMoney -= CYCLE_TIME;
			}
			Progress = timeSinceLastMoney / CYCLE_TIME;

			// Money Conversion: During the Effect you win bonus for each income
			int amount = MelnoviaMain.Instance.DataManager.GetItemAmount("MoneyConversionEffect");
			// The bonus is paid once per frame, not per cycle, and uses the last computed
			// MoneyPerCycle, which is 0 until the first full cycle.
			if (amount > 0) {
				// consume effect item 
				var completed = MelnoviaMain.Instance.DataManager.ExecuteTransaction("MoneyConversionEffect",buy:false,amount:1);
				if (completed!=null) {
					SaveData.Money += MoneyPerCycle * amount;
				}
			}
		}

		public void UpdateInit() {
			// super minimal part, nothing to do yet, but we need to implement this function
		}

		//=== Some Demo Game logic =================

		public double CalcUpgradePrice(int factoryIndex) {
			// Increasing Price per Upgrade
			return System.Math.Round(PRICE_BASE[factoryIndex] * System.Math.Pow(PRICE_FACTOR[factoryIndex], SaveData.UpgradeLevel[factoryIndex]));
		}

		/// <summary>
		/// Price is not checked here; callers must test money first, or Money can go negative.
		/// </summary>
		public void Upgrade(int factoryIndex) {
			// pay upgrade price and increase upgrade level
			var price = CalcUpgradePrice(factoryIndex);
			SaveData.Money -= price;
			SaveData.UpgradeLevel[factoryIndex]++;
		}
	}
}
