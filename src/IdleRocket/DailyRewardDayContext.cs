/*
 * Represents one day of the daily reward cycle. It turns the day's transaction results into item
 * contexts and reads the remote claim type once to pick instant, video or switch claiming. It also
 * registers itself with the DataManager as a video reward. The parent DailyRewardContext sets
 * Claimable and IsAlreadyClaimed and calls IsThisNextInLine and Update. The claim methods either
 * execute the day's transaction directly or start a rewarded video, whose result OnAfterVideo
 * handles.
 */
using Melnovia;
using Slash.Unity.DataBind.Core.Data;
using System;
namespace IdleRocket
{
    public class DailyRewardDayContext : UpdatedContext, VideoReward
    {
        /// <summary>
        /// Compared by name against the remote claim type string.
        /// </summary>
        public enum DailyRewardType
        {
            NoDailyReward,
            InstantClaim,
            VideoClaim,
            SwitchClaim
        }

        private DailyRewardContext parentContext;

        private readonly BoolProperty claimableProperty = new BoolProperty();

        private readonly BoolProperty isAlreadyClaimedProperty = new BoolProperty();

        private readonly Property<Collection<DailyRewardItemContext>> itemsProperty = new Property<Collection<DailyRewardItemContext>>();

        private readonly Property<string> claimButtonTextProperty = new Property<string>();

        private readonly BoolProperty instantClaimProperty = new BoolProperty();

        private readonly BoolProperty videoClaimProperty = new BoolProperty();

        private readonly BoolProperty switchClaimProperty = new BoolProperty();

        private readonly Property<string> claimTypeProperty = new Property<string>();

        private readonly IntProperty indexProperty = new IntProperty();

        private readonly Property<string> dayTitleProperty = new Property<string>();

        private readonly Property<string> timeUntilDaySwitchProperty = new Property<string>();

        private readonly BoolProperty isNextInLineProperty = new BoolProperty();

        /// <summary>
        /// For example "DailyReward3"; it also serves as RewardId and as the prefix of the "Double"
        /// transaction.
        /// </summary>
        public string TransactionId { get; private set; }

        /// <summary>
        /// Items are created before the parent assigns IsAlreadyClaimed, so they start not
        /// collected until the first Update.
        /// </summary>
        public DailyRewardDayContext(DailyRewardContext pC, int ind, string transactionId)
        {
            this.Items = new Collection<DailyRewardItemContext>();
            this.parentContext = pC;
            this.Index = ind;
            this.TransactionId = transactionId;
            this.DayTitle = "Day" + ind;

            TransactionDefinition transaction = MelnoviaMain.Instance.DataManager.GetTransactionDefinition(transactionId);

            // Each result of the day's transaction becomes one item with its type and amount.
            foreach (var item in transaction.Results)
            {
                this.Items.Add(new DailyRewardItemContext(this, item.Type, item.Amount));
            }

            this.ClaimType = Constants.Instance.GetRemoteString(Constants.Type.DailyRewardClaimType.ToString());
            this.SetClaimType();
            MelnoviaMain.Instance.DataManager.RegisterVideoReward(this);
        }

        public bool Claimable
        {
            get
            {
                return this.claimableProperty.Value;
            }

            set
            {
                this.claimableProperty.Value = value;
            }
        }

        public bool IsAlreadyClaimed
        {
            get
            {
                return this.isAlreadyClaimedProperty.Value;
            }

            set
            {
                this.isAlreadyClaimedProperty.Value = value;
            }
        }

        public Collection<DailyRewardItemContext> Items
        {
            get
            {
                return this.itemsProperty.Value;
            }

            set
            {
                this.itemsProperty.Value = value;
            }
        }

        public string ClaimButtonText
        {
            get
            {
                return this.claimButtonTextProperty.Value;
            }

            set
            {
                this.claimButtonTextProperty.Value = value;
            }
        }

        public bool InstantClaim
        {
            get
            {
                return this.instantClaimProperty.Value;
            }

            set
            {
                this.instantClaimProperty.Value = value;
            }
        }

        public bool VideoClaim
        {
            get
            {
                return this.videoClaimProperty.Value;
            }

            set
            {
                this.videoClaimProperty.Value = value;
            }
        }

        public bool SwitchClaim
        {
            get
            {
                return this.switchClaimProperty.Value;
            }

            set
            {
                this.switchClaimProperty.Value = value;
            }
        }

