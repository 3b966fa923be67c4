// Stand-in for the unbiased time service (UnbiasedTimeManager.UnbiasedTime): a clock in seconds
// kept in PlayerPrefs, moved by the engine's frame time while running and, on Initialize, by the
// wall-clock gap since it was last stored, so time away counts. It has no time server, so it
// never fails.
using System;
using System.Globalization;
using UnityEngine;

namespace UnbiasedTimeManager
{
	public class UnbiasedTime : MonoBehaviour
	{
		const string ClockKey = "UnbiasedTime.Seconds";
		const string WallClockKey = "UnbiasedTime.WallClockTicks";
		const float StoreInterval = 10f;

		static UnbiasedTime instance;

		/// <summary>
		/// Created on first access, on its own GameObject that survives scene loads.
		/// </summary>
		public static UnbiasedTime Instance
		{
			get
			{
				if (instance == null)
				{
					var go = new GameObject("UnbiasedTime");
					DontDestroyOnLoad(go);
					instance = go.AddComponent<UnbiasedTime>();
				}
				return instance;
			}
		}

		public bool initialized;
		public bool failed;
		public double timeInSeconds;

		float timeSinceStore;

		/// <summary>
		/// Loads the stored clock and adds the wall-clock time since it was stored (never less
		/// than zero).
		/// </summary>
		public void Initialize()
		{
			timeInSeconds = 0;
			if (PlayerPrefs.HasKey(ClockKey) && PlayerPrefs.HasKey(WallClockKey))
			{
				timeInSeconds = double.Parse(PlayerPrefs.GetString(ClockKey), CultureInfo.InvariantCulture);
				var storedWallClock = new DateTime(long.Parse(PlayerPrefs.GetString(WallClockKey), CultureInfo.InvariantCulture), DateTimeKind.Utc);
				double away = (DateTime.UtcNow - storedWallClock).TotalSeconds;
				if (away > 0)
					timeInSeconds += away;
				Debug.Log("[UnbiasedTime] Loaded clock, " + away + " s since last stored");
			}
			initialized = true;
			store();
			Debug.Log("[UnbiasedTime] Initialized at " + timeInSeconds);
		}

		public void SetTime(double time)
		{
			Debug.Log("[UnbiasedTime] SetTime " + time);
			timeInSeconds = time;
			store();
		}

		/// <summary>
		/// The clock is local, so asking for the time answers at once.
		/// </summary>
		public double GetTime()
		{
			return timeInSeconds;
		}

		void Update()
		{
			if (!initialized)
				return;
			timeInSeconds += Time.unscaledDeltaTime;
			timeSinceStore += Time.unscaledDeltaTime;
			if (timeSinceStore >= StoreInterval)
				store();
		}

		void OnApplicationPause(bool pause)
		{
			if (pause && initialized)
			{
				store();
				PlayerPrefs.Save();
			}
		}

		void store()
		{
			timeSinceStore = 0;
			PlayerPrefs.SetString(ClockKey, timeInSeconds.ToString("R", CultureInfo.InvariantCulture));
			PlayerPrefs.SetString(WallClockKey, DateTime.UtcNow.Ticks.ToString(CultureInfo.InvariantCulture));
		}
	}
}
