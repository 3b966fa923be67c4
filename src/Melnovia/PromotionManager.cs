using System;
using System.Collections.Generic;
using UnityEngine;

namespace Melnovia
{
	// Activate Promotions from the Constants, which can be remote values or simply use Preview / test
	public class PromotionManager : MonoBehaviour
	{
		public static string IS_PROMO_EFFECT = "IsPromoEffect";
		public static string IS_EVENT = "IsEvent";
		public static string IS_EVENT_ANNOUNCEMENT = "IsEventAnnouncement";
		private static string[] EMPTY_ARRAY = new string[0];

		// keep constants (or internals) version to also respect if local constants are set
		private int constantsVersion = -1;

		// create the promo definitions from the string data list
		private class PromoDefinition
		{
			private enum PromoFlags
			{
				/// <summary>
				/// Each flag is a single bit of the ulong parsed from the definition string, so
				/// flags combine by adding their values. For example, 3 means OnlyOnce together
				/// with EndIsDuration.
				/// </summary>
				OnlyOnce                = 1 << 0,
				EndIsDuration           = 1 << 1, // promo end is a time frame it is active as a promo, not an end time
				IsUserTime              = 1 << 2,
				IsNetworkTime           = 1 << 3,
				IsTimeSinceLastPromo    = 1 << 4, // start time is a time after the end time
				OnlyWillSpend           = 1 << 5,
				OnlyWillChurn           = 1 << 6,
				OnlyNeverPaid           = 1 << 7,
				OnlyPaid                = 1 << 8,
				Min3d                   = 1 << 9,
				Min7d                   = 1 << 10,
				Duration15Min			= 1 << 11,
			}
			public string PromoName;
			public double PromoStart;
			public double PromoEnd;
			// <start>-<end>-<PromoName>-<Flags, ulong>
			public ulong Flags;

			public bool FlagOnlyOnce { get { return (Flags & (ulong)PromoFlags.OnlyOnce) != 0; } }
			public bool FlagEndIsDuration { get { return (Flags & (ulong)PromoFlags.EndIsDuration) != 0; } }
			public bool FlagIsUserTime { get { return (Flags & (ulong)PromoFlags.IsUserTime) != 0; } }
			public bool FlagIsNetworkTime { get { return (Flags & (ulong)PromoFlags.IsNetworkTime) != 0; } }
			public bool FlagIsTimeSinceLastPromo { get { return (Flags & (ulong)PromoFlags.IsTimeSinceLastPromo) != 0; } }
			public bool FlagOnlyWillSpend { get { return (Flags & (ulong)PromoFlags.OnlyWillSpend) != 0; } }
			public bool FlagOnlyWillChurn { get { return (Flags & (ulong)PromoFlags.OnlyWillChurn) != 0; } }
			public bool FlagOnlyNeverPaid { get { return (Flags & (ulong)PromoFlags.OnlyNeverPaid) != 0; } }
			public bool FlagOnlyPaid { get { return (Flags & (ulong)PromoFlags.OnlyPaid) != 0; } }
			public bool FlagMin3d { get { return (Flags & (ulong)PromoFlags.Min3d) != 0; } }
			public bool FlagMin7d { get { return (Flags & (ulong)PromoFlags.Min7d) != 0; } }
			public bool FlagDuration15Min { get { return (Flags & (ulong)PromoFlags.Duration15Min) != 0; } }
		}

		private PromoDefinition createDefinitionFromString(string promoString)
		{
			// The format is "<start>-<end>-<name>-<flags>" split on '-'. A name that contains '-'
			// shifts the fields, and fewer than four parts throws IndexOutOfRangeException.
			// Malformed numbers make Parse throw, which aborts the whole getPromos rebuild.
			var split = promoString.Split('-');
			string name = split[2];
			ulong flags = ulong.Parse(split[3]);
			var def = new PromoDefinition();
			def.PromoName = name;
			def.Flags = flags;


			var start = double.Parse(split[0]);
			var end = double.Parse(split[1]);
			// Times that are not network times are given in minutes and are stored in seconds. For
			// example, start 30 becomes 1800. Network times stay as Unix seconds.
			if(!def.FlagIsNetworkTime)
			{
				start *= 60.0;
				end *= 60.0;
			}

			def.PromoStart = start;
			def.PromoEnd = end;

			return def;
		}

