using Slash.Unity.DataBind.Core.Data;
using UnityEngine;

namespace Melnovia.Demo {
	public class MelnoviaDemoContext : RootContext {
		public class VideoBoostReward : VideoReward {
			public string RewardId { get { return "VideoBoost"; } }
			public string Placement { get { return "VideoBoost"; } }
			public string TransactionId{ get { return "VideoBoost"; } }

			public void OnAfterVideo(bool success) {
				Debug.Log("VideoBoost OnAfterVideo "+success);
			}
		}
		private VideoBoostReward videoBoostReward;

		private readonly DoubleProperty currentMoneyProperty= new DoubleProperty(0);
		private readonly BoolProperty saveInProgressProperty = new BoolProperty(false);
		private readonly IntProperty premiumCurrencyProperty = new IntProperty(0);
		private readonly IntProperty nextLevelUnlockProperty = new IntProperty(0);
		private readonly Property<string> boostRemainingProperty = new Property<string>();
		private readonly Property<string> boost2RemainingProperty = new Property<string>();
		private readonly IntProperty freeBoostsProperty = new IntProperty(0);
		private readonly Property<string> nextFreeBoostProperty = new Property<string>();

		private readonly BoolProperty showUIBlockerProperty = new BoolProperty(false);
		private readonly BoolProperty showSavePopupProperty = new BoolProperty(false);
		private readonly Property<Collection<FactoryContext>> factoriesProperty = new Property<Collection<FactoryContext>>(new Collection<FactoryContext>());
		private readonly Property<Collection<ItemContext>> premiumItemsProperty = new Property<Collection<ItemContext>>(new Collection<ItemContext>());

		private readonly Property<string> privacyPolicyProperty = new Property<string>();
		private readonly BoolProperty showPrivacyPolicyProperty = new BoolProperty(false);

		private readonly BoolProperty isAdAvailableProperty = new BoolProperty(false); // Rewarded Video available?
		private readonly Property<string> tier1PriceProperty = new Property<string>(); // Cached price string for IAP button
		private readonly Property<string> tier2PriceProperty = new Property<string>(); // Cached price string for IAP button

		private DemoGame model;

		private static string[] PRIVACY_PARTS = {
			//== For Legal Reasons you need a Privacy Policy which describes in detail what data and how you or 
			//== the 3rd parties you use handle it. I suggest you use PrivacyHelper scriptable object and theres 
			//== a Part file in the asset store you could use to boost your own policy. Google before use :)
			"PrivacyPreamble",
			"PrivacyGeneral",
			"PrivacySensitivity",
			"PrivacySecurity",
			"PrivacyRisk",
			"PrivacyChanges",
			//- Data types
			"PrivacyDataTypes",
			"PrivacyGameDatabase",
			"PrivacyIAP",
			"PrivacyGameServerLogs",
			"PrivacyAdId",
			"PrivacyAuthTokens",
			"PrivacyIP",
			"PrivacyAndroidId",
			"PrivacyInstanceId",
			"PrivacyUsageData",
			"PrivacySupport",
			//-- Service providers
			"PrivacyServices",
			"AmazonAWS",                //!required for save, cloudsave may use other services

			//* Google Firebase includes Remote Config, Cloud Messaging, App Indexing, Dynamic Links, Storage, Test-Lab
			//* but you are only required to name the ones you use in your game.

			"Firebase",                 //! Google Analytics uses Firebase, other components not used in demo (optional)
			"FabricCrashlytics",        //! automatic crash reports (optional)
			"GoogleAnalytics",          //! more generalized than Fabric Analytics (optional)
			"UnityAnalytics",           //! not used in demo (optional)
			"Tenjin",                   //! not used in demo  (optional)

			//* Services you don't use in your game could/should be cutted of the PrivacyHelper scriptable object.
			"IronSource",               //! AdMob and UnityAds mediator (optional)
			"GoogleAdMob",              //! default ad provider (optional)
			"GoogleAdMobProviders",     //! Chartboost, UnityAds, IronSource media providers (optional)
			"FacebookAudienceNetwork",  //! Demo AdNetwork used in AdPlatform 3 Example Scene (optional)
			"AppLovin",                 //! Demo AdNetwork used in AdPlatform 3 Example Scene (optional)

			//-- GDPR and Stuff
			"PrivacyRights",
			"PrivacyAccessRight",
			"PrivacyErasureRight",
			"PrivacyComplaintRight",
			//-- title and contact
			"PrivacyControllerHeader",
			"PrivacyControllerText",
			"PrivacyLastUpdate"
	};

