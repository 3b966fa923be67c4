/*
 * Sends tracking calls to the Facebook SDK as app events, as one implementation of
 * TrackingProvider. The constructor starts SDK initialisation, and its callback activates the app
 * only if the SDK reports it is initialised. Most methods put their arguments into a small
 * dictionary under a fixed event name and pass it to FB.LogAppEvent. SetUserId and SetUserProperty
 * do nothing here.
 */
using Facebook.Unity;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Melnovia
{
	public class Facebook : TrackingProvider
	{
		public Facebook()
		{
			// Initialisation is asynchronous; ActivateApp runs only from the callback, and only
			// when FB.IsInitialized is true.
			FB.Init(OnFacebookInitialized);
		}

		void OnFacebookInitialized()
		{
			if (FB.IsInitialized)
			{
				FB.ActivateApp();
			}
			else
			{
				Debug.LogError("Error while initializing Facebook SDK.");
			}
		}

		public void SetUserId(string id) { }

		public void TrackException(string msg, Exception e)
		{
			// Only msg is sent; the Exception argument is not used.
			string eventId = "exception";
			var param = new Dictionary<string, object> {
			{"message", msg}};

			FB.LogAppEvent(eventId, null, param);
		}

		public void TrackEvent(string eventId)
		{
			FB.LogAppEvent(eventId);
		}

		public void TrackEvent(string eventId, Dictionary<string, object> parameters)
		{
			FB.LogAppEvent(eventId, null, parameters);
		}

		public void TrackLinearProgress(string lastStep)
		{
			FB.LogAppEvent(lastStep);
		}

		/// <summary>
		/// Each flag logs its own event named by a prefix plus the id: buy and consume with id
		/// "gems" log "Buygems" and "Consumegems".
		/// </summary>
		public void TrackTransaction(string transactionId, bool buy, bool consume)
		{
			if (buy)
				TrackEvent("Buy" + transactionId);
			if (consume)
				TrackEvent("Consume" + transactionId);
		}

		public void TrackRewardedVideo(string placement)
		{
			string eventId = "watched_video";
			var param = new Dictionary<string, object> {
			{"placement", placement}};

			FB.LogAppEvent(eventId, null, param);
		}

		public void TrackOpenedStore(string referrer = null)
		{
			string eventId = "opened_store";
			// The referrer goes into the dictionary even when it is null, unlike
			// TrackPurchaseFlowFinished, which leaves out an empty referrer.
			var param = new Dictionary<string, object> {
			{"referrer", referrer}};

			FB.LogAppEvent(eventId, null, param);
		}

		public void TrackClickIAPButton(string transactionId, string referrer = null)
		{
			string eventId = "iap_clicked";
			var param = new Dictionary<string, object> {
			{"transaction_id", transactionId },
				{"referrer", referrer}};

			FB.LogAppEvent(eventId, null, param);
		}

		public void TrackPurchaseFlowFinished(bool success, string referrer = null)
		{
			string eventId = success ? "purchase_flow_finished_success" : "purchase_flow_finished_fail";

			if (!string.IsNullOrEmpty(referrer))
			{
				var param = new Dictionary<string, object> {
				{"referrer", referrer}};

				FB.LogAppEvent(eventId, null, param);
			}
			else
			{
				FB.LogAppEvent(eventId);
			}
		}

		public void TrackPurchaseValidationDone(bool success, string transactionId, string currency, int valueInCent, string referrer = null)
		{
			string eventId = success ? "purchase_validation_success" : "purchase_validation_fail";

			var param = new Dictionary<string, object> {
			{"transaction_id", transactionId },
				{"currency", currency},
				{"value_in_cent", valueInCent},
				{"referrer", referrer}};

			FB.LogAppEvent(eventId, null, param);

			// LogPurchase takes whole currency units, so 499 cents becomes 4.99; only successful
			// validations are reported as purchases.
			if (success)
				FB.LogPurchase((float)valueInCent / 100, currency);
		}

		public void TrackRewardedVideoAvailable(float timeSinceStart)
		{
			string eventId = "rewarded_video_available";
			var param = new Dictionary<string, object> {
			{"time_since_start", timeSinceStart}};

			FB.LogAppEvent(eventId, null, param);
		}

		public void SetUserProperty(string key, string v) { }
	}
}
