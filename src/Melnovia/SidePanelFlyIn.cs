/*
 * On enable, moves this panel off to the right by the root's width times the canvas scale factor,
 * then slides it back in with a small bounce.
 */
using UnityEngine;
using DG.Tweening;

namespace Melnovia
{
    public class SidePanelFlyIn : MonoBehaviour
    {
        RectTransform root;
        RectTransform uiTransform;

        /// <summary>
        /// Runs on each enable, so re-enabling the object replays the fly-in from the off-screen
        /// start.
        /// </summary>
        private void OnEnable()
        {
            //get root UI item
            root = transform.root.GetComponent<RectTransform>();
            //get this UI item
            uiTransform = GetComponent<RectTransform>();

            //set initial position off screen
            uiTransform.anchoredPosition = new Vector2(root.rect.width * DpCanvasScaler.CurrentScaleFactor, uiTransform.anchoredPosition.y);

            //tween sequentially
            Sequence uiSequence = DOTween.Sequence();
            // After a two-second wait, the panel slides to x 0 over 0.7 seconds, overshoots to 10
            // scaled units, then settles back at 0. That adds 0.2 seconds more. The y value is
            // read once, when these tweens are built.
            uiSequence.PrependInterval(2)
                .Append(uiTransform.DOAnchorPos(new Vector2(0, uiTransform.anchoredPosition.y), 0.7f).SetEase(Ease.InCubic))
                .Append(uiTransform.DOAnchorPos(new Vector2(10 * DpCanvasScaler.CurrentScaleFactor, uiTransform.anchoredPosition.y), 0.1f).SetEase(Ease.InCubic))
                .Append(uiTransform.DOAnchorPos(new Vector2(0, uiTransform.anchoredPosition.y), 0.1f).SetEase(Ease.InCubic));
        }
    }
}
