/*
 * Acts as the root data-binding context of the game screen. It wraps the IdleRocketGame model,
 * owns one sub-context per panel or popup, and exposes each value the UI reads as a bindable
 * property. On every frame, Update rebuilds the structure and slot lists when the model's
 * structures or event state change, copies resources, boost timers and income totals out of the
 * model and DataManager, and then updates the sub-contexts. Popups and overviews are plain bool
 * flags, and after changing one the caller runs UpdateBlockForPopup, which derives BlockForPopup
 * and PromoButtonsDisplayed from them. The back key closes the topmost popup, then overviews, and
 * finally quits on a second press; suspending reschedules local notifications.
 */
using System.Collections.Generic;
using Assets.SimpleAndroidNotifications;
using Melnovia;
using Facebook.Unity;
using Slash.Unity.DataBind.Core.Data;
using UnityEngine;
using System;
using Lean;

namespace IdleRocket
{
	/// <summary>
	/// Derives from RootContext and overrides Initialized, Update and OnSuspend. The private
	/// Property and BoolProperty fields back the public properties the views bind to, and each
	/// public setter writes the wrapped Value.
	/// </summary>
	public class IdleRocketGameContext : RootContext
	{

		/// <summary>
		/// Length in seconds of the window after a first back press in which a second press quits.
		/// handleBackButton copies it into waitForQuitTime when it sets WaitForQuit.
		/// </summary>
		private const float WAIT_FOR_QUIT_TIME = 3.0f;
		/// <summary>
		/// Countdown in seconds that handleBackButton lowers by Time.deltaTime, not by Update's
		/// elapsed. Once it is zero or below, WaitForQuit is cleared again.
		/// </summary>
		private float waitForQuitTime;
		/// <summary>
		/// Throttle for the boost-remaining strings. Update subtracts elapsed and refreshes them
		/// only when the value goes negative, then resets it to 0.5, so the strings change about
		/// twice a second. Because it starts at zero, the first frame with a positive elapsed
		/// refreshes at once.
		/// </summary>
		private float updateTimer = 0.0f;

		// Fields

		private string oldEventAnnouncement = null;
		/// <summary>
		/// Together with oldEventAnnouncement above, holds the save's AnnouncedEvent and
		/// CurrentEvent as seen at the end of the previous Update. A difference from the current
		/// save values makes Update call rebuildStructures.
		/// </summary>
		private string oldEvent;
		/// <summary>
		/// Holds the structure contexts that have a save slot, in model order. AllSlots holds the
		/// same contexts plus locked slot entries and the trailing event or generic slot.
		/// rebuildStructures clears and refills both collections rather than replacing them, so
		/// bindings keep the same collection instances.
		/// </summary>
		private readonly Property<Collection<StructureContext>> allStructuresProperty = new Property<Collection<StructureContext>>(new Collection<StructureContext>());
		private readonly Property<Collection<SlotContext>> allSlotsProperty = new Property<Collection<SlotContext>>(new Collection<SlotContext>());
		private readonly Property<CharacterOverviewContext> characterOverviewProperty = new Property<CharacterOverviewContext>();
		private readonly Property<StructureContext> selectedStructureContextProperty = new Property<StructureContext>();
		private readonly Property<StructureHUDContext> rocketHUDContextProperty = new Property<StructureHUDContext>();
		private readonly Property<BuyModeContext> buyModeContextProperty = new Property<BuyModeContext>(new BuyModeContext());
		private readonly Property<TutorialContext> tutorialContextProperty = new Property<TutorialContext>();
		private readonly Property<OfflineContext> offlineContextProperty = new Property<OfflineContext>();
		private readonly Property<ResourceContext> moneyContextProperty = new Property<ResourceContext>();
		private readonly Property<ResourceContext> scienceContextProperty = new Property<ResourceContext>();
		private readonly Property<ResourceContext> premiumContextProperty = new Property<ResourceContext>();
		private readonly Property<BoxOpeningContext> unlocksProperty = new Property<BoxOpeningContext>();

		private readonly Property<ItemShopContext> itemShopProperty = new Property<ItemShopContext>();
		private readonly Property<SkillContext> skillTooltipProperty = new Property<SkillContext>();
		private readonly Property<ItemShopItemContext> itemTooltipProperty = new Property<ItemShopItemContext>();
		private readonly Property<CloudSaveResultContext> cloudSaveResultProperty = new Property<CloudSaveResultContext>();
		private readonly Property<IAPBoxContext> iapBoxProperty = new Property<IAPBoxContext>();
		private readonly Property<StructureUnlockContext> structureUnlockProperty = new Property<StructureUnlockContext>();

		private readonly BoolProperty iapBoxDisplayedProperty = new BoolProperty();
		private readonly BoolProperty cloudSaveResultDisplayedProperty = new BoolProperty();
		private readonly BoolProperty characterTokenAvailableProperty = new BoolProperty();
		private readonly BoolProperty hideRocketHUDProperty = new BoolProperty(false);
		private readonly BoolProperty showOverviewProperty = new BoolProperty(false);
		private readonly BoolProperty showCharacterOverviewProperty = new BoolProperty();
		private readonly BoolProperty skillToolTipDisplayedProperty = new BoolProperty();
		private readonly BoolProperty itemToolTipDisplayedProperty = new BoolProperty();
		private readonly BoolProperty showOfflineProgressProperty = new BoolProperty(false);
		private readonly BoolProperty blockForPopupProperty = new BoolProperty(false);
		private readonly BoolProperty waitForQuitProperty = new BoolProperty(false);
		private readonly BoolProperty characterUnlockedProperty = new BoolProperty();
		/// <summary>
		/// Starts at -1 rather than 0. Update overwrites it from the save's Money resource on its
		/// first call.
		/// </summary>
		private readonly DoubleProperty moneyProperty = new DoubleProperty(-1);
		private readonly DoubleProperty scienceProperty = new DoubleProperty();
		private readonly DoubleProperty premiumProperty = new DoubleProperty();
		private readonly DoubleProperty characterTokenProperty = new DoubleProperty();
		private readonly Property<string> moneyBoostRemainingProperty = new Property<string>();
		private readonly Property<string> scienceBoostRemainingProperty = new Property<string>();
		private readonly Property<string> eventBoostRemainingProperty = new Property<string>();

		private readonly Property<VideoBoostContext> videoBoostProperty = new Property<VideoBoostContext>();
		private readonly Property<CrossPromoContext> crossPromoProperty = new Property<CrossPromoContext>();
		private readonly Property<RatingContext> ratingProperty = new Property<RatingContext>();
		private readonly Property<OptionsContext> optionsProperty = new Property<OptionsContext>();
		private readonly Property<InfoPopupContext> infoPopupProperty = new Property<InfoPopupContext>();

		private readonly BoolProperty listPopupDisplayedProperty = new BoolProperty();
		private readonly Property<ListViewContext> ListPopupProperty = new Property<ListViewContext>();
		private readonly Property<Vector3> skillTooltipPositionProperty = new Property<Vector3>();
		private readonly Property<Vector3> itemTooltipPositionProperty = new Property<Vector3>();
		private readonly BoolProperty iapDisplayedProperty = new BoolProperty();
		private readonly BoolProperty isLoadingProperty = new BoolProperty();
		private readonly BoolProperty purchaseConfirmationDisplayedProperty = new BoolProperty();
		private readonly Property<PurchaseConfirmationContext> purchaseConfirmationProperty = new Property<PurchaseConfirmationContext>();

		private readonly BoolProperty itemShopDisplayedProperty = new BoolProperty();
		private readonly BoolProperty structureUnlockDisplayedProperty = new BoolProperty();

		private readonly BoolProperty menuDisplayedProperty = new BoolProperty();
		private readonly BoolProperty showOptionsProperty = new BoolProperty();
		private readonly Property<string> syncForceTimerProperty = new Property<string>();
		private readonly BoolProperty displaySyncForceTimerProperty = new BoolProperty();
		private readonly BoolProperty hardResetDisplayedProperty = new BoolProperty();
		private readonly Property<AchievementOverviewContext> achievementOverviewProperty = new Property<AchievementOverviewContext>();
		private readonly BoolProperty achievementOverviewDisplayedProperty = new BoolProperty();
		private readonly BoolProperty specialOfferAvailableProperty = new BoolProperty();
		private readonly Property<PrestigeContext> PrestigeContextProperty = new Property<PrestigeContext>();
		private readonly BoolProperty prestigeDisplayedProperty = new BoolProperty();

		private readonly Property<WheelOfFortuneContext> wheelOfFortuneProperty = new Property<WheelOfFortuneContext>();
		private readonly BoolProperty wheelOfFortuneDisplayedProperty = new BoolProperty();

		//Daily reward
		private readonly Property<DailyRewardContext> DailyRewardProperty = new Property<DailyRewardContext>();
		private readonly BoolProperty DailyRewardDisplayedProperty = new BoolProperty();

		private readonly BoolProperty rollFailDisplayedProperty = new BoolProperty();
		private readonly DoubleProperty moneyIncomeProperty = new DoubleProperty();

		private readonly DoubleProperty moneyIncomeRawProperty = new DoubleProperty();

		// Sum of base incomes of all upgraded rockets and ufos (used for Cross Promo upsell)
		private readonly DoubleProperty baseMoneyIncomeSumProperty = new DoubleProperty();
		private readonly DoubleProperty scienceIncomeProperty = new DoubleProperty();
		private readonly DoubleProperty scienceIncomeRawProperty = new DoubleProperty();

		// Same as baseMoneyIncomeSum above
		private readonly DoubleProperty baseScienceIncomeSumProperty = new DoubleProperty();
		private readonly Property<GenericPopupContext> genericPopupProperty = new Property<GenericPopupContext>();
		private readonly BoolProperty genericPopupDisplayedProperty = new BoolProperty();
		private readonly Property<GenericConfirmPopupContext> genericConfirmPopupProperty = new Property<GenericConfirmPopupContext>();
		private readonly BoolProperty genericConfirmPopupDisplayedProperty = new BoolProperty();
		private readonly DoubleProperty moneyIncomeBoostMultiplierProperty = new DoubleProperty();
		private readonly DoubleProperty scienceIncomeBoostMultiplierProperty = new DoubleProperty();
		private readonly DoubleProperty moneyIncomeAchievementsMultiplierProperty = new DoubleProperty();
		private readonly DoubleProperty scienceIncomeAchievementsMultiplierProperty = new DoubleProperty();
		/// <summary>
		/// Rewritten on every Update from the PremiumMultiplier item amount, then raised by one
		/// while an income promo runs. Because of this, the increment never accumulates across
		/// frames.
		/// </summary>
		private readonly Property<double> premiumMultiplierProperty = new Property<double>();
		private readonly Property<EventInformationContext> eventInformationProperty = new Property<EventInformationContext>();

