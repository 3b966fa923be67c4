/*
 * Shows a pooled icon that pops out from a button and flies to a HUD target whenever a feedback
 * context is bound. Start finds the pool by name if none is assigned. A null value, or a missing
 * pool, makes OnValueChanged do nothing. For each value, it takes an instance from the pool and
 * binds the value to it. It builds one DOTween sequence: scale up, settle, pause, move to the
 * transform chosen by the value's Target, then shrink. The instance goes back to the pool when the
 * sequence ends. If several instances are active at once, each new one is nudged by a random
 * offset so they don't stack.
 */
using DG.Tweening;
using Melnovia;
using Slash.Unity.DataBind.Core.Presentation;
using Slash.Unity.DataBind.Foundation.Setters;
using UnityEngine;

namespace IdleRocket
{
    public class ItemShopItemFeedbackSetter : SingleSetter<ItemShopItemFeedbackContext>
    {
        public TextPool Pool;
        public Transform ButtonTransform;
        public Transform TopBarTransform;
        public Transform ShopInventoryTransform;
        public Transform InventoryTransform;
        public Transform MoneyTransform;
        public Transform ScienceTransform;
        public Transform PremiumTransform;
        public Transform CrewTransform;
        public Transform TownViewTransform;
        public Transform StartButtonTransform;
        /// <summary>
        /// These are the targets for Component1, Component2 and Component3, in that order. Each
        /// slot needs a transform before its case runs.
        /// </summary>
        public Transform[] Components = new Transform[3];
        public float Spread = 75f;

        /// <summary>
        /// Without an assigned or found pool, Pool stays null and every later value is ignored.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            if (Pool == null)
            {
                GameObject poolHolder = GameObject.Find("ItemFeedbackPool");
                // If we can't find a holder, we are activiating from launchscreen, and can return
                if (poolHolder == null)
                {
                    return;
                }
                Pool = poolHolder.GetComponent<TextPool>();
            }
        }

        protected override void OnValueChanged(ItemShopItemFeedbackContext newValue)
        {
            if (newValue == null)
            {
                return;
            }

            if (Pool == null)
            {
                return;
            }

            // If no "LaunchButtonHolder" exists, an empty object with that name is created, so the
            // StartButton case always has a transform to fly to.
            if (StartButtonTransform == null)
            {
                GameObject startObject = GameObject.Find("LaunchButtonHolder");
                if (startObject == null)
                {
                    startObject = new GameObject("LaunchButtonHolder");
                }
                StartButtonTransform = startObject.transform;
            }

            // The pool can return null, for example when it has nothing to give. In that case the
            // feedback is skipped.
            GameObject container = Pool.PopInstance();

            if (container == null)
            {
                return;
            }

            container.GetComponent<ContextHolder>().Context = newValue;
            Transform t = container.transform;
            

            Sequence seq = DOTween.Sequence();
            // Without a ButtonTransform, the popup starts at this setter's own position.
            if (ButtonTransform == null)
            {
                t.transform.position = transform.position;
            }
            else
            {
                t.transform.position = ButtonTransform.position;
            }

            // The icon starts at zero scale so the first tween grows it from nothing.
            t.localScale = Vector3.zero;

            // The first and third steps each pick a random length from 0.1 to 0.3 seconds, so
            // popups fired together don't pulse in step.
            seq.Append(t.DOScale(Vector3.one * 1.5f, Random.Range(0.1f,0.3f)));
            if (Pool.GetActiveInstancesCount() > 1)
            {
                // The offset is random in both axes, within Spread units times the canvas scale
                // factor, and the move runs alongside the first scale step. A lone popup gets no
                // offset and stays on the button.
                seq.Insert(0, t.DOMove(t.transform.position + new Vector3(Random.Range(-Spread, Spread), Random.Range(-Spread, Spread), 0.25f) * DpCanvasScaler.CurrentScaleFactor, 0.25f));
            }
            seq.Append(t.DOScale(Vector3.one, Random.Range(0.1f, 0.3f)));
            // With both scale steps at 0.2s, the pause ends at 0.9s and the move to the target
            // runs from 0.9s to 1.9s.
            seq.AppendInterval(0.5f);

            // A Target without a case adds no move, so the icon shrinks where it stands.
            switch (newValue.Target)
            {
                case ItemFeedbackTarget.TopBar:
                    seq.Append(t.DOMove(TopBarTransform.position, 1f));
                    break;
                case ItemFeedbackTarget.ShopInventory:
                    seq.Append(t.DOMove(ShopInventoryTransform.position, 1f));
                    break;
                case ItemFeedbackTarget.Inventory:
                    seq.Append(t.DOMove(InventoryTransform.position, 1f));
                    break;
                case ItemFeedbackTarget.Money:
                    seq.Append(t.DOMove(MoneyTransform.position, 1f));
                    break;
                case ItemFeedbackTarget.Science:
                    seq.Append(t.DOMove(ScienceTransform.position, 1f));
                    break;
                case ItemFeedbackTarget.Premium:
                    seq.Append(t.DOMove(PremiumTransform.position, 1f));
                    break;
                case ItemFeedbackTarget.Crew:
                    seq.Append(t.DOMove(CrewTransform.position, 1f));
                    break;
                case ItemFeedbackTarget.TownView:
                    seq.Append(t.DOMove(TownViewTransform.position, 1f));
                    break;
                case ItemFeedbackTarget.StartButton:
                    seq.Append(t.DOMove(StartButtonTransform.position, 1f));
                    break;
                case ItemFeedbackTarget.Component1:
                    seq.Append(t.DOMove(Components[0].position, 1f));
                    break;
                case ItemFeedbackTarget.Component2:
                    seq.Append(t.DOMove(Components[1].position, 1f));
                    break;
                case ItemFeedbackTarget.Component3:
                    seq.Append(t.DOMove(Components[2].position, 1f));
                    break;
            }

            // The shrink runs from an absolute 1.5s to 1.8s and overlaps the move. In the 0.9 to
            // 1.9s example, the icon is gone before it reaches the target.
            seq.Insert(1.5f, t.DOScale(Vector3.zero, 0.3f));
            // The callback runs after the sequence's longest tween, so the instance is only
            // returned once both the move and the shrink are over.
            seq.AppendCallback(() => { Pool.PushInstance(container); });
        }
    }
}
