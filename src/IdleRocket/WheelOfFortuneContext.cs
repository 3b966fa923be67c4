/*
 * Runs the wheel-of-fortune page, whose eight wheel slots come from the first random result of the
 * current wheel transaction. Spin executes that transaction asynchronously and turns the reward
 * into a slot index in Roll. Update refreshes the countdowns, free and video spin availability,
 * and the promo flag. The wheel id comes from game.SetCurrentWheel, both at construction and
 * whenever the WheelWillChange item is present during Update in the no-daily-reward setup. The
 * context registers itself as the VideoReward for WheelVideoSpin; VideoSpin starts that video and
 * OnAfterVideo does nothing.
 */
using System;
using Melnovia;
using Slash.Unity.DataBind.Core.Data;
using UnityEngine;

namespace IdleRocket
{
    public class WheelOfFortuneContext : ItemShopOneColumnPageContext, VideoReward
    {
        /// <summary>
        /// Chances on the wheel available at index 0.
        /// </summary>
        public TransactionDefinition Transaction;

        private IdleRocketGameContext parentContext;

        /// <summary>
        /// Id of the wheel transaction currently shown; Spin executes this id and SetItems replaces
        /// it.
        /// </summary>
        private string wheelTransactions;

        private readonly Property<ItemShopItemContext> item01Property = new Property<ItemShopItemContext>();

        private readonly Property<ItemShopItemContext> item02Property = new Property<ItemShopItemContext>();

        private readonly Property<ItemShopItemContext> item03Property = new Property<ItemShopItemContext>();

        private readonly Property<ItemShopItemContext> item04Property = new Property<ItemShopItemContext>();

        private readonly Property<ItemShopItemContext> item05Property = new Property<ItemShopItemContext>();

        private readonly Property<ItemShopItemContext> item06Property = new Property<ItemShopItemContext>();

        private readonly Property<ItemShopItemContext> item07Property = new Property<ItemShopItemContext>();

        private readonly Property<ItemShopItemContext> item08Property = new Property<ItemShopItemContext>();
        
        private readonly BoolProperty videoAvailableProperty = new BoolProperty();

        private readonly BoolProperty freeSpinAvailableProperty = new BoolProperty();

        private readonly Property<string> newSpinInProperty = new Property<string>();

        private readonly Property<string> newVideoInProperty = new Property<string>();

        private readonly BoolProperty showWheelPromoProperty = new BoolProperty();

        private readonly Property<ItemShopItemFeedbackContext> feedbackProperty = new Property<ItemShopItemFeedbackContext>();

        /// <summary>
        /// Index into the chances of the first random result, not an Item number; it is -1 while a
        /// spin is pending or when the reward matched no chance.
        /// </summary>
        private readonly Property<int> rollProperty = new Property<int>();

        public WheelOfFortuneContext(IdleRocketGameContext parentContext)
            : base(string.Empty, parentContext.Model, parentContext.ItemShop)
        {
            this.parentContext = parentContext;
            // SetItems reads parentContext.Model, so parentContext has to be assigned before this
            // call.
            wheelTransactions = game.SetCurrentWheel();
            this.SetItems(wheelTransactions);
            // Read once here so isVideoAvailable already sees the free spin before the first
            // Update.
            this.FreeSpinAvailable = MelnoviaMain.Instance.DataManager.GetItemAmount("WheelFreeSpin") > 0;

            MelnoviaMain.Instance.DataManager.RegisterVideoReward(this);
        }

        public ItemShopItemContext Item01
        {
            get
            {
                return this.item01Property.Value;
            }
            set
            {
                this.item01Property.Value = value;
            }
        }

        public ItemShopItemContext Item02
        {
            get
            {
                return this.item02Property.Value;
            }
            set
            {
                this.item02Property.Value = value;
            }
        }

        public ItemShopItemContext Item03
        {
            get
            {
                return this.item03Property.Value;
            }
            set
            {
                this.item03Property.Value = value;
            }
        }

        public ItemShopItemContext Item04
        {
            get
            {
                return this.item04Property.Value;
            }
            set
            {
                this.item04Property.Value = value;
            }
        }

        public ItemShopItemContext Item05
        {
            get
            {
                return this.item05Property.Value;
            }
            set
            {
                this.item05Property.Value = value;
            }
        }

        public ItemShopItemContext Item06
        {
            get
            {
                return this.item06Property.Value;
            }
            set
            {
                this.item06Property.Value = value;
            }
        }

        public ItemShopItemContext Item07
        {
            get
            {
                return this.item07Property.Value;
            }
            set
            {
                this.item07Property.Value = value;
            }
        }

        public ItemShopItemContext Item08
        {
            get
            {
                return this.item08Property.Value;
            }
            set
            {
                this.item08Property.Value = value;
            }
        }

        public bool VideoAvailable
        {
            get
            {
                return this.videoAvailableProperty.Value;
            }
            set
            {
                this.videoAvailableProperty.Value = value;
            }
        }