		private readonly Property<bool> eventInformationDisplayedProperty = new Property<bool>();
		private readonly Property<bool> eventTeaserDisplayedProperty = new Property<bool>();
		private readonly Property<bool> eventButtonDisplayedProperty = new Property<bool>();
		private readonly Property<bool> joinedEventProperty = new Property<bool>();
		private readonly Property<bool> incomePromoActiveProperty = new Property<bool>();
		private readonly Property<CharacterContext> infoCharacterProperty = new Property<CharacterContext>();
		private readonly BoolProperty characterPopupDisplayedProperty = new BoolProperty();
		private readonly Property<CharacterMissionSelectionContext> characterMissionSelectionProperty = new Property<CharacterMissionSelectionContext>();
		private readonly Property<bool> characterMissionSelectionDisplayedProperty = new Property<bool>();
		private readonly Property<CharacterMissionReportContext> characterMissionReportProperty = new Property<CharacterMissionReportContext>();
		private readonly BoolProperty characterMissionReportDisplayedProperty = new BoolProperty();
		private readonly Property<bool> artefactSelectionDisplayedProperty = new Property<bool>();
		private readonly Property<ArtefactSelectionContext> artefactSelectionProperty = new Property<ArtefactSelectionContext>();
		private readonly Property<ArtefactContext> infoArtefactProperty = new Property<ArtefactContext>();
		private readonly BoolProperty artefactInfoPopupDisplayedProperty = new BoolProperty();
		private readonly BoolProperty townViewDisplayedProperty = new BoolProperty();
		private readonly Property<SpeedUpContext> speedUpProperty = new Property<SpeedUpContext>();
		private readonly BoolProperty speedUpDisplayedProperty = new BoolProperty();
		private readonly BoolProperty speedUpHelpDisplayedProperty = new BoolProperty();
		private readonly Property<CharacterSetOverviewContext> setPopupProperty = new Property<CharacterSetOverviewContext>();
		private readonly BoolProperty characterSetPopupDisplayedProperty = new BoolProperty();
		private readonly BoolProperty dontClosePopupProperty = new BoolProperty();
		/// <summary>
		/// Starts true so promo buttons show before the first UpdateBlockForPopup call; after that,
		/// only UpdateBlockForPopup changes it.
		/// </summary>
		private readonly BoolProperty promoButtonsDisplayedProperty = new BoolProperty(true);
		/// <summary>
		/// Update checks this before lowering it by one, and calls
		/// RocketHUD.UpdateAchievementsInfluenceInfo when it reads zero. Starting from 50, the call
		/// happens once, on the 51st Update, and the counter then rests at -1.
		/// </summary>
		private int waitForAchievementBonusTicks = 50;


		// Constructors

		public IdleRocketGameContext(IdleRocketGame game)
		{
			// Model
			Model = game;

			// The sub-contexts that UpdateBlockForPopup reads (tutorial, video boost, cross promo,
			// rating, HUD, options, info popup) are all created before OpenPopup below, because
			// that method dereferences each of them.
			TutorialContext = new TutorialContext(game, this);
			VideoBoost = new VideoBoostContext(game, this);
			CrossPromo = new CrossPromoContext(game, this);
			Rating = new RatingContext(game, this);
			RocketHUD = new StructureHUDContext(game, this);
			Options = new OptionsContext(this);
			InfoPopup = new InfoPopupContext(this);
			AchievementOverview = new AchievementOverviewContext(this);

			// Update calls IapBox.Update on every frame, so a default Premium box with amount 0 is
			// created here. ToggleIapShop and ToggleIapShopContext replace it later.
			IapBox = new IAPBoxContext("Premium", 0, this);

			// If the info popup is already flagged to show, BlockForPopup is brought in line at
			// once.
			if (InfoPopup.ShowInfoPopup)
			{
				OpenPopup();
			}

			// Context
			rebuildStructures();
			SelectedStructureContext = AllStructures[0];

			// These first labels are Money and Science. Update later repoints both contexts at
			// whatever two resources the selected structure uses.
			MoneyContext = new ResourceContext("UI-ResourceMoney", "Money", game.SaveData.Resources["Money"], -1);
			ScienceContext = new ResourceContext("UI-ResourceScience", "Science", game.SaveData.Resources["Science"], -1);
			// Premium is read from the DataManager item store rather than from the save's resource
			// table.
			PremiumContext = new ResourceContext("UI-ResourceStardust", "Premium", MelnoviaMain.Instance.DataManager.GetItemAmount("Premium", 0), -1);
			OfflineContext = new OfflineContext(game, this);

			CharacterOverview = new CharacterOverviewContext(this);

			SetPopup = new CharacterSetOverviewContext(this, 1);

			DailyReward = new DailyRewardContext(this);
			ItemShop = new ItemShopContext(this);

			WheelOfFortune = new WheelOfFortuneContext(this);
			SyncForceTimer = string.Empty;

			PrestigeContext = new PrestigeContext(this);
			// Called with zero elapsed so its bound values exist before the first frame.
			PrestigeContext.Update(0);

			SpeedUp = new SpeedUpContext(this);
            // IapDisplayed only mirrors the DataManager's UseCloudSave flag at construction;
            // nothing else in this class writes it.
            IapDisplayed = MelnoviaMain.Instance.DataManager.UseCloudSave;

		}



		/// <summary>
		/// Leaves Model and every sub-context null. Only the fields created inline hold values: the
		/// two collections, BuyModeContext and the property wrappers.
		/// </summary>
		public IdleRocketGameContext()
		{

		}

		/// <summary>
		/// Always reports ready to the RootContext machinery.
		/// </summary>
		public override bool Initialized { get { return true; } }



		public Collection<StructureContext> AllStructures
		{
			get
			{
				return allStructuresProperty.Value;
			}
			set
			{
				allStructuresProperty.Value = value;
			}
		}


		public Collection<SlotContext> AllSlots
		{
			get
			{
				return allSlotsProperty.Value;
			}
			set
			{
				allSlotsProperty.Value = value;
			}
		}



		public CharacterOverviewContext CharacterOverview
		{
			get
			{
				return characterOverviewProperty.Value;
			}
			set
			{
				characterOverviewProperty.Value = value;
			}
		}



		public StructureContext SelectedStructureContext
		{
			get
			{
				return selectedStructureContextProperty.Value;
			}
			set
			{
				// Assigning a context here always runs onSelectionChanged, even if the same
				// context is assigned again.
				selectedStructureContextProperty.Value = value;
				onSelectionChanged();
			}
		}



		public StructureHUDContext RocketHUD
		{
			get
			{
				return rocketHUDContextProperty.Value;
			}
			set
			{
				rocketHUDContextProperty.Value = value;
			}
		}



		public BuyModeContext BuyModeContext
		{
			get
			{
				return buyModeContextProperty.Value;
			}
			set
			{
				buyModeContextProperty.Value = value;
			}
		}


		public TutorialContext TutorialContext
		{
			get
			{
				return tutorialContextProperty.Value;
			}
			set
			{
				tutorialContextProperty.Value = value;
			}
		}

		public OfflineContext OfflineContext
		{
			get
			{
				return offlineContextProperty.Value;
			}
			set
			{
				offlineContextProperty.Value = value;
			}
		}

		public ResourceContext MoneyContext
		{
			get
			{
				return moneyContextProperty.Value;
			}
			set
			{
				moneyContextProperty.Value = value;
			}
		}

		public ResourceContext ScienceContext
		{
			get
			{
				return scienceContextProperty.Value;
			}
			set
			{
				scienceContextProperty.Value = value;
			}
		}

		public ResourceContext PremiumContext
		{
			get
			{
				return premiumContextProperty.Value;
			}
			set
			{
				premiumContextProperty.Value = value;
			}
		}


		public BoxOpeningContext Unlocks
		{
			get
			{
				return unlocksProperty.Value;
			}
			set
			{
				unlocksProperty.Value = value;
			}
		}


		public ItemShopContext ItemShop
		{
			get
			{
				return itemShopProperty.Value;
			}
			set
			{
				itemShopProperty.Value = value;
			}
		}


		public SkillContext SkillTooltip
		{
			get
			{
				return skillTooltipProperty.Value;
			}
			set
			{
				skillTooltipProperty.Value = value;
			}
		}

		public ItemShopItemContext ItemTooltip
		{
			get
			{
				return itemTooltipProperty.Value;
			}
			set
			{
				itemTooltipProperty.Value = value;
			}
		}



		public CloudSaveResultContext CloudSaveResult
		{
			get
			{
				return cloudSaveResultProperty.Value;
			}
			set
			{
				cloudSaveResultProperty.Value = value;
			}
		}

		public IAPBoxContext IapBox
		{
			get
			{
				return iapBoxProperty.Value;
			}
			set
			{
				iapBoxProperty.Value = value;
			}
		}

		public StructureUnlockContext StructureUnlock
		{
			get
			{
				return structureUnlockProperty.Value;
			}
			set
			{
				structureUnlockProperty.Value = value;
			}
		}




		public bool IapBoxDisplayed
		{
			get
			{
				return iapBoxDisplayedProperty.Value;
			}
			set
			{
				iapBoxDisplayedProperty.Value = value;
			}
		}


		public bool CloudSaveResultDisplayed
		{
			get
			{
				return cloudSaveResultDisplayedProperty.Value;
			}
			set
			{
				cloudSaveResultDisplayedProperty.Value = value;
			}
		}

		public bool CharacterTokenAvailable
		{
			get
			{
				return characterTokenAvailableProperty.Value;
			}
			set
			{
				characterTokenAvailableProperty.Value = value;
			}
		}

		public bool HideRocketHUD
		{
			get
			{
				return hideRocketHUDProperty.Value;
			}
			set
			{
				hideRocketHUDProperty.Value = value;
			}
		}


		public bool ShowOverview
		{
			get
			{
				return showOverviewProperty.Value;
			}
			set
			{
				showOverviewProperty.Value = value;
			}
		}

		public bool ShowCharacterOverview
		{
			get
			{
				return showCharacterOverviewProperty.Value;
			}
			set
			{
				showCharacterOverviewProperty.Value = value;
			}
		}
		public bool SkillToolTipDisplayed
		{
			get
			{
				return skillToolTipDisplayedProperty.Value;
			}
			set
			{
				skillToolTipDisplayedProperty.Value = value;
			}
		}

		public bool ItemToolTipDisplayed
		{
			get
			{
				return itemToolTipDisplayedProperty.Value;
			}
			set
			{
				itemToolTipDisplayedProperty.Value = value;
			}
		}



		public bool ShowOfflineProgress
		{
			get
			{
				return showOfflineProgressProperty.Value;
			}
			set
			{
				showOfflineProgressProperty.Value = value;
			}
		}


		/// <summary>
		/// Normally derived by UpdateBlockForPopup, though openOfflineProgress also sets it
		/// directly.
		/// </summary>
		public bool BlockForPopup
		{
			get
			{
				return blockForPopupProperty.Value;
			}
			set
			{

				blockForPopupProperty.Value = value;
			}
		}


		public bool WaitForQuit
		{
			get
			{
				return waitForQuitProperty.Value;
			}
			set
			{
				waitForQuitProperty.Value = value;
			}
		}

		public bool CharacterUnlocked
		{
			get
			{
				return characterUnlockedProperty.Value;
			}
			set
			{
				characterUnlockedProperty.Value = value;
			}
		}


		public double Money
		{
			get
			{
				return moneyProperty.Value;
			}
			set
			{
				moneyProperty.Value = value;
			}
		}


		public double Science
		{
			get
			{
				return scienceProperty.Value;
			}
			set
			{
				scienceProperty.Value = value;
			}
		}

		public double Premium
		{
			get
			{
				return premiumProperty.Value;
			}
			set
			{
				premiumProperty.Value = value;
			}
		}


		public double CharacterToken
		{
			get
			{
				return characterTokenProperty.Value;
			}
			set
			{
				characterTokenProperty.Value = value;
			}
		}

		public string MoneyBoostRemaining
		{
			get
			{
				return moneyBoostRemainingProperty.Value;
			}
			set
			{
				moneyBoostRemainingProperty.Value = value;
			}
		}

		public string ScienceBoostRemaining
		{
			get
			{
				return scienceBoostRemainingProperty.Value;
			}
			set
			{
				scienceBoostRemainingProperty.Value = value;
			}
		}

		public string EventBoostRemaining
		{
			get
			{
				return eventBoostRemainingProperty.Value;
			}
			set
			{
				eventBoostRemainingProperty.Value = value;
			}
		}


		public VideoBoostContext VideoBoost
		{
			get
			{
				return videoBoostProperty.Value;
			}
			set
			{
				videoBoostProperty.Value = value;
			}
		}


		public CrossPromoContext CrossPromo
		{
			get
			{
				return crossPromoProperty.Value;
			}
			set
			{
				crossPromoProperty.Value = value;
			}
		}


		public RatingContext Rating
		{
			get
			{
				return ratingProperty.Value;
			}
			set
			{
				ratingProperty.Value = value;
			}
		}

		public OptionsContext Options
		{
			get
			{
				return optionsProperty.Value;
			}
			set
			{
				optionsProperty.Value = value;
			}
		}


		public InfoPopupContext InfoPopup
		{
			get
			{
				return infoPopupProperty.Value;
			}
			set
			{
				infoPopupProperty.Value = value;
			}
		}


