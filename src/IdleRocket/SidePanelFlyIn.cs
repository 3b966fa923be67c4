/*
 * Runs once, on the first enable: moves the panel off to the right by the root width times the
 * scale factor, waits two seconds, eases it to x zero, then nudges it ten scaled units right and
 * back.
 */
using UnityEngine;
using Melnovia;
using UnityEngine.UI;
using DG.Tweening;

namespace IdleRocket {
	public class SidePanelFlyIn : MonoBehaviour {
		//components
		RectTransform root;
		RectTransform uiTransform;

		bool firstTime = true;
    
		void OnEnable () {
			// Later enables return here, so the panel keeps its position and the slide is not
			// replayed.
			if (!firstTime) {
				return;
			}

			firstTime = false;

			root = transform.root.GetComponent<RectTransform>();
			uiTransform = GetComponent<RectTransform>();	

			uiTransform.anchoredPosition = new Vector2(root.rect.width * DpCanvasScaler.CurrentScaleFactor, uiTransform.anchoredPosition.y);

			Sequence seq = DOTween.Sequence();
			seq.PrependInterval(2f);

			seq.Append(uiTransform.DOAnchorPos(new Vector2(0f, uiTransform.anchoredPosition.y), 0.7f, false).SetEase(Ease.InCubic));
			seq.Append(uiTransform.DOAnchorPos(new Vector2(10 * DpCanvasScaler.CurrentScaleFactor, uiTransform.anchoredPosition.y), 0.1f, false).SetEase(Ease.InCubic));
			seq.Append(uiTransform.DOAnchorPos(new Vector2(0f, uiTransform.anchoredPosition.y), 0.1f, false).SetEase(Ease.InCubic));
		}
	}
}
