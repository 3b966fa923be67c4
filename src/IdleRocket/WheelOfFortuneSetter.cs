/*
 * Spins a wheel-of-fortune transform to the slot given by a bound int, then reports the won item.
 * When the value changes and the wheel is neither locked nor spinning, it computes a target angle
 * and starts SpinTheWheel. That coroutine drives the rotation along a randomly chosen animation
 * curve for 3 to 5 seconds. It then reads the rolled chance from the WheelOfFortuneContext,
 * creates a feedback context, shows the highlight, and refreshes premium currency and the
 * inventory.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Slash.Unity.DataBind.Core.Presentation;
using Slash.Unity.DataBind.Foundation.Setters;
using TMPro;
using UnityEngine;

namespace IdleRocket
{
    /// <summary>
    /// Sets the value of a property to a component.
    /// </summary>
    public class WheelOfFortuneSetter : SingleSetter<int>
    {
        public List<AnimationCurve> animationCurves;
        public Transform ButtonHolder;
        public Transform Highlight;
        public ContextHolder gameContextHolder;
        public ContextHolder wheelContextHolder;
        private IdleRocketGameContext gameContext;
        private bool isSpinning;
        /// <summary>
        /// Starts true and is cleared 0.1 seconds after each enable, so a value bound while
        /// enabling does not start a spin.
        /// </summary>
        private bool isLocked = true;
        /// <summary>
        /// Degrees per wheel slot, set to 45 in Start.
        /// </summary>
        private float anglePerItem;
        private int randomTime;
        private int itemNumber;

        protected void Start()
        {
            base.Start();
            isSpinning = false;
            anglePerItem = 45;
            gameContext = gameContextHolder.Context as IdleRocketGameContext;
        }

        /// <summary>
        /// OnEnable runs before Start on first activation, so gameContext is also fetched here if
        /// it is still null.
        /// </summary>
        private void OnEnable()
        {
            isLocked = true;
            Highlight.gameObject.SetActive(false);
            StartCoroutine(Unlock());
            base.OnEnable();
            transform.eulerAngles = new Vector3(0, 0, 0);
            if (gameContext == null)
            {
                gameContext = gameContextHolder.Context as IdleRocketGameContext;
            }
        }


        void OnDisable()
        {
            // Clearing the flag lets the wheel accept a new value after being disabled during a
            // spin.
            isSpinning = false;
        }

        IEnumerator Unlock()
        {
            yield return new WaitForSeconds(0.1f);
            isLocked = false;
        }


        protected override void OnValueChanged(int newValue)
        {
            Highlight.gameObject.SetActive(false);
            if (!isSpinning)
            {
                // A value of -1 means there is no slot to spin to.
                if (newValue != -1 && !isLocked)
                {
                    transform.eulerAngles = Vector3.zero;
                    itemNumber = newValue;
                    // Random landing offset within the slot, between -45/2.2 (about -20.5) and
                    // 45/2.8 (about 16.1) degrees.
                    float randomAngle = Random.Range(-anglePerItem / 2.2f, anglePerItem / 2.8f);
                    // Two full turns plus the slot's angle: item 3 with offset 0 gives 720 + 2 *
                    // 45 = 810 degrees.
                    float maxAngle = 720 + (itemNumber - 1) * anglePerItem + randomAngle;

                    StartCoroutine(SpinTheWheel(Random.Range(3f, 5f), maxAngle, randomAngle));
                }
            }
        }

        IEnumerator SpinTheWheel(float time, float maxAngle, float randomOffset)
        {
            isSpinning = true;

            float timer = 0.0f;
            float startAngle = -anglePerItem / 2;
            // Subtracting startAngle (-22.5) adds half a slot, so the 810 example ends at 832.5
            // degrees.
            maxAngle = maxAngle - startAngle;

            //set initial random animation curve
            int animationCurveNumber = Random.Range(0, animationCurves.Count);

            // On each frame the angle is maxAngle times the curve's value at timer / time.
            while (timer < time)
            {
                //to calculate rotation
                float angle = maxAngle * animationCurves[animationCurveNumber].Evaluate(timer / time);
                transform.eulerAngles = new Vector3(0.0f, 0.0f, angle);

                timer += Time.deltaTime;

                yield return 0;
            }

            WheelOfFortuneContext wheelOfFortuneContext = wheelContextHolder.Context as WheelOfFortuneContext;
            ItemFeedbackTarget target;
            // The rolled chance type decides the feedback target: XP goes to the crew, Premium to
            // premium, and any other type to the inventory.
            if (wheelOfFortuneContext.Transaction.RandomResults[0].Chances[wheelOfFortuneContext.Roll].Type.Equals("XP"))
                target = ItemFeedbackTarget.Crew;
            else if (wheelOfFortuneContext.Transaction.RandomResults[0].Chances[wheelOfFortuneContext.Roll].Type.Equals("Premium"))
                target = ItemFeedbackTarget.Premium;
            else
                target = ItemFeedbackTarget.Inventory;

            string icon = Definitions.GetResourceDefinition(wheelOfFortuneContext.Transaction.RandomResults[0].Chances[wheelOfFortuneContext.Roll].Type).Icon;

            // Feedback is assigned and then cleared at once, so it is null when the spin ends.
            wheelOfFortuneContext.Feedback = new ItemShopItemFeedbackContext(false, icon, string.Empty, target, false);
            wheelOfFortuneContext.Feedback = null;

            Highlight.gameObject.SetActive(true);
            // Snaps to maxAngle after the loop, because the last frame's curve value may stop
            // short of the end.
            transform.eulerAngles = new Vector3(0.0f, 0.0f, maxAngle);
            // The highlight is rotated by the same random offset that went into the target angle.
            Highlight.transform.eulerAngles = new Vector3(0.0f, 0.0f, randomOffset);

            isSpinning = false;

            gameContext.UpdatePremium();
            gameContext.ItemShop.RebuildInventory();
        }



        public void Update()
        {
            // The spin button holder stays hidden for the whole spin.
            ButtonHolder.gameObject.SetActive(!isSpinning);
        }
    }
}