		public bool ListPopupDisplayed
		{
			get
			{
				return listPopupDisplayedProperty.Value;
			}
			set
			{
				listPopupDisplayedProperty.Value = value;
			}
		}


		public ListViewContext ListPopup
		{
			get
			{
				return ListPopupProperty.Value;
			}
			set
			{
				ListPopupProperty.Value = value;
			}
		}


		public Vector3 SkillTooltipPosition
		{
			get
			{
				return skillTooltipPositionProperty.Value;
			}
			set
			{
				skillTooltipPositionProperty.Value = value;
			}
		}

		public Vector3 ItemTooltipPosition
		{
			get
			{
				return itemTooltipPositionProperty.Value;
			}
			set
			{
				itemTooltipPositionProperty.Value = value;
			}
		}

		public bool IapDisplayed
		{
			get
			{
				return iapDisplayedProperty.Value;
			}
			set
			{
				iapDisplayedProperty.Value = value;
			}
		}

		public bool IsLoading
		{
			get
			{
				return isLoadingProperty.Value;
			}
			set
			{
				isLoadingProperty.Value = value;
			}
		}


		public bool PurchaseConfirmationDisplayed
		{
			get
			{
				return purchaseConfirmationDisplayedProperty.Value;
			}
			set
			{
				purchaseConfirmationDisplayedProperty.Value = value;
			}
		}


		public PurchaseConfirmationContext PurchaseConfirmation
		{
			get
			{
				return purchaseConfirmationProperty.Value;
			}
			set
			{
				purchaseConfirmationProperty.Value = value;
			}
		}


		public bool ItemShopDisplayed
		{
			get
			{
				return itemShopDisplayedProperty.Value;
			}
			set
			{
				itemShopDisplayedProperty.Value = value;
			}
		}


		public bool StructureUnlockDisplayed
		{
			get
			{
				return structureUnlockDisplayedProperty.Value;
			}
			set
			{
				structureUnlockDisplayedProperty.Value = value;
			}
		}


		public bool MenuDisplayed
		{
			get
			{
				return menuDisplayedProperty.Value;
			}
			set
			{
				menuDisplayedProperty.Value = value;
			}
		}


		public bool ShowOptions
		{
			get
			{
				return showOptionsProperty.Value;
			}
			set
			{
				showOptionsProperty.Value = value;
			}
		}

		public string SyncForceTimer
		{
			get
			{
				return syncForceTimerProperty.Value;
			}
			set
			{
				syncForceTimerProperty.Value = value;
			}
		}

		public bool DisplaySyncForceTimer
		{
			get
			{
				return displaySyncForceTimerProperty.Value;
			}
			set
			{
				displaySyncForceTimerProperty.Value = value;
			}
		}

		public bool HardResetDisplayed
		{
			get
			{
				return hardResetDisplayedProperty.Value;
			}
			set
			{
				hardResetDisplayedProperty.Value = value;
			}
		}

		public AchievementOverviewContext AchievementOverview
		{
			get
			{
				return achievementOverviewProperty.Value;
			}
			set
			{
				achievementOverviewProperty.Value = value;
			}
		}

		public bool AchievementOverviewDisplayed
		{
			get
			{
				return achievementOverviewDisplayedProperty.Value;
			}
			set
			{
				achievementOverviewDisplayedProperty.Value = value;
			}
		}

		public bool SpecialOfferAvailable
		{
			get
			{
				return specialOfferAvailableProperty.Value;
			}
			set
			{
				specialOfferAvailableProperty.Value = value;
			}
		}


		//Prestige
		public PrestigeContext PrestigeContext
		{
			get
			{
				return PrestigeContextProperty.Value;
			}
			set
			{
				PrestigeContextProperty.Value = value;
			}
		}

		public bool PrestigeDisplayed
		{
			get
			{
				return prestigeDisplayedProperty.Value;
			}
			set
			{
				prestigeDisplayedProperty.Value = value;
			}
		}

		//WoF 

		public WheelOfFortuneContext WheelOfFortune
		{
			get
			{
				return wheelOfFortuneProperty.Value;
			}
			set
			{
				wheelOfFortuneProperty.Value = value;
			}
		}

		public bool WheelOfFortuneDisplayed
		{
			get
			{
				return wheelOfFortuneDisplayedProperty.Value;
			}
			set
			{
				wheelOfFortuneDisplayedProperty.Value = value;
			}
		}

		//Daily Reward
		public DailyRewardContext DailyReward
		{
			get
			{
				return DailyRewardProperty.Value;
			}
			set
			{
				DailyRewardProperty.Value = value;
			}
		}

		public bool DailyRewardDisplayed
		{
			get
			{
				return DailyRewardDisplayedProperty.Value;
			}
			set
			{
				DailyRewardDisplayedProperty.Value = value;
			}
		}

		public bool RollFailDisplayed
		{
			get
			{
				return rollFailDisplayedProperty.Value;
			}
			set
			{
				rollFailDisplayedProperty.Value = value;
			}
		}


		public double MoneyIncome
		{
			get
			{
				return moneyIncomeProperty.Value;
			}
			set
			{
				moneyIncomeProperty.Value = value;
			}
		}

		public double MoneyIncomeRaw
		{
			get
			{
				return moneyIncomeRawProperty.Value;
			}
			set
			{
				moneyIncomeRawProperty.Value = value;
			}
		}

		public double BaseMoneyIncomeSum
		{
			get
			{
				return baseMoneyIncomeSumProperty.Value;
			}
			set
			{
				baseMoneyIncomeSumProperty.Value = value;
			}
		}


		public double ScienceIncome
		{
			get
			{
				return scienceIncomeProperty.Value;
			}
			set
			{
				scienceIncomeProperty.Value = value;
			}
		}

		public double ScienceIncomeRaw
		{
			get
			{
				return scienceIncomeRawProperty.Value;
			}
			set
			{
				scienceIncomeRawProperty.Value = value;
			}
		}

		public double BaseScienceIncomeSum
		{
			get
			{
				return baseScienceIncomeSumProperty.Value;
			}
			set
			{
				baseScienceIncomeSumProperty.Value = value;
			}
		}


		public GenericPopupContext GenericPopup
		{
			get
			{
				return genericPopupProperty.Value;
			}
			set
			{
				genericPopupProperty.Value = value;
			}
		}


		public bool GenericPopupDisplayed
		{
			get
			{
				return genericPopupDisplayedProperty.Value;
			}
			set
			{
				genericPopupDisplayedProperty.Value = value;
			}
		}


		public GenericConfirmPopupContext GenericConfirmPopup
		{
			get
			{
				return genericConfirmPopupProperty.Value;
			}
			set
			{
				genericConfirmPopupProperty.Value = value;
			}
		}


		public bool GenericConfirmPopupDisplayed
		{
			get
			{
				return genericConfirmPopupDisplayedProperty.Value;
			}
			set
			{
				genericConfirmPopupDisplayedProperty.Value = value;
			}
		}

		public double MoneyIncomeBoostMultiplier
		{
			get
			{
				return moneyIncomeBoostMultiplierProperty.Value;
			}
			set
			{
				moneyIncomeBoostMultiplierProperty.Value = value;
			}
		}

		public double ScienceIncomeBoostMultiplier
		{
			get
			{
				return scienceIncomeBoostMultiplierProperty.Value;
			}
			set
			{
				scienceIncomeBoostMultiplierProperty.Value = value;
			}
		}

		public double MoneyIncomeAchievementsMultiplier
		{
			get
			{
				return moneyIncomeAchievementsMultiplierProperty.Value;
			}
			set
			{
				moneyIncomeAchievementsMultiplierProperty.Value = value;
			}
		}

		public double ScienceIncomeAchievementsMultiplier
		{
			get
			{
				return scienceIncomeAchievementsMultiplierProperty.Value;
			}
			set
			{
				scienceIncomeAchievementsMultiplierProperty.Value = value;
			}
		}

		//EVENT
		public double PremiumMultiplier
		{
			get
			{
				return premiumMultiplierProperty.Value;
			}
			set
			{
				premiumMultiplierProperty.Value = value;
			}
		}

		public EventInformationContext EventInformation
		{
			get
			{
				return eventInformationProperty.Value;
			}
			set
			{
				eventInformationProperty.Value = value;
			}
		}

		public bool EventInformationDisplayed
		{
			get
			{
				return eventInformationDisplayedProperty.Value;
			}
			set
			{
				eventInformationDisplayedProperty.Value = value;
			}
		}

		public bool EventTeaserDisplayed
		{
			get
			{
				return eventTeaserDisplayedProperty.Value;
			}
			set
			{
				eventTeaserDisplayedProperty.Value = value;
			}
		}

		public bool EventButtonDisplayed
		{
			get
			{
				return eventButtonDisplayedProperty.Value;
			}
			set
			{
				eventButtonDisplayedProperty.Value = value;
			}
		}

		public bool JoinedEvent
		{
			get
			{
				return joinedEventProperty.Value;
			}
			set
			{
				joinedEventProperty.Value = value;
			}
		}

		public bool IncomePromoActive
		{
			get
			{
				return incomePromoActiveProperty.Value;
			}
			set
			{
				incomePromoActiveProperty.Value = value;
			}
		}



		public CharacterContext InfoCharacter
		{
			get
			{
				return infoCharacterProperty.Value;
			}
			set
			{
				infoCharacterProperty.Value = value;
			}
		}

		public bool CharacterPopupDisplayed
		{
			get
			{
				return characterPopupDisplayedProperty.Value;
			}
			set
			{
				characterPopupDisplayedProperty.Value = value;
			}
		}

		public CharacterMissionSelectionContext CharacterMissionSelection
		{
			get
			{
				return characterMissionSelectionProperty.Value;
			}
			set
			{
				characterMissionSelectionProperty.Value = value;
			}
		}

		public bool CharacterMissionSelectionDisplayed
		{
			get
			{
				return characterMissionSelectionDisplayedProperty.Value;
			}
			set
			{
				characterMissionSelectionDisplayedProperty.Value = value;
			}
		}

		public CharacterMissionReportContext CharacterMissionReport
		{
			get
			{
				return characterMissionReportProperty.Value;
			}
			set
			{
				characterMissionReportProperty.Value = value;
			}
		}

		public bool CharacterMissionReportDisplayed
		{
			get
			{
				return characterMissionReportDisplayedProperty.Value;
			}
			set
			{
				characterMissionReportDisplayedProperty.Value = value;
			}
		}


		public bool ArtefactSelectionDisplayed
		{
			get
			{
				return artefactSelectionDisplayedProperty.Value;
			}
			set
			{
				artefactSelectionDisplayedProperty.Value = value;
			}
		}

		public ArtefactSelectionContext ArtefactSelection
		{
			get
			{
				return artefactSelectionProperty.Value;
			}
			set
			{
				artefactSelectionProperty.Value = value;
			}
		}


		public ArtefactContext InfoArtefact
		{
			get
			{
				return infoArtefactProperty.Value;
			}
			set
			{
				infoArtefactProperty.Value = value;
			}
		}

		public bool ArtefactInfoPopupDisplayed
		{
			get
			{
				return artefactInfoPopupDisplayedProperty.Value;
			}
			set
			{
				artefactInfoPopupDisplayedProperty.Value = value;
			}
		}


		public bool TownViewDisplayed
		{
			get
			{
				return townViewDisplayedProperty.Value;
			}
			set
			{
				townViewDisplayedProperty.Value = value;
			}
		}

		public SpeedUpContext SpeedUp
		{
			get
			{
				return speedUpProperty.Value;
			}
			set
			{
				speedUpProperty.Value = value;
			}
		}

		public bool SpeedUpDisplayed
		{
			get
			{
				return speedUpDisplayedProperty.Value;
			}
			set
			{
				speedUpDisplayedProperty.Value = value;
				// Unlike most display flags, this setter refreshes BlockForPopup itself, so
				// closeTopPopup's extra UpdateBlockForPopup call is repeated work here.
				UpdateBlockForPopup();
			}
		}


