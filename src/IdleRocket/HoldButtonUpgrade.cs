/*
 * Repeats an upgrade while a button is held, and speeds up the repeats. The button's down and up
 * handlers set or clear isPressed. Update starts a single coroutine once the button is pressed,
 * fetching the upgrade context from this object's ContextHolder at that point. The coroutine loops
 * while the button is pressed. It plays the text animation and waits a shrinking interval on each
 * pass. It stops itself once the context can no longer upgrade or reaches a tier upgrade.
 */
using System.Collections;
using UnityEngine;

namespace IdleRocket
{
    public class HoldButtonUpgrade : MonoBehaviour
    {
        bool isPressed;
        double timePressed;
        bool coroutineRunning;
        RocketUpgradeableComponentContext context;

        public double UpgradeCycleTime = 0.3f;
        public double MinCycleTime = 0.1f;
        public double CyclesUntilMinSpeed = 10d;

        public OnButtonClickedTextAnimationWithTargetRocketStat UpgradeTextAnimator;

        public void Update()
        {
            if (isPressed)
            {
                if (!coroutineRunning)
                {
                    // coroutineRunning keeps a held button from starting a second cycle. The
                    // context is read again every time a new hold begins.
                    context = GetComponent<Slash.Unity.DataBind.Core.Presentation.ContextHolder>().Context as RocketUpgradeableComponentContext;
                    StartCoroutine(UpgradeCycle());
                }
            }
        }

        public void OnButtonDown()
        {
            isPressed = true;
            timePressed = 0;
        }

        public void OnButtonUp()
        {
            isPressed = false;
        }

        IEnumerator UpgradeCycle()
        {
            coroutineRunning = true;
            int cycles = 0;
            while (isPressed)
            {
                // Clearing isPressed ends the loop, so holding on can't go past what can be bought
                // or into a tier upgrade.
                if (!context.CanUpgrade || context.IsTierUpgrade)
                {
                    isPressed = false;
                }
                else
                {
                    // The first pass only plays the text animation and waits. Repeated upgrades
                    // start on the second pass.
                    if (cycles > 0)
                    {
                        context.OnUpgrade(false);
                    }
                    if (UpgradeTextAnimator.transform.gameObject.activeInHierarchy)
                    {
                        UpgradeTextAnimator.OnClick();
                    }
                    // The wait eases from UpgradeCycleTime to MinCycleTime as cycles climbs toward
                    // CyclesUntilMinSpeed, and Lerp clamps it there. With the defaults, pass 0
                    // waits 0.3s, pass 5 waits 0.2s, and pass 10 and later wait 0.1s.
                    yield return new WaitForSeconds(Mathf.Lerp((float)UpgradeCycleTime, (float)MinCycleTime, (float)(cycles / CyclesUntilMinSpeed)));
                    cycles++;
                }
            }
            coroutineRunning = false;
        }
    }
}
