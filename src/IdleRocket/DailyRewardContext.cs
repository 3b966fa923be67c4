/*
 * Runs a seven-day daily reward cycle for data-bound UI. On every Update it reads a reset counter
 * and each day's item count from the DataManager. From these it picks the selected day and marks
 * each day claimable or claimed. When the counter passes day 7, or an earlier day still holds a
 * positive count, it executes the "DailyRewardReset" transaction and starts over. A PlayerPrefs
 * status string and two timers stage the progress bar: SetProgressValue picks a target and
 * UpdateProgress moves toward it. Day contexts read SelectedDay back through IsThisNextInLine, so
 * SelectedDay must be set before CheckForNextDay runs.
 */
using Melnovia;
using Slash.Unity.DataBind.Core.Data;
using System;
using UnityEngine;
namespace IdleRocket
{
    public class DailyRewardContext : UpdatedContext
    {
        private IdleRocketGameContext parentContext;
        private string wheelTransactions;

        /// <summary>
        /// Holds day 7 at index 0 down to day 1 at the last index, so day number n sits at
        /// Days.Count - n.
        /// </summary>
        private readonly Property<Collection<DailyRewardDayContext>> daysProperty = new Property<Collection<DailyRewardDayContext>>();

        private readonly BoolProperty openPopUpProperty = new BoolProperty();

        private readonly Property<DailyRewardDayContext> selectedDayProperty = new Property<DailyRewardDayContext>();

        private readonly BoolProperty videoAvailableProperty = new BoolProperty();

        private readonly Property<string> newVideoInProperty = new Property<string>();

        private readonly BoolProperty showDailyRewardPromoProperty = new BoolProperty();

        private readonly BoolProperty aBDailyRewardPromoProperty = new BoolProperty();

        private readonly BoolProperty openClaimRewardPopUpProperty = new BoolProperty();

        private readonly BoolProperty firstOpenedProperty = new BoolProperty();

        private readonly Property<float> progressProperty = new Property<float>();

        private readonly BoolProperty startAnimationDoneProperty = new BoolProperty();

        private readonly BoolProperty OpenTableFlipPopUpProperty = new BoolProperty();

        private readonly BoolProperty streakSuccessProperty = new BoolProperty();

        private readonly Property<string> timeUntilDaySwitchProperty = new Property<string>();

        private readonly IntProperty streakIndexProperty = new IntProperty();

        public TransactionDefinition Transaction;
        /// <summary>
        /// Progress added per day index; together with progressHalfStepValue a claimed day 3
        /// targets 0.145 * 3 + 0.01 + 0.055 = 0.5.
        /// </summary>
        private float progressStepValue = 0.145f;
        private float progressHalfStepValue = 0.055f;
        /// <summary>
        /// Counts down inside SetProgressValue; while it is above zero the target is not
        /// recomputed, which holds the bar at zero for 0.8 seconds after a fresh cycle.
        /// </summary>
        private float progressTimer;
        /// <summary>
        /// Counts down in Update, and progress animation starts only once it is below zero, giving
        /// a 0.8 second delay after LoadCurrentProgressOnOpen.
        /// </summary>
        private float animationTimer;
        private float animationThreshHold = 0.8f;
        /// <summary>
        /// Target that UpdateProgress moves Progress toward.
        /// </summary>
        private float progressValue;

        public DailyRewardContext(IdleRocketGameContext parentContext)
        {
            this.parentContext = parentContext;
            this.Days = new Collection<DailyRewardDayContext>();

            int dayIndex;

            // Each day gets the transaction id "DailyReward" plus its number, for example
            // "DailyReward3".
            for (dayIndex = 7; dayIndex >= 1; dayIndex--)
            {
                this.Days.Add(new DailyRewardDayContext(this, dayIndex, "DailyReward" + dayIndex));
            }

            // The last element is day 1.
            this.SelectedDay = this.Days[this.Days.Count - 1];
            this.Progress = 0.0f;
            this.FirstOpened = false;
            this.StreakIndex = 0;

            // SelectedDay must already be set here because every day compares itself against it.
            this.CheckForNextDay();
        }

