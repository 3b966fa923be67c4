/*
 * Binds one equipped component of a structure to the upgrade UI, and carries out the player's
 * level upgrades, tier evolutions, video unlocks and premium-paid upgrades. Update runs each
 * frame. It reads the saved component, the slot's lock list and the game's resource totals, then
 * recomputes affordability, the premium price, lock timers and the slider maximum. The action
 * methods change EquippedComponent through the game or in place. They then call
 * UpdateEffectsAfterUpgrade, which ends in GetCostOrDisableUpgrade, so the cost shown always
 * follows the effect preview. OnIapUpgrade depends on this order: it pays, calls Update(0) to
 * refresh state, then calls OnUpgrade(true).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melnovia;
using Slash.Unity.DataBind.Core.Data;
using UnityEngine;

namespace IdleRocket
{
    public class RocketUpgradeableComponentContext : UpdatedContext
    {
        /// <summary>
        /// Seconds before info mode closes by itself. OnShowInfoMode sets the countdown, and Update
        /// only lowers it while the component is unlocked and its resource entry exists.
        /// </summary>
        const float INFO_MODE_HIDE_TIME = 5f;

        #region ComponentName Context Property

        private readonly Property<string> componentNameContextProperty = new Property<string>();
        public string ComponentName { get { return this.componentNameContextProperty.Value; } set { this.componentNameContextProperty.Value = value; } }
        #endregion

        #region UpgradeCost Context Property

        /// <summary>
        /// Holds -1 until the constructor fills it from game.CalcUpgradePrice.
        /// </summary>
        private readonly DoubleProperty upgradeCostProperty = new DoubleProperty(-1f);
        public double UpgradeCost { get { return this.upgradeCostProperty.Value; } set { this.upgradeCostProperty.Value = value; } }

        #endregion

        #region UpgradeEffectIcon Context Property

        private readonly Property<string> upgradeEffectIconProperty = new Property<string>();
        public string UpgradeEffectIcon { get { return this.upgradeEffectIconProperty.Value; } set { this.upgradeEffectIconProperty.Value = value; } }

        #endregion

        #region UpgradeEffect Context Property

        private readonly DoubleProperty upgradeEffectProperty = new DoubleProperty(-1f);
        public double UpgradeEffect { get { return this.upgradeEffectProperty.Value; } set { this.upgradeEffectProperty.Value = value; } }

        #endregion

        #region CrewEffect Context Property

        /// <summary>
        /// Multiplier in the UpgradeEffect product. It defaults to 1, so the product is unchanged
        /// until UpdateCrewInfluenceInfo sets it.
        /// </summary>
        private readonly DoubleProperty crewEffectProperty = new DoubleProperty(1f);
        public double CrewEffect { get { return this.crewEffectProperty.Value; } set { this.crewEffectProperty.Value = value; } }

        #endregion

        #region CharacterSetEffect Context Property

        /// <summary>
        /// Only written by OnShowInfoMode for non-event structures. UpdateEffectsAfterUpgrade asks
        /// game.Characters directly rather than reading this value.
        /// </summary>
        private readonly DoubleProperty characterSetEffectProperty = new DoubleProperty(1f);
        public double CharacterSetEffect { get { return this.characterSetEffectProperty.Value; } set { this.characterSetEffectProperty.Value = value; } }

        #endregion
        
        #region AchievementsEffect Context Property
        
        /// <summary>
        /// Multiplier in the UpgradeEffect product. UpdateAchievementsInfluenceInfo forces it to 1
        /// for event slots.
        /// </summary>
        private readonly DoubleProperty achievementsEffectProperty = new DoubleProperty(1f);
        public double AchievementsEffect { get { return this.achievementsEffectProperty.Value; } set { this.achievementsEffectProperty.Value = value; } }
        
        #endregion

        #region UpgradeCostType Context Property

        private readonly Property<string> upgradeCostTypeProperty = new Property<string>();
        public string UpgradeCostType { get { return this.upgradeCostTypeProperty.Value; } set { this.upgradeCostTypeProperty.Value = value; } }

        #endregion

        #region Level Context Property

        private readonly DoubleProperty levelProperty = new DoubleProperty(-1f);
        public double Level { get { return this.levelProperty.Value; } set { this.levelProperty.Value = value; } }
        #endregion
        #region MaxLevel Context Property

        private readonly DoubleProperty maxLevelProperty = new DoubleProperty(-1f);
        public double MaxLevel { get { return this.maxLevelProperty.Value; } set { this.maxLevelProperty.Value = value; } }
        #endregion
        #region LevelsToUpgrade Context Property

        /// <summary>
        /// Number of levels one normal upgrade buys. GetUpgradeCost sets it, and Update blocks
        /// CanUpgrade while it is zero or below.
        /// </summary>
        private readonly IntProperty levelsToUpgradeProperty = new IntProperty(-1);
        public int LevelsToUpgrade { get { return this.levelsToUpgradeProperty.Value; } set { this.levelsToUpgradeProperty.Value = value; } }
        #endregion

        #region CanBuyUpgrade Context Property

        /// <summary>
        /// Recomputed in Update from the cached resource totals, and also right after a purchase in
        /// OnUpgrade.
        /// </summary>
        private readonly BoolProperty canUpgradeProperty = new BoolProperty(false);
        public bool CanUpgrade { get { return this.canUpgradeProperty.Value; } set { this.canUpgradeProperty.Value = value; } }
        #endregion
        
        #region FlashCantUpgrade Property

        /// <summary>
        /// Pulsed true then false in OnUpgrade, so bound views see a change while the stored value
        /// stays false.
        /// </summary>
        private readonly BoolProperty flashCantUpgradeProperty = new BoolProperty(false);
        public bool FlashCantUpgrade { get { return this.flashCantUpgradeProperty.Value; } set { this.flashCantUpgradeProperty.Value = value; } }
        
        #endregion

        #region ShowInfoMode Context Property

        private readonly BoolProperty showInfoModeProperty = new BoolProperty(false);
        public bool ShowInfoMode { get { return this.showInfoModeProperty.Value; } set { this.showInfoModeProperty.Value = value; } }

        #endregion
        #region Name Context Property

        private readonly Property<string> nameProperty = new Property<string>();
        public string Name { get { return this.nameProperty.Value; } set { this.nameProperty.Value = value; } }
        #endregion

        #region Tier Context Property

        private readonly IntProperty tierProperty = new IntProperty();
        /// <summary>
        /// Every write also rewrites TierText, so the numeric and text forms cannot drift apart.
        /// </summary>
        public int Tier
        {
            get { return this.tierProperty.Value; }
            set
            {
                this.tierProperty.Value = value;
                TierText = value.ToString();
            }
        }

        #endregion

        #region TierText Context Property

        private readonly Property<string> tierTextProperty = new Property<string>();
        public string TierText { get { return this.tierTextProperty.Value; } set { this.tierTextProperty.Value = value; } }
        #endregion


        #region ResourceList Context Property

        private readonly Property<ResourceListContext> resourceListProperty = new Property<ResourceListContext>(new ResourceListContext());

        public ResourceListContext ResourceList { get { return this.resourceListProperty.Value; } set { this.resourceListProperty.Value = value; } }

        #endregion

        #region UpgradeCostContext Context Property

        private readonly Property<ResourceContext> upgradeCostContextProperty = new Property<ResourceContext>();
        public ResourceContext UpgradeCostContext { get { return this.upgradeCostContextProperty.Value; } set { this.upgradeCostContextProperty.Value = value; } }
        #endregion

        #region SliderContext Context Property

        private readonly Property<StructureResourceContext> sliderContextProperty = new Property<StructureResourceContext>();
        public StructureResourceContext SliderContext { get { return this.sliderContextProperty.Value; } set { this.sliderContextProperty.Value = value; } }
        #endregion
        #region Icon Context Property

        private readonly Property<string> iconProperty = new Property<string>();
        public string Icon { get { return this.iconProperty.Value; } set { this.iconProperty.Value = value; } }

        #endregion

        #region IsTierUpgrade Context Property

        private readonly BoolProperty isTierUpgradeProperty = new BoolProperty(false);
        public bool IsTierUpgrade { get { return this.isTierUpgradeProperty.Value; } set { this.isTierUpgradeProperty.Value = value; } }
        #endregion
        #region IsLocked Context Property

        private readonly BoolProperty isLockedProperty = new BoolProperty();
        public bool IsLocked { get { return this.isLockedProperty.Value; } set { this.isLockedProperty.Value = value; } }

        #endregion

        #region LockedTimer Context Property

        private readonly Property<string> lockedTimerProperty = new Property<string>();
        public string LockedTimer { get { return this.lockedTimerProperty.Value; } set { this.lockedTimerProperty.Value = value; } }

        #endregion

        #region LockedTimerMax Context Property

        private readonly Property<string> lockedTimerMaxProperty = new Property<string>();
        public string LockedTimerMax { get { return this.lockedTimerMaxProperty.Value; } set { this.lockedTimerMaxProperty.Value = value; } }

        #endregion

        #region UnlockVideoAvailable Context Property

        private readonly BoolProperty unlockVideoAvailableProperty = new BoolProperty();
        public bool UnlockVideoAvailable { get { return this.unlockVideoAvailableProperty.Value; } set { this.unlockVideoAvailableProperty.Value = value; } }

        #endregion

        #region SkipButtonVisible Context Property

        private readonly BoolProperty skipButtonVisibleProperty = new BoolProperty();
        public bool SkipButtonVisible { get { return this.skipButtonVisibleProperty.Value; } set { this.skipButtonVisibleProperty.Value = value; } }

        #endregion

        #region PercentUsedOnEnd Context Property

        /// <summary>
        /// Starts at 1 and is refreshed every Update from the structure resource that the slider
        /// names.
        /// </summary>
        private readonly DoubleProperty percentUsedOnEndProperty = new DoubleProperty(1);
        public double PercentUsedOnEnd { get { return this.percentUsedOnEndProperty.Value; } set { this.percentUsedOnEndProperty.Value = value; } }

        #endregion

        #region TierUpgradeAvailable Context Property

        /// <summary>
        /// Gates the whole lock and cost block in Update. Within this class it is only ever
        /// cleared: on zero cost, at MAX_TIER, or past MAX_LEVEL.
        /// </summary>
        private readonly BoolProperty tierUpgradeAvailableProperty = new BoolProperty(true);
        public bool TierUpgradeAvailable { get { return this.tierUpgradeAvailableProperty.Value; } set { this.tierUpgradeAvailableProperty.Value = value; } }

        #endregion

        #region LockedTimerPercent Context Property

        private readonly DoubleProperty lockedTimerPercentProperty = new DoubleProperty();
        public double LockedTimerPercent { get { return this.lockedTimerPercentProperty.Value; } set { this.lockedTimerPercentProperty.Value = value; } }

        #endregion

        #region Flashed Context Property

        private readonly BoolProperty flashedProperty = new BoolProperty();
        public bool Flashed { get { return this.flashedProperty.Value; } set { this.flashedProperty.Value = value; } }

        #endregion

        #region IapPrice Context Property

        private readonly DoubleProperty iapPriceProperty = new DoubleProperty();
        public double IapPrice { get { return this.iapPriceProperty.Value; } set { this.iapPriceProperty.Value = value; } }

        #endregion

        #region IapDisplayed Context Property

        private readonly BoolProperty iapDisplayedProperty = new BoolProperty();
        public bool IapDisplayed { get { return this.iapDisplayedProperty.Value; } set { this.iapDisplayedProperty.Value = value; } }

        #endregion

        #region IapPanelDisplayed Context Property

        private readonly BoolProperty iapPanelDisplayedProperty = new BoolProperty();
        public bool IapPanelDisplayed { get { return this.iapPanelDisplayedProperty.Value; } set { this.iapPanelDisplayedProperty.Value = value; } }

        #endregion

        #region IsEvent Context Property

        private readonly BoolProperty isEventProperty = new BoolProperty();
        public bool IsEvent { get { return this.isEventProperty.Value; } set { this.isEventProperty.Value = value; } }

        #endregion

        #region StructureId Context Property

        private readonly Property<string> structureIdProperty = new Property<string>();
        public string StructureId { get { return this.structureIdProperty.Value; } set { this.structureIdProperty.Value = value; } }

        #endregion

        /// <summary>
        /// Resource totals cached from save data during Update. On non-event structures, level
        /// costs are checked against Resource1 and tier costs against Resource2.
        /// </summary>
        public double Resource1 { get; set; }
        public double Resource2 { get; set; }
        /// <summary>
        /// Set whenever this context sees a level or tier change. Nothing in this class clears it.
        /// </summary>
        public bool Upgraded { get; internal set; }

        /// <summary>
        /// Assignment order matters here. EquippedComponent, game, structureModel and BuyMode must
        /// all be set before the two calls at the end, which read them.
        /// </summary>
        public RocketUpgradeableComponentContext(IdleRocketGame game, StructureHUDContext parentContext, Structure structureModel, IdleRocketSave.StructureComponent component, UnlockVideoReward videoReward, StructureResourceContext sliderContext)
        {
            EquippedComponent = component;
            this.videoReward = videoReward;
            ComponentDefinition = Definitions.GetComponentDefinition(this.EquippedComponent.ComponentId);
            Icon = ComponentDefinition.Icon;
            Level = this.EquippedComponent.Level;
            SliderContext = sliderContext;
            this.structureModel = structureModel;
            ComponentName = component.ComponentId;
            this.game = game;
            this.type = Definitions.GetComponentDefinition(component.ComponentId).ComponentType;
            // Initial price from the two-argument CalcUpgradePrice. GetCostOrDisableUpgrade below
            // replaces it with the buy-mode price unless the component is at max tier or past max
            // level.
            var upgradeData = game.CalcUpgradePrice(EquippedComponent);
            UpgradeCostType = upgradeData.Type;
            UpgradeCost = upgradeData.Amount;
            // Created here so GetUpgradeCost can update this object in place instead of replacing
            // the bound reference.
            UpgradeCostContext = new ResourceContext(Definitions.GetResourceDefinition(this.UpgradeCostType).Icon, this.UpgradeCostType, this.UpgradeCost, -1, null, false);
            // The premium panel can only show when cloud save is in use; see the check in Update.
            this.iapAvailable = MelnoviaMain.Instance.DataManager.UseCloudSave;
            if (UpgradeCost == 0) TierUpgradeAvailable = false;
            BuyMode = BuyModeContext.BuyMode.Single;
            Name = component.ComponentId;
            Tier = component.Tier;
            this.parentContext = parentContext;
            this.moneyConversion = MelnoviaMain.Instance.DataManager.GetTransactionDefinition("UpgradeMoneyConversionEffect");
            this.scienceConversion = MelnoviaMain.Instance.DataManager.GetTransactionDefinition("UpgradeScienceConversionEffect");
            this.eventCurrencyConversion = MelnoviaMain.Instance.DataManager.GetTransactionDefinition("UpgradeEventCurrencyConversionEffect");

            // Runs after the conversion transactions and parentContext are set.
            // UpdateEffectsAfterUpgrade then calls it again at its end.
            GetCostOrDisableUpgrade();
            UpdateEffectsAfterUpgrade();
        }


        /// <summary>
        /// Recomputes the cost only below MAX_TIER and at or under MAX_LEVEL. Otherwise it clears
        /// TierUpgradeAvailable, and Update then skips cost and lock handling.
        /// </summary>
        private void GetCostOrDisableUpgrade()
        {
            if (EquippedComponent.Tier < Definitions.MAX_TIER && EquippedComponent.Level <= Definitions.MAX_LEVEL)
            {
                GetUpgradeCost();
            }
            else
            {
                TierUpgradeAvailable = false;
            }
        }

        /// <summary>
        /// A video is offered only when an ad is ready and more than 10 seconds would be skipped.
        /// While locked this uses the remaining lock time. Otherwise it uses the next tier's
        /// UnlockDuration. For example, with Tier 2 and three tiers, index 3 does not exist, so the
        /// method returns false.
        /// </summary>
        public bool IsUnlockVideoAvailable()
        {
            bool adsAvailable = MelnoviaMain.Instance.PlatformManager.IsAdAvailableForPlacement(videoReward.Placement);

            if (IsLocked)
            {
                return lockedTimer > 10 && adsAvailable;
            }

            var componentDefinition = Definitions.GetComponentDefinition(this.EquippedComponent.ComponentId);
            // The last tier has no next tier to unlock.
            if (componentDefinition.Tiers.Count > Tier + 1)
            {
                return componentDefinition.Tiers[Tier + 1].UnlockDuration > 10 && adsAvailable;
            }

            return false;
        }

        /// <summary>
        /// Per-frame refresh. The early return at the missing-resource check also skips the
        /// IapPrice clamp, the Tier/Level sync and the slider flash at the end.
        /// </summary>
        public override void Update(float elapsed)
        {
            StructureId = parentContext.GetStructureId();
            IsEvent = parentContext.GetGameContext().SelectedStructureContext.IsEventSlot;
            // Catches changes to the saved component that did not also refresh the bound Level and
            // Tier, such as the zero-duration evolve branch of OnUpgrade or InstantEvolve.
            if (this.EquippedComponent.Level != Level || this.EquippedComponent.Tier != Tier)
            {
                Upgraded = true;
                UpdateEffectsAfterUpgrade();
            }

            if (TierUpgradeAvailable)
            {
                // Refreshes IsLocked and both timers from the slot's lock list before they are
                // read below.
                checkIfLocked();

                if (IsLocked)
                {
                    // Fraction of the lock still left. For example, 30 of 120 seconds gives 0.25.
                    LockedTimerPercent = lockedTimer/lockedTimerMax;
                    LockedTimer = LocaHelper.AsTimeString((float) lockedTimer, true, false);
                    LockedTimerMax = LocaHelper.AsTimeString((float) lockedTimerMax, true, false);
                    UnlockVideoAvailable = IsUnlockVideoAvailable();
                }
                else
                {
                    // Without an entry for the structure's first resource there is nothing to
                    // compare against, so the rest of the frame's work is skipped.
                    if (!game.SaveData.Resources.ContainsKey(structureModel.GetResource1()))
                        return;
                    this.Resource1 = this.game.SaveData.Resources[structureModel.GetResource1()];
                    this.Resource2 = this.game.SaveData.Resources[structureModel.GetResource2()];
                    // Uses CanUpgrade as it stood before the recomputation below.
                    UpgradeCostContext.Enough = CanUpgrade;

                    // A normal level upgrade applies below MaxLevel and above tier 0. At max
                    // level, or at tier 0, the next purchase is a tier upgrade.
                    if (Level < MaxLevel && Tier > 0)
                    {
                        IsTierUpgrade = false;
                        if (!structureModel.GetStructureDefinition().IsEventStructure)
                        {
                            CanUpgrade = UpgradeCost <= Resource1;
                            // Premium price is the shortfall divided by the maximum earning rate
                            // times the conversion amount, plus 1. For example, cost 1000, have
                            // 400, rate 10/s and amount 6 give 600 / 60 + 1 = 11. When the player
                            // can already afford it, the result falls below 1 and is clamped
                            // further down.
                            IapPrice = ((UpgradeCost - Resource1) / (game.MaxMoneyPerSecond * this.moneyConversion.Result.Amount) + 1);
                        }
                        else
                        {
                            CanUpgrade = UpgradeCost <= Resource1;
                            IapPrice = ((UpgradeCost - Resource1) / (game.MaxEventCurrencyPerSecond * this.eventCurrencyConversion.Result.Amount) + 1);
                        }
                    }
                    else
                    {
                        IsTierUpgrade = true;
                        if (!structureModel.GetStructureDefinition().IsEventStructure)
                        {
                            CanUpgrade = UpgradeCost <= Resource2;
                            IapPrice = (UpgradeCost - Resource2) / (game.MaxSciencePerSecond * this.scienceConversion.Result.Amount) + 1;
                        }
                        else
                        {
                            // Event structures pay tier upgrades from Resource1 and price them
                            // with the event currency rate, just like their level upgrades.
                            CanUpgrade = UpgradeCost <= Resource1;
                            IapPrice = (UpgradeCost - Resource1) / (game.MaxEventCurrencyPerSecond * this.eventCurrencyConversion.Result.Amount) + 1;
                        }
                    }

                    // The panel needs both cloud save and a price below 9999.
                    if (iapAvailable && IapPrice < 9999) IapPanelDisplayed = true;
                    else IapPanelDisplayed = false;

                    // A LevelsToUpgrade of 0 comes from the Info buy mode in GetUpgradeCost.
                    // It blocks a normal upgrade even when the player can afford it.
                    if (LevelsToUpgrade <= 0) CanUpgrade = false;

                    if (ShowInfoMode)
                    {
                        this.timeToHideInfoMode -= elapsed;
                        if (this.timeToHideInfoMode < 0) ShowInfoMode = false;
                    }

                    // Refreshed every unlocked frame because the crew, character-set and bonus
                    // multipliers it uses can change at any time.
                    UpdateSliderMax();
                }

                // A price can never be below 1 premium, including when the shortfall is negative.
                if (IapPrice < 1) IapPrice = 1;

                // Syncing after the comparison at the top means the next frame only reports new
                // changes to the saved component.
                Tier = this.EquippedComponent.Tier;
                Level = this.EquippedComponent.Level;
            }

            PercentUsedOnEnd = structureModel.StructureResources[this.SliderContext.Name].CappedPercent;
            // Uses the same 10-second threshold as IsUnlockVideoAvailable.
            SkipButtonVisible = IsLocked && lockedTimer > 10;

            // Pulses Flashed once when the slider reaches zero. justFlashed stops it from
            // repeating every frame until the percent rises above zero again.
            if (SliderContext.Percent == 0 && !justFlashed)
            {
                Flashed = true;
                Flashed = false;
                justFlashed = true;
            }

            if (SliderContext.Percent > 0)
                justFlashed = false;
        }

        /// <summary>
        /// Starts the rewarded video for this context's placement, or shows the no-video popup when
        /// no ad is ready.
        /// </summary>
        public void OnShowVideo()
        {
            if (MelnoviaMain.Instance.PlatformManager.IsAdAvailableForPlacement(videoReward.Placement))
            {
                MelnoviaMain.Instance.DataManager.StartRewardedVideo(videoReward);
            }
            else
            {
                parentContext.GetGameContext().ShowGenericPopup("NoVideoTitle", "NoVideoText");
            }
        }

        /// <summary>
        /// Proceeds when the upgrade is affordable or paid by premium (iap), and never while
        /// locked. A locked component opens the tier-upgrade display instead. An unaffordable one
        /// pulses the cant-upgrade and IAP flags.
        /// </summary>
        public void OnUpgrade(bool iap = false)
        {
            if ((CanUpgrade || (!CanUpgrade && iap)) && !IsLocked)
            {
                if (!IsTierUpgrade)
                {
                    #region UPGRADE LEVEL
                    // The target level is the current level plus LevelsToUpgrade. The returned
                    // component replaces EquippedComponent, so everything below reads the new
                    // record.
                    EquippedComponent = game.UpgradeRocketPart(EquippedComponent, UpgradeCost, EquippedComponent.Level + LevelsToUpgrade, structureModel.SlotIdx, structureModel.GetResource1(), structureModel.GetResource2(), iap);

                    structureModel.UpdateStats();
                    var componentDefinition = Definitions.GetComponentDefinition(this.EquippedComponent.ComponentId);
                    var compTierDef = componentDefinition.Tiers[this.EquippedComponent.Tier];
                    var attributes = compTierDef.LevelIncrease;

                    foreach (var attr in attributes)
                    {
                        var resourceIcon = Definitions.GetResourceDefinition(attr.Key).Icon;
                        ResourceList.Clear();
                        ResourceList.Add(new ResourceContext(resourceIcon, attr.Key, attr.Value, -1, null, false));
                    }

                    // Prices the next purchase at the new level. Affordability is checked against
                    // Resource1 as cached by the last Update.
                    GetCostOrDisableUpgrade();
                    CanUpgrade = UpgradeCost <= Resource1;

                    Name = EquippedComponent.ComponentId;
                    Tier = EquippedComponent.Tier;
                    Level = EquippedComponent.Level;
                    Upgraded = true;
                    this.parentContext.Map.OnUpgrade();
                    UpdateEffectsAfterUpgrade();
                    #endregion
                }
                else
                {
                    #region TIER UPGRADE
                    // Reads the next tier's unlock duration. This requires Tiers to have an entry
                    // at Tier + 1.
                    double unlockDuration = Definitions.GetComponentDefinition(this.EquippedComponent.ComponentId).Tiers[this.EquippedComponent.Tier + 1].UnlockDuration;

                    if (unlockDuration > 0)
                    {
                        // A positive unlock duration goes through game.UpgradeRocketPart with a
                        // target one level higher and without the iap flag.
                        EquippedComponent = game.UpgradeRocketPart(EquippedComponent, UpgradeCost, EquippedComponent.Level + 1, structureModel.SlotIdx, structureModel.GetResource1(), structureModel.GetResource2());
                        this.structureModel.UpdateStats();
                        var componentDefinition = Definitions.GetComponentDefinition(this.EquippedComponent.ComponentId);
                        var compTierDef = componentDefinition.Tiers[this.EquippedComponent.Tier];
                        var attributes = compTierDef.LevelIncrease;

                        foreach (var attr in attributes)
                        {
                            var resourceIcon = Definitions.GetResourceDefinition(attr.Key).Icon;
                            ResourceList.Add(new ResourceContext(resourceIcon, attr.Key, attr.Value, -1, null, false));
                        }

                        if (!TierUpgradeAvailable) GetUpgradeCost();
                        // Reads the save totals directly rather than the cached Resource1.
                        CanUpgrade = UpgradeCost <= game.SaveData.Resources[structureModel.GetResource1()];

                        Name = EquippedComponent.ComponentId;

                        Tier = EquippedComponent.Tier;
                        Level = EquippedComponent.Level;
                        Upgraded = true;
                        UpdateEffectsAfterUpgrade();
                    }
                    else
                    {
                        // Zero-duration evolve: the cost is taken straight from the save. It comes
                        // from the second resource, or from the first on event structures.
                        if (!structureModel.GetStructureDefinition().IsEventStructure)
                            game.SaveData.Resources[structureModel.GetResource2()] -= UpgradeCost;
                        else
                            game.SaveData.Resources[structureModel.GetResource1()] -= UpgradeCost;

                        // The tracking name pads the new tier to two digits. For example, going
                        // from tier 2 gives "Evolve_<ComponentId>_03".
                        Melnovia.Tracking.TrackEvent("Evolve_" + this.EquippedComponent.ComponentId + "_" + (this.EquippedComponent.Tier + 1).ToString("D2"));
                        // The saved record is changed in place and the bound Level and Tier are
                        // left alone, so the comparison in the next Update picks up the change.
                        EquippedComponent.Level = 1;
                        EquippedComponent.Tier++;
                        Upgraded = true;
                        UpdateEffectsAfterUpgrade();
                    }
                    #endregion
                }

                // Set after either kind of successful upgrade.
                this.structureModel.ForcePremiumUpdate = true;
                SoundManager.PlaySound("ButtonClick");
			}
            else if (IsLocked)
            {
                this.parentContext.DisplayTierUpgrade(this);
            }
            else
			{
                FlashCantUpgrade = true;
                FlashCantUpgrade = false;
                IapDisplayed = true;
                IapDisplayed = false;
            }
        }

        /// <summary>
        /// Paying with premium: when the balance is below IapPrice, the shop opens with the needed
        /// amount and nothing is bought.
        /// </summary>
        public void OnIapUpgrade()
        {
            double premiumAmount = MelnoviaMain.Instance.DataManager.GetItemAmount("Premium", 0, 0);

            if (premiumAmount < IapPrice)
            {
                Melnovia.Tracking.SetNewReferrer("Upgrade");
                parentContext.GetGameContext().ToggleIapShopContext("Premium", IapPrice);
                return;
            }

            Debug.Log("IAPUpgrade");

            if (!structureModel.GetStructureDefinition().IsEventStructure)
            {
                if (!IsTierUpgrade)
                {
                    // The transaction matches the conversion Update used for IapPrice. The (int)
                    // cast truncates, so 11.7 is passed as 11.
                    MelnoviaMain.Instance.DataManager.ExecuteTransaction("UpgradeMoneyConversionEffect", true, true, (int)this.IapPrice);
                }
                else
                {
                    MelnoviaMain.Instance.DataManager.ExecuteTransaction("UpgradeScienceConversionEffect", true, true, (int)this.IapPrice);
                }
            }
            else
			{
                MelnoviaMain.Instance.DataManager.ExecuteTransaction("UpgradeEventCurrencyConversionEffect", true, true, (int)this.IapPrice);
            }

            game.ApplyExistingPremiumEffects(false);
            // Update(0) refreshes resources and flags without advancing the info-mode countdown.
            // OnUpgrade(true) then proceeds even if CanUpgrade is false, but still not while
            // locked.
            Update(0);
            OnUpgrade(true);
        }

        /// <summary>
        /// Looks up this component by Name in the slot's lock list. A null result from
        /// FirstOrDefault means unlocked, and both timers become -1.
        /// </summary>
        private void checkIfLocked()
        {          
            var unlockingComponent = structureModel.Slot.TierUpgradeLockedComponents
                .Where((x) => x.ComponentId.Equals(Name)).FirstOrDefault();

            bool previouslyLocked = IsLocked;

            // A zero cost means there is no further tier to buy.
            if (UpgradeCost == 0)
                TierUpgradeAvailable = false;

            if (unlockingComponent != null)
            {
                IsLocked = true;
                lockedTimer = unlockingComponent.TimeLockInSeconds;
                lockedTimerMax = unlockingComponent.TotalTimeLockInSeconds;
            }
            else
            {
                IsLocked = false;
                lockedTimer = -1;
                lockedTimerMax = -1;
            }
            
            // Acts only on the locked-to-unlocked transition, so crew unlock and the map refresh
            // run once rather than every frame.
            if (!IsLocked && previouslyLocked)
            {
                parentContext.UpdateCrewUnlock();
                parentContext.Map.OnUpgrade();
            }
        }

        /// <summary>
        /// Computes the UpgradeEffect preview. At max level with a next tier, it previews that
        /// tier's Attributes, taking the second entry when there is more than one and the first
        /// otherwise. Otherwise it uses LevelIncrease only when that has exactly one entry; in any
        /// other case UpgradeEffect is left as it was.
        /// </summary>
        public void UpdateEffectsAfterUpgrade()
        {
            var componentDefinition = Definitions.GetComponentDefinition(this.EquippedComponent.ComponentId);
            var compTierDef = componentDefinition.Tiers[this.EquippedComponent.Tier];
            MaxLevel = Definitions.MAX_LEVEL;
            if (EquippedComponent.Level >= MaxLevel && componentDefinition.Tiers.Count > EquippedComponent.Tier + 1)
            {
                compTierDef = componentDefinition.Tiers[this.EquippedComponent.Tier+1];
                var nextTierAttributes = compTierDef.Attributes;
                var attr = nextTierAttributes.ElementAt(nextTierAttributes.Count > 1 ? 1 : 0);
                // The effect is the value times crew, character-set and achievements multipliers.
                // For example, 5 × 1.2 × 1 × 2 = 12.
                UpgradeEffect = attr.Value*this.CrewEffect*game.Characters.GetCharacterSetInfluenceForResource(componentDefinition.ResourceName) * this.AchievementsEffect;
                UpgradeEffectIcon = Definitions.GetResourceDefinition(attr.Key).Icon;
            }
            else
            {
                var attributes = compTierDef.LevelIncrease;
                if (attributes.Count == 1)
                {
                    var attr = attributes.ElementAt(0);
                    UpgradeEffect = attr.Value*this.CrewEffect*game.Characters.GetCharacterSetInfluenceForResource(componentDefinition.ResourceName) * this.AchievementsEffect;
                    UpgradeEffectIcon = Definitions.GetResourceDefinition(attr.Key).Icon;
                }
            }

            // Keeps the cost in step with the preview after every effect refresh.
            GetCostOrDisableUpgrade();
        }

        /// <summary>
        /// Toggles info mode and restarts the auto-hide countdown, even when the toggle turns the
        /// mode off.
        /// </summary>
        public void OnShowInfoMode()
        {
            if (!structureModel.GetStructureDefinition().IsEventStructure)
                CharacterSetEffect = this.game.Characters.GetCharacterSetInfluenceForResource(this.ComponentDefinition.ResourceName);
            ShowInfoMode = !ShowInfoMode;
            this.timeToHideInfoMode = INFO_MODE_HIDE_TIME;
        }

        /// <summary>
        /// Refreshes the crew multiplier, then recomputes the preview and cost that depend on it.
        /// </summary>
        public void UpdateCrewInfluenceInfo()
        {
            CrewEffect = structureModel.GetCrewInfluenceForResource(this.ComponentDefinition.ResourceName);
            UpdateEffectsAfterUpgrade();
        }

        /// <summary>
        /// Event slots use a neutral multiplier of 1. Other slots pick the bonus by structure model
        /// type. A type that matches none of the three leaves AchievementsEffect unchanged and
        /// skips the recompute.
        /// </summary>
        public void UpdateAchievementsInfluenceInfo()
        {
            if (structureModel.Slot.IsEvent)
            {
                AchievementsEffect = 1;
                return;
            }
            
            BonusEffect targetBonusEffect = BonusEffect.Other;

            if (structureModel is SpaceBaseModel) targetBonusEffect = BonusEffect.SpaceBaseAttribute;
            else if (structureModel is SpaceStationModel) targetBonusEffect = BonusEffect.SpaceStationAttribute;
            else if (structureModel is RocketModel) targetBonusEffect = BonusEffect.RocketAttribute;

            if (targetBonusEffect != BonusEffect.Other)
            {
                AchievementsEffect = game.BonusManager.GetMultiplier((int)targetBonusEffect);
                UpdateEffectsAfterUpgrade();
            }
        }

        /// <summary>
        /// The slider maximum is the upgraded attribute times crew influence, character-set
        /// influence and the bonus multiplier chosen by structure model type.
        /// </summary>
        public void UpdateSliderMax()
        {
            BonusEffect targetBonusEffect = BonusEffect.Other;

            if (structureModel is SpaceBaseModel) targetBonusEffect = BonusEffect.SpaceBaseAttribute;
            else if (structureModel is SpaceStationModel) targetBonusEffect = BonusEffect.SpaceStationAttribute;
            else if (structureModel is RocketModel) targetBonusEffect = BonusEffect.RocketAttribute;
            this.SliderContext.Max = structureModel.GetUpgradedAttribute(this.ComponentDefinition.ResourceName) * structureModel.GetCrewInfluenceForResource(this.ComponentDefinition.ResourceName) * game.Characters.GetCharacterSetInfluenceForResource(this.ComponentDefinition.ResourceName) * game.BonusManager.GetMultiplier((int) targetBonusEffect);
        }

        /// <summary>
        /// The structure performs the tier upgrade. This context then marks the change and
        /// refreshes the preview and cost.
        /// </summary>
        public void InstantEvolve()
        {
            this.structureModel.InstantTierUpgrade(EquippedComponent);
            Upgraded = true;
            UpdateEffectsAfterUpgrade();
        }

        /// <summary>
        /// Prices a purchase of as many levels as the buy mode's integer value. LevelsToUpgrade is
        /// that value capped by the levels left in the tier, and is at least 1 unless the buy mode
        /// value is 0. For example, mode 10, tier max 50 and level 45 give min(10, 5) = 5.
        /// </summary>
        public void GetUpgradeCost()
        {
            if(BuyMode == BuyModeContext.BuyMode.Max)
            {
                UpgradeCost = double.MaxValue;
                LevelsToUpgrade = 0;
            }

            var upgradeData = game.CalcUpgradePrice(this.EquippedComponent, ((int)this.BuyMode), structureModel);
            UpgradeCost = upgradeData.Amount;
            UpgradeCostType = upgradeData.Type;
            LevelsToUpgrade = Math.Min((int)this.BuyMode, Math.Max(1, ComponentDefinition.Tiers[EquippedComponent.Tier].MaxLevel - EquippedComponent.Level));

            // Updates the existing cost context in place, so bound views keep the same object. A
            // new one is created only if none exists.
            if(UpgradeCostContext == null)
                UpgradeCostContext = new ResourceContext(Definitions.GetResourceDefinition(this.UpgradeCostType).Icon, this.UpgradeCostType, this.UpgradeCost, -1, null, false);
            else
            {
                UpgradeCostContext.Amount = UpgradeCost;
                UpgradeCostContext.Icon = Definitions.GetResourceDefinition(this.UpgradeCostType).Icon;
                UpgradeCostContext.Name = UpgradeCostType;
            }
        }

        /// <summary>
        /// Its integer value is used as a level count by GetUpgradeCost.
        /// </summary>
        public BuyModeContext.BuyMode BuyMode;
        public override bool Initialized {get {return true;}}

        /// <summary>
        /// The saved record for this component. It is replaced by UpgradeRocketPart results and
        /// changed in place by the zero-duration evolve.
        /// </summary>
        public IdleRocketSave.StructureComponent EquippedComponent;
        /// <summary>
        /// Seconds of lock remaining, copied from the slot's lock entry by checkIfLocked, or -1
        /// when not locked.
        /// </summary>
        private double lockedTimer = 0;
        private double lockedTimerMax = 0;

        public ComponentDefinition ComponentDefinition;                      
        private Structure structureModel;
        private IdleRocketGame game;
        private UnlockVideoReward videoReward;
        private StructureHUDContext parentContext;
        private string type;
        /// <summary>
        /// Seconds left before info mode hides itself. It only counts down while ShowInfoMode is
        /// true.
        /// </summary>
        float timeToHideInfoMode = 0;
        /// <summary>
        /// Stays true from the zero-percent flash until the slider percent goes back above zero.
        /// </summary>
        bool justFlashed = false;
        /// <summary>
        /// Copied once from the cloud-save flag in the constructor.
        /// </summary>
        bool iapAvailable = false;
        List<ResourceListContext> contextsSinceLastFlight = new List<ResourceListContext>();
        /// <summary>
        /// Conversion transactions whose Result.Amount scales the premium price in Update. They are
        /// fetched once in the constructor.
        /// </summary>
        TransactionDefinition moneyConversion, scienceConversion, eventCurrencyConversion;
    }
}
