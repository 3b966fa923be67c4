/*
 * Plays one-shot sound effects through a shared AudioSource and drops repeats of the same clip
 * name that come within 0.05 seconds. Per-name timers live in a static map that Update advances
 * each frame.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melnovia
{
	public class SoundManager : MonoBehaviour
	{
		private class SoundData
		{
			/// <summary>
			/// Starts at the maximum so a clip's first play is never throttled.
			/// </summary>
			public float timeSinceLastPlay = float.MaxValue;
		}

		private const float TIME_BETWEEN_SOUNDS = 0.05f;
		private static Dictionary<string, SoundData> lastPlayedMap = new Dictionary<string, SoundData>();

		public SoundManager()
		{
			SoundManager.Instance = this;
		}

		public static SoundManager Instance { get; private set; }

		public void Start()
		{
			this.audioSorce = base.GetComponent<AudioSource>();
		}

		public void Update()
		{
			foreach (var kv in lastPlayedMap)
			{
				kv.Value.timeSinceLastPlay += Time.deltaTime;
			}
		}

		public static void PlaySound(string sound)
		{
			var res = Resources.Load<AudioClip>(sound);
			if (res == null)
			{
				Debug.LogWarning("Sound not found: " + sound);
				return;
			}
			PlaySound(res);
		}

		public static void PlaySound(AudioClip sound)
		{
			SoundData d;
			// Throttling is keyed by clip name, so distinct clips sharing a name share one timer.
			if (lastPlayedMap.ContainsKey(sound.name))
			{
				d = lastPlayedMap[sound.name];
			}
			else
			{
				d = new SoundData();
				lastPlayedMap[sound.name] = d;
			}
			if (SoundManager.Instance == null)
			{
				return;
			}
			if (SoundManager.Instance.isActiveAndEnabled && d.timeSinceLastPlay > TIME_BETWEEN_SOUNDS) 
			{
				if (SoundManager.Instance.audioSorce != null)
				{
					SoundManager.Instance.audioSorce.PlayOneShot(sound);
				}
				// The timer resets even when no AudioSource was found.
				d.timeSinceLastPlay = 0f;
			}
		}

		private AudioSource audioSorce;
	}
}
