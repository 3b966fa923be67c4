/*
 * Slides a data-bound UI panel in from the right and slides it back out after a countdown. Awake
 * records the panel's resting anchored position and an off-screen start point one rect width to
 * its right, then parks the panel there. A true value plays the fly-in tween and restarts the
 * countdown. Update lowers the countdown only while the panel sits exactly at rest, and plays the
 * fly-out once it runs out and no tween is in flight. Each frame Update also reads the upgrade
 * context from the grandparent ContextHolder: a new component name snaps the panel off-screen, a
 * lock disables the button and empties the timer, and CanUpgrade turning true while the panel is
 * shown also empties it.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Slash.Unity.DataBind.Foundation.Setters;
using DG.Tweening;
using Melnovia;
using Slash.Unity.DataBind.Core.Presentation;

namespace IdleRocket
{
    public class FlyInActivate : SingleSetter<bool>
    {
        public Button Button;
        public float Time = 3f;
        /// <summary>
        /// Seconds left before the shown panel flies out. Update lowers it only while the panel is
        /// at basePos.
        /// </summary>
        float runningTime;
        
        ContextHolder contextHolder;
        RocketUpgradeableComponentContext context;
        RocketUpgradeableComponentContext temp;

        Sequence seq;

        RectTransform rect;
        Vector2 basePos;
        Vector2 animFrom;
        /// <summary>
        /// Set while either tween plays and cleared by the tween's final callback. AnimIn and
        /// Update both refuse to start a new move while it is set.
        /// </summary>
        bool animRunning;

        bool lastCanUpgrade = true;

        private void Awake()
        {
            base.Awake();
            if (rect == null)
            {
                rect = GetComponent<RectTransform>();
            }
            // The start point is one panel width to the right at the same height. For example, an
            // anchored position of (0, 20) with width 300 gives animFrom (300, 20).
            animFrom = new Vector2(rect.anchoredPosition.x + rect.rect.width, rect.anchoredPosition.y);
            basePos = rect.anchoredPosition;
            rect.anchoredPosition = animFrom;
        }

        protected override void OnValueChanged(bool newValue)
        {
            if (newValue)
            {
                AnimIn();
            }
            else if (!newValue && rect.anchoredPosition != animFrom)
            {
                // A false value doesn't hide the panel at once. It refills the countdown, so
                // Update slides the panel out after Time seconds, unless it is already parked
                // off-screen.
                runningTime = Time;
            }
        }

        public void AnimIn()
        {
            // This skips a panel that is already fully shown, and any call made while a tween is
            // moving.
            if (rect.anchoredPosition != basePos && !animRunning)
            {
                if (seq != null)
                {
                    // Kill(false) stops the old tween where it is without jumping to its end. The
                    // next line then snaps the panel to animFrom anyway.
                    seq.Kill(false);
                }
                rect.anchoredPosition = animFrom;
                animRunning = true;
                seq = DOTween.Sequence();
                seq.Insert(0, rect.DOAnchorPos(basePos, 0.6f).SetEase(Ease.InCirc));
                seq.AppendCallback(() => { animRunning = false; });
                runningTime = Time;
            }
        }

        public void ResetTimer()
        {
            runningTime = Time;
        }

        public void AnimOut()
        {
            if (seq != null)
            {
                seq.Kill(false);
            }
            animRunning = true;
            seq = DOTween.Sequence();
            rect.anchoredPosition = basePos;
            seq.Insert(0, rect.DOAnchorPos(animFrom, 0.4f).SetEase(Ease.InCirc));
            seq.AppendCallback(() => { animRunning = false; });
        }

        public void Update()
        {
            if(contextHolder == null)
            {
                // The context is expected on the ContextHolder two levels up the hierarchy. It is
                // cached, and only this first frame reads it directly.
                contextHolder = transform.parent.parent.GetComponent<ContextHolder>();
                context = contextHolder.Context as RocketUpgradeableComponentContext;
            }
            else
            {
                temp = contextHolder.Context as RocketUpgradeableComponentContext;
                // The holder can be given another component's context. A changed ComponentName
                // counts as a switch, so the panel is parked off-screen and the CanUpgrade edge
                // tracking starts over.
                if (!temp.ComponentName.Equals(context.ComponentName))
                {
                    context = temp;
                    rect.anchoredPosition = animFrom;
                    lastCanUpgrade = true;
                    context = temp;
                }
                else
                {
                    // This fires only on CanUpgrade changing from false to true while the panel is
                    // fully shown. Emptying the timer makes this same Update start the fly-out.
                    if(lastCanUpgrade != context.CanUpgrade && context.CanUpgrade && rect.anchoredPosition == basePos)
                    {
                        runningTime = 0;
                    }
                    lastCanUpgrade = context.CanUpgrade;
                }
            }
            Button.interactable = !context.IsLocked;
            if (context.IsLocked)
            {
                runningTime = 0;
            }
            // Comparing against exact basePos keeps the countdown frozen while the panel is hidden
            // or still sliding.
            if (rect.anchoredPosition == basePos)
            {
                runningTime -= UnityEngine.Time.deltaTime;
                if (runningTime <= 0 && !animRunning)
                {
                    AnimOut();
                }
            }
        }
    }
}
