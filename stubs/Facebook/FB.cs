// Stand-in for the Facebook SDK's Facebook.Unity.FB: Init calls back at once as initialized;
// app activation, app events and purchases are only logged.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Facebook.Unity
{
	public static class FB
	{
		public static bool IsInitialized { get; private set; }

		public static void Init(Action onInitComplete)
		{
			Debug.Log("[FB] Init");
			IsInitialized = true;
			onInitComplete();
		}

		public static void ActivateApp()
		{
			Debug.Log("[FB] ActivateApp");
		}

		public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
		{
			string text = parameters == null ? string.Empty : " " + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value));
			Debug.Log("[FB] LogAppEvent " + logEvent + (valueToSum.HasValue ? " " + valueToSum.Value : string.Empty) + text);
		}

		public static void LogPurchase(float logPurchase, string currency = null)
		{
			Debug.Log("[FB] LogPurchase " + logPurchase + " " + currency);
		}
	}
}
