/*
 * Drives the speed-up popup for the selected structure. The player picks a duration step and a
 * factor, and each Update prices that choice in ContractResource. When the player cannot afford
 * it, Update works out a Premium price for the missing part and decides whether to show the IAP
 * panel. While a boost is running, Update shows the running factor and duration and the cancel
 * penalty instead. ApplyBoost buys the boost on the structure model, and OnIAPSpeedUp pays in
 * Premium first and then calls ApplyBoost.
 */
using System;
using System.Collections.Generic;
using Melnovia;
using Slash.Unity.DataBind.Core.Data;

namespace IdleRocket
{
	public class SpeedUpContext : UpdatedContext
	{
        IdleRocketGameContext gameContext;
        /// <summary>
        /// Read once from DataManager.UseCloudSave at construction; the IAP panel can only be shown
        /// when it is true.
        /// </summary>
        private bool iapAvailable = false;
	    private float unitDifference;

        public SpeedUpContext(IdleRocketGameContext gameContext)
        {
            this.gameContext = gameContext;
            SupernovaAnimation = new SupernovaContext(null);
            ContractResourceIcon = Definitions.GetResourceDefinition("ContractResource").Icon;
            iapAvailable = MelnoviaMain.Instance.DataManager.UseCloudSave;
        }

		/// <summary>
		/// Duration table indexed by (int)TimeStep. The entries are multiplied by 60 before they go
		/// to the cost and boost methods. AddTimeStep and ReduceTimeStep keep the index in 0..5.
		/// </summary>
		private short[] times = {15, 30, 60, 120, 240, 480};

		#region DoubleProperty stepTime

		private readonly DoubleProperty timeStepProperty = new DoubleProperty();

		public double TimeStep
		{
			get { return this.timeStepProperty.Value; }
			set { this.timeStepProperty.Value = value; }
		}

		#endregion

		#region DoubleProperty multiplier

		/// <summary>
		/// Starts at 1, and AddMultipler and ReduceMultiplier keep it in 1..4. The factor actually
		/// applied is 1 + Multiplier, i.e. 2x to 5x.
		/// </summary>
		private readonly DoubleProperty multiplierProperty = new DoubleProperty(1);

		public double Multiplier
		{
			get { return this.multiplierProperty.Value; }
			set { this.multiplierProperty.Value = value; }
		}

		#endregion

		#region DoubleProperty predictedCost

		private readonly DoubleProperty predictedCostProperty = new DoubleProperty();

		public double PredictedCost
		{
			get { return this.predictedCostProperty.Value; }
			set { this.predictedCostProperty.Value = value; }
		}

		#endregion

		#region StringProperty timeAsString

		private readonly Property<string> timeAsStringProperty = new Property<string>();

		public string TimeAsString
		{
			get { return this.timeAsStringProperty.Value; }
			set { this.timeAsStringProperty.Value = value; }
		}

		#endregion

		#region StringProperty multiplierAsString

		private readonly Property<string> multiplierAsStringProperty = new Property<string>();

		public string MultiplierAsString
		{
			get { return this.multiplierAsStringProperty.Value; }
			set { this.multiplierAsStringProperty.Value = value; }
		}

		#endregion

        #region DoubleProperty totalResource

        private readonly DoubleProperty totalResourceProperty = new DoubleProperty();

        public double TotalResource
        {
            get { return this.totalResourceProperty.Value; }
            set { this.totalResourceProperty.Value = value; }
        }

        #endregion

        #region BoolProperty activeBoost

        private readonly BoolProperty activeBoostProperty = new BoolProperty();

        public bool ActiveBoost
        {
            get { return this.activeBoostProperty.Value; }
            set { this.activeBoostProperty.Value = value; }
        }

        #endregion

        #region StringProperty contractResourceIcon

        private readonly Property<string> contractResourceIconProperty = new Property<string>();

        public string ContractResourceIcon
        {
            get { return this.contractResourceIconProperty.Value; }
            set { this.contractResourceIconProperty.Value = value; }
        }

        #endregion

        #region SupernovaContext supernovaAnimation

        private readonly Property<SupernovaContext> supernovaAnimationProperty = new Property<SupernovaContext>();

        public SupernovaContext SupernovaAnimation
        {
            get { return this.supernovaAnimationProperty.Value; }
            set { this.supernovaAnimationProperty.Value = value; }
        }

        #endregion

        #region DoubleProperty IapContractResourceDifference