		// return the definitions
		private List<PromoDefinition> userPromos;
		private List<PromoDefinition> getPromos()
		{
			int version = Constants.Instance.Version;
			// The list is rebuilt only when the Constants version changes, so changes to remote
			// definitions take effect without a restart. Within one version, the same instances
			// are reused.
			if (userPromos == null || constantsVersion != version)
			{
				// get the list of promo definitions
				userPromos = new List<PromoDefinition>();
				string promoDefinitionList = Constants.Instance.GetRemoteString("PromoDefinitions", loggable: true, user: false);
				// PromoDefinitions is a comma-separated list of further remote keys. Each key
				// holds its own comma-separated promo strings.
				var allPromoDefinitionKeys = string.IsNullOrEmpty(promoDefinitionList) ? EMPTY_ARRAY : promoDefinitionList.Split(',');

				// for all promo definition keys get the actual definition
				foreach (var promoKey in allPromoDefinitionKeys)
				{
					// A missing key yields no definitions rather than an exception.
					string promoString = Constants.Instance.GetRemoteString(promoKey, loggable: true, user:false) ?? string.Empty;
					var promoStrings = string.IsNullOrEmpty(promoString) ? EMPTY_ARRAY : promoString.Split(',');
					for(int i =0; i<promoStrings.Length; ++i)
					{
						userPromos.Add(createDefinitionFromString(promoStrings[i]));
					}
				}

				// remember version
				constantsVersion = version;
			}

			return userPromos;
		}

		// history list
		private KeyValuePair<string, double>? getlastPromo(SerializedSaveType saveType, string promoProperty = null)
		{
			// This returns the saved entry with the greatest stored end time. On ties the earliest
			// entry wins, because an equal value is skipped.
			KeyValuePair<string, double>? lastPromo = null;

			foreach (var promoItem in saveType.PastPromotions)
			{
				// if not existing don't look at it
				if(MelnoviaMain.Instance.DataManager.ContainsTransactionDefinition(promoItem.Key))
				{
					// replace active promo
					if(lastPromo.HasValue)
					{
						// if the next promo is later transparently replace the last'
						if (promoItem.Value <= lastPromo.Value.Value)
						{
							continue;
						}
					}

					// Newer entries that lack the property do not displace an older match. The
					// filter only applies once an entry has passed the "later than current" check.
					if(string.IsNullOrEmpty(promoProperty) || MelnoviaMain.Instance.DataManager.GetTransactionDefinition(promoItem.Key).Properties.ContainsKey(promoProperty))
						lastPromo = promoItem;
				}
			}

			return lastPromo;
		}
		private double getEndOfLastPromo(SerializedSaveType saveType)
		{
			// find the last done promo
			if (saveType.PastPromotions.Count > 0)
			{
				var lastPromo = getlastPromo(saveType);
				// This is 0 when no past promo still has a transaction definition. As a result,
				// "time since last promo" counts from zero.
				return lastPromo.HasValue ? lastPromo.Value.Value : 0;
			}
			return 0.0;
		}
		private long nowToUnixTime()
		{
			var utcTimeNow = DateTime.UtcNow;
			var epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
			// This gives whole seconds since the Unix epoch in UTC and is compared against
			// network-time starts and ends.
			return Convert.ToInt64((utcTimeNow - epochStart).TotalSeconds);
		}

