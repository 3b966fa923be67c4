/*
 * Plays music clips through the AudioSource on this object, which callers reach statically through
 * the instance registered when it is constructed.
 */
using UnityEngine;

namespace Melnovia
{
	public class MusicManager : MonoBehaviour
	{
		public MusicManager()
		{
			MusicManager.Instance = this;
		}

		public static MusicManager Instance { get; private set; }

		public void Start()
		{
			this.audioSorce = base.GetComponent<AudioSource>();
		}

		public static void PlayMusic(string music)
		{
			MusicManager.PlayMusic(Resources.Load<AudioClip>(music));
		}

		public static void PlayMusic(AudioClip music)
		{
			// Start must have run first, since it fetches the AudioSource, and the new clip
			// replaces the one playing.
			MusicManager.Instance.audioSorce.clip = music;
			MusicManager.Instance.audioSorce.Play();
		}

		private AudioSource audioSorce;
	}
}