		/// <summary>
		/// Needs model.SaveData already set through InitFromSave, since factory contexts are built
		/// from its upgrade array.
		/// </summary>
		public MelnoviaDemoContext(DemoGame game) {
			model = game;
			videoBoostReward = new VideoBoostReward();

			// Create Factory Contexts
			for(int i=0; i<model.SaveData.UpgradeLevel.Length; i++) {
				Factories.Add(new FactoryContext(model, i));
			}

			// Depends on DataManager holding the reward level items, so it runs after MelnoviaMain
			// is initialized.
			findNextLevelUnlock();
 
			// Create PremiumItem contexts
			PremiumItems.Add(new ItemContext("MoneyBoost"));
			// Each name must have a transaction definition, because ItemContext reads its cost in
			// its constructor.
			PremiumItems.Add(new ItemContext("MoneyBoostXL"));
			PremiumItems.Add(new ItemContext("MoneySmall"));
			PremiumItems.Add(new ItemContext("MoneyMedium"));
			PremiumItems.Add(new ItemContext("RandomLoot"));

			// Registered once per context; creating a second context registers another reward
			// instance.
			MelnoviaMain.Instance.DataManager.RegisterVideoReward(videoBoostReward);

			//== gennerate privacy policy
			PrivacyPolicy = PrivacyHelper.BuildPrivacyString(PRIVACY_PARTS, 30);
		}

		//== Properties

		public override bool Initialized {
			get { return true; }
		}

		public double CurrentMoney {
			get { return currentMoneyProperty.Value; }
			set { currentMoneyProperty.Value = value; }
		}

		public bool SaveInProgress {
			get { return saveInProgressProperty.Value; }
			set { saveInProgressProperty.Value = value; }
		}

		public int PremiumCurrency {
			get { return premiumCurrencyProperty.Value; }
			set { premiumCurrencyProperty.Value = value; }
		}

		public int NextLevelUnlock {
			get { return nextLevelUnlockProperty.Value; }
			set { nextLevelUnlockProperty.Value = value; }
		}

		public string BoostRemaining {
			get { return boostRemainingProperty.Value; }
			set { boostRemainingProperty.Value = value; }
		}
		public string Boost2Remaining {
			get { return boost2RemainingProperty.Value; }
			set { boost2RemainingProperty.Value = value; }
		}

		public int FreeBoosts {
			get { return freeBoostsProperty.Value; }
			set { freeBoostsProperty.Value = value; }
		}

		public string NextFreeBoost {
			get { return nextFreeBoostProperty.Value; }
			set { nextFreeBoostProperty.Value = value; }
		}

		public bool ShowUIBlocker {
			get { return showUIBlockerProperty.Value; }
			set { showUIBlockerProperty.Value = value; }
		}

		/// <summary>
		/// Opening or closing this popup also drives the shared UI blocker.
		/// </summary>
		public bool ShowSavePopup {
			get { return showSavePopupProperty.Value; }
			set {
				showSavePopupProperty.Value = value;
				ShowUIBlocker = value;
			}
		}


		public Collection<FactoryContext> Factories {
			get { return factoriesProperty.Value; }
			set { factoriesProperty.Value = value; }
		}

		public Collection<ItemContext> PremiumItems {
			get { return premiumItemsProperty.Value; }
			set { premiumItemsProperty.Value = value; }
		}

		public string PrivacyPolicy {
			get { return privacyPolicyProperty.Value; }
			set { privacyPolicyProperty.Value = value; }
		}

		/// <summary>
		/// Closes the shared blocker too, so with both popups open, closing one hides the blocker
		/// for the other.
		/// </summary>
		public bool ShowPrivacyPolicy {
			get { return showPrivacyPolicyProperty.Value; }
			set {
				showPrivacyPolicyProperty.Value = value;
				ShowUIBlocker = value;
			}
		}

		public bool IsAdAvailable {
			get { return isAdAvailableProperty.Value; }
			set { isAdAvailableProperty.Value = value; }
		}

		public string Tier1Price {
			get { return tier1PriceProperty.Value; }
			set { tier1PriceProperty.Value = value; }
		}

		public string Tier2Price {
			get { return tier2PriceProperty.Value; }
			set { tier2PriceProperty.Value = value; }
		}

		/// <summary>
		/// Picks the lowest reward level from 1 to 5 that still has items; -1 means none remain.
		/// </summary>
		private void findNextLevelUnlock() {
			// find level to progress for
			for (int i = 1; i <= 5; i++) {
				var amount = MelnoviaMain.Instance.DataManager.GetItemAmount("RewardLevel" + i);
				if (amount > 0) {
					NextLevelUnlock = i;
					return;
				}
			}
 
			// not found
			NextLevelUnlock = -1;
		}