		// returns the permissable length of time the specified promo can last,
		// taking into account start and end times, per user configuration.
		// returns 0 if this promo should not be shown at this time :(
		private double shouldShowPromo(SerializedSaveType saveType, PromoDefinition def)
		{
			// if the requested promo isn't on our list of available promos, always return false
			if (!MelnoviaMain.Instance.DataManager.ContainsTransactionDefinition(def.PromoName))
				return 0.0;

			// if this promo is already in the list of past promotions, and it has the OnlyOnce flag, return false
			if (def.FlagOnlyOnce && saveType.PastPromotions.ContainsKey(def.PromoName))
				return 0.0;

			// if we only want this promo to show to people who haven't paid, return false if we aren't a non-payer
			if (def.FlagOnlyNeverPaid && MelnoviaMain.Instance.DataManager.GetItemAmount("RLM", 0.0) != 0)
				return 0.0;

			// or only to people who have paid, return false if we aren't a payer
			if (def.FlagOnlyPaid && MelnoviaMain.Instance.DataManager.GetItemAmount("RLM", 0.0) == 0)
				return 0.0;

			// if we only want this to show to users who have played for at least 3 days, return false if not
			if (def.FlagMin3d && (saveType.LastUpdateTime < 3.0 * 24.0 * 60.0 * 60.0))
				return 0.0;

			// if we only want this to show to users who have played for at least 7 days, return false if not
			if (def.FlagMin7d && (saveType.LastUpdateTime < 7 * 24.0 * 60.0 * 60.0))
				return 0.0;

			// if we want this to show only n seconds after the previous promo ended...
			if (def.FlagIsTimeSinceLastPromo && getEndOfLastPromo(saveType) + def.PromoStart > saveType.LastUpdateTime)
				return 0.0;

			// lastly, if we only want this to show to people we think will spend, but the SDK thinks we
			// won't, return false
			if (def.FlagOnlyWillSpend && !Constants.Instance.GetRemoteBool("WillSpend", loggable: true, user: false))
				return 0.0;

			// or if we only want this to show to people we think are at risk of churning, but the SDK thinks we
			// won't, return false
			if (def.FlagOnlyWillChurn && !Constants.Instance.GetRemoteBool("WillChurn", loggable: true, user: false))
			{
				return 0.0;
			}

			// if none of the early-exits triggered, we need to figure out how long this promo should last.
			// if it's user specific....
			if (def.FlagIsUserTime)
			{
				// user needs to have started playing after promo start for it to show
				if (saveType.LastUpdateTime < def.PromoStart)
					return 0.0;

				// whether this promo is to be interpreted as an end time or a duration...
				if (def.FlagEndIsDuration)
				{
					// The configured end value is used as the duration. For example, end 60
					// minutes gives 3600 seconds.
					return def.PromoEnd;
				}

				// Duration15Min only applies when EndIsDuration is not set. It replaces the end
				// time with 900 seconds.
				if (def.FlagDuration15Min)
				{
					return 15.0 * 60.0;
				}

				// convert the end time to a duration
				return def.PromoEnd - saveType.LastUpdateTime;

			}
			// if it's network time specific...
			else if (def.FlagIsNetworkTime)
			{
				// convert now to network time so that we can compare it to the start and end times of the
				// promo
				long nowUnixTime = nowToUnixTime();

				// if this promo hasn't started and/or has already ended, return false
				if (def.PromoStart > nowUnixTime || def.PromoEnd < nowUnixTime)
				{
					return 0.0;
				}

				if (def.FlagDuration15Min)
				{
					return 15.0 * 60.0;
				}

				// convert the end time to a duration... note, this will no longer be a duration if the
				// timeFlag is set to use network time... the player may have cheated her clock to return
				// back to yesterday and enjoy a promo all over again!
				return def.PromoEnd - nowUnixTime;
			}
			return 0.0;
		}