		public bool SpeedUpHelpDisplayed
		{
			get
			{
				return speedUpHelpDisplayedProperty.Value;
			}
			set
			{
				speedUpHelpDisplayedProperty.Value = value;
			}
		}

		public CharacterSetOverviewContext SetPopup
		{
			get
			{
				return setPopupProperty.Value;
			}
			set
			{
				setPopupProperty.Value = value;
			}
		}

		public bool CharacterSetPopupDisplayed
		{
			get
			{
				return characterSetPopupDisplayedProperty.Value;
			}
			set
			{
				characterSetPopupDisplayedProperty.Value = value;
			}
		}

		public bool DontClosePopup
		{
			get
			{
				return dontClosePopupProperty.Value;
			}
			set
			{
				dontClosePopupProperty.Value = value;
			}
		}

		public bool PromoButtonsDisplayed
		{
			get
			{
				return promoButtonsDisplayedProperty.Value;
			}
			set
			{
				promoButtonsDisplayedProperty.Value = value;
			}
		}

		/// <summary>
		/// True only when no blocking popup is open, the DataManager reports ReadyForSave, and
		/// neither the town view, the structure overview nor the character overview is shown.
		/// </summary>
		public bool CanOpenAutoPopup
		{
			get
			{
				return !BlockForPopup &&
					   MelnoviaMain.Instance.DataManager.ReadyForSave &&
					   !TownViewDisplayed &&
					   !ShowOverview &&
					   !ShowCharacterOverview;
			}
		}
		// Properties

		public IdleRocketGame Model { get; private set; }



		// Methods        

		private void onSelectionChanged()
		{
			// Skipped while RocketHUD is null, so a selection can be stored without touching the
			// HUD or the model.
			if (RocketHUD != null)
			{
				RocketHUD.OnSelectedStructureChanged(SelectedStructureContext.Model);
				// Switching structure also closes every overview, including the town view.
				HideOverview();
				SelectedStructureContext.BgObjectContext.OnSwitch();

				// The choice is kept in the model by slot index, not by reference.
				Model.SelectedStructure = SelectedStructureContext.Model.SlotIdx;
			}
		}

		/// <summary>
		/// Rebuilds AllStructures and AllSlots from the model and save. First it adds one
		/// StructureContext per model structure that has a save slot. Then it adds a locked
		/// SlotContext for each later non-event structure definition. Finally, unless an event
		/// structure was already found, it appends either an event slot or a generic slot,
		/// depending on the announced event's phase and rewards.
		/// </summary>
		private void rebuildStructures()
		{
			// All three timers are asked for the save's AnnouncedEvent. The third uses the key
			// with "Announcement" appended.
			float timeToEventPromo = MelnoviaMain.Instance.DataManager.GetTimeToPromoStart(Model.SaveData.AnnouncedEvent);

			float remainingPromoTime = MelnoviaMain.Instance.DataManager.GetRemainingPromoTime(Model.SaveData.AnnouncedEvent);
			float remainingPromoAnnouncementTime = MelnoviaMain.Instance.DataManager.GetRemainingPromoTime(Model.SaveData.AnnouncedEvent + "Announcement");

			bool preEvent = false;
			bool activeEvent = false;
			bool postEvent = false;

			// The phases are tested in this order and at most one is set. A positive time to promo
			// start sets activeEvent. Otherwise a positive remaining promo time sets postEvent.
			// Otherwise a positive announcement time sets preEvent. For example, with start time
			// 0, remaining 0 and announcement 100, only preEvent is true. With all three at zero,
			// none is set.
			if (timeToEventPromo > 0)
			{
				activeEvent = true;
			}
			else if (remainingPromoTime > 0)
			{
				postEvent = true;
			}
			else if (remainingPromoAnnouncementTime > 0)
			{
				preEvent = true;
			}


			// Cleared before rebuilding so Update's ForceRebuildSlotDisplay check does not trigger
			// another rebuild next frame unless something sets the flag again.
			Model.ForceRebuildSlotDisplay = false;

			// The existing collection instances are emptied rather than replaced.
			AllStructures.Clear();
			AllSlots.Clear();
			bool firstEventSlot = false;
			// idx lives outside the loop because the definition loop and the final event or
			// generic slot continue numbering from where this loop stops.
			int idx = 0;

			for (; idx < Model.Structures.Count; idx++)
			{
				StructureContext sc = null;

				Structure structure = Model.Structures[idx];

				// A structure whose index lies past the end of the save's slot list gets null here
				// and is reported instead of shown.
				IdleRocketSave.LaunchSlot launchSlot = Model.SaveData.Slots.Count > idx ? Model.SaveData.Slots[idx] : null;


				if (launchSlot != null)
				{
					sc = new StructureContext(this, structure, structure.GetStructureDefinition().IsEventStructure);

					// Moves the selection to the new context for the same model, so the discarded
					// context does not stay selected. The setter also runs onSelectionChanged.
					if (SelectedStructureContext != null && SelectedStructureContext.Model == structure)
					{
						SelectedStructureContext = sc;

					}

					// Only the first event structure gets this handling; any later one goes
					// through the else branch as a normal entry.
					if (!firstEventSlot && sc.IsEventSlot)
					{
						// While the event runs, the event structure is selected through its own
						// OnSelectNewStructure.
						if (Model.EventRunning)
						{
							sc.OnSelectNewStructure();
						}
						AllStructures.Add(sc);
						AllSlots.Add(sc);

						// The event information popup is built for the type of the announced
						// event.
						string eventType = Definitions.GetEvent(Model.SaveData.AnnouncedEvent).EventTypeId;
						EventInformation = new EventInformationContext(this, eventType);
						firstEventSlot = true;
					}
					else
					{
						AllStructures.Add(sc);
						AllSlots.Add(sc);
					}
				}
				else
				{
					// Uses "unknown" when either the structure or its definition is null, so the
					// log line never dereferences null.
					string critical = structure != null && structure.GetStructureDefinition() != null ? structure.GetStructureDefinition().StructureId : "unknown";
					Tracking.TrackException("StructureWithoutSlot " + critical);
					Debug.LogError("StructureWithoutSlot: " + idx + " " + critical);
				}


			}


			// Continues from the first index past the model's structures. For example, with 3
			// structures and 6 definitions where index 4 is an event definition, locked slots are
			// added for indexes 3 and 5, and idx ends at 6. With fewer definitions than
			// structures, nothing is added and idx keeps its value.
			List<StructureDefinition> structureDefinitions = Definitions.GetStructureDefinitions();
			for (; idx < structureDefinitions.Count; idx++)
			{
				StructureDefinition def = structureDefinitions[idx];
				if (!def.IsEventStructure)
				{
					AllSlots.Add(new SlotContext(this, def, idx, false, false));
				}
			}




			// Stays false unless an event is announced and no event structure exists yet.
			bool hasOpenRewards = false;

			if (!string.IsNullOrEmpty(Model.SaveData.AnnouncedEvent) && !firstEventSlot)
			{
				EventDefinition eventDef = Definitions.GetEvent(Model.SaveData.AnnouncedEvent);

				foreach (KeyValuePair<string, string> reward in eventDef.Rewards)
				{

					// Each pass overwrites the flag and the loop stops at the first reward with
					// amount zero, so the result is true when any reward item has amount zero.
					hasOpenRewards = MelnoviaMain.Instance.DataManager.GetItemAmount(reward.Value) == 0;

					if (hasOpenRewards)
					{
						break;
					}
				}
			}
            // With no event structure, a generic slot is used when no event is announced, when a
            // reward item still has amount zero, or during the announcement phase before the
            // player joined. If an event structure was found, neither branch adds anything.
            if (!firstEventSlot &&
                    (string.IsNullOrEmpty(Model.SaveData.AnnouncedEvent) 
                    || hasOpenRewards || (preEvent && !Model.EventJoined))
                )
			{

				addGenericSlot(idx);

			}
			else
			{
                // Reached when an event is announced, no event structure exists, all reward items
                // are held, and the announcement-only case does not apply.
                if (!string.IsNullOrEmpty(Model.SaveData.AnnouncedEvent) && !firstEventSlot)
				{


					if (Model != null)
					{


						EventDefinition eventDef = Definitions.GetEvent(Model.SaveData.AnnouncedEvent);
						string eventType = eventDef.EventTypeId;
                        EventTypeDefinition evt = Definitions.GetEventType(eventType);


						EventInformation = new EventInformationContext(this, eventType);
						EventInformation.Title = evt.Title;
						EventInformation.Description = evt.Description;

						// Updated with zero elapsed so CanCollect is current for the test below.
						EventInformation.Update(0);


						// An event slot is shown during the active or post phase, or in the
						// announcement phase when CanCollect is true. Otherwise, including when no
						// phase timer is positive, the generic slot takes its place.
						if ((EventInformation.CanCollect && preEvent) || activeEvent || postEvent)
						{
							// The event slot's structure definition is looked up by the event's
							// type id, so each event type needs a structure definition with that
							// id.
							StructureDefinition eventStructureDef = Definitions.GetStructureDefinition(Definitions.GetEvent(Model.SaveData.AnnouncedEvent).EventTypeId);
							AllSlots.Add(new SlotContext(this, eventStructureDef, idx, true, false));
						}
						else
						{
							addGenericSlot(idx);
						}

					}
				}
			}
		}


		/// <summary>
		/// Appends one placeholder slot built from the "GenericEvent" structure definition, at the
		/// given slot index and with both flags set.
		/// </summary>
		private void addGenericSlot(int slotId)
		{
			EventTypeDefinition directorDef = Definitions.GetEventType("GenericEvent");
			StructureDefinition genericStructureDef = Definitions.GetStructureDefinition("GenericEvent");

			AllSlots.Add(new SlotContext(this, genericStructureDef, slotId, true, true));

		}


		/// <summary>
		/// Returns the item amount of the given token. For "LootToken1", the "LootTokenTutorial"
		/// amount is added as well: holding 2 and 1 returns 3.
		/// </summary>
		private int getTokenAmount(string tokenName)
		{
			int amount = MelnoviaMain.Instance.DataManager.GetItemAmount(tokenName, 0);

			if (tokenName.Equals("LootToken1"))
			{
				return amount + MelnoviaMain.Instance.DataManager.GetItemAmount("LootTokenTutorial");
			}

			return amount;
		}


		// Update

