// Stand-in for the Answers analytics SDK (Fabric Answers) as the framework's third TrackingProvider:
// compiled into the game's assembly; every call is only logged.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Melnovia
{
	public class Answers : TrackingProvider
	{
		static void log(string call, string text)
		{
			Debug.Log("[Answers] " + call + " " + text);
		}

		static string join(Dictionary<string, object> parameters)
		{
			return parameters == null ? string.Empty : string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value));
		}

		public void SetUserId(string id)
		{
			log("SetUserId", id);
		}

		public void TrackException(string exception, Exception e)
		{
			log("TrackException", exception + (e != null ? " (" + e.Message + ")" : string.Empty));
		}

		public void TrackEvent(string eventId)
		{
			log("TrackEvent", eventId);
		}

		/// <summary>
		/// Parameters end up only in the log text as key=value pairs, and a null dictionary gives
		/// empty braces. No custom event is recorded, unlike a real Answers call.
		/// </summary>
		public void TrackEvent(string eventId, Dictionary<string, object> parameters)
		{
			log("TrackEvent", eventId + " {" + join(parameters) + "}");
		}

		public void TrackLinearProgress(string lastStep)
		{
			log("TrackLinearProgress", lastStep);
		}

		public void TrackTransaction(string transactionId, bool buy, bool consume)
		{
			log("TrackTransaction", transactionId + " buy=" + buy + " consume=" + consume);
		}

		public void TrackRewardedVideo(string placement)
		{
			log("TrackRewardedVideo", placement);
		}

		public void TrackRewardedVideoAvailable(float timeSinceStart)
		{
			log("TrackRewardedVideoAvailable", timeSinceStart.ToString());
		}

		public void TrackOpenedStore(string referrer = null)
		{
			log("TrackOpenedStore", referrer);
		}

		public void TrackClickIAPButton(string transactionId, string referrer = null)
		{
			log("TrackClickIAPButton", transactionId + " referrer=" + referrer);
		}

		public void TrackPurchaseFlowFinished(bool success, string referrer = null)
		{
			log("TrackPurchaseFlowFinished", success + " referrer=" + referrer);
		}

		public void TrackPurchaseValidationDone(bool success, string transactionId, string currency, int valueInCent, string referrer = null)
		{
			log("TrackPurchaseValidationDone", success + " " + transactionId + " " + valueInCent + " " + currency + " referrer=" + referrer);
		}

		public void SetUserProperty(string key, string v)
		{
			log("SetUserProperty", key + "=" + v);
		}
	}
}