		/// <summary>
		/// This only runs when the transaction exists and its item count is positive, so repeated
		/// calls do nothing once the effects are off.
		/// </summary>
		private void deactivatePromoEffects()
		{
			// reactivate the promotion disabling things
			if (MelnoviaMain.Instance.DataManager.ContainsTransactionDefinition("DeactivatePromoEffects") && MelnoviaMain.Instance.DataManager.GetItemAmount("DeactivatePromoEffects") > 0)
			{
				MelnoviaMain.Instance.DataManager.ExecuteTransaction("DeactivatePromoEffects", false, true);
			}
		}

		private string startPromo(SerializedSaveType saveType, string promoName, double endTime, string promoProperty)
		{
			if(!MelnoviaMain.Instance.DataManager.ContainsTransactionDefinition(promoName))
			{
				return null;
			}

			// save in mem progress
			saveType.PastPromotions[promoName] = endTime;

			Tracking.TrackEvent("StartPromo" + promoName);

			var def = MelnoviaMain.Instance.DataManager.GetTransactionDefinition(promoName);
			if(def.Properties != null)
			{
				bool promoFlag = def.Properties.ContainsKey(IS_PROMO_EFFECT);
				bool eventFlag = def.Properties.ContainsKey(IS_EVENT);
				bool eventAnnouncementFlag = def.Properties.ContainsKey(IS_EVENT_ANNOUNCEMENT);

				if (promoFlag)
				{
					// Previous promo effects are switched off before the new promo's transaction
					// runs, so only one set of effects is active at a time.
					deactivatePromoEffects();
				}
				if(promoFlag || eventFlag || eventAnnouncementFlag)
				{
					MelnoviaMain.Instance.DataManager.ExecuteTransaction(promoName, true, true);
				}
			}
			// start promo (only for this property)
			if (string.IsNullOrEmpty(promoProperty) || (def.Properties != null && def.Properties.ContainsKey(promoProperty)))
			{
				return promoName;
			}
			return null;
		}

		// check if a time for the promo has been stored in the savegame
		public double GetPromoEnd(SerializedSaveType saveType, string promoName)
		{
			return saveType.PastPromotions.ContainsKey(promoName)
				? saveType.PastPromotions[promoName] : 0.0;
		}

		public string GetCurrentPromo(SerializedSaveType saveType, string promoProperty)
		{
			var lastPromo = getlastPromo(saveType, promoProperty);
			if (lastPromo.HasValue)
			{
				// here the time based approach, active promos saved
				var remainingTime = lastPromo.Value.Value - saveType.LastUpdateTime;
				if (remainingTime > 0)
				{
					return lastPromo.Value.Key;
				}
			}

			// for all promos
			var promos = getPromos();
			for (int i = 0; i < promos.Count; ++i)
			{
				var def = promos[i];
				// get the time end of the promo
				double endTimeOfPromo = shouldShowPromo(saveType, def);

				// if we have a promo active means we have a positive duration
				if (endTimeOfPromo > 0.0)
				{
					// only if it has the correct property
					if (string.IsNullOrEmpty(promoProperty) || MelnoviaMain.Instance.DataManager.GetTransactionDefinition(def.PromoName).Properties.ContainsKey(promoProperty))
					{
						Debug.Log("Start promo " + def.PromoName + " with duration " + endTimeOfPromo);
						return startPromo(saveType, def.PromoName, (saveType.LastUpdateTime + endTimeOfPromo), promoProperty);
					}
				}
			}
			// if no promo has been shown, deactivate current promotion disabling things
			if (string.IsNullOrEmpty(promoProperty) || promoProperty.Equals(IS_PROMO_EFFECT))
			{
				deactivatePromoEffects();
			}

			return null;
		}

		public void ConsumePromo(SerializedSaveType saveType, string promoName, bool inactiveToo = false)
		{
			// only if no promo is running atm
			if(!inactiveToo && GetRemainingPromoTime(saveType, promoName) <= 0.0)
			{
				return;
			}
			Tracking.TrackEvent("ConsumePromo" + promoName);

			// Setting the end to now makes the remaining time 0 and keeps the name in the history
			// for OnlyOnce.
			saveType.PastPromotions[promoName] = saveType.LastUpdateTime;
		}