		public override void Update(float elapsed)
		{
			// Runs first, so a back press that closes a popup has taken effect before this frame's
			// values are computed.
			handleBackButton();

			// Re-update structures if necessary
			if (AllStructures.Count != Model.Structures.Count || Model.SaveData.AnnouncedEvent != oldEventAnnouncement
				|| (Model.SaveData.CurrentEvent == Model.SaveData.AnnouncedEvent && Model.SaveData.AnnouncedEvent != oldEventAnnouncement)

				|| (!string.IsNullOrEmpty(Model.SaveData.AnnouncedEvent) && oldEvent != Model.SaveData.CurrentEvent)
				|| Model.ForceRebuildSlotDisplay)
			{
				// Rebuilds when the model's structure count differs from AllStructures, when the
				// announced event changed since the last frame, when the current event changed
				// while an event is announced, or when the model forces it.
				rebuildStructures();
			}

			// Stored after the rebuild check so each change triggers exactly one rebuild.
			oldEventAnnouncement = Model.SaveData.AnnouncedEvent;
			oldEvent = Model.SaveData.CurrentEvent;
			// The HUD achievement info is refreshed once, after a fixed number of frames; see
			// waitForAchievementBonusTicks.
			if (waitForAchievementBonusTicks == 0)
			{
				RocketHUD.UpdateAchievementsInfluenceInfo();
			}
			if (waitForAchievementBonusTicks >= 0)
			{
				waitForAchievementBonusTicks--;
			}
			// Context
			Money = Model.SaveData.Resources["Money"];
			// Money and Science always come from the save's own entries, even when MoneyContext
			// and ScienceContext show other resources.
			Science = Model.SaveData.Resources["Science"];
			Premium = MelnoviaMain.Instance.DataManager.GetItemAmount("Premium", 0);
			CharacterToken = getTokenAmount("LootToken1");
			// The token flag depends on getTokenAmount, so tutorial tokens also count as
			// available.
			CharacterTokenAvailable = CharacterToken > 0;

			VideoBoost.Update(elapsed);
			CrossPromo.Update(elapsed);
			Rating.Update(elapsed);


			// Index 0 feeds the money fields and index 1 the science fields. The two-argument form
			// with a second argument of 1 feeds the achievement fields.
			MoneyIncomeBoostMultiplier = Model.BonusManager.GetMultiplier(0);
			ScienceIncomeBoostMultiplier = Model.BonusManager.GetMultiplier(1);

			MoneyIncomeAchievementsMultiplier = Model.BonusManager.GetMultiplier(0, 1);
            ScienceIncomeAchievementsMultiplier = Model.BonusManager.GetMultiplier(1, 1);

			//Increase premium by competition events factor

			PremiumMultiplier = MelnoviaMain.Instance.DataManager.GetItemAmount("PremiumMultiplier", 0);

			// Boost strings are rebuilt only when the half-second throttle runs out.
			updateTimer -= elapsed;
			if (updateTimer < 0)
			{
				// For a normal structure, each boost effect amount is turned into a time string,
				// or null when it is zero. The event boost string is cleared.
				if (!SelectedStructureContext.Model.GetStructureDefinition().IsEventStructure)
				{
					float moneyTime = MelnoviaMain.Instance.DataManager.GetItemAmount("MoneyBoostEffect");
					float scienceTime = MelnoviaMain.Instance.DataManager.GetItemAmount("ScienceBoostEffect");

					MoneyBoostRemaining = moneyTime > 0 ? LocaHelper.AsTimeString(moneyTime, true) : null;
					ScienceBoostRemaining = scienceTime > 0 ? LocaHelper.AsTimeString(scienceTime, true) : null;
					EventBoostRemaining = null;
				}
				else
				{
					// For an event structure, the event boost time fills both the money and event
					// strings and the science string is cleared, so the money slot of the HUD
					// shows the event boost.
					float eventTime = MelnoviaMain.Instance.DataManager.GetItemAmount("EventCurrencyBoostEffect");
					ScienceBoostRemaining = null;
					string eventString = eventTime > 0 ? LocaHelper.AsTimeString(eventTime, true) : null;
					MoneyBoostRemaining = eventString;
					EventBoostRemaining = eventString;
				}
				updateTimer = 0.5f;
			}

			// MoneyContext follows the selected structure's first resource and ScienceContext its
			// second. A resource missing from the save leaves the context unchanged.
			string resource1 = SelectedStructureContext.Model.GetResource1();

			if (Model.SaveData.Resources.ContainsKey(resource1))
			{
				MoneyContext.Amount = Model.SaveData.Resources[resource1];
				MoneyContext.Name = resource1;
				// The "None" resource keeps its old icon, because no resource definition is looked
				// up for it.
				if (!resource1.Equals("None"))
				{
					MoneyContext.Icon = Definitions.GetResourceDefinition(resource1).Icon;
				}
			}

			string resource2 = SelectedStructureContext.Model.GetResource2();

			if (Model.SaveData.Resources.ContainsKey(resource2))
			{
				ScienceContext.Amount = Model.SaveData.Resources[resource2];
				ScienceContext.Name = resource2;
				if (!resource2.Equals("None"))
				{
					ScienceContext.Icon = Definitions.GetResourceDefinition(resource2).Icon;
				}
			}



			//Update here only the non-WoF currency
			if (!WheelOfFortuneDisplayed)
			{
				// While the wheel is open, PremiumContext is left as is; UpdatePremium pushes the
				// value explicitly.
				PremiumContext.Amount = Premium;
			}


			// These flags record whether any active structure earns money or science. They gate
			// the non-event income totals further down.
			bool anyMoneyRocketUnlocked = false;
			bool anyScienceRocketUnlocked = false;
			BaseMoneyIncomeSum = 0;
			BaseScienceIncomeSum = 0;

			// Update all structure contexts
			for (int i = 0; i < AllSlots.Count; i++)
			{
				// A slot runs in its active mode only when it is selected or the overview is
				// shown, and when no character overview, item shop or options screen covers it.
				AllSlots[i].Update(elapsed, (SelectedStructureContext == AllSlots[i] || ShowOverview) && !ShowCharacterOverview
						&& !ItemShopDisplayed && !ShowOptions);

				if(AllSlots[i] is StructureContext)
				{
					StructureContext ctx = AllSlots[i] as StructureContext;
					string incomeType = ctx.Model.CurrentDestinationDefinition.IncomeType;
					// A structure counts as active when it autostarts, is busy or was started
					// manually. Only active structures add their base income to the sums.
					bool ctxIsActive = ctx.Model.IsAutostart || ctx.Model.IsBusy || ctx.Model.ManualStart;

					if (incomeType.Equals("Money") && ctxIsActive)
					{
						if (!anyMoneyRocketUnlocked)
						{
							anyMoneyRocketUnlocked = true;
						}
						// The sum adds each active money structure's BaseIncome; it was reset to
						// zero above, so it holds only this frame's total.
						BaseMoneyIncomeSum += ctx.BaseIncome;
					}
					else if(incomeType.Equals("Science") && ctxIsActive)
					{
						if (!anyScienceRocketUnlocked)
						{
							anyScienceRocketUnlocked = true;
						}
						BaseScienceIncomeSum += ctx.BaseIncome;
					}
				}
			}
              
            // Update all resources
			if (SelectedStructureContext.Model.GetStructureDefinition().IsEventStructure)
			{
				// An idle event structure shows zero income in both fields.
				if (SelectedStructureContext.Model.IsBusy || SelectedStructureContext.Model.IsAutostart || SelectedStructureContext.Model.ManualStart)
				{
					double totalTime = SelectedStructureContext.Model.CalculateTotalTime();

					// The destination's income type is matched against the structure's two
					// resources, so income appears in the money or science field according to
					// which resource it pays.
					if (SelectedStructureContext.Model.CurrentDestinationDefinition.IncomeType.Equals(SelectedStructureContext.Model.GetResource1()))
					{
						// The shown income is scaled by the structure's current speed and the raw
						// value is not. For example, Income 10 and speed multiplier 3 give
						// MoneyIncome 30 and MoneyIncomeRaw 10.
						MoneyIncome = SelectedStructureContext.Income * SelectedStructureContext.Model.CurrentSpeedMultiplier;
						MoneyIncomeRaw = SelectedStructureContext.Income;
					}
					else
					{
						MoneyIncomeRaw = 0;
						MoneyIncome = 0;
					}

					if (SelectedStructureContext.Model.CurrentDestinationDefinition.IncomeType.Equals(SelectedStructureContext.Model.GetResource2()))
					{
						ScienceIncome = SelectedStructureContext.Income * SelectedStructureContext.Model.CurrentSpeedMultiplier;
						ScienceIncomeRaw = SelectedStructureContext.Income;
					}
					else
					{
						ScienceIncomeRaw = 0;
						ScienceIncome = 0;
					}

				}
				else
				{
					MoneyIncomeRaw = 0;
					MoneyIncome = 0;
					ScienceIncomeRaw = 0;
					ScienceIncome = 0;
				}

				// The event button shows exactly while an event structure is selected.
				EventButtonDisplayed = true;
			}
			else
			{
				EventButtonDisplayed = false;
				//Totals incomes again
				MoneyIncome = Model.TotalMoneyPerSecond * Model.BonusManager.GetMultiplier((int)BonusEffect.GlobalMoney);
				MoneyIncomeRaw = Model.TotalMoneyPerSecondRaw * Model.BonusManager.GetMultiplier((int)BonusEffect.GlobalMoney);
				// Both model totals use the global money multiplier, raw included. For example,
				// TotalMoneyPerSecond 100 with multiplier 2 gives 200, but the value falls to 0
				// when no active money structure was found above.
				if (!anyMoneyRocketUnlocked)
				{
					MoneyIncomeRaw = 0;
					MoneyIncome = 0;
				}

				ScienceIncome = Model.TotalSciencePerSecond * Model.BonusManager.GetMultiplier((int)BonusEffect.GlobalScience);
				ScienceIncomeRaw = Model.TotalSciencePerSecondRaw * Model.BonusManager.GetMultiplier((int)BonusEffect.GlobalScience);
				if (!anyScienceRocketUnlocked)
				{
					ScienceIncomeRaw = 0;
					ScienceIncome = 0;
				}
			}


			// The HUD updates after the income fields are set, so it reads this frame's values.
			RocketHUD.Update(elapsed);


			TutorialContext.Update(elapsed);
			OfflineContext.Update(elapsed);
			Options.Update(elapsed);
			InfoPopup.Update(elapsed);
			IapBox.Update(elapsed);


			AchievementOverview.Update(elapsed);
			// Checked on every frame even while the shop is closed, so the offer indicator can
			// show outside the shop.
			SpecialOfferAvailable = ItemShop.CheckForSpecialOffer();

			if (ItemShopDisplayed)
			{
				ItemShop.Update(elapsed);
			}

			if (ShowCharacterOverview)
			{
				CharacterOverview.Update(elapsed);
			}

			// Opens the offline-progress popup as soon as the model has a result and the popup is
			// not already shown.
			if (!ShowOfflineProgress && Model.CurrentOfflineProgress != null)
			{
				openOfflineProgress();
			}

			if (StructureUnlockDisplayed)
			{
				StructureUnlock.Update(elapsed);
			}
            // While a sync is required, the remaining seconds until the forced sync are shown as a
            // time string; otherwise the string is empty.
            DisplaySyncForceTimer = MelnoviaMain.Instance.DataManager.SyncRequired;

			if (DisplaySyncForceTimer)
			{
				SyncForceTimer = LocaHelper.AsTimeString((float)MelnoviaMain.Instance.DataManager.SecondsToForcedSync);
			}
			else
			{
				SyncForceTimer = string.Empty;
			}


			//Prestige
			PrestigeContext.Update(elapsed);

			WheelOfFortune.Update(elapsed);
			DailyReward.Update(elapsed);

			// The event phase flags are copied from the model on every frame whenever an event
			// context exists.
			if (EventInformation != null)
			{
				EventInformation.PreEvent = Model.EventAnnounced;
				EventInformation.InEvent = Model.EventRunning;
				EventInformation.PostEvent = Model.EventOver;
			}

			if (EventInformationDisplayed || EventTeaserDisplayed)
			{
				EventInformation.Update(elapsed);
				//We could not find a better way to get notified when player has arrived at destination.
				if (AllSlots[AllSlots.Count - 1].IsEventSlot && !Model.EventJoined && AllSlots[AllSlots.Count - 1].IncomeIcon != null)
				{
					// The last slot is the event or generic slot appended by rebuildStructures.
					// When it is an event slot with an income icon, an amount of zero for the
					// event's first destination item marks the player as joined.
					int amount = MelnoviaMain.Instance.DataManager.GetItemAmount(Definitions.GetEventDestinationDefinitions(Model.SaveData.AnnouncedEvent)[0].DestinationId, 0);

					if (amount == 0)
					{
						Model.EventJoined = true;
					}
				}

				EventInformation.JoinedEvent = Model.EventJoined;
			}

			if (ItemShop.PremiumSaleAvailable)
			{
				IapBox.UpdatePrices();
			}

			// When the current event's promo time is one second or less while an event structure
			// is selected, the selection moves back to the first structure and the model's
			// EventReset is cleared.
			if (MelnoviaMain.Instance.DataManager.GetRemainingPromoTime(Model.SaveData.CurrentEvent) <= 1 && SelectedStructureContext.Model.GetStructureDefinition().IsEventStructure)
			{
				AllStructures[0].OnSelectNewStructure();
				Model.EventReset = false;
			}

			if (CharacterMissionSelectionDisplayed)
			{
				CharacterMissionSelection.Update(elapsed);
			}



			//Promo
			if (!string.IsNullOrEmpty(MelnoviaMain.Instance.DataManager.GetCurrentPromo("IsIncomePromo")))
			{
				// During an income promo the multiplier gets one added and the promo counts as
				// active only below 11. For example, item amount 3 becomes 4 and the promo is
				// active; amount 10 becomes 11 and it is not.
				PremiumMultiplier = PremiumMultiplier + 1;

				if (PremiumMultiplier < 11)
				{
					IncomePromoActive = true;
				}
				else
				{
					IncomePromoActive = false;
				}
			}
			else
			{
				IncomePromoActive = false;
			}
		}