        private readonly DoubleProperty iapContractResourceDifferenceProperty = new DoubleProperty();

        public double IapContractResourceDifference
        {
            get { return this.iapContractResourceDifferenceProperty.Value; }
            set { this.iapContractResourceDifferenceProperty.Value = value; }
        }

        #endregion

        #region DoubleProperty IapPrice

        private readonly DoubleProperty iapPriceProperty = new DoubleProperty();

        public double IapPrice
        {
            get { return this.iapPriceProperty.Value; }
            set { this.iapPriceProperty.Value = value; }
        }

        #endregion

        #region BoolProperty IapDisplayed

        private readonly BoolProperty iapDisplayedProperty = new BoolProperty();

        public bool IapDisplayed
        {
            get { return this.iapDisplayedProperty.Value; }
            set { this.iapDisplayedProperty.Value = value; }
        }

        #endregion

        #region BoolProperty IapPanelDisplayed

        private readonly BoolProperty iapPanelDisplayedProperty = new BoolProperty();

        public bool IapPanelDisplayed
        {
            get { return this.iapPanelDisplayedProperty.Value; }
            set { this.iapPanelDisplayedProperty.Value = value; }
        }

        #endregion

		public override void Update(float elapsed)
		{
			// A model speed multiplier above 1 means a boost is already running, and that switches
			// the popup to its running-boost display.
			this.ActiveBoost = this.gameContext.SelectedStructureContext.Model.CurrentSpeedMultiplier > 1;
            SupernovaAnimation.Update(elapsed);
			if(this.ActiveBoost == false)
			{
                this.TimeAsString = LocaHelper.AsTimeString(this.times[(int)this.TimeStep]);
				// Multiplier 1 gives "200%", matching the applied factor of 1 + Multiplier.
				this.MultiplierAsString = "" + (100 + (this.Multiplier * 100)) + "%";
				// The last argument is the event prestige multiplier for event slots and the
				// contract-resource prestige multiplier otherwise.
				this.PredictedCost = StructureModel.GetSpeedUpCost(1 + this.Multiplier, this.times[(int)this.TimeStep]*60, gameContext.SelectedStructureContext.Model.Slot, gameContext.SelectedStructureContext.Model.Slot.IsEvent?gameContext.Model.SaveData.EventPrestigeMultiplier:gameContext.Model.SaveData.PrestigeContractResourceMultiplier);
                this.TotalResource = this.gameContext.Model.SaveData.Resources["ContractResource"];
                if (this.TotalResource < this.PredictedCost)
                {
                    // Looks for the affordable amount by steps of 15*60 at factor 2: it stops at
                    // the first step the player cannot afford and takes that step's units minus 1
                    // as what they can cover. If no step within the bound is unaffordable, the IAP
                    // fields keep their previous values.
                    double totalUnitsPossible = 0;
                    bool failedCalculation = true;
                    int calculations = 0;
                    while(failedCalculation && calculations < this.times[(int)this.TimeStep]*60)
                    {
                        calculations++;
                        double estimatedPrice = StructureModel.GetSpeedUpCost(2, calculations*15*60, gameContext.SelectedStructureContext.Model.Slot, 1);
                        if (this.TotalResource < estimatedPrice)
                        {
                            failedCalculation = false;
                            totalUnitsPossible = StructureModel.GetSpeedUpUnits(2, calculations*15*60) -1;
                        }
                    }

                    if (!failedCalculation)
                    {                       
                        double askingPrice = StructureModel.GetSpeedUpUnits(1 + this.Multiplier, this.times[(int)this.TimeStep] * 60);
                        double overallUnits = askingPrice - totalUnitsPossible;

                        // Premium price of the missing units, floor(35 * units^0.75); 16 missing
                        // units give 35 * 8 = 280.
                        this.IapPrice = Math.Floor(35 * Math.Pow(overallUnits, 0.75));
                        double missingResource = StructureModel.GetSpeedUpPriceForUnits(askingPrice, gameContext.SelectedStructureContext.Model.Slot) - StructureModel.GetSpeedUpPriceForUnits(totalUnitsPossible, gameContext.SelectedStructureContext.Model.Slot);
                        // Stored on the game model as the ContractResource bought per Premium at
                        // this price.
                        gameContext.Model.SpeedUpConversionMultiplier = missingResource / this.IapPrice;
                        this.IapPanelDisplayed = false;
                        // The difference field is filled only for a positive price, and the panel
                        // also needs iapAvailable.
                        if (this.IapPrice > 0)
                        {
                            this.IapContractResourceDifference = Math.Round(StructureModel.GetSpeedUpPriceForUnits(askingPrice - totalUnitsPossible, gameContext.SelectedStructureContext.Model.Slot));
                            if (this.iapAvailable)
                            {
                                this.IapPanelDisplayed = true;
                            }
                        }
                    }
                }
                else
                {
                    this.IapPanelDisplayed = false;
                }
			}
			else
			{
				this.MultiplierAsString = "" + this.gameContext.RocketHUD.CurrentSpeedMultiplier*100 + "%";
				this.TimeAsString = this.gameContext.RocketHUD.SpeedUpDuration;
                // While a boost runs, PredictedCost shows the cancel penalty applied to the
                // running factor and speed-up time, rounded down.
                this.PredictedCost = Math.Floor(StructureModel.SpeedUpCancelPenalty * StructureModel.GetSpeedUpCostByUnitValue(this.gameContext.RocketHUD.CurrentSpeedMultiplier, (this.gameContext.SelectedStructureContext.Model as StructureModel).SpeedUpTime, (this.gameContext.SelectedStructureContext.Model as StructureModel).Slot.SpeedUpCostPerUnit));
			}
		}

