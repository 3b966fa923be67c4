/*
 * Drives the in-game rating prompt from three transaction counters: whether the reward is still
 * unclaimed, whether a rating is due, and how often it was declined. setupFromTransactions reads
 * the counters and Update decides each frame when the prompt becomes available. The handlers move
 * through the steps: open the popup, pick stars, then either send feedback or go to the store.
 * Feedback pays the reward at once; the store path pays it after a short timer that Update counts
 * down.
 */
using System.Collections.Generic;
using Melnovia;
using Slash.Unity.DataBind.Core.Data;

namespace IdleRocket {
    public class RatingContext : UpdatedContext {

        private const string ratingRewardTransaction = "RatingReward";
        private const string ratingDueTransaction = "RatingDue";
        private const string ratingDeclinedTransaction = "RatingDeclined";

        /// <summary>
        /// Declines up to this count keep the offer. Reaching it exactly shows the never option,
        /// and going past it withdraws the offer.
        /// </summary>
        private const int maxDeclines = 2;
        /// <summary>
        /// Seconds that Update counts down after OnStoreRating before paying the reward.
        /// </summary>
        private const float timeToReward = 1f;

        private IdleRocketGame game;
        private IdleRocketGameContext parentContext;

        /// <summary>
        /// True while the reward counter is above zero and declines have not passed maxDeclines.
        /// Update offers the rating only while this holds.
        /// </summary>
        private bool rewardNotConsumed;
        /// <summary>
        /// Positive only between OnStoreRating and the reward payout.
        /// </summary>
        private float ratingDoneTimer;

        #region Data-Bound properties
        private readonly BoolProperty ratingAvailableProperty = new BoolProperty();
        private readonly BoolProperty showRatingPopupProperty = new BoolProperty();
        private readonly DoubleProperty stardustRewardProperty = new DoubleProperty();
        private readonly BoolProperty showStarsProperty = new BoolProperty();
        private readonly BoolProperty showStoreRatingProperty = new BoolProperty();
        private readonly BoolProperty showFeedbackProperty = new BoolProperty();
        private readonly BoolProperty showNeverOptionProperty = new BoolProperty();

        private readonly IntProperty starsProperty = new IntProperty(0);
        private readonly IntProperty feedbackProperty = new IntProperty(0);

        public bool RatingAvailable {
          get { return this.ratingAvailableProperty.Value; }
          set { this.ratingAvailableProperty.Value = value; }
        }

        public bool ShowRatingPopup {
          get { return this.showRatingPopupProperty.Value; }
          set { this.showRatingPopupProperty.Value = value; }
        }

        public double StardustReward {
          get { return this.stardustRewardProperty.Value; }
          set { this.stardustRewardProperty.Value = value; }
        }

        public bool ShowStars {
          get { return this.showStarsProperty.Value; }
          set { this.showStarsProperty.Value = value; }
        }

        public bool ShowStoreRating {
          get { return this.showStoreRatingProperty.Value; }
          set { this.showStoreRatingProperty.Value = value; }
        }

        public bool ShowFeedback {
          get { return this.showFeedbackProperty.Value; }
          set { this.showFeedbackProperty.Value = value; }
        }

        public bool ShowNeverOption {
            get { return this.showNeverOptionProperty.Value; }
            set { this.showNeverOptionProperty.Value = value; }
        }

        public int Stars {
          get { return this.starsProperty.Value; }
          set { this.starsProperty.Value = value; }
        }

        public int Feedback {
          get { return this.feedbackProperty.Value; }
          set { this.feedbackProperty.Value = value; }
        }
        #endregion

      public RatingContext(IdleRocketGame game, IdleRocketGameContext parentContext) {
        this.game = game;
        this.parentContext = parentContext;

        TransactionDefinition rewardTransactionDef = MelnoviaMain.Instance.DataManager.GetTransactionDefinition(ratingRewardTransaction);
        this.StardustReward = rewardTransactionDef.Result.Amount;

        this.setupFromTransactions();
      }

