/*
 * Gives a bounce and a resource text popup when clicked. The click only sets a flag, and the
 * effect plays in the first Update where the text animator is active in the hierarchy.
 */
using UnityEngine;
using Melnovia;
using DG.Tweening;

namespace IdleRocket
{
    public class IapUpgradeAnimation : MonoBehaviour
    {
        public OnButtonClickedTextAnimationWithTargetRocketStat UpgradeTextAnimator;

        bool triggerNextFrame;

        public void OnClick()
        {
            triggerNextFrame = true;
        }

        public void Update()
        {
            // The flag stays set until the animator is active, so a click made while it is hidden
            // plays later.
            if (triggerNextFrame && UpgradeTextAnimator.transform.gameObject.activeInHierarchy)
            {
                Sequence seq = DOTween.Sequence();
                seq.Append(transform.DOScale(new Vector3(1.1f, 1.1f, 1.1f), 0.1f));
                seq.Append(transform.DOScale(Vector3.one, 0.1f));
                // DoAnim is turned off around the call so the animator skips its own scale pulse,
                // because this object has just queued one.
                UpgradeTextAnimator.DoAnim = false;
                UpgradeTextAnimator.OnClick();
                UpgradeTextAnimator.DoAnim = true;
                triggerNextFrame = false;
            }
            
        }
    }
}
