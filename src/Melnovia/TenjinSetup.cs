/*
 * Connects the Tenjin attribution SDK at start, and again when the app resumes after a pause
 * longer than a remotely configured time. It also stores the ad network reported by the deferred
 * deeplink callback. Start reads the opt-in flag and the session threshold from remote constants,
 * opts the SDK in or out, tracks a session and requests the deferred deeplink. Focus changes are
 * routed into OnApplicationPause, which ignores a repeat of the same state. lastUpdate holds the
 * unbiased time of the last tracked session and decides when a resume counts as a new session.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melnovia
{
	public class TenjinSetup : MonoBehaviour
	{
		public static string API_KEY = "YOUR_TENJIN_API_KEY";

		private bool trackingEnabled = false;

		/// <summary>
		/// Seconds; Start overwrites this initial value with the remote one.
		/// </summary>
		double minPauseTime = 3600;
		private bool isPaused;
		private double lastUpdate;

		public void Start()
		{
			trackingEnabled = Constants.Instance.GetRemoteBool("AttrbutionTracking", true);
			minPauseTime = Constants.Instance.GetRemoteDouble("AttrbutionSessionDuration");

			BaseTenjin instance = Tenjin.getInstance(API_KEY);
			if (trackingEnabled)
			{
				Debug.Log("Enable attribution tracking");
				instance.OptIn();
			}
			else
			{
				Debug.Log("Disable attribution tracking");
				instance.OptOut();
			}
			trackSession();
			instance.GetDeeplink(deferredDeeplinkCallback);
		}

		public void OnApplicationFocus(bool focus)
		{
			// Losing focus is handled as a pause. If focus and pause callbacks both fire, the
			// isPaused check drops the second one.
			OnApplicationPause(!focus);
		}



		public void Update()
		{
			// Fills in the time only while it is still 0 or less; otherwise the last session time
			// is left alone.
			if (lastUpdate <= 0)
				lastUpdate = UnbiasedTimeManager.UnbiasedTime.Instance.timeInSeconds;
		}

		void trackSession()
		{
			BaseTenjin instance = Tenjin.getInstance(API_KEY);
			instance.Connect();
			lastUpdate = UnbiasedTimeManager.UnbiasedTime.Instance.timeInSeconds;

			Tracking.TrackEvent("TenjinEvent");
		}


		public void OnApplicationPause(bool pauseStatus)
		{
			if (isPaused == pauseStatus)
				return;
			isPaused = pauseStatus;

			if (!pauseStatus)
			{
				// Measured from the last tracked session, not from app start. With minPauseTime
				// 3600, a resume 4000 s after that session connects again and resets lastUpdate; a
				// resume after 1000 s does nothing.
				double timeSinceLastAppStart = UnbiasedTimeManager.UnbiasedTime.Instance.timeInSeconds - lastUpdate;

				if (timeSinceLastAppStart > minPauseTime)
					trackSession();

			}
		}

		void setAttribution(string network)
		{
			string currentAttribution = PlayerPrefs.HasKey("Attribution") ? PlayerPrefs.GetString("Attribution") : null;
			

			// Writes on the first callback ever, or whenever a real network is reported; "None"
			// never replaces a stored network.
			if (currentAttribution == null || !network.Equals("None")) // First or new attribution
			{
				PlayerPrefs.SetString("Attribution", network);
				Tracking.SetUserProperty("Attribution", network);
			}
		}

		void deferredDeeplinkCallback(Dictionary<string, string> data)
		{
			bool clickedTenjinLink = false;
			bool isFirstSession = false;

			if (data.ContainsKey("clicked_tenjin_link"))
			{
				clickedTenjinLink = data["clicked_tenjin_link"] == "true";
				Debug.Log("===> DeferredDeeplinkCallback ---> clicked_tenjin_link: " + data["clicked_tenjin_link"]);
			}

			if (data.ContainsKey("is_first_session"))
			{
				isFirstSession = data["is_first_session"] == "true";
				Debug.Log("===> DeferredDeeplinkCallback ---> is_first_session: " + data["is_first_session"]);
			}

			if (data.ContainsKey("ad_network"))
			{
				Debug.Log("===> DeferredDeeplinkCallback ---> adNetwork: " + data["ad_network"]);
				setAttribution(data["ad_network"]);
			}
			else // Only organic if nothing known before
			{
				setAttribution("None");
			}

			if (data.ContainsKey("campaign_id"))
			{
				Debug.Log("===> DeferredDeeplinkCallback ---> campaignId: " + data["campaign_id"]);
			}

			if (data.ContainsKey("advertising_id"))
			{
				Debug.Log("===> DeferredDeeplinkCallback ---> advertisingId: " + data["advertising_id"]);
			}

			if (data.ContainsKey("deferred_deeplink_url"))
			{
				Debug.Log("===> DeferredDeeplinkCallback ---> deferredDeeplink: " + data["deferred_deeplink_url"]);
			}

			// This case is only logged; the deeplink URL is not acted on.
			if (clickedTenjinLink && isFirstSession && data.ContainsKey("deferred_deeplink_url"))
			{
				Debug.Log("First session with deeplink!");
			}
		}
	}
}