        public string ClaimType
        {
            get
            {
                return this.claimTypeProperty.Value;
            }

            set
            {
                this.claimTypeProperty.Value = value;
            }
        }

        public int Index
        {
            get
            {
                return this.indexProperty.Value;
            }

            set
            {
                this.indexProperty.Value = value;
            }
        }

        public string DayTitle
        {
            get
            {
                return this.dayTitleProperty.Value;
            }

            set
            {
                this.dayTitleProperty.Value = value;
            }
        }

        public string TimeUntilDaySwitch
        {
            get
            {
                return this.timeUntilDaySwitchProperty.Value;
            }

            set
            {
                this.timeUntilDaySwitchProperty.Value = value;
            }
        }

        public bool IsNextInLine
        {
            get
            {
                return this.isNextInLineProperty.Value;
            }

            set
            {
                this.isNextInLineProperty.Value = value;
            }
        }

        /// <summary>
        /// Returns the day's transaction id, while Placement is "DailyReward" for all seven days.
        /// </summary>
        public string RewardId
        {
            get
            {
                return this.TransactionId;
            }
        }

        public string Placement
        {
            get
            {
                return "DailyReward";
            }
        }

        /// <summary>
        /// If the selected day 3 is claimed, only day 4 becomes next in line; every other day is
        /// set false.
        /// </summary>
        public void IsThisNextInLine()
        {
            if (this.parentContext.SelectedDay.Index == this.Index - 1 && this.parentContext.SelectedDay.IsAlreadyClaimed == true)
            {
                this.IsNextInLine = true;
            }
            else
            {
                this.IsNextInLine = false;
            }
        }

        public override void Update(float elapsed)
        {
            foreach (var item in this.Items)
            {
                item.Update(elapsed);
            }

            // The parent sets its TimeUntilDaySwitch before updating days, so this copy is current
            // for the frame.
            this.TimeUntilDaySwitch = this.parentContext.TimeUntilDaySwitch;
        }

        /// <summary>
        /// Any value other than InstantClaim or VideoClaim, including "NoDailyReward" or an unknown
        /// string, selects SwitchClaim. Only one flag is set true and none is ever cleared.
        /// </summary>
        private void SetClaimType()
        {
            if (this.ClaimType == DailyRewardType.InstantClaim.ToString())
            {
                this.InstantClaim = true;
            }
            else if (this.ClaimType == DailyRewardType.VideoClaim.ToString())
            {
                this.VideoClaim = true;
            }
            else
            {
                this.SwitchClaim = true;
            }
        }

        public void ClosePopUp()
        {
            this.parentContext.OpenPopUp = false;
        }

        /// <summary>
        /// Makes this day the parent's SelectedDay for the claim popup, until the parent's next
        /// Update reassigns it from the counter.
        /// </summary>
        public void OnClaim()
        {
            this.parentContext.OpenPopUp = true;
            this.parentContext.SelectedDay = this;
            Tracking.TrackEvent("DailyRewardClaimPopupOpened");
        }

        /// <summary>
        /// Executes the day's base transaction for every claim type; only the tracking event
        /// depends on SwitchClaim.
        /// </summary>
        public void ClaimNow()
        {
            this.ClosePopUp();
            MelnoviaMain.Instance.DataManager.ExecuteTransaction(this.TransactionId);

            if (this.SwitchClaim == true)
            {
                Tracking.TrackEvent("DailyRewardSwitchClaimSingle");
                return;
            }

            Tracking.TrackEvent("DailyRewardInstantClaim");
        }

        public void VideoClaimNow()
        {
            this.ClosePopUp();
            MelnoviaMain.Instance.DataManager.StartRewardedVideo(this);
        }

        /// <summary>
        /// On success with SwitchClaim, executes a second transaction with the "Double" suffix,
        /// such as "DailyReward3Double". For other claim types it only tracks, and a failed video
        /// does nothing.
        /// </summary>
        public void OnAfterVideo(bool success)
        {
            if (success == true)
            {
                if (this.SwitchClaim == true)
                {
                    string name = this.TransactionId + "Double";
                    MelnoviaMain.Instance.DataManager.ExecuteTransaction(name);
                    Tracking.TrackEvent("DailyRewardSwitchClaimDouble");
                    return;
                }
                else
                {
                    Tracking.TrackEvent("DailyRewardVideoClaim");
                }
            }
        }
    }
}