        public bool FreeSpinAvailable
        {
            get
            {
                return this.freeSpinAvailableProperty.Value;
            }
            set
            {
                freeSpinAvailableProperty.Value = value;
            }
        }

        public string NewSpinIn
        {
            get
            {
                return this.newSpinInProperty.Value;
            }
            set
            {
                this.newSpinInProperty.Value = value;
            }
        }

        public string NewVideoIn
        {
            get
            {
                return this.newVideoInProperty.Value;
            }
            set
            {
                this.newVideoInProperty.Value = value;
            }
        }

        public bool ShowWheelPromo
        {
            get
            {
                return showWheelPromoProperty.Value;
            }
            set
            {
                this.showWheelPromoProperty.Value = value;
            }
        }

        public ItemShopItemFeedbackContext Feedback
        {
            get
            {
                return this.feedbackProperty.Value;
            }
            set
            {
                this.feedbackProperty.Value = value;
            }
        }

        public int Roll
        {
            get
            {
                return this.rollProperty.Value;
            }
            set
            {
                this.rollProperty.Value = value;
            }
        }

        #region VideoReward implementation

        public string RewardId
        {
            get
            {
                return "WheelVideoSpin";
            }
        }

        public string Placement
        {
            get
            {
                return "WheelOfFortune";
            }
        }

        /// <summary>
        /// The video <see cref="TransactionDefinition"/> to use for VideoReward.
        /// </summary>
        public string TransactionId
        {
            get
            {
                return "WheelVideoSpin";
            }
        }

        /// <summary>
        /// A video spin is offered only when no free spin is available, so a free spin hides the
        /// video option.
        /// </summary>
        private bool isVideoAvailable
        {
            get
            {
                return MelnoviaMain.Instance.DataManager.GetItemAmount("WheelVideoSpin") > 0 && !FreeSpinAvailable;
            }
        }

        #endregion VideoReward implementation

        /// <summary>
        /// Rebuilds the eight items from the chances of RandomResults[0], which needs at least
        /// eight entries. Item01 takes chance 0 and Item02 to Item08 take chances 7 down to 1, so a
        /// Roll of 7 lands on Item02 and a Roll of 1 on Item08. When the definition is not found,
        /// Transaction becomes null and the items keep their previous values.
        /// </summary>
        public void SetItems(string newWheel)
        {
            this.wheelTransactions = newWheel;
            this.Transaction = MelnoviaMain.Instance.DataManager.GetTransactionDefinition(newWheel);
            if (this.Transaction != null)
            {
                this.Item01 = new ItemShopItemContext(
                    Transaction.RandomResults[0].Chances[0].Type,
                    ItemShopItemContext.ItemType.SpecialOffer,
                    this.parentContext.Model,
                    false,
                    this,
                    Transaction.RandomResults[0].Chances[0].Amount);
                this.Item02 = new ItemShopItemContext(
                    Transaction.RandomResults[0].Chances[7].Type,
                    ItemShopItemContext.ItemType.SpecialOffer,
                    this.parentContext.Model,
                    false,
                    this,
                    Transaction.RandomResults[0].Chances[7].Amount);
                this.Item03 = new ItemShopItemContext(
                    Transaction.RandomResults[0].Chances[6].Type,
                    ItemShopItemContext.ItemType.SpecialOffer,
                    this.parentContext.Model,
                    false,
                    this,
                    Transaction.RandomResults[0].Chances[6].Amount);
                this.Item04 = new ItemShopItemContext(
                    Transaction.RandomResults[0].Chances[5].Type,
                    ItemShopItemContext.ItemType.SpecialOffer,
                    this.parentContext.Model,
                    false,
                    this,
                    Transaction.RandomResults[0].Chances[5].Amount);
                this.Item05 = new ItemShopItemContext(
                    Transaction.RandomResults[0].Chances[4].Type,
                    ItemShopItemContext.ItemType.SpecialOffer,
                    this.parentContext.Model,
                    false,
                    this,
                    Transaction.RandomResults[0].Chances[4].Amount);
                this.Item06 = new ItemShopItemContext(
                    Transaction.RandomResults[0].Chances[3].Type,
                    ItemShopItemContext.ItemType.SpecialOffer,
                    this.parentContext.Model,
                    false,
                    this,
                    Transaction.RandomResults[0].Chances[3].Amount);
                this.Item07 = new ItemShopItemContext(
                    Transaction.RandomResults[0].Chances[2].Type,
                    ItemShopItemContext.ItemType.SpecialOffer,
                    this.parentContext.Model,
                    false,
                    this,
                    Transaction.RandomResults[0].Chances[2].Amount);
                this.Item08 = new ItemShopItemContext(
                    Transaction.RandomResults[0].Chances[1].Type,
                    ItemShopItemContext.ItemType.SpecialOffer,
                    this.parentContext.Model,
                    false,
                    this,
                    Transaction.RandomResults[0].Chances[1].Amount);
            }
        }

