/*
 * Shows a loading indicator when enabled, then checks each frame whether an ad is ready for
 * VideoPlacement and finally shows the available or not-available object. The check ends after
 * VideoCheckTime seconds, or once an ad is found and at least one second has passed, so loading
 * shows for at least a second; an ad found at 0.2 s is shown at 1 s.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;



namespace IdleRocket
{
	public class VideoLoader : MonoBehaviour
	{
		public float VideoCheckTime = 3;
		public Transform VideoAvailable;
		public Transform VideoLoading;
		public Transform VideoNotAvailable;

		public string VideoPlacement;


		void OnEnable()
		{
			VideoAvailable.gameObject.SetActive( false );
			VideoNotAvailable.gameObject.SetActive( false );
			VideoLoading.gameObject.SetActive( true );
			StopAllCoroutines();
			StartCoroutine( Timer() );
		}

		private IEnumerator Timer()
		{
			float timer = 0;
			bool foundVideo = false;
			while(timer < VideoCheckTime && (!foundVideo || timer < 1 ))
			{
				foundVideo = Melnovia.MelnoviaMain.Instance.PlatformManager.IsAdAvailableForPlacement( VideoPlacement );
				timer += Time.deltaTime;
				yield return 0;
			}
			VideoLoading.gameObject.SetActive( false );
			if(foundVideo)
			{
				VideoAvailable.gameObject.SetActive( true );
			}
			else
			{
				VideoNotAvailable.gameObject.SetActive( true );
			}
		}
	}
}
