/*
 * Scrolls the item shop content to a section named by the bound string. "Pods" and "InstantEvolve"
 * bring their panel to the top of the scroll view horizontally aligned at x 0. Any other value
 * puts the content at a fixed (0.5, 1). Canvases are forced to update before the target positions
 * are read, and again afterwards. The content object is then turned off and on, and its computed
 * position is restored.
 */
using UnityEngine;
using UnityEngine.UI;
using Slash.Unity.DataBind.Foundation.Setters;

namespace IdleRocket
{
    public class ItemShopScrollTo : SingleSetter<string>
    {
        public ScrollRect ScrollRect;
        public RectTransform ContentPanel;
        public RectTransform PodPanel;
        public RectTransform InstantEvolvePanel;

        protected override void OnValueChanged(string newValue)
        {
            // Layout is brought up to date first so the panel positions read below are current.
            Canvas.ForceUpdateCanvases();
            switch (newValue)
            {
                case "Pods":
                    // Both positions are taken in the ScrollRect's local space. Their difference
                    // becomes the content offset that brings the target panel to the content's
                    // reference point.
                    ContentPanel.anchoredPosition =
                        (Vector2)ScrollRect.transform.InverseTransformPoint(ContentPanel.position)
                        - (Vector2)ScrollRect.transform.InverseTransformPoint(PodPanel.position);
                    // Only the vertical part of the offset is kept, so the view never scrolls
                    // sideways.
                    ContentPanel.anchoredPosition = new Vector2(0, ContentPanel.anchoredPosition.y);
                    break;
                case "InstantEvolve":
                    ContentPanel.anchoredPosition =
                        (Vector2)ScrollRect.transform.InverseTransformPoint(ContentPanel.position)
                        - (Vector2)ScrollRect.transform.InverseTransformPoint(InstantEvolvePanel.position);
                    ContentPanel.anchoredPosition = new Vector2(0, ContentPanel.anchoredPosition.y);
                    break;
                default:
                    ContentPanel.anchoredPosition = new Vector2(0.5f, 1f);
                    break;
            }
            // The computed offset is saved here and written back after the off-on toggle, so the
            // toggle can't leave the content at some other position.
            Vector2 pos = ContentPanel.anchoredPosition;
            Canvas.ForceUpdateCanvases();
            ContentPanel.gameObject.SetActive(false);
            ContentPanel.gameObject.SetActive(true);
            ContentPanel.anchoredPosition = pos;
        }
    }
}