		/// <summary>
		/// Clears every popup by force to make room for the offline-progress popup, but keeps the
		/// info popup's visibility as it was.
		/// </summary>
		private void openOfflineProgress()
		{
			bool infoPopupWasDisplayedBevorOpenOfflineProgress = InfoPopup.ShowInfoPopup;

			// ShowOfflineProgress is still false at this point, so the forced close does not reach
			// the offline branch of closeTopPopup.
			CloseAllPopups(true);

			// Restored because the forced close may have hidden the info popup.
			InfoPopup.ShowInfoPopup = infoPopupWasDisplayedBevorOpenOfflineProgress;

			// Sets BlockForPopup directly instead of through UpdateBlockForPopup.
			ShowOfflineProgress = BlockForPopup = true;
		}



		/// <summary>
		/// Toggles the item shop with its default "Top" target and records a tracking event.
		/// </summary>
		public void OnPromoClicked()
		{
			ToggleItemShop();
			Tracking.TrackEvent("PromoButtonClicked");

		}






		/// <summary>
		/// Copies the cached Premium value into PremiumContext; Update skips that step while the
		/// wheel is displayed.
		/// </summary>
		public void UpdatePremium()
		{
			PremiumContext.Amount = Premium;
		}



		// Toggles
		public void ShowGenericPopup(string title, string text, params object[] args)
		{
			// The popup context is created on first use and then reused through Replace, so
			// bindings keep one instance.
			if (GenericPopup == null)
			{
				GenericPopup = new GenericPopupContext(this, title, text, args);
			}
			else
			{
				GenericPopup.Replace(title, text, args);
			}
			GenericPopupDisplayed = true;
			UpdateBlockForPopup();
		}

		public void CloseGenericPopup()
		{
			GenericPopupDisplayed = false;
			UpdateBlockForPopup();
		}

		/// <summary>
		/// Reuses one context the same way as ShowGenericPopup. The callback may be null;
		/// closeTopPopup calls OnAbort when this popup is closed by the back key.
		/// </summary>
		public void ShowGenericConfirmPopup(string title, string text, GenericConfirmPopupContext.ConfirmCallback confirmCallback = null, params object[] args)
		{
			if (GenericConfirmPopup == null)
			{
				GenericConfirmPopup = new GenericConfirmPopupContext(this, title, text, confirmCallback, args);
			}
			else
			{
				GenericConfirmPopup.Replace(title, text, confirmCallback, args);
			}
			GenericConfirmPopupDisplayed = true;
			UpdateBlockForPopup();
		}

		public void CloseGenericConfirmPopup()
		{
			GenericConfirmPopupDisplayed = false;
			UpdateBlockForPopup();
		}

		public void SetCharacterInfo(CharacterContext character)
		{
			InfoCharacter = character;
		}

		/// <summary>
		/// Decides the town view state from whether any overview besides it is open. With the town
		/// view shown and another overview open, the overview closes and the town view stays. With
		/// the town view shown alone, it hides. With the town view hidden, any overview closes and
		/// the town view opens.
		/// </summary>
		public void ToggleTownView()
		{
			bool closeOverviews = PrestigeDisplayed
								  || ShowCharacterOverview
								  || CharacterOverview.MissionOverviewDisplayed
								  || ItemShopDisplayed
								  || ShowOverview
								  || AchievementOverviewDisplayed
								  || ShowOptions;

			if (TownViewDisplayed && closeOverviews)
			{
				CloseAllOverviews();
				// Set again because CloseAllOverviews also clears TownViewDisplayed.
				TownViewDisplayed = true;
			}
			else if (TownViewDisplayed && !closeOverviews)
			{
				TownViewDisplayed = false;
			}
			else
			{
				if (closeOverviews)
				{
					CloseAllOverviews();
				}
				TownViewDisplayed = true;
			}
		}


		/// <summary>
		/// Runs the toggle so open overviews are closed, then forces the town view off whatever the
		/// toggle chose.
		/// </summary>
		public void ForceCloseTownView()
		{
			ToggleTownView();
			TownViewDisplayed = false;
		}

		public void ToggleCharacterInfo()
		{
			// Opening or closing the character info always leaves the town view hidden.
			TownViewDisplayed = false;
			CharacterPopupDisplayed = !CharacterPopupDisplayed;
			if (CharacterPopupDisplayed)
			{
				// Skills are refreshed only on opening, which assumes SetCharacterInfo was called
				// before.
				InfoCharacter.UpdateWithSkills();
			}
			UpdateBlockForPopup();
		}

		//ARTEFACT
		public void SetArtefactInfo(ArtefactContext artefact)
		{
			InfoArtefact = artefact;
		}

		public void ToggleArtefactInfo()
		{

			ArtefactInfoPopupDisplayed = !ArtefactInfoPopupDisplayed;
			UpdateBlockForPopup();
		}


		public void ToggleItemShop(string target = "Top")
		{
			// An explicit null target is treated like the default "Top".
			if (target == null)
			{
				target = "Top";
			}
			// Clears the other overviews one by one instead of calling CloseAllOverviews, so the
			// character overview's mission overview flag is not reset here.
			ShowOverview = MenuDisplayed = ShowOptions = AchievementOverviewDisplayed = TownViewDisplayed = ShowCharacterOverview = PrestigeDisplayed = false;

			ItemShopDisplayed = !ItemShopDisplayed;
			if (ItemShopDisplayed)
			{
				ItemShop.DisplayShop(target);
			}

			// The scroll target is written on closing as well as on opening.
			ItemShop.ScrollToTarget = target;
			UpdateBlockForPopup();
		}


		/// <summary>
		/// Either way all overviews are closed first. Closing works because CloseAllOverviews also
		/// clears ItemShopDisplayed, and opening shows the inventory view of the shop.
		/// </summary>
		public void ToggleInventory()
		{
			if (ItemShopDisplayed)
			{
				CloseAllOverviews();
			}
			else
			{
				CloseAllOverviews();
				ItemShopDisplayed = true;
				ItemShop.DisplayInventory();
				Tracking.TrackEvent("InventoryOpened");
			}
			UpdateBlockForPopup();
		}

		/// <summary>
		/// If any overview, the town view included, is open, all of them close; only when none is
		/// open does the structure overview appear.
		/// </summary>
		public void ToggleOverview()
		{
			if (anyOverviewDisplayed())
			{
				CloseAllOverviews();
			}
			else
			{
				ShowOverview = !ShowOverview;
			}
			UpdateBlockForPopup();
		}

		/// <summary>
		/// Same as nonTownViewOverviewDisplayed, plus the town view.
		/// </summary>
		private bool anyOverviewDisplayed()
		{
			return nonTownViewOverviewDisplayed() || TownViewDisplayed;
		}

		/// <summary>
		/// The item shop is not part of this check.
		/// </summary>
		private bool nonTownViewOverviewDisplayed()
		{
			return ShowOverview
				   || PrestigeDisplayed
				   || ShowOptions
				   || PrestigeDisplayed
				   || AchievementOverviewDisplayed
				   || MenuDisplayed
				   || ShowCharacterOverview;
		}

		/// <summary>
		/// Always ends with only the menu shown.
		/// </summary>
		public void ToggleMenu()
		{
			CloseAllOverviews();
			MenuDisplayed = true;
		}

		public void OpenOverview()
		{
			CloseAllOverviews();
			ShowOverview = true;
			UpdateBlockForPopup();
		}

		public void OpenOptions()
		{
			CloseAllOverviews();
			ShowOptions = true;
			UpdateBlockForPopup();
		}

		/// <summary>
		/// Clears every overview flag, the item shop, the town view and the mission overview inside
		/// the character overview, then refreshes the popup block.
		/// </summary>
		public void CloseAllOverviews()
		{

			// Guarded because CharacterOverview may not exist yet.
			if (CharacterOverview != null)
			{
				CharacterOverview.MissionOverviewDisplayed = false;
			}
			ShowCharacterOverview = AchievementOverviewDisplayed = MenuDisplayed = ShowOverview = TownViewDisplayed = ItemShopDisplayed = ShowOptions = PrestigeDisplayed = false;
			UpdateBlockForPopup();
		}

		public void ToggleCharacterOverview()
		{

			// Closing first leaves no other overview beside the character overview.
			CloseAllOverviews();

			CharacterOverview.ToggleCharacterOverview();

			ShowCharacterOverview = !ShowCharacterOverview;
			UpdateBlockForPopup();
		}

		public void TogglePurchaseConfirmation()
		{
			PurchaseConfirmationDisplayed = !PurchaseConfirmationDisplayed;
		}

		public void TogglePrestigeDisplayed()
		{
			// Closes every other overview before switching the prestige screen.
			CloseAllOverviews();
			PrestigeDisplayed = !PrestigeDisplayed;
			UpdateBlockForPopup();


		}

		public void ToggleWheelOfFortune()
		{
			// Tracking fires only when the wheel opens.
			WheelOfFortuneDisplayed = !WheelOfFortuneDisplayed;
			UpdateBlockForPopup();
			if (WheelOfFortuneDisplayed)
			{
				Tracking.TrackEvent("WheelOpened");
			}
		}

		public void ToggleDailyReward()
		{
			// The daily reward context's flags are set and its progress reloaded on every call,
			// whether the popup opens or closes.
			DailyRewardDisplayed = !DailyRewardDisplayed;
			DailyReward.FirstOpened = true;
			DailyReward.IsDailyRewardPopUpClosed = true;
			DailyReward.LoadCurrentProgressOnOpen();
			DailyReward.SetFirstCheckInStatus();

			UpdateBlockForPopup();
			if (DailyRewardDisplayed)
			{
				Tracking.TrackEvent("WheelOpened");
			}
		}

		/// <summary>
		/// Builds a new confirmation context each time; the display flag is switched separately by
		/// TogglePurchaseConfirmation.
		/// </summary>
		public void FillPurchaseConfirmation(TransactionDefinition def, double bonusValue = 0)
		{
			PurchaseConfirmation = new PurchaseConfirmationContext(def, this, bonusValue);

		}

		public void ToggleCharacterUnlock()
		{

			CharacterUnlocked = !CharacterUnlocked;
		}

		/// <summary>
		/// With forceClear, the event context is dropped and both event popups hide. Otherwise the
		/// phase flags are refreshed and either the teaser or the full information popup is
		/// toggled. With no event context and no forceClear, only the block flag is refreshed.
		/// </summary>
		public void ToggleEventInformationDisplay(bool forceClear = false)
		{
			if (forceClear)
			{
				EventInformation = null;
				EventTeaserDisplayed = EventInformationDisplayed = false;
			}
			else if (EventInformation != null)
			{
				EventInformation.PreEvent = Model.EventAnnounced;
				EventInformation.InEvent = Model.EventRunning;
				EventInformation.PostEvent = Model.EventOver;
				EventInformation.Update(0);


				// The teaser is used only in the pure announcement phase; in any other phase the
				// full popup is toggled and the teaser hidden.
				if (EventInformation.PreEvent && !EventInformation.InEvent && !EventInformation.PostEvent)
				{
					EventInformationDisplayed = false;
					EventTeaserDisplayed = !EventTeaserDisplayed;
				}
				else
				{
					EventTeaserDisplayed = false;
					EventInformationDisplayed = !EventInformationDisplayed;
				}
			}
			UpdateBlockForPopup();
		}



		public void ToggleStructureUnlock(Structure structure, SlotContext slotContext, bool buyOptionDisplayed = true)
		{

			// A fresh unlock context is created on every opening, after the block flag is
			// refreshed.
			StructureUnlockDisplayed = !StructureUnlockDisplayed;
			UpdateBlockForPopup();
			if (StructureUnlockDisplayed)
			{
				StructureUnlock = new StructureUnlockContext(structure, slotContext, this, buyOptionDisplayed);
			}
		}

