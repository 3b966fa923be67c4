/*
 * Presents the offline-earnings popup and the rewarded-video option to double it. The context
 * registers itself as a VideoReward with the data manager. Update copies the model's pending
 * offline progress into bindable values. While a wait for a video is running, Update keeps
 * retrying OnDouble until an ad becomes available or WAIT_FOR_AVAILABILITY seconds pass. OnSimple
 * claims the progress directly, and a successful video callback claims it through OnAfterVideo.
 * Both paths then fire feedback and close the popup through the parent.
 */
using UnityEngine;
using System;
using Melnovia;
using Slash.Unity.DataBind.Core.Data;

namespace IdleRocket
{
	public class OfflineContext : UpdatedContext, VideoReward
	{
		public string RewardId { get { return "DoubleOfflineProgress"; } }
		public string Placement { get { return "Startup"; } }
		public string TransactionId { get { return null; } }

		/// <summary>
		/// Seconds, measured by adding up frame deltas in OnDouble.
		/// </summary>
		private const float WAIT_FOR_AVAILABILITY = 5.0f;

		private IdleRocketGame model;
		private float elapsedTime;
		private IdleRocketGameContext parentContext;
		/// <summary>
		/// Zero means no wait is running. A value above zero and under the limit keeps Update
		/// retrying OnDouble.
		/// </summary>
		private float timeSinceWaitStart;

		public OfflineContext(IdleRocketGame model, IdleRocketGameContext parentContext)
		{
			this.model = model;
			this.parentContext = parentContext;
			MelnoviaMain.Instance.DataManager.RegisterVideoReward(this);
		}

		private readonly DoubleProperty moneyProperty = new DoubleProperty(-1);

		public double Money
		{
			get { return this.moneyProperty.Value; }
			set { this.moneyProperty.Value = value; }
		}

		private readonly DoubleProperty scienceProperty = new DoubleProperty();

		public double Science
		{
			get { return this.scienceProperty.Value; }
			set { this.scienceProperty.Value = value; }
		}

		private readonly DoubleProperty eventCurrencyProperty = new DoubleProperty();

		public double EventCurrency
		{
			get { return this.eventCurrencyProperty.Value; }
			set { this.eventCurrencyProperty.Value = value; }
		}

		private readonly Property<string> elapsedTimeProperty = new Property<string>();

		public string ElapsedTime
		{
			get { return this.elapsedTimeProperty.Value; }
			set { this.elapsedTimeProperty.Value = value; }
		}

		private readonly BoolProperty videoAvailableProperty = new BoolProperty();

		public bool VideoAvailable
		{
			get { return this.videoAvailableProperty.Value; }
			set { this.videoAvailableProperty.Value = value; }
		}

		private readonly Property<ItemShopItemFeedbackContext> feedbackProperty =
			new Property<ItemShopItemFeedbackContext>();

		public ItemShopItemFeedbackContext Feedback
		{
			get { return this.feedbackProperty.Value; }
			set { this.feedbackProperty.Value = value; }
		}

		public override void Update(float elapsed)
		{
			if (this.model.CurrentOfflineProgress != null)
			{
				// The time string is rebuilt only when the elapsed seconds change, not on every
				// frame.
				if (this.elapsedTime != this.model.CurrentOfflineProgress.ElapsedSeconds)
				{
					this.elapsedTime = this.model.CurrentOfflineProgress.ElapsedSeconds;
					this.ElapsedTime = LocaHelper.AsTimeString(this.elapsedTime, true);
				}
				this.Money = this.model.CurrentOfflineProgress.EarnedMoney;
				this.Science = this.model.CurrentOfflineProgress.EarnedScience;
				this.EventCurrency = this.model.CurrentOfflineProgress.EarnedEventCurrency;
				VideoAvailable = MelnoviaMain.Instance.PlatformManager.IsAdAvailableForPlacement(Placement);
			}

			// This is the retry loop. Each failed OnDouble advances timeSinceWaitStart until it
			// reaches the limit.
			if (timeSinceWaitStart > 0 && timeSinceWaitStart < WAIT_FOR_AVAILABILITY)
			{
				OnDouble();
			}
		}

		public void OnSimple()
		{
			// Passes false, where the video path in OnAfterVideo passes true.
			var oldProgress = model.RemoveOfflineProgress(false);
			TriggerFeedback(oldProgress);
			this.parentContext.CloseOfflinePopup();
		}

		public void OnDouble()
		{
			VideoAvailable = MelnoviaMain.Instance.PlatformManager.IsAdAvailableForPlacement(Placement);
			if (VideoAvailable)
			{
				// Resetting to zero stops Update from retrying while the video plays.
				timeSinceWaitStart = 0;
				parentContext.IsLoading = false;
				MelnoviaMain.Instance.DataManager.StartRewardedVideo(this);
			}
			else
			{
				// Math.Max ensures the first failed attempt moves the timer above zero even if
				// deltaTime is 0, which starts the retry condition in Update. At 60 frames per
				// second, 5 seconds is about 300 retries.
				timeSinceWaitStart += Math.Max(UnityEngine.Time.deltaTime, 0.0001f);
				// The loading indicator stays on during the wait. Once the limit is reached,
				// loading is switched off and the no-video popup is shown. The timer stays at or
				// above the limit, so Update stops retrying, and a later press shows the popup
				// again at once.
				parentContext.IsLoading = timeSinceWaitStart < WAIT_FOR_AVAILABILITY;
				if (!parentContext.IsLoading)
				{
					parentContext.ShowGenericPopup("NoVideoTitle", "NoVideoText");
				}
			}
			
		}

		public void TriggerFeedback(IdleRocketGame.OfflineProgress oldProgress)
		{
			// Null progress produces no feedback.
			if (oldProgress == null)
			{
				return;
			}

			// Each positive resource assigns Feedback in turn: money, then science, then event
			// currency. Each assignment replaces the previous one.
			if (oldProgress.EarnedMoney > 0d)
			{
				Feedback = new ItemShopItemFeedbackContext(true, Definitions.GetResourceDefinition("Money").Icon, oldProgress.EarnedMoney.ToString(), ItemFeedbackTarget.Money, true, 
					oldProgress.EarnedMoney);
			}
			if (oldProgress.EarnedScience > 0d)
			{
				Feedback = new ItemShopItemFeedbackContext(
					true, Definitions.GetResourceDefinition("Science").Icon,
					oldProgress.EarnedScience.ToString(),
					ItemFeedbackTarget.Science, true,
					oldProgress.EarnedScience);
			}
			if (oldProgress.EarnedEventCurrency > 0d)
			{
				Feedback = new ItemShopItemFeedbackContext(
					true, Definitions.GetResourceDefinition("EventCurrency").Icon,
					oldProgress.EarnedEventCurrency.ToString(),
					ItemFeedbackTarget.Money, true,
					oldProgress.EarnedEventCurrency);
			}

			// Feedback always ends as null. The earlier assignments only set the property briefly.
			Feedback = null;
		}

		public void OnAfterVideo(bool success)
		{
			Debug.Log("DoubleOfflineProgress " + success);
			// On failure the popup stays open and the progress is not claimed, so the player can
			// still take the simple reward.
			if (success)
			{
				var oldProgress = model.RemoveOfflineProgress(true);
				TriggerFeedback(oldProgress);
				parentContext.CloseOfflinePopup();
			}
		}
	}
}
