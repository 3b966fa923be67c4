/*
 * Maps tracking calls onto Firebase Analytics events and user properties, as one implementation of
 * TrackingProvider. CheckDependencies asks the SDK to resolve its dependencies, records the
 * outcome in two static flags and then runs its callback, whether the outcome was success or
 * failure. The constructor stores the system language as a user property and logs, rather than
 * throws, if that fails. Generic parameter dictionaries are converted to typed Firebase Parameter
 * objects, while the fixed events build their parameter arrays directly and leave out an empty
 * referrer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Firebase;
using Firebase.Analytics;

namespace Melnovia
{
	public class Firebase : TrackingProvider
	{
		public Firebase()
		{
			try
			{
				FirebaseAnalytics.SetUserProperty("SystemLanguage", LocaHelper.Get2LetterISOCodeFromSystemLanguage());
			}
			catch (Exception e)
			{
				Debug.LogError("Tracking Error: " + e.Message);
			}
		}

		/// <summary>
		/// True from startup until the CheckDependencies continuation sets one of the two flags
		/// below.
		/// </summary>
		public static bool FirebaseDependenciesLoading { get { return !FirebaseReady && !FirebaseFailed; } }
		public static bool FirebaseReady = false;
		public static bool FirebaseFailed = false;

		public static void CheckDependencies(Action onDependenciesChecked)
		{
			FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(task => {
				try
				{
					// task.Result throws if the task faulted, so that case goes to the catch block
					// and FirebaseReady stays false.
					var dependencyStatus = task.Result;
					if (!task.IsCompleted || task.IsFaulted || dependencyStatus != DependencyStatus.Available)
					{
						Debug.LogError("Could not resolve all Firebase dependencies: " + dependencyStatus);
					}
					else
					{
						FirebaseReady = true;
						Debug.Log("Firebase dependencies available!");
					}
				}
				catch (Exception e)
				{
					Debug.Log("Exception while checking dependencies " + e);
				}
				// Set after either branch, so once this line runs exactly one of FirebaseReady and
				// FirebaseFailed is true. ContinueWith without a scheduler doesn't tie the
				// callback to Unity's main thread.
				FirebaseFailed = (!FirebaseReady);
				onDependenciesChecked();
			});
		}

		public void SetUserId(string id)
		{
			FirebaseAnalytics.SetUserId(id);
		}

		public void TrackException(string exception, Exception e)
		{
			// Keeps at most the first 99 characters: a 150-character message keeps characters 0 to
			// 98. The Exception argument is not sent.
			if (exception.Length > 99)
				exception = exception.Substring(0, 99);

			FirebaseAnalytics.LogEvent("exception",
				"content", exception);
		}

		public void TrackEvent(string eventId)
		{
			FirebaseAnalytics.LogEvent(eventId);
		}

		public void TrackEvent(string eventId, Dictionary<string, object> parameters)
		{
			// i fills the array in dictionary order. Each accepted entry yields exactly one
			// Parameter, so the array is full when the loop completes.
			int i = 0;
			Parameter[] firebaseParams = new Parameter[parameters.Count];
			foreach (var param in parameters)
			{
				Parameter fbParam;

				// The branches test the runtime type: int and long pass through, float is widened
				// to double, and bool becomes the number 1 or 0.
				if (param.Value is int)
				{
					fbParam = new Parameter(param.Key, (int)param.Value);
				}
				else if (param.Value is long)
				{
					fbParam = new Parameter(param.Key, (long)param.Value);
				}
				else if (param.Value is double)
				{
					fbParam = new Parameter(param.Key, (double)param.Value);
				}
				else if (param.Value is float)
				{
					fbParam = new Parameter(param.Key, (double)(float)param.Value);
				}
				else if (param.Value is string)
				{
					fbParam = new Parameter(param.Key, param.Value as string);
				}
				else if (param.Value is bool)
				{
					fbParam = new Parameter(param.Key, ((bool)param.Value) ? 1 : 0);
				}
				else
				{
					// Any other type logs an error and returns before LogEvent, so one bad value
					// drops the whole event.
					Debug.LogError("Invalid object type for Firebase tracking! " + param.Key + ": " + param.Value.GetType());
					return;
				}

				firebaseParams[i++] = fbParam;
			}

			FirebaseAnalytics.LogEvent(eventId, firebaseParams);
		}

		public void TrackLinearProgress(string lastStep)
		{
			// The step is stored as a user property and also sent as an event of the same name.
			FirebaseAnalytics.SetUserProperty("GameProgress", lastStep);
			FirebaseAnalytics.LogEvent(lastStep);
		}

		public void TrackTransaction(string transactionId, bool buy, bool consume)
		{
			if (buy)
				TrackEvent("Buy" + transactionId);
			if (consume)
				TrackEvent("Consume" + transactionId);
		}

		public void TrackRewardedVideo(string placement)
		{
			// Set to "1" on every call, so the property only shows that at least one video was
			// watched.
			FirebaseAnalytics.SetUserProperty("WatchedVideos", "1");
			FirebaseAnalytics.LogEvent("watched_video", "placement", placement);
		}

		public void TrackOpenedStore(string referrer = null)
		{
			FirebaseAnalytics.LogEvent("opened_store", "referrer", referrer);
		}

		public void TrackClickIAPButton(string transactionId, string referrer = null)
		{
			// Sized to 1 or 2 so that no empty slot is passed to LogEvent when the referrer is
			// missing.
			var parameters = new Parameter[string.IsNullOrEmpty(referrer) ? 1 : 2];
			parameters[0] = new Parameter("transaction_id", transactionId);
			if (!string.IsNullOrEmpty(referrer))
				parameters[1] = new Parameter("referrer", referrer);

			FirebaseAnalytics.LogEvent("iap_clicked", parameters);
		}

		public void TrackPurchaseFlowFinished(bool success, string referrer = null)
		{
			string eventId;

			if (success)
				eventId = "purchase_flow_finished_success";
			else
				eventId = "purchase_flow_finished_fail";


			if (!string.IsNullOrEmpty(referrer))
				FirebaseAnalytics.LogEvent(eventId, "referrer", referrer);
			else
				FirebaseAnalytics.LogEvent(eventId);
		}

		public void TrackPurchaseValidationDone(bool success, string transactionId, string currency, int valueInCent, string referrer = null)
		{
			// Sized the same way, 3 or 4, with the referrer last and only when it is present.
			var parameters = new Parameter[string.IsNullOrEmpty(referrer) ? 3 : 4];
			parameters[0] = new Parameter("transaction_id", transactionId);
			parameters[1] = new Parameter("currency", currency);
			parameters[2] = new Parameter("value_in_cent", valueInCent);
			if (!string.IsNullOrEmpty(referrer))
				parameters[3] = new Parameter("referrer", referrer);

			if (success)
				FirebaseAnalytics.LogEvent("purchase_validation_success", parameters);
			else
				FirebaseAnalytics.LogEvent("purchase_validation_fail", parameters);
		}

		public void TrackRewardedVideoAvailable(float timeSinceStart)
		{
			FirebaseAnalytics.LogEvent("rewarded_video_available",
				"time_since_start", timeSinceStart);
		}

		public void SetUserProperty(string key, string v)
		{
			FirebaseAnalytics.SetUserProperty(key, v);
		}
	}
}