		public void ToggleSkillTooltip(SkillContext context)
		{
			SkillTooltip = context;
			if (context != null)
			{
				// The tooltip sits 20 units above the item's position, with z left at 0.
				SkillTooltipPosition = new Vector3(context.Position.x, context.Position.y+20);
			}
			// A null context clears the content, but the display flag still flips.
			SkillToolTipDisplayed = !SkillToolTipDisplayed;
		}

		public void ToggleItemTooltip(ItemShopItemContext context)
		{
			ItemTooltip = context;
			if (context != null)
			{
				// Same placement rule as the skill tooltip: 20 units above, z at 0.
				ItemTooltipPosition = new Vector3(context.Position.x, context.Position.y+20);
			}
			ItemToolTipDisplayed = !ItemToolTipDisplayed;
		}

		/// <summary>
		/// Reports whether any overview, the town view included, was open, then closes them all;
		/// handleBackButton uses the result.
		/// </summary>
		public bool HideOverview()
		{
			bool anyDisplayed = anyOverviewDisplayed();
			CloseAllOverviews();
			return anyDisplayed;
		}

		public void ToggleIapShop(string type = "Premium", int amount = 0)
		{
			// On closing, the tracking referrer is reset. On opening, a new box is built for the
			// given type and amount and its prices are loaded.
			IapBoxDisplayed = !IapBoxDisplayed;
			if (!IapBoxDisplayed)
			{
                Tracking.SetNewReferrer(null);
            }
			else
			{
                
				IapBox = new IAPBoxContext(type, amount, this);
				IapBox.UpdatePrices();
			}
			UpdateBlockForPopup();
		}

		/// <summary>
		/// Like ToggleIapShop but with a double amount, without the referrer reset and without
		/// loading prices.
		/// </summary>
		public void ToggleIapShopContext(string type = "Premium", double needed = 0)
		{
			IapBoxDisplayed = !IapBoxDisplayed;
			if (IapBoxDisplayed)
			{
				IapBox = new IAPBoxContext(type, needed, this);
			}
			UpdateBlockForPopup();
		}

		/// <summary>
		/// Only flips the report popup; closeTopPopup also drops the report context when it closes
		/// it.
		/// </summary>
		public void ToggleCharacterMissionReport()
		{
			CharacterMissionReportDisplayed = !CharacterMissionReportDisplayed;
			UpdateBlockForPopup();
		}

		public void OpenCharacterMissionSelection()
		{
			CharacterMissionSelectionDisplayed = true;
			UpdateBlockForPopup();
		}

		public void CloseCharacterMissionSelection()
		{
			CharacterMissionSelectionDisplayed = false;
			UpdateBlockForPopup();
		}

		public void OpenArtefactSelection()
		{
			ArtefactSelectionDisplayed = true;
			UpdateBlockForPopup();
		}

		public void CloseArtefactSelection()
		{
			ArtefactSelectionDisplayed = false;
			UpdateBlockForPopup();
		}

		public void CloseSpeedUpHelp()
		{
			SpeedUpHelpDisplayed = false;
			UpdateBlockForPopup();
		}

		public void OpenAchievements()
		{
			CloseAllOverviews();
			AchievementOverviewDisplayed = true;
			UpdateBlockForPopup();
		}

		/// <summary>
		/// Only shows the hard reset popup; the reset itself is HardReset.
		/// </summary>
		public void OpenHardReset()
		{
			HardResetDisplayed = true;
			UpdateBlockForPopup();
		}

		public void OpenRollFailPopup()
		{
			RollFailDisplayed = true;
			UpdateBlockForPopup();
		}


		/// <summary>
		/// Goes through the selection setter, so onSelectionChanged runs.
		/// </summary>
		public void SelectRocket(StructureContext context)
		{
			SelectedStructureContext = context;
		}


		/// <summary>
		/// Handles Escape, which Unity also reports for the Android back button. The press closes
		/// one blocking popup if possible, otherwise open overviews, otherwise it arms or confirms
		/// quitting. The quit window countdown runs on every frame whether or not a key was
		/// pressed.
		/// </summary>
		private void handleBackButton()
		{
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				bool somethingWasClosed = false;

				// Popups are closed only while no sync is required, and the forced mode lets the
				// tutorial, tier upgrade and offline popups close too.
				if (!somethingWasClosed && BlockForPopup && !MelnoviaMain.Instance.DataManager.SyncRequired)
				{
					Debug.LogError("Test");
					somethingWasClosed = closeTopPopup(true);
				}

				if (!somethingWasClosed)
				{
					// Leaving an overview that was not the town view lands on the town view;
					// leaving the town view itself shows the plain screen.
					bool wasInTownView = TownViewDisplayed;
					somethingWasClosed = HideOverview();
					if (somethingWasClosed && !wasInTownView)
					{
						// HideOverview has just cleared the town view flag, so this toggle takes
						// its opening branch.
						ToggleTownView();
					}

				}

				if (!somethingWasClosed)
				{
					// A second press inside the window collects garbage, writes the local save and
					// quits, or only logs in the editor.
					if (WaitForQuit)
					{
						System.GC.Collect();
                        MelnoviaMain.Instance.DataManager.SyncLocalSave();
						if (Application.isEditor)
						{
							Debug.Log("QUIT!");
						}
						else
						{
							Application.Quit();
						}
					}
					else
					{
						// The first press only arms quitting for WAIT_FOR_QUIT_TIME seconds.
						WaitForQuit = true;
						waitForQuitTime = WAIT_FOR_QUIT_TIME;
					}
				}
			}

			// When the countdown runs out, the armed state clears, so a later press starts over.
			if (waitForQuitTime > 0)
			{
				waitForQuitTime -= Time.deltaTime;
			}
			else if (WaitForQuit)
			{
				WaitForQuit = false;
			}
		}

		/// <summary>
		/// Shows one set per page, with the page index naming the set.
		/// </summary>
		public void OpenCharacterSetPopup(int index)
		{
			CharacterSetPopupDisplayed = true;
			SetPopup.CharacterSets.SetPageSize(1);
			SetPopup.CharacterSets.SetPage(index);
			SetPopup.Update(0);
			UpdateBlockForPopup();
		}
		public void CloseCharacterSetPopup()
		{
			CharacterSetPopupDisplayed = false;
			UpdateBlockForPopup();
		}


		/// <summary>
		/// Callers use this after changing a popup flag that lives in another context, so the block
		/// flag catches up.
		/// </summary>
		public void OpenPopup()
		{
			UpdateBlockForPopup();
		}


		public void ClosePopup()
		{
			UpdateBlockForPopup();
		}


		/// <summary>
		/// Any single open popup in this list blocks the screen. The destination selection counts
		/// only when the HUD map exists. Callers must run this after changing any listed flag; most
		/// setters do not do it themselves.
		/// </summary>
		public void UpdateBlockForPopup()
		{
			BlockForPopup = ShowOfflineProgress
							|| VideoBoost.ShowVideoBoostPopup
							|| CrossPromo.ShowCrossPromoPopup
							|| Rating.ShowRatingPopup
							|| RocketHUD.TierUpgradePopupDisplayed
							|| Options.ShowPrivacyPolicy
							|| InfoPopup.ShowInfoPopup
							|| TutorialContext.ShowPostTutorialStep
							|| RocketHUD.CrewSelectionDisplayed
							|| StructureUnlockDisplayed
							|| EventInformationDisplayed
							|| EventTeaserDisplayed
							|| HardResetDisplayed
							|| CloudSaveResultDisplayed
							|| WheelOfFortuneDisplayed
							|| DailyRewardDisplayed
							|| RollFailDisplayed
							|| CharacterSetPopupDisplayed
							|| CharacterPopupDisplayed
							|| CharacterMissionSelectionDisplayed
							|| CharacterMissionReportDisplayed
							|| ArtefactSelectionDisplayed
							|| SpeedUpHelpDisplayed
							|| SpeedUpDisplayed
							|| ArtefactInfoPopupDisplayed
							|| GenericPopupDisplayed
							|| GenericConfirmPopupDisplayed
							|| (RocketHUD.Map != null && RocketHUD.Map.ShowDestinationSelection);

			// Promo buttons show only with no blocking popup, no overview other than the town
			// view, and the item shop closed.
			PromoButtonsDisplayed = !BlockForPopup && !nonTownViewOverviewDisplayed() && !ItemShopDisplayed;
		}