		public bool HadPromo(SerializedSaveType saveType, string promoName)
		{
			return saveType.PastPromotions.ContainsKey(promoName);
		}

		// here use the start time preferrable or the previous promo
		public double GetRemainingPromoTime(SerializedSaveType saveType, string promoName)
		{
			var relPromoTime = 0.0;
			if (string.IsNullOrEmpty(promoName))
			{
				// An empty name means the remaining time of whichever saved promo ends last.
				relPromoTime = getEndOfLastPromo(saveType);
			}
			else if (saveType.PastPromotions.ContainsKey(promoName))
			{
				relPromoTime = saveType.PastPromotions[promoName];
			}
			// The result is never negative: 0 when the promo has ended or is unknown.
			return relPromoTime > saveType.LastUpdateTime ? relPromoTime - saveType.LastUpdateTime : 0.0;
		}

		public double GetTimeToPromoStart(SerializedSaveType saveType, string promoName)
		{
			var promos = getPromos();
			for (int i = 0; i < promos.Count; ++i)
			{
				var def = promos[i];

				// if we specify this promoName
				if (def.PromoName.Equals(promoName))
				{
					if (def.FlagOnlyOnce && saveType.PastPromotions.ContainsKey(def.PromoName))
						return 0.0;

					// if we only want this to show to people who haven't paid, return false if we aren't a non-payer
					if (def.FlagOnlyNeverPaid && MelnoviaMain.Instance.DataManager.GetItemAmount("RLM", 0.0) != 0)
						return 0.0;

					// or only to people who have paid, return false if we aren't a payer
					if (def.FlagOnlyPaid && MelnoviaMain.Instance.DataManager.GetItemAmount("RLM", 0.0) == 0)
						return 0.0;

					// if we only want this to show to users who have played for at least 3 days, return false if not
					if (def.FlagMin3d && (saveType.LastUpdateTime < 3.0 * 24.0 * 60.0 * 60.0))
						return 0.0;

					// if we only want this to show to users who have played for at least 7 days, return false if not
					if (def.FlagMin7d && (saveType.LastUpdateTime < 7 * 24.0 * 60.0 * 60.0))
						return 0.0;

					// if we want this to show only n seconds after the previous promo ended...
					if (def.FlagIsTimeSinceLastPromo && getEndOfLastPromo(saveType) + def.PromoStart > saveType.LastUpdateTime)
						return 0.0;

					// lastly, if we only want this to show to people we think will spend, but the SDK thinks we
					// won't, return false
					if (def.FlagOnlyWillSpend && !Constants.Instance.GetRemoteBool("WillSpend", loggable: true, user: false))
						return 0.0;

					// or if we only want this to show to people we think are at risk of churning, but the SDK thinks we
					// won't, return false
					if (def.FlagOnlyWillChurn && !Constants.Instance.GetRemoteBool("WillChurn", loggable: true, user: false))
					{
						return 0.0;
					}

					// if none of the early-exits triggered, we need to figure out how long until this promo starts.
					// if it's user specific....
					if (def.FlagIsUserTime && saveType.LastUpdateTime < def.PromoStart)
					{
						return def.PromoStart - saveType.LastUpdateTime;
					}
					// if it's network time specific...
					else if (def.FlagIsNetworkTime)
					{
						// convert now to network time so that we can compare it to the start and end times of the
						// promo
						long nowUnixTime = nowToUnixTime();

						// if this promo hasn't started yet, return the time until it starts
						if (nowUnixTime < def.PromoStart)
						{
							return def.PromoStart - nowUnixTime;
						}
					}
				}
			}
			return 0.0;
		}
	}
}