      public override void Update(float elapsed) {
        // While the timer runs, Update returns early and skips the availability check. Two frames
        // of 0.6 s take it from 1 to 0.4 and then below 0, which pays the reward on the second
        // frame.
        if (this.ratingDoneTimer > 0) {
          this.ratingDoneTimer -= elapsed;
          if (this.ratingDoneTimer <= 0) {
            this.ratingDoneTimer = 0;
            this.giveReward();
          }
          return;
        }

        if (this.rewardNotConsumed) {
          // Once RatingAvailable is true it is not re-checked here, so it stays on until OnDecline
          // or setupFromTransactions clears it.
          if (!this.RatingAvailable) {
            string unlockTransaction = Constants.Instance.GetRemoteString("RatingUnlockTransaction") ?? string.Empty;
            bool unlocked = false;
            // If the remote unlock name has no transaction definition, unlocked stays false and
            // the rating never becomes available.
            if (MelnoviaMain.Instance.DataManager.ContainsTransactionDefinition(unlockTransaction)) {
              unlocked = MelnoviaMain.Instance.DataManager.GetItemAmount(unlockTransaction) <= 0;
            }
            // Available only when the unlock item has run down to zero or below and the due
            // counter is above zero.
            this.RatingAvailable = unlocked && MelnoviaMain.Instance.DataManager.GetItemAmount(ratingDueTransaction) > 0;
            if (this.RatingAvailable) {
              Tracking.TrackEvent("RatingVisible");
            }
          }
        } else {
          this.RatingAvailable = false;
        }
      }

      void setupFromTransactions() {
        this.ShowStoreRating = this.ShowFeedback = false;

        this.rewardNotConsumed = MelnoviaMain.Instance.DataManager.GetItemAmount(ratingRewardTransaction) > 0;
        if (this.rewardNotConsumed) {
            int declines = MelnoviaMain.Instance.DataManager.GetItemAmount(ratingDeclinedTransaction);
            // With declines 0 or 1 the offer stays without the never option. At 2 the never option
            // shows, and at 3 or more the offer ends.
            if (declines > maxDeclines) {
                this.rewardNotConsumed = false;
            } else {
                this.ShowNeverOption = declines == maxDeclines;
            }
        }

        this.ShowStars = this.rewardNotConsumed;

        // Re-runs the availability logic at once with zero elapsed time, so the bound flags match
        // the fresh counters without waiting a frame.
        this.Update(0);
      }

      void trackRating(string rating) {
        Dictionary<string, object> onTrackEvent = new Dictionary<string, object>();
        onTrackEvent["Rating"] = rating;
        Tracking.TrackEvent("Rating", onTrackEvent);

        this.ShowStars = false;
      }

      public void OnOpenRatingPopup() {
        this.ShowRatingPopup = true;
        this.parentContext.OpenPopup();
        Tracking.TrackEvent("RatingOpened");
      }

      public void OnStars(string stars) {
        // int.Parse throws on text that is not a whole number, so the bound star buttons must pass
        // digit strings.
        this.Stars = int.Parse(stars);
      }

      public void OnConfirmStars() {
        this.trackRating(this.Stars + " Stars");

        // Only a full 5 leads to the store. Any other value, including the unset default of 0,
        // leads to feedback.
        this.ShowFeedback = this.Stars != 5;
        this.ShowStoreRating = this.Stars == 5;
      }

      public void OnDecline() {
        Tracking.TrackEvent(ratingDeclinedTransaction);
        // Records the decline before re-reading the counters, so the next setup sees the new count
        // and may show the never option or end the offer.
        MelnoviaMain.Instance.DataManager.ExecuteTransaction(ratingDeclinedTransaction, true, false);
        this.closePopup();
        this.RatingAvailable = false;
        this.setupFromTransactions();
      }

      void closePopup() {
        this.ShowRatingPopup = false;
        this.parentContext.ClosePopup();
      }

      void giveReward() {
        // Pays the reward, closes the popup and re-reads the counters, so the prompt's state
        // follows whatever the transaction changed.
        MelnoviaMain.Instance.DataManager.ExecuteTransaction(ratingRewardTransaction, false, true);
        this.closePopup();
        this.setupFromTransactions();
      }

      public void OnSendFeedback() {
        Tracking.TrackEvent("RatingFeedback");
        Tracking.TrackEvent("RatingFeedback" + this.Feedback);
        this.giveReward();
        this.parentContext.ShowGenericPopup("SuccessfulPurchase", "FeedbackDetailed");
      }

      public void OnFeedback(string feedback) {
        this.Feedback = int.Parse(feedback);
      }

      public void OnStoreRating() {
        Tracking.TrackEvent("RatingFiveStars");
        PrivacyHelper.OpenStorePage();
        // The reward is not paid here: the timer makes Update call giveReward about one second
        // later.
        this.ratingDoneTimer = timeToReward;
      }
    }
}
