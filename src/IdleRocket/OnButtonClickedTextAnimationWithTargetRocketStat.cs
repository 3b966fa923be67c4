/*
 * Plays a scale bounce on this object and a rising, fading resource popup from a pool when the
 * button is clicked or OnClick is called. The bound value, or SetContext, supplies the resource
 * list, and the pool is found lazily among the TextPools on poolHolder and its parents. Each popup
 * gets a pooled instance, rebinds the shared list to it, and floats it up while its grandchild
 * texts and images fade out. It returns the instance when done. DoAnim lets callers turn off only
 * the bounce; the popup still plays.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Slash.Unity.DataBind.Foundation.Setters;
using TMPro;
using DG.Tweening;
using Melnovia;

namespace IdleRocket
{
    public class OnButtonClickedTextAnimationWithTargetRocketStat : SingleSetter<ResourceListContext>
    {
        public Button Button;
        /// <summary>
        /// poolHolder and its parents are searched for TextPools, and PoolIndex picks one of those
        /// found.
        /// </summary>
        public GameObject poolHolder;
        public int PoolIndex;

        public float Duration = 0.25f;

        private TextPool pool;
        private ResourceListContext context;
        public bool DoAnim = true;

        /// <summary>
        /// This is the popup's start offset from this object, in canvas units. It is multiplied by
        /// the scale factor, so a factor of 2 gives (-20, 100).
        /// </summary>
        static Vector3 START_OFFSET = new Vector3(-10, 50, 0);

        GameObject[] sliders;

        Sequence seq;

        public void SetContext(ResourceListContext context)
        {
            this.context = context;
        }

        protected override void Awake()
        {
            base.Awake();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // The listener is added on enable and removed on disable, so the button never holds
            // more than one copy of it.
            Button.onClick.AddListener(OnClick);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            Button.onClick.RemoveListener(OnClick);
        }

        public void OnClick()
        {
            if (context.ResourceContexts.Count <= 0)
            {
                // Not anything to animate just return
                return;
            }
            // The pool is looked up here too, in case no value has been bound yet.
            checkForPool();
            if (DoAnim)
            {
                if (seq != null)
                {
                    // A new click kills the running bounce without completing it, so fast clicks
                    // restart the bounce from the current scale.
                    seq.Kill(false);
                }
                seq = DOTween.Sequence();
                seq.Append(transform.DOScale(new Vector3(1.1f, 1.1f, 1.1f), 0.1f));
                seq.Append(transform.DOScale(Vector3.one, 0.1f));
            }
            createTextAnim();
        }

        void createTextAnim()
        {
            if(context == null || context.ResourceContexts.Count == 0)
            {
                return;
            }
            GameObject container = pool.PopInstance();

            if (container == null)
            {
                return;
            }

            // Set it to null to trigger an update 
            container.GetComponent<Slash.Unity.DataBind.Core.Presentation.ContextHolder>().Context = null;

            // At least one entry is kept; when there are more, the oldest one at index 0 is
            // dropped. For example, a list of three is cut to two before it is shown.
            if (context.ResourceContexts.Count > 1)
            {
                context.ResourceContexts.RemoveAt(0);
            }
            // Give context to tween
            container.GetComponent<Slash.Unity.DataBind.Core.Presentation.ContextHolder>().Context = context;

            // Scale to a constant size 
            container.transform.localScale = Vector3.one; 
            // The popup appears at the scaled START_OFFSET from this object, at normal size.
            container.transform.position = transform.position + START_OFFSET * DpCanvasScaler.CurrentScaleFactor;

            Sequence seq = DOTween.Sequence();

            // The popup rises 70 units times the scale factor over Duration seconds, slowly at
            // first and faster later.
            seq.Append(container.transform.DOMoveY(container.transform.position.y + 70 * DpCanvasScaler.CurrentScaleFactor, Duration).SetEase(Ease.InCubic));

            // Only grandchildren of the container are reset to white and faded; deeper objects are
            // left as they are.
            foreach (Transform t in container.transform)
            {
                foreach (Transform ti in t)
                {
                    TextMeshProUGUI txt = ti.GetComponent<TextMeshProUGUI>();

                    if (txt != null)
                    {
                        txt.color = Color.white;
                        // The fade starts at Duration minus 0.2 and lasts 0.2s, so it ends with
                        // the rise. With the default 0.25 it runs from 0.05s to 0.25s.
                        seq.Insert(Duration - 0.2f, txt.DOColor(new Color(1, 1, 1, 0), 0.2f));
                    }

                    Image image = ti.GetComponent<Image>();

                    if (image != null)
                    {
                        image.color = Color.white;
                        seq.Insert(Duration - 0.2f, image.DOColor(new Color(1, 1, 1, 0), 0.2f));
                    }
                }
            }

            // The instance goes back to the pool only after the rise and the fades are over.
            seq.AppendCallback(() => { pool.PushInstance(container); });
            context.Clear();
        }

        protected override void OnValueChanged(ResourceListContext newValue)
        {
            checkForPool();
            context = newValue;
        }

        void checkForPool()
        {
            if (pool == null)
            {
                try
                {
                    // An out-of-range PoolIndex or a missing poolHolder is caught, pool stays
                    // null, and the lookup runs again on the next call.
                    pool = poolHolder.GetComponentsInParent<TextPool>()[PoolIndex];
                }
                catch (Exception) { }
            }
        }
    }
}