		/// <summary>
		/// Closes popups, buys the boost at factor 1 + Multiplier for the selected step, and tracks
		/// the start. IAP-funded boosts also send an extra event.
		/// </summary>
		public void ApplyBoost(bool iapSpeedUp = false)
		{
			this.gameContext.CloseAllPopups(false);
			(this.gameContext.SelectedStructureContext.Model as StructureModel).BuySpeedUpMultiplier((float)(1 + this.Multiplier), this.times[(int)this.TimeStep]*60);
            Dictionary<string, object> eventProperties = new Dictionary<string, object>();
            eventProperties["factor"] = (Multiplier + 1).ToString() + 'x';
            eventProperties["duration"] = LocaHelper.AsTimeString(this.times[(int)this.TimeStep], false, true);
            if (iapSpeedUp)
            {
                Tracking.TrackEvent("IapSpeedUpStarted");
            }
			Tracking.TrackEvent("SpeedUpStarted", eventProperties);
		}

        /// <summary>
        /// Only asks for confirmation; the cancellation itself happens in OnRefundConfirmed when
        /// the player confirms.
        /// </summary>
        public void OnRefundBoost()
        {
            this.gameContext.ShowGenericConfirmPopup("SpeedUpRefundConfirmationTitle", "SpeedUpRefundConfirmationText", this.OnRefundConfirmed);
        }

        public void OnRefundConfirmed(bool confirmed)
        {
            if (!confirmed)
            {
                return;
            }

            this.gameContext.CloseAllPopups(false);
            ((StructureModel)gameContext.SelectedStructureContext.Model).CancelSpeedUp();
            Tracking.TrackEvent("SpeedUpStopped");
        }

        /// <summary>
        /// With a balance below IapPrice, the player is sent to the Premium shop. Otherwise the
        /// conversion transaction runs with (int)IapPrice as its amount, premium effects are
        /// reapplied, and only then is the boost bought.
        /// </summary>
        public void OnIAPSpeedUp()
        {
            if (MelnoviaMain.Instance.DataManager.GetItemAmount("Premium", 0, 0) < IapPrice)
            {
                Tracking.SetNewReferrer("SpeedUp");
                gameContext.ToggleIapShopContext("Premium", IapPrice);
            }
            else
            {
                MelnoviaMain.Instance.DataManager.ExecuteTransaction("StartSpeedUpConversionEffect", true, true, (int)IapPrice);
                gameContext.Model.ApplyExistingPremiumEffects(false);
                this.ApplyBoost(true);
            }
        }

        public void OnHelpClicked()
        {
            gameContext.SpeedUpHelpDisplayed = true;
        }

		public void AddTimeStep()
		{
			if(this.TimeStep < this.times.Length-1)
			{
				this.TimeStep++;
			}
		}

		public void ReduceTimeStep()
		{
			if (this.TimeStep > 0)
			{
				this.TimeStep--;
			}
		}

		public void AddMultipler()
		{
			if (this.Multiplier < 4)
			{
				this.Multiplier++;
			}
		}

		public void ReduceMultiplier()
		{
			if (this.Multiplier >1)
			{
				this.Multiplier--;
			}
		}

		public void ClosePopup()
		{
			this.gameContext.CloseAllPopups(false);
		}
	}
}