        public Collection<DailyRewardDayContext> Days
        {
            get
            {
                return this.daysProperty.Value;
            }

            set
            {
                this.daysProperty.Value = value;
            }
        }

        public bool OpenPopUp
        {
            get
            {
                return this.openPopUpProperty.Value;
            }

            set
            {
                this.openPopUpProperty.Value = value;
            }
        }

        public DailyRewardDayContext SelectedDay
        {
            get
            {
                return this.selectedDayProperty.Value;
            }

            set
            {
                this.selectedDayProperty.Value = value;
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

        public bool ShowDailyRewardPromo
        {
            get
            {
                return this.showDailyRewardPromoProperty.Value;
            }

            set
            {
                this.showDailyRewardPromoProperty.Value = value;
            }
        }

        public bool ABDailyRewardPromo
        {
            get
            {
                return this.aBDailyRewardPromoProperty.Value;
            }

            set
            {
                this.aBDailyRewardPromoProperty.Value = value;
            }
        }

        /// <summary>
        /// OpenRewardInfo and CloseAllPopups set this true; CloseRewardInfo and
        /// LoadCurrentProgressOnOpen set it false. Update animates progress only while it is false.
        /// </summary>
        public bool IsDailyRewardPopUpClosed
        {
            get
            {
                return this.openClaimRewardPopUpProperty.Value;
            }

            set
            {
                this.openClaimRewardPopUpProperty.Value = value;
            }
        }

        public bool FirstOpened
        {
            get
            {
                return this.firstOpenedProperty.Value;
            }

            set
            {
                this.firstOpenedProperty.Value = value;
            }
        }

        public float Progress
        {
            get
            {
                return this.progressProperty.Value;
            }

            set
            {
                this.progressProperty.Value = value;
            }
        }

        public bool StartAnimationDone
        {
            get
            {
                return this.startAnimationDoneProperty.Value;
            }

            set
            {
                this.startAnimationDoneProperty.Value = value;
            }
        }

        public bool OpenTableFlipPopUp
        {
            get
            {
                return this.OpenTableFlipPopUpProperty.Value;
            }

            set
            {
                this.OpenTableFlipPopUpProperty.Value = value;
            }
        }

        public bool StreakSuccess
        {
            get
            {
                return this.streakSuccessProperty.Value;
            }

            set
            {
                this.streakSuccessProperty.Value = value;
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

        public int StreakIndex
        {
            get
            {
                return this.streakIndexProperty.Value;
            }

            set
            {
                this.streakIndexProperty.Value = value;
            }
        }

        public void OpenRewardInfo()
        {
            this.IsDailyRewardPopUpClosed = true;
        }

        public void CloseRewardInfo()
        {
            this.IsDailyRewardPopUpClosed = false;
            this.LoadCurrentProgressOnOpen();
        }

        /// <summary>
        /// Shared tail of both cycle resets: it clears the popup and streak flags and sets the
        /// status back to "FirstOpened". That makes the next SetProgressValue start the bar from
        /// zero, and then progress is reloaded.
        /// </summary>
        private void ResetAfterTableFlip()
        {
            this.OpenTableFlipPopUp = false;
            this.StreakSuccess = false;
            this.IsDailyRewardPopUpClosed = false;
            PlayerPrefs.SetString("DailyRewardStatus", "FirstOpened");
            this.Progress = 0.0f;
            this.StreakIndex = 0;
            this.LoadCurrentProgressOnOpen();
        }

        public void CloseTableFlipInfo()
        {
            this.OpenTableFlipPopUp = false;
            this.StreakIndex = 7;
        }

        /// <summary>
        /// Recomputes the target only once progressTimer has run out. For a claimed selected day
        /// the target is step * Index + 0.01 + half step, so day 7 gives 1.08. A "FirstOpened"
        /// status gives a target of zero and holds it for 0.8 seconds. Otherwise the target is step
        /// * Index + 0.0001, so day 1 gives 0.1451.
        /// </summary>
        private void SetProgressValue()
        {
            if (this.progressTimer <= 0.0f)
            {
                this.StartAnimationDone = true;

                if (this.SelectedDay.IsAlreadyClaimed == true)
                {
                    this.progressValue = (this.progressStepValue * this.SelectedDay.Index) + 0.01f + this.progressHalfStepValue;
                }
                else if (PlayerPrefs.GetString("DailyRewardStatus") == "FirstOpened")
                {
                    this.StartAnimationDone = false;
                    this.progressValue = 0.0f;
                    this.progressTimer = this.animationThreshHold;
                    // Clearing the status here means this branch runs once per "FirstOpened"
                    // status.
                    PlayerPrefs.SetString("DailyRewardStatus", string.Empty);
                }
                else
                {
                    this.progressValue = (this.progressStepValue * this.SelectedDay.Index) + 0.0001f;
                }
            }

            // Decremented on every call, so the timer reaches zero only through repeated calls
            // from Update.
            this.progressTimer -= Time.deltaTime;
        }

        /// <summary>
        /// Raises Progress by 0.1 per second of frame time and never lowers it; the last step can
        /// pass the target by one frame's increment. Going from 0 to 0.5 takes about five seconds.
        /// </summary>
        private void UpdateProgress()
        {
            if (this.Progress < this.progressValue)
            {
                this.Progress += 0.1f * Time.deltaTime;
            }
        }

        /// <summary>
        /// Resetting animationTimer delays Update's progress animation by 0.8 seconds.
        /// </summary>
        public void LoadCurrentProgressOnOpen()
        {
            this.SetProgressValue();
            this.IsDailyRewardPopUpClosed = false;
            this.animationTimer = this.animationThreshHold;
        }

        /// <summary>
        /// Clearing the status keeps SetProgressValue out of its zero-reset branch.
        /// </summary>
        public void SetFirstCheckInStatus()
        {
            PlayerPrefs.SetString("DailyRewardStatus", string.Empty);
        }

        /// <summary>
        /// Every day recomputes IsNextInLine from the current SelectedDay.
        /// </summary>
        private void CheckForNextDay()
        {
            foreach (var day in this.Days)
            {
                day.IsThisNextInLine();
            }
        }

        /// <summary>
        /// Handles the promo flags, then day states, then the progress animation. The elapsed value
        /// is only passed on to days; the timers use Time.deltaTime.
        /// </summary>
        public override void Update(float elapsed)
        {
            // All promo logic is skipped when the remote claim type is "NoDailyReward".
            if (Constants.Instance.GetRemoteString(Constants.Type.DailyRewardClaimType.ToString()).Equals(DailyRewardDayContext.DailyRewardType.NoDailyReward.ToString()) == false)
            {
                this.ABDailyRewardPromo = true;

                if (this.SelectedDay.IsAlreadyClaimed == true)
                {
                    // The table flip popup opens only when the promo was still showing and the
                    // claimed day is day 7.
                    if (this.ShowDailyRewardPromo == true && this.SelectedDay.Index == 7)
                    {
                        this.OpenTableFlipPopUp = true;
                    }

                    this.ShowDailyRewardPromo = false;
                }
                else if (this.parentContext.TutorialContext.PremiumUnlocked == true)
                {
                    // Tracked only on the change from hidden to shown, so the event fires once per
                    // showing.
                    if (this.ShowDailyRewardPromo == false)
                    {
                        Tracking.TrackEvent("DailyRewardIconShown");
                    }

                    this.ShowDailyRewardPromo = true;
                }
            }

            this.TimeUntilDaySwitch = LocaHelper.AsTimeString((float)MelnoviaMain.Instance.DataManager.GetTimeToNextChange("DailyRewardReset"), true);

            // The reset counter plus one gives the current day number: a counter of 0 means day 1.
            int amount = MelnoviaMain.Instance.DataManager.GetItemAmount("DailyRewardReset") + 1;

            // All seven days are done, so the cycle is reset and the rest of this frame is
            // skipped.
            if (amount > 7)
            {
                this.ResetCycle();
                this.CheckForNextDay();
                return;
            }

            // For example, amount 3 gives index 4, which is day 3.
            int selectedIndex = Days.Count - amount;

            this.SelectedDay = this.Days[selectedIndex];

            // Walks from day 1 up to day 7.
            for (int i = this.Days.Count - 1; i >= 0; i--)
            {
                DailyRewardDayContext day = this.Days[i];

                int itemAmount = MelnoviaMain.Instance.DataManager.GetItemAmount(day.TransactionId);

                // StreakIndex follows amount only while it is below 6; after that it keeps its
                // value until a reset or CloseTableFlipInfo sets it.
                if (this.SelectedDay.IsAlreadyClaimed == true && this.StreakIndex < 6)
                {
                    this.StreakIndex = amount;
                }

                // A day before the current one with a positive count for its transaction id
                // restarts the cycle. The return skips the remaining days and the animation.
                if (amount > day.Index && itemAmount > 0)
                {
                    this.RestartCycle();
                    this.CheckForNextDay();
                    return;
                }

                day.Claimable = amount == day.Index && itemAmount > 0;

                // With amount 3, days 1 and 2 are claimed. Day 3 is claimable if its count is
                // above 0 and claimed if it is 0. Days 4 to 7 are neither.
                day.IsAlreadyClaimed = amount > day.Index || (amount == day.Index && itemAmount == 0);

                // Runs on every iteration, so IsNextInLine sees SelectedDay's IsAlreadyClaimed
                // once the loop has set it.
                this.CheckForNextDay();
                day.Update(elapsed);
            }

            if (this.animationTimer < 0.0f && this.IsDailyRewardPopUpClosed == false)
            {
                this.SetProgressValue();
                this.UpdateProgress();
            }

            this.animationTimer -= Time.deltaTime;
        }

        /// <summary>
        /// Reset after completing all seven days. It ends with ResetAfterTableFlip, which leaves
        /// StreakSuccess false and StreakIndex 0.
        /// </summary>
        private void ResetCycle()
        {
            PlayerPrefs.SetString("DailyRewardStatus", "FirstOpened");
            this.SetProgressValue();
            this.tableFlip();
            this.StreakSuccess = true;
            this.StreakIndex = 0;
            Tracking.TrackEvent("DailyRewardResetAfterComplete");
            this.ResetAfterTableFlip();
        }

        /// <summary>
        /// Same sequence as ResetCycle, differing only in the tracking event and the StreakSuccess
        /// value set before ResetAfterTableFlip.
        /// </summary>
        private void RestartCycle()
        {
            PlayerPrefs.SetString("DailyRewardStatus", "FirstOpened");
            this.SetProgressValue();
            this.tableFlip();
            this.StreakSuccess = false;
            this.StreakIndex = 0;
            Tracking.TrackEvent("DailyRewardResetAfterFail");
            this.ResetAfterTableFlip();
        }

        /// <summary>
        /// Executes the reset transaction, then re-enters Update with zero elapsed. This rebuilds
        /// day states from the data left by the transaction before the caller's CheckForNextDay.
        /// </summary>
        private void tableFlip()
        {
            Debug.Log("DailyRewardReset");
            MelnoviaMain.Instance.DataManager.ExecuteTransaction("DailyRewardReset");
            this.Update(0.0f);
        }

        /// <summary>
        /// Clears the status as SetFirstCheckInStatus does, so opening the overview does not
        /// trigger the zero-reset branch.
        /// </summary>
        public void OpenDailyRewardPopup()
        {
            (parentContext as IdleRocketGameContext).ToggleDailyReward();
            PlayerPrefs.SetString("DailyRewardStatus", string.Empty);
            Tracking.TrackEvent("DailyRewardOverviewPopupOpened");
        }

        /// <summary>
        /// Setting the flag true also stops Update from advancing the progress animation.
        /// </summary>
        public void CloseAllPopups()
        {
            this.parentContext.CloseAllPopups(false);
            this.parentContext.DailyRewardDisplayed = false;
            this.IsDailyRewardPopUpClosed = true;
        }
    }
}