        public void Spin()
        {
            // Returns without touching the loading state when ValidateInternet fails.
            if (!parentContext.ValidateInternet())
            {
                return;
            }

            // IsLoading makes Update return early until the callback clears it, so SetItems cannot
            // swap Transaction while the result is being matched against it.
            parentContext.IsLoading = true;
            // Reset so a view can tell a fresh result from the previous one; it stays -1 if no
            // chance matches.
            this.Roll = -1;

            MelnoviaMain.Instance.DataManager.ExecuteTransactionAsync(wheelTransactions, true, true, delegate (TransactionDefinition.TransactionResult[] randomRewards)
            {
				parentContext.IsLoading = false;

                // A null or empty result counts as a failed roll and only opens the fail popup;
                // premium and inventory are not refreshed.
                if (randomRewards == null || randomRewards.Length == 0)
                {
                    Debug.LogWarning("Wheel of Fortune roll failed!");
                    
                    parentContext.OpenRollFailPopup();
                }
                else
                {
                    // Only the first reward is matched, by type and amount; if several chances
                    // share type and amount, the lowest index wins.
                    for (int i = 0; i < this.Transaction.RandomResults[0].Chances.Count; i++)
                    {
                        if (Transaction.RandomResults[0].Chances[i].Type.Equals(randomRewards[0].Type) &&
                            Transaction.RandomResults[0].Chances[i].Amount == randomRewards[0].Amount)
                        {
                            Roll = i;
                            break;
                        }
                    }

                    // Premium and the shop inventory are refreshed after a successful roll so they
                    // reflect the executed transaction.
                    parentContext.UpdatePremium();
                    parentContext.ItemShop.RebuildInventory();
                }
            });
        }

        /// <summary>
        /// Hands this context to the data manager as the reward, so the video rewards the
        /// WheelVideoSpin transaction.
        /// </summary>
        public void VideoSpin()
        {
            MelnoviaMain.Instance.DataManager.StartRewardedVideo(this);
        }

        #region Context implementation

        public override void Update(float elapsed)
        {
			// Skipped while a spin or other loading is in progress, so the countdowns, flags and
			// wheel stay as they were.
			if (parentContext.IsLoading)
			{
				return;
			}
            
			// Countdown texts until the next wheel change and the next video spin, formatted from
			// the data manager's time to next change.
			NewSpinIn = LocaHelper.AsTimeString((float) MelnoviaMain.Instance.DataManager.GetTimeToNextChange("WheelWillChange"), true, false);
			NewVideoIn = LocaHelper.AsTimeString((float) MelnoviaMain.Instance.DataManager.GetTimeToNextChange("WheelVideoSpin"), true, false);

			FreeSpinAvailable = MelnoviaMain.Instance.DataManager.GetItemAmount("WheelFreeSpin") > 0;
			
			bool videoAvailable = this.isVideoAvailable;
			// Tracked once per change from unavailable to available.
			if (!VideoAvailable && videoAvailable)
			{
				Tracking.TrackEvent("WheelVideoVisible");
			}
			VideoAvailable = videoAvailable;

			// True when the remote type equals
			// NoDailyReward. The promo and the wheel switch work only in that case.
			bool noDailyReward = Melnovia.Constants.Instance.GetRemoteString(Melnovia.Constants.Type.DailyRewardClaimType.ToString(), false, true).Equals(DailyRewardDayContext.DailyRewardType.NoDailyReward.ToString());
			if (!noDailyReward)
			{
				ShowWheelPromo = false;
			}
			else
			{
				// The promo shows only after premium is unlocked and while a free or video spin is
				// available; its appearance is tracked on the change to visible.
				bool showWheelPromo = parentContext.TutorialContext.PremiumUnlocked && (FreeSpinAvailable || VideoAvailable);
				if (!ShowWheelPromo && showWheelPromo)
				{
					Tracking.TrackEvent("WheelVisible");
				}
				ShowWheelPromo = showWheelPromo;

				// The wheel is swapped only in the no-daily-reward setup, with a new id from
				// game.SetCurrentWheel passed through SetItems.
				if (MelnoviaMain.Instance.DataManager.GetItemAmount("WheelWillChange") > 0)
				{
					SetItems(game.SetCurrentWheel());
				}
			}
        }

		#endregion Context implementation

		#region VideoReward implementation

        /// <summary>
        /// Left empty: the video result changes nothing here directly, and Update picks up changed
        /// item amounts on later frames.
        /// </summary>
        public void OnAfterVideo(bool success)
        {
        }

		#endregion VideoReward implementation

		/// <summary>
		/// Opening and closing both go through the parent's toggle.
		/// </summary>
		public void OpenWheelPopup()
		{
			this.parentContext.ToggleWheelOfFortune();
		}
    }
}
