// Stand-in for Unity's UnityEngine.Social and the platform's sign-out: a local sign-in and out;
// reported achievement progress and leaderboard scores are kept (Achievements, Scores) and
// logged, the screens are only logged;
// each run of the engine (EngineLoop.Reset) starts signed out with nothing reported, as a new app start.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public static class Social
	{
		static LocalUser user = new LocalUser();

		public static readonly Dictionary<string, double> Achievements = new Dictionary<string, double>();
		public static readonly Dictionary<string, long> Scores = new Dictionary<string, long>();

		public static ILocalUser localUser
		{
			get { return user; }
		}

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			if (!user.authenticated)
			{
				Debug.Log("[Social] ReportProgress " + achievementID + " refused: not signed in");
				callback(false);
				return;
			}
			Achievements[achievementID] = progress;
			Debug.Log("[Social] ReportProgress " + achievementID + " " + progress);
			callback(true);
		}

		public static void ReportScore(long score, string board, Action<bool> callback)
		{
			if (!user.authenticated)
			{
				Debug.Log("[Social] ReportScore " + board + " refused: not signed in");
				callback(false);
				return;
			}
			Scores[board] = score;
			Debug.Log("[Social] ReportScore " + board + " " + score);
			callback(true);
		}

		/// <summary>Signs the local user out: the next Authenticate signs a local player in again.</summary>
		public static void SignOut()
		{
			user = new LocalUser();
			Debug.Log("[Social] Signed out");
		}

		internal static void Reset()
		{
			user = new LocalUser();
			Achievements.Clear();
			Scores.Clear();
		}

		public static void ShowAchievementsUI()
		{
			Debug.Log("[Social] ShowAchievementsUI");
		}

		public static void ShowLeaderboardUI()
		{
			Debug.Log("[Social] ShowLeaderboardUI");
		}
	}
}
