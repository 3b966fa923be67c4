// Stand-in for the ad mediation SDK behind PlatformManager: a rewarded video is ready for every
// placement, and a shown video plays until the next frame and reports it was watched to the end.
using System;
using UnityEngine;

namespace Ads
{
	public static class RewardedVideo
	{
		public static bool IsAvailable(string placement)
		{
			return true;
		}

		/// <summary>
		/// onFinished(true) is called on the next frame, when the video has been watched.
		/// </summary>
		public static void Show(string placement, Action<bool> onFinished)
		{
			Debug.Log("[Ads] Showing rewarded video for placement " + placement);
			var go = new GameObject("RewardedVideo " + placement);
			go.AddComponent<RewardedVideoPlayback>().Begin(placement, onFinished);
		}
	}

	public class RewardedVideoPlayback : MonoBehaviour
	{
		string placement;
		Action<bool> onFinished;

		internal void Begin(string placement, Action<bool> onFinished)
		{
			this.placement = placement;
			this.onFinished = onFinished;
		}

		void Update()
		{
			Action<bool> callback = onFinished;
			onFinished = null;
			Destroy(gameObject);
			if (callback != null)
			{
				Debug.Log("[Ads] Rewarded video for placement " + placement + " watched to the end");
				callback(true);
			}
		}
	}
}
