/*
 * Tweens a UI graphic's color from color1 toward color2 while enabled, either once or back and
 * forth forever, and on disable kills the tween and restores color1.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

namespace Melnovia
{
	public class ColorAnimation : MonoBehaviour
	{
		public Graphic TargetImage;
		public float Duration = 0.5f;
		public Color color1 = Color.white;
		public Color color2 = Color.green;
		public bool Linear;
		public bool DontLoop;

		/// <summary>
		/// Uses the assigned graphic, or an Image on this object when TargetImage is null.
		/// </summary>
		private Graphic target { get { return TargetImage ?? GetComponent<Image>(); } }
		private Tweener tween;
		
		public void OnEnable()
		{
			if (DontLoop)
			{
				target.color = color1;
				// One-shot mode resets to color1 first, so each enable replays the full fade.
				tween = target.DOColor(color2, Duration).SetEase(Linear ? Ease.Linear : Ease.InCirc);
			}
			else
				tween = target.DOColor(color2, Duration).SetEase(Linear ? Ease.Linear : Ease.InCirc).SetLoops(-1, LoopType.Yoyo);
		}

		public void OnDisable()
		{
			if (tween != null)
			{
				tween.Kill();
				tween = null;
			}
			target.color = color1;
		}
	}
}