		/// <summary>
		/// Closes the first open popup in a fixed priority order and returns true, or returns false
		/// when nothing closed. Each branch refreshes the block flag. The post-tutorial, tier
		/// upgrade and offline popups close only when force is true.
		/// </summary>
		private bool closeTopPopup(bool force = false)
		{
			if (InfoPopup.ShowInfoPopup)
			{
                // Returning false here ends the scan. While a sync is required and the info popup
                // is open, nothing further down is closed by this call or by CloseAllPopups.
                if (MelnoviaMain.Instance.DataManager.SyncRequired)
                {

                    return false;
                }
                
				InfoPopup.ShowInfoPopup = false;
				UpdateBlockForPopup();
				return true;
			}
			// The map is read without the null check used in UpdateBlockForPopup.
			if (RocketHUD.Map.ShowDestinationSelection)
			{
				RocketHUD.Map.ShowDestinationSelection = false;
				UpdateBlockForPopup();
				return true;
			}
			if (VideoBoost.ShowVideoBoostPopup)
			{
				VideoBoost.ShowVideoBoostPopup = false;
				UpdateBlockForPopup();
				return true;
			}
			if (CrossPromo.ShowCrossPromoPopup)
			{
				CrossPromo.ShowCrossPromoPopup = false;
				UpdateBlockForPopup();
				return true;
			}
			if (Rating.ShowRatingPopup)
			{
				Rating.ShowRatingPopup = false;
				UpdateBlockForPopup();
				return true;
			}
			if (Options.ShowPrivacyPolicy)
			{
				Options.ShowPrivacyPolicy = false;
				UpdateBlockForPopup();
				return true;
			}
			// needed for post tutorial, which may be visible after a missing bonus status change popup in tutorial
			if (TutorialContext.ShowPostTutorialStep && force)
			{
				TutorialContext.ShowPostTutorialStep = false;
				UpdateBlockForPopup();
				return true;
			}
			// needed for tier unlock, which may be visible after a missing bonus status change popup in tutorial
			if (RocketHUD.TierUpgradePopupDisplayed && force)
			{
				RocketHUD.HideTierUpgrade();
				UpdateBlockForPopup();
				return true;
			}
			if (RocketHUD.CrewSelectionDisplayed)
			{
				RocketHUD.HideCrewSelection();
				UpdateBlockForPopup();
				return true;
			}
			// The offline popup closes through the offline context's OnSimple path rather than by
			// clearing the flag here.
			if (ShowOfflineProgress && force)
			{
				OfflineContext.OnSimple();
				UpdateBlockForPopup();
				return true;
			}
			if (EventInformationDisplayed)
			{
				EventInformationDisplayed = false;
				UpdateBlockForPopup();
				return true;
			}
			if (EventTeaserDisplayed)
			{
				EventTeaserDisplayed = false;
				UpdateBlockForPopup();
				return true;
			}
			if (StructureUnlockDisplayed)
			{
				StructureUnlockDisplayed = false;
				UpdateBlockForPopup();
				return true;
			}
			
			if (HardResetDisplayed)
			{
				HardResetDisplayed = false;
				UpdateBlockForPopup();
				return true;
			}
			if (CloudSaveResultDisplayed)
			{
				CloudSaveResultDisplayed = false;
				UpdateBlockForPopup();
				return true;
			}
			if (WheelOfFortuneDisplayed)
			{
				WheelOfFortuneDisplayed = false;
				UpdateBlockForPopup();
				return true;
			}
			if (RollFailDisplayed)
			{
				RollFailDisplayed = false;
				UpdateBlockForPopup();
				return true;
			}
			if (CharacterSetPopupDisplayed)
			{
				CharacterSetPopupDisplayed = false;
				UpdateBlockForPopup();
				return true;
			}
			if (CharacterPopupDisplayed)
			{
				CharacterPopupDisplayed = false;
				UpdateBlockForPopup();
				return true;
			}
			if (CharacterMissionSelectionDisplayed)
			{
				CharacterMissionSelectionDisplayed = false;
				UpdateBlockForPopup();
				return true;
			}
			if (CharacterMissionReportDisplayed)
			{
				// The mission report context is dropped along with the flag, so the next report
				// starts from a new context.
				CharacterMissionReport = null;
				CharacterMissionReportDisplayed = false;
				UpdateBlockForPopup();
				return true;
			}
			if (ArtefactSelectionDisplayed)
			{
				ArtefactSelection = null;
				ArtefactSelectionDisplayed = false;
				UpdateBlockForPopup();
				return true;
			}
			if (SpeedUpHelpDisplayed)
			{
				SpeedUpHelpDisplayed = false;
				UpdateBlockForPopup();
				return true;
			}
			if (SpeedUpDisplayed)
			{
				SpeedUpDisplayed = false;
				UpdateBlockForPopup();
				return true;
			}
			if (ArtefactInfoPopupDisplayed)
			{
				InfoArtefact = null;
				ArtefactInfoPopupDisplayed = false;
				UpdateBlockForPopup();
				return true;
			}
			// The item shop is not a blocking popup, but it is still closed here, so
			// CloseAllPopups hides it too.
			if (ItemShopDisplayed)
			{
				ItemShopDisplayed = false;
				UpdateBlockForPopup();
				return true;
			}
			if (GenericPopupDisplayed)
			{
				GenericPopupDisplayed = false;
				UpdateBlockForPopup();
				return true;
			}
			if (GenericConfirmPopupDisplayed)
			{
				GenericConfirmPopupDisplayed = false;
				// Closing by this path calls the confirm popup's OnAbort after hiding it.
				GenericConfirmPopup.OnAbort();
				UpdateBlockForPopup();
				return true;
			}

			if (DailyRewardDisplayed)
			{
				DailyRewardDisplayed = false;
				UpdateBlockForPopup();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Repeats closeTopPopup until it reports nothing closed, so every closable popup goes in
		/// priority order; force extends this to the force-only popups.
		/// </summary>
		public void CloseAllPopups(bool force = false)
		{
			bool somethingWasClosed;
			do
			{
				somethingWasClosed = closeTopPopup(force);
			}
			while (somethingWasClosed);
		}

		/// <summary>
		/// Hides the offline popup and recomputes the block flag.
		/// </summary>
		public void CloseOfflinePopup()
		{
			ShowOfflineProgress = false;
			UpdateBlockForPopup();
		}


		public void HardReset()
		{
			// Asks the platform manager for a new user with empty arguments, then closes popups
			// without force.
			MelnoviaMain.Instance.PlatformManager.ForceNewUser(string.Empty, string.Empty);

			CloseAllPopups();
		}


		public bool ValidateInternet()
		{
			// Fails only when cloud save is used and the unbiased time source has failed; in that
			// case the cloud sync info popup is shown.
			if (MelnoviaMain.Instance.DataManager.UseCloudSave && UnbiasedTimeManager.UnbiasedTime.Instance.failed)
			{

				MelnoviaMain.Instance.ShowInfoPopup(InfoTypes.CLOUD_SYNC_REQUIRED);
				return false;
			}
			return true;
		}


		/// <summary>
		/// Schedules mission reminders starting at the given id and returns the next free id. Up to
		/// three go out when the mission tutorial item is zero and the "Mission1" item is zero, and
		/// three more for the first save slot with a mission available. For example, starting at 0
		/// with both cases true, ids 0 to 5 are used and 6 is returned.
		/// </summary>
		private int scheduleMissionNotifications(int notificationId)
		{
			string missionToken = "Mission1";

			// An amount of zero for the "MissionTutorial" item counts as completed.
			bool tutorialCompleted = MelnoviaMain.Instance.DataManager.GetItemAmount("MissionTutorial") == 0;

			if (tutorialCompleted && MelnoviaMain.Instance.DataManager.GetItemAmount(missionToken) == 0)
			{
				string title = LeanLocalization.GetTranslationText("MissionBecameAvailableNotificationTitle");
				string text = LeanLocalization.GetTranslationText("MissionBecameAvailableNotificationText");

				double remainigTime = MelnoviaMain.Instance.DataManager.GetTimeToNextChange(missionToken);
                // The delay is hours, minutes, seconds with the remaining time truncated to whole
                // seconds. For example, 3600.7 seconds gives reminders at 1 hour, 25 hours and 121
                // hours.
                NotificationManager.SendWithAppIcon(notificationId++, new TimeSpan(0, 0, (int)remainigTime), title, text, Color.black, NotificationIcon.Event);

                NotificationManager.SendWithAppIcon(notificationId++, new TimeSpan(24, 0, (int)remainigTime), title, text, Color.black, NotificationIcon.Event);

                NotificationManager.SendWithAppIcon(notificationId++, new TimeSpan(120, 0, (int)remainigTime), title, text, Color.black, NotificationIcon.Event);

			}

			// Only the first slot with a mission available gets reminders, because of the break
			// below.
			for (int i = 0; i < Model.SaveData.Slots.Count; i++)
			{
				IdleRocketSave.LaunchSlot slot = Model.SaveData.Slots[i];
				if (slot.MissionAvailable)
				{
					string title = LeanLocalization.GetTranslationText("MissionStillAvailableNotificationTitle");
					string textFormat = LeanLocalization.GetTranslationText("MissionStillAvailableNotificationFormat");
					string text = string.Format(textFormat, LeanLocalization.GetTranslationText(slot.StructureId));

                    // These three use fixed delays of 6, 24 and 120 hours.
                    NotificationManager.SendWithAppIcon(notificationId++, new TimeSpan(6, 0, 0), title, text, Color.black, NotificationIcon.Event);

                    NotificationManager.SendWithAppIcon(notificationId++, new TimeSpan(24, 0, 0), title, text, Color.black, NotificationIcon.Event);

                    NotificationManager.SendWithAppIcon(notificationId++, new TimeSpan(120, 0, 0), title, text, Color.black, NotificationIcon.Event);

					break;
				}
			}
			return notificationId;
		}

		/// <summary>
		/// Every call, on suspend and on resume, cancels all pending notifications. Only when
		/// suspending are new ones scheduled, with ids counting up from 0 so each is unique in the
		/// batch.
		/// </summary>
		public override void OnSuspend(bool suspend)
		{
			NotificationManager.CancelAll();
			if (suspend)
			{
				int notificationId = 0;
				string defaultNotificationTitle = Constants.Instance.GetRemoteString("DefaultNotificationTitle", true, false);
				string defaultNotificationText = Constants.Instance.GetRemoteString("DefaultNotificationText", true, false);

				// Uses the translated text of the remote string when one exists, otherwise the
				// remote string itself.
				string defaultTitle = LeanLocalization.GetTranslationText(defaultNotificationTitle) ?? defaultNotificationTitle;
				string defaultText = LeanLocalization.GetTranslationText(defaultNotificationText) ?? defaultNotificationText;

				// The branch depends on whether the "RocketMoney03" item amount is zero or below.
				// That branch gets mission reminders and either wheel or daily reward reminders;
				// the other branch gets tutorial reminders that also replace the default texts.
				if (MelnoviaMain.Instance.DataManager.GetItemAmount("RocketMoney03") <= 0)
				{
					notificationId = scheduleMissionNotifications(notificationId);

					// When the remote claim type is the "no daily reward" value, wheel reminders
					// go out if the remote bool allows them; any other claim type gets daily
					// reward reminders.
					if (Constants.Instance.GetRemoteString(Constants.Type.DailyRewardClaimType.ToString(), false, true).Equals(DailyRewardDayContext.DailyRewardType.NoDailyReward.ToString()))
					{
						if (Constants.Instance.GetRemoteBool("WheelNotifications"))
						{
							string title = LeanLocalization.GetTranslationText("WheelNotificationTitle");
							string text = LeanLocalization.GetTranslationText("WheelNotificationText");

							double remainigTime = MelnoviaMain.Instance.DataManager.GetTimeToNextChange("WheelWillChange");
                            // The first reminder fires when the wheel changes. The next two use
                            // the days, hours, minutes, seconds constructor, so they come 1 and 3
                            // days after it.
                            NotificationManager.SendWithAppIcon(notificationId++, new TimeSpan(0, 0, (int)remainigTime), title, text, Color.black, NotificationIcon.Bell);

                            NotificationManager.SendWithAppIcon(notificationId++, new TimeSpan(1, 0, 0, (int)remainigTime), title, text, Color.black, NotificationIcon.Bell);

                            NotificationManager.SendWithAppIcon(notificationId++, new TimeSpan(3, 0, 0, (int)remainigTime), title, text, Color.black, NotificationIcon.Bell);

						}
					}
					else
					{
						//DailyReward Notification
						string title = LeanLocalization.GetTranslationText("DailyRewardNotificationTitle");
						string text = LeanLocalization.GetTranslationText("DailyRewardNotificationText");

                        double remainigTime = MelnoviaMain.Instance.DataManager.GetTimeToNextChange("DailyRewardReset");
                        // Same pattern as the wheel: at the reset, then 1 and 3 days later.
                        NotificationManager.SendWithAppIcon(notificationId++, new TimeSpan(0, 0, (int)remainigTime), title, text, Color.black, NotificationIcon.Bell);

                        NotificationManager.SendWithAppIcon(notificationId++, new TimeSpan(1, 0, 0, (int)remainigTime), title, text, Color.black, NotificationIcon.Bell);

                        NotificationManager.SendWithAppIcon(notificationId++, new TimeSpan(3, 0, 0, (int)remainigTime), title, text, Color.black, NotificationIcon.Bell);
					}

				}
				else
				{
					//due to tutorial, default texts are displayed after tutorial
					defaultTitle = LeanLocalization.GetTranslationText("TutorialNotificationTitle");
					// The tutorial texts overwrite the defaults, so the tier and 3 and 7 day
					// reminders below also use them.
					defaultText = LeanLocalization.GetTranslationText("TutorialNotification");

                    // Two tutorial reminders go out, at 1 hour and 24 hours.
                    NotificationManager.SendWithAppIcon(notificationId++, new TimeSpan(1, 0, 0), defaultTitle, defaultText, Color.black, NotificationIcon.Message);

                    NotificationManager.SendWithAppIcon(notificationId++, new TimeSpan(24, 0, 0), defaultTitle, defaultText, Color.black, NotificationIcon.Message);

				}

				// Remaining seconds until the model's next tier upgrade completes.
				double remainingSec = Model.NextTierUpgradeCompleted(true);

				if (remainingSec > 30)
				{
					string tierTitle = LeanLocalization.GetTranslationText("TierUnlockedNotificationTitle");
					string tierText = LeanLocalization.GetTranslationText("TierUnlockedNotification");

					// Rounded up so the reminder never fires early. For example, 45.2 seconds
					// becomes 46; 30 seconds or less falls to the 8 hour default instead.
					int remainingSecInt = (int)Math.Ceiling(remainingSec);


                    NotificationManager.SendWithAppIcon(notificationId++, new TimeSpan(0, 0, remainingSecInt), tierTitle, tierText, Color.black, NotificationIcon.Star);
				}
				else
				{

                    NotificationManager.SendWithAppIcon(notificationId++, new TimeSpan(8, 0, 0), defaultTitle, defaultText, Color.black, NotificationIcon.Message);
				}

				//default notification after 3d and 7d of no playing
                NotificationManager.SendWithAppIcon(notificationId++, new TimeSpan(3, 0, 0, 0), defaultTitle, defaultText, Color.black, NotificationIcon.Clock);

                // Sent after the 3 day reminder, using the same default title and text.
                NotificationManager.SendWithAppIcon(notificationId++, new TimeSpan(7, 0, 0, 0), defaultTitle, defaultText, Color.black, NotificationIcon.Clock);
			}
		}


	}

}
