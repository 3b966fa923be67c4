/*
 * Sends each tracking call to every registered TrackingProvider through a singleton created on
 * first use. Each provider call is wrapped so that an exception is logged and the remaining
 * providers still run. The class also keeps counters in PlayerPrefs: rewarded video views and IAP
 * values become pending ten-cent revenue units, which SendNextTenCentRevenue releases as one event
 * per call. UpdateFirstAndUniqueDayTracking sends events at fixed play-time steps during the first
 * day and once for each new day index. The referrer set through SetNewReferrer is attached to
 * store and purchase events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Melnovia
{
	public class Tracking
	{
		List<TrackingProvider> TrackingProviders = new List<TrackingProvider>();
		
		private string currentReferrer;
		/// <summary>
		/// Providers never get a null referrer from this class; a missing one is sent as "None".
		/// </summary>
		string referrer { get { return currentReferrer ?? "None"; } }

		/// <summary>
		/// First-day play-time thresholds in seconds, from 0 up to 1800; each one is sent at most
		/// once.
		/// </summary>
		static int[] FIRST_DAY_TRACKING_STEPS = new int[] { 0, 10, 20, 30, 40, 50, 60, 90, 120, 150, 180, 210, 240, 270, 300, 360, 420, 480, 540, 600, 660, 720, 780, 840, 900, 960, 1020, 1080, 1140, 1200, 1260, 1320, 1380, 1440, 1500, 1560, 1620, 1680, 1740, 1800};
		int firstDayTimeIndex = 0;

		static Tracking instance = null;

		static Tracking Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new Tracking();
					if (isFirstDay())
					{
						float firstDayElapsedTime = 0;
						if (PlayerPrefs.HasKey("FirstDayElapsedTime"))
							firstDayElapsedTime = PlayerPrefs.GetFloat("FirstDayElapsedTime");
						else
							PlayerPrefs.SetFloat("FirstDayElapsedTime", 0);

						// Skips steps that an earlier run already passed, so they aren't sent
						// again. With 95 s stored, the steps 0 to 90 are skipped and the index
						// points at 120; a step equal to the stored time is kept, because the
						// comparison is strict.
						while (instance.firstDayTimeIndex < FIRST_DAY_TRACKING_STEPS.Length && FIRST_DAY_TRACKING_STEPS[instance.firstDayTimeIndex] < firstDayElapsedTime)
						{
							instance.firstDayTimeIndex++;
						}
					}
						
				}

				return instance;
			}
		}

		public static void AddTrackingProvider(TrackingProvider provider)
		{
			Instance.TrackingProviders.Add(provider);
		}

		static Action<TrackingProvider> saveCall(Action<TrackingProvider> action)
		{
			// Catches and logs each provider's exception, so ForEach goes on to the next provider.
			return provider => {
				try
				{
					action(provider);
				}
				catch (Exception e)
				{
					Debug.LogError("Tracking Error: " + e.Message);
				}
			};
		}

		public static void SetUserId(string userId)
		{
			Instance.TrackingProviders.ForEach(saveCall(provider => provider.SetUserId(userId)));
		}

		public static void TrackException(string msg, Exception e = null)
		{
			Instance.TrackingProviders.ForEach(saveCall(provider => provider.TrackException(msg, e)));
		}

		public static void TrackEvent(string eventId)
		{
			Instance.TrackingProviders.ForEach(saveCall(provider => provider.TrackEvent(eventId)));
		}

		public static void TrackEvent(string eventId, Dictionary<string, object> parameters)
		{
			Instance.TrackingProviders.ForEach(saveCall(provider => provider.TrackEvent(eventId, parameters)));
		}

		public static void TrackLinearProgress(string lastStep)
		{
			Instance.TrackingProviders.ForEach(saveCall(provider => provider.TrackLinearProgress(lastStep)));
		}

		public static void TrackTransaction(string transactionId, bool buy, bool consume)
		{
			Instance.TrackingProviders.ForEach(saveCall(provider => provider.TrackTransaction(transactionId, buy, consume)));
		}

		public static void TrackRewardedVideo(string placement)
		{
			Instance.TrackingProviders.ForEach(saveCall(provider => provider.TrackRewardedVideo(placement)));

			int adsNeededForTenCentRevenue = getAdsNeededForTenCentRevenue();

			// The count carries over between sessions. When it reaches the threshold, the
			// threshold is subtracted and one unit is queued: with 25 needed, the 25th video
			// queues a unit and stores 0.
			int adsWatchedTotal = PlayerPrefs.HasKey("AdsPlayed") ? PlayerPrefs.GetInt("AdsPlayed") : 0;
			adsWatchedTotal++;
			if (adsWatchedTotal >= adsNeededForTenCentRevenue)
			{
				adsWatchedTotal -= adsNeededForTenCentRevenue;
				trackTenCentRevenue();
			}
			PlayerPrefs.SetInt("AdsPlayed", adsWatchedTotal);
		}

		public static void TrackRewardedVideoAvailable(float timeSinceStart)
		{
			Instance.TrackingProviders.ForEach(saveCall(provider => provider.TrackRewardedVideoAvailable(timeSinceStart)));

		}

		public static void TrackOpenedStore()
		{
			// The instance field is safe to read here, because Instance in the same statement has
			// already created it before any lambda runs.
			Instance.TrackingProviders.ForEach(saveCall(provider => provider.TrackOpenedStore(instance.referrer)));
		}

		public static void TrackClickIAPButton(string transactionId)
		{
			Instance.TrackingProviders.ForEach(saveCall(provider => provider.TrackClickIAPButton(transactionId, instance.referrer)));
		}

		public static void TrackPurchaseFlowFinished(bool success)
		{
			Instance.TrackingProviders.ForEach(saveCall(provider => provider.TrackPurchaseFlowFinished(success, instance.referrer)));
		}

		public static void SetUserProperty(string key, string v)
		{
			Instance.TrackingProviders.ForEach(saveCall(provider => provider.SetUserProperty(key, v)));
		}

		public static void TrackPurchaseValidationDone(bool success, string transactionId, string currency, int valueInCent)
		{
			Instance.TrackingProviders.ForEach(saveCall(provider => provider.TrackPurchaseValidationDone(success, transactionId, currency, valueInCent, instance.referrer)));

			TransactionDefinition transaction = MelnoviaMain.Instance.DataManager.GetTransactionDefinition(transactionId);
			// Only costs of type RLM with a negative amount count, at 20 per unit: -100 gives 5
			// units. Integer division truncates, so -30 gives 1.
			if (transaction.Cost != null && transaction.Cost.Type.Equals("RLM") && transaction.Cost.Amount < 0)
			{
				int tenCentUnits = transaction.Cost.Amount / -20;
				trackTenCentRevenue(tenCentUnits);
			}
			else
			{
				Debug.LogWarning("No RLM cost in IAP transaction!");
			}
		}

		public static void SetNewReferrer(string productOrPromo)
		{
			// Writes the field directly rather than going through Instance, so the singleton must
			// already exist.
			instance.currentReferrer = productOrPromo;
		}

		internal static void SendNextTenCentRevenue()
		{
			// Sends at most one event per call and decrements the stored count, so queued units
			// are released one call at a time.
			int tenCentRevenue = PlayerPrefs.HasKey("TenCentRevenue") ? PlayerPrefs.GetInt("TenCentRevenue") : 0;
			if (tenCentRevenue > 0)
			{
				TrackEvent("TenCentRevenue");
				PlayerPrefs.SetInt("TenCentRevenue", tenCentRevenue - 1);
			}
		}
		static void trackTenCentRevenue(int amount = 1)
		{
			int tenCentRevenue = PlayerPrefs.HasKey("TenCentRevenue") ? PlayerPrefs.GetInt("TenCentRevenue") : 0;
			tenCentRevenue += amount;
			PlayerPrefs.SetInt("TenCentRevenue", tenCentRevenue);
		}

		static int getAdsNeededForTenCentRevenue()
		{
			double cpm = Constants.Instance.GetRemoteDouble("CPM");
			// A CPM of 0 gives a fixed 100 ads per unit.
			if (cpm == 0)
				return 100;

			// Otherwise the result is ceil(0.1 / (cpm / 1000)). With CPM 8, one ad earns 0.008,
			// and 12.5 rounds up to 13 ads.
			double revenuePerAd = cpm / 1000;
			double adsNeeded = 0.1 / revenuePerAd;
			return (int)Math.Ceiling(adsNeeded);
		}

		static bool isFirstDay()
		{
			// True while the unbiased time is below 86400 seconds, one day.
			return UnbiasedTimeManager.UnbiasedTime.Instance.timeInSeconds < 86400;
		}

		internal static void UpdateFirstAndUniqueDayTracking(double lastUpdateTime)
		{
			// Reads the instance field directly, so the singleton must exist. This frame's
			// Time.deltaTime is added to the stored elapsed time, and at most one step event is
			// sent per call, e.g. FirstSessionStep0090 for step 90.
			if (instance.firstDayTimeIndex < FIRST_DAY_TRACKING_STEPS.Length && isFirstDay())
			{
				int nextStep = FIRST_DAY_TRACKING_STEPS[instance.firstDayTimeIndex];

				float firstDayElapsedTime = PlayerPrefs.GetFloat("FirstDayElapsedTime");
				firstDayElapsedTime += Time.deltaTime;
				if (firstDayElapsedTime > nextStep)
				{
					var eventId = "FirstSessionStep" + nextStep.ToString("D4");
					TrackEvent(eventId);
					Debug.Log("FirstDayTracking " + eventId);

					instance.firstDayTimeIndex++;
				}
				PlayerPrefs.SetFloat("FirstDayElapsedTime", firstDayElapsedTime);
			}

			int currentUniqueDay = 0;
			if (PlayerPrefs.HasKey("CurrentUniqueDay"))
				currentUniqueDay = PlayerPrefs.GetInt("CurrentUniqueDay");

			// The day index is lastUpdateTime / 86400, truncated. The events fire only when it
			// exceeds the stored index, and that index starts at 0, so day 0 never triggers them
			// and a clock that goes back sends nothing.
			int curDay = (int)(lastUpdateTime / 86400);
			if (curDay > currentUniqueDay)
			{
				Debug.Log("UniqueDayTracking " + curDay);
				PlayerPrefs.SetInt("CurrentUniqueDay", curDay);
				TrackEvent("NextUniqueDay");

				int daysPlayed = 0;
				if (PlayerPrefs.HasKey("DaysPlayed"))
					daysPlayed = PlayerPrefs.GetInt("DaysPlayed");

				// Counts the distinct new days seen, so the event names run DaysPlayed1,
				// DaysPlayed2, and so on.
				PlayerPrefs.SetInt("DaysPlayed", ++daysPlayed);
				var eventId = "DaysPlayed" + daysPlayed;
				Debug.Log("DaysPlayedTracking " + eventId);
				TrackEvent(eventId);
			}
		}
	}
}
