/*
 * Offers a timed boost in exchange for watching a rewarded video, and registers itself with the
 * data manager as the VideoReward. The constructor reads the boost percentage and the boost
 * lengths of the normal and event transactions. Each frame, Update picks one of the two
 * transactions depending on whether the selected structure is an event slot, then recomputes
 * availability. The icon click opens the popup, OnShowVideo refreshes state and either starts the
 * video or shows a no-video notice, and OnAfterVideo shows reward feedback and closes the popup on
 * success.
 */
using Melnovia;
using Slash.Unity.DataBind.Core.Data;
using UnityEngine;

namespace IdleRocket
{
    public class VideoBoostContext : UpdatedContext, VideoReward
    {
		#region VideoReward implementation

        public string RewardId
        {
            get
            {
                return "VideoBoost";
            }
        }

        public string Placement
        {
            get
            {
                return "Level_Start";
            }
        }

        /// <summary>
        /// Switches in Update between VideoBoost and EventVideoBoost, so the transaction a video
        /// rewards depends on the last Update before it started.
        /// </summary>
        public string TransactionId
        {
            get
            {
                return videoTransaction;
            }
        }

        #endregion VideoReward implementation

        public bool IsEventBoost
        {
            get
            {
                return this.isEventBoostProperty.Value;
            }
            set
            {
                this.isEventBoostProperty.Value = value;
            }
        }

        public bool VideoBoostAvailable
        {
            get
            {
                return this.videoBoostAvailableProperty.Value;
            }
            set
            {
                this.videoBoostAvailableProperty.Value = value;
            }
        }

        public bool ShowVideoBoostPopup
        {
            get
            {
                return this.showVideoBoostPopupProperty.Value;
            }
            set
            {
                this.showVideoBoostPopupProperty.Value = value;
            }
        }

        public int BoostEffect
        {
            get
            {
                return this.boostEffectProperty.Value;
            }
            set
            {
                this.boostEffectProperty.Value = value;
            }
        }

        public int BoostMinutes
        {
            get
            {
                return this.boostMinutesProperty.Value;
            }
            set
            {
                this.boostMinutesProperty.Value = value;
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

		private IdleRocketGame game;

        private IdleRocketGameContext parentContext;

        /// <summary>
        /// Boost lengths in whole minutes, cached from the transaction definitions so Update can
        /// swap them without reading the definitions again.
        /// </summary>
        private int defaultMinutes;

        private int eventMinutes;

        private readonly BoolProperty isEventBoostProperty = new BoolProperty(false);

        private readonly BoolProperty videoBoostAvailableProperty = new BoolProperty();

        private readonly BoolProperty showVideoBoostPopupProperty = new BoolProperty();

        private readonly IntProperty boostEffectProperty = new IntProperty();

        private readonly IntProperty boostMinutesProperty = new IntProperty();

        private readonly Property<ItemShopItemFeedbackContext> feedbackProperty = new Property<ItemShopItemFeedbackContext>();

        private string videoTransaction = "VideoBoost";

        public VideoBoostContext(IdleRocketGame game, IdleRocketGameContext parentContext)
        {
			this.game = game;
            this.parentContext = parentContext;

            // The remote value is a percentage stored as a long and cast to int for the
            // BoostEffect property.
            var boostFactorPercent = Melnovia.Constants.Instance.GetRemoteLong("BoostFactor", false, true);
            BoostEffect = (int) boostFactorPercent;

            var transaction = MelnoviaMain.Instance.DataManager.GetTransactionDefinition("VideoBoost");
            // The first result's amount is read as seconds and divided with integer division, so
            // 1800 gives 30 minutes and 90 gives 1, dropping leftover seconds; each of the two
            // transactions needs at least one result.
            var boostSeconds = transaction.Results[0].Amount;
            BoostMinutes = defaultMinutes = boostSeconds / 60;

            var eventTransaction = MelnoviaMain.Instance.DataManager.GetTransactionDefinition("EventVideoBoost");
            var eventSeconds = eventTransaction.Results[0].Amount;
            this.eventMinutes = eventSeconds / 60;

            MelnoviaMain.Instance.DataManager.RegisterVideoReward(this);
        }

        #region Context implementation

        public override void Update(float elapsed)
        {
			// The event-slot flag decides both the transaction id and the minutes shown.
			IsEventBoost = parentContext.SelectedStructureContext.IsEventSlot;
			if (IsEventBoost)
			{
				videoTransaction = "EventVideoBoost";
				BoostMinutes = this.eventMinutes;
			}
			else
			{
				videoTransaction = "VideoBoost";
				BoostMinutes = this.defaultMinutes;
			}
            
			// All three must hold: the chosen transaction's item amount above zero, an ad ready
			// for the Level_Start placement, and offers unlocked by the tutorial.
			bool videoBoostAvailable = MelnoviaMain.Instance.DataManager.GetItemAmount(videoTransaction) > 0 && MelnoviaMain.Instance.PlatformManager.IsAdAvailableForPlacement(Placement) && this.parentContext.TutorialContext.OffersUnlocked;
			// Tracked only on the change from unavailable to available, not on every frame it
			// stays available.
			if (!VideoBoostAvailable && videoBoostAvailable)
			{
				Tracking.TrackEvent("VideoBoostVisible");
			}
			VideoBoostAvailable = videoBoostAvailable;
        }
		#endregion Context implementation

        public void OnVideoBoostIconClicked()
        {
            this.ShowVideoBoostPopup = true;
            Tracking.TrackEvent("VideoBoostOpened");
            this.parentContext.OpenPopup();
        }

        public void OnShowVideo()
        {
            // Refreshes availability and the transaction id first, so the decision below and the
            // TransactionId used by the video reflect the current state rather than the last
            // frame.
            Update(0f);

			if (VideoBoostAvailable)
			{
				MelnoviaMain.Instance.DataManager.StartRewardedVideo(this);
			}
			else
			{
				parentContext.ShowGenericPopup("NoVideoTitle", "NoVideoText");
			}
        }

		/// <summary>
		/// Does nothing on failure, leaving the popup open. On success the non-event case assigns
		/// money and then science feedback before Feedback is cleared, so anything bound to it must
		/// react to each assignment as it happens.
		/// </summary>
		public void OnAfterVideo(bool success)
		{
            Debug.Log("VideoBoost " + success);
            if (success)
            {
				this.ShowVideoBoostPopup = false;

                if (IsEventBoost)
                {
                    Feedback = new ItemShopItemFeedbackContext(false, Definitions.GetResourceDefinition("EventCurrencyBoost01").Icon, string.Empty, ItemFeedbackTarget.Money, false, 0);
                }
                else
                {
                    Feedback = new ItemShopItemFeedbackContext(false, Definitions.GetResourceDefinition("MoneyBoost01").Icon, string.Empty, ItemFeedbackTarget.Money, false, 0);             
                    Feedback = new ItemShopItemFeedbackContext(false, Definitions.GetResourceDefinition("ScienceBoost01").Icon, string.Empty, ItemFeedbackTarget.Science, false, 0);
                }
                
                this.Feedback = null;
                this.parentContext.ClosePopup();
            }
		}
    }
}