		/// <summary>
		/// Polled every frame; money is only pushed to the binding when it changed, to avoid
		/// needless UI refreshes.
		/// </summary>
		public override void Update(float elapsed) {
			//== Money 
			var testMoney = model.SaveData.Money;
			if (CurrentMoney != testMoney) {
				CurrentMoney = testMoney;
			}
			for (int i = 0; i<Factories.Count; ++i) {
				Factories[i].Update(elapsed);
			}

			//== Currency (Gems)
			PremiumCurrency = MelnoviaMain.Instance.DataManager.GetItemAmount("Premium");

			//== MoneyBoost
			BoostRemaining = LocaHelper.AsTimeString(MelnoviaMain.Instance.DataManager.GetItemAmount("MoneyBoostEffect"), true, false);
			Boost2Remaining = LocaHelper.AsTimeString(MelnoviaMain.Instance.DataManager.GetItemAmount("MoneyBoostEffect2"), true, false);
			FreeBoosts = MelnoviaMain.Instance.DataManager.GetItemAmount("VideoBoost");

			var nextBoost = MelnoviaMain.Instance.DataManager.GetTimeToNextChange("VideoBoost");
			// A negative time to the next change means regeneration is off, so the label stays
			// empty.
			if (nextBoost >= 0) {
				// next boost in N hours
				NextFreeBoost = "Next in " + LocaHelper.AsTimeString((float)nextBoost, true, false);
			} else {
				// boost regeneration off
				NextFreeBoost = string.Empty;
			}

			//== Premium Items
			for (int i = 0; i < PremiumItems.Count; ++i) {
				PremiumItems[i].Update(elapsed);
			}

			//== other
			IsAdAvailable = MelnoviaMain.Instance.PlatformManager.IsAdAvailableForPlacement("DefaultRewardedVideo");
			Tier1Price = MelnoviaMain.Instance.PlatformManager.GetAsRealMoneyString("TestIAP1");
			Tier2Price = MelnoviaMain.Instance.PlatformManager.GetAsRealMoneyString("TestIAP2");
		}

		//==== UI Commands

		private void onSaveDone(bool localSuccess, bool remoteSuccess) {
			// ignoring localSuccess here
			if (remoteSuccess) {
				Debug.Log("Saved to cloud!");
			}
			else {
				Debug.Log("Cloud save failed!");
			}
			// Cleared in the callback whether or not the cloud save worked, so the UI never stays
			// stuck in a saving state.
			SaveInProgress = false;
		}
		public void OnSave() {
			MelnoviaMain.Instance.DataManager.SaveToCloud(onSaveDone);
			// Set after the call; if SaveToCloud calls back synchronously, this leaves the flag
			// stuck at true.
			SaveInProgress = true;
		}

		public void OnReset() {
			// Reset save data
			model.SaveData.Money = 100.0;   // Cached double Money (dollar)
			// Resets values in place and keeps the array, so factory contexts still index it
			// safely.
			for (int i = 0; i < model.SaveData.UpgradeLevel.Length; i++) {
				model.SaveData.UpgradeLevel[i] = 0; // Upgrade Level of our "Factories"
			}
		}

		public void OnTimeWarp() {
			// debug timewarp
			var seconds = 3600f;// = haha, one hour (about 2 days if you repeat 50 times)
			// One hour in one call; the loop in DemoGame.Update pays 3600 cycles at once.
			model.Update(DemoGame.CYCLE_TIME * seconds); // Use Elapsed Time of one update cycle * some extra seconds ;)
		}


		public void OnProgressLevel() {
			// With NextLevelUnlock at -1 this asks for "RewardLevel-1".
			MelnoviaMain.Instance.DataManager.ExecuteTransaction("RewardLevel" +NextLevelUnlock, false);
			findNextLevelUnlock();
		}

		/// <summary>
		/// Starts a video only while a free boost item is left.
		/// </summary>
		public void OnVideoBoost() {
			if(MelnoviaMain.Instance.DataManager.GetItemAmount("VideoBoost") > 0) {
				MelnoviaMain.Instance.DataManager.StartRewardedVideo(videoBoostReward);
			}
		}
		public void OnSavePopup() {
			ShowSavePopup = true;
		}

		public void OnPrivacyPolicy() {
			ShowPrivacyPolicy = true;
		}

		public void OnClosePopups() {
			ShowSavePopup = ShowPrivacyPolicy = false;
		}
		/// <summary>
		/// Only logs; any reward comes from the purchase flow itself, not from this callback.
		/// </summary>
		private void onAfterPurchase(bool success, bool validated, string transaction) {
			Debug.Log("onAfterPurchase "+success+", "+validated+", "+transaction);
		}
		private void purchaseIAP(string transactionId) {
			Debug.Log("purchaseIAP"+transactionId);
			//== call PlatformManager directly to start IAP purchase process. On success CloudStore implementation will reward receipient S3 save file
			MelnoviaMain.Instance.PlatformManager.Purchase(transactionId, onAfterPurchase);
		}

		public void OnIAPTier1() {
			purchaseIAP("TestIAP1");
		}
		public void OnIAPTier2() {
			purchaseIAP("TestIAP2");
		}
	}
}
