/*
 * Places a tooltip next to this item while the bound flag is true. On true, it finds the tooltip
 * and the screen size, then clamps this item's world position so the tooltip's half-size fits on
 * screen. It adds the scaled offsets and writes the result both to the tooltip and to the item's
 * ItemShopItemContext. On false, it sends only the tooltip named "ItemTooltip" far off-screen; a
 * "SkillToolTip" is left where it is. Sizes are multiplied by DpCanvasScaler.CurrentScaleFactor so
 * the clamp bounds use the same units as the world position.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Slash.Unity.DataBind.Foundation.Setters;
using Melnovia;

namespace IdleRocket
{
    public class ItemPositionGetter : SingleSetter<bool>
    {
        public Transform Tooltip;

        public float VerticalOffset;
        public float HorziontalOffset;

        private float screenWidth;
        private float screenHeight;
        private float targetWidth;
        private float targetHeight;

        private ItemShopItemContext context;

        protected override void OnValueChanged(bool newValue)
        {
            if (newValue)
            {
                FillTooltipInfo();
                RectTransform tooltipRect = Tooltip.GetComponent<RectTransform>();
                // The tooltip size is scaled by the current canvas factor so it can be compared
                // against the scaled screen size.
                targetWidth = DpCanvasScaler.CurrentScaleFactor * tooltipRect.rect.width;
                targetHeight = DpCanvasScaler.CurrentScaleFactor * tooltipRect.rect.height;
                Vector3 position = transform.position;
                // The center is kept at least half the tooltip's size from each edge. For example,
                // a 1080-wide screen and a 400-wide tooltip allow x from 200 to 880.
                float maxX = (screenWidth - targetWidth / 2);
                float maxY = (screenHeight - targetHeight / 2);
                float minX = (targetWidth / 2);
                float minY = (targetHeight / 2);
                // The offsets are added after clamping, so a non-zero offset can still push the
                // tooltip past an edge.
                position.x = Mathf.Clamp(position.x, minX, maxX) + DpCanvasScaler.CurrentScaleFactor * HorziontalOffset;
                position.y = Mathf.Clamp(position.y, minY, maxY) + DpCanvasScaler.CurrentScaleFactor * VerticalOffset;
                // The clamped position is also stored on the item's context, so bound views can
                // read where the tooltip went.
                context = GetComponent<Slash.Unity.DataBind.Core.Presentation.ContextHolder>().Context as ItemShopItemContext;
                context.Position = position;
                Tooltip.transform.position = position;
            }
            else
            {
                if (Tooltip == null)
                {
                    FillTooltipInfo();
                }
                // Only the shared item tooltip is hidden, by moving it to (10000, 10000, 10000).
                if (Tooltip.name.Equals("ItemTooltip"))
                {
                    Tooltip.transform.position = Vector3.one * 10000;
                }
            }
        }

        void FillTooltipInfo()
        {
            // Any tooltip other than the skill tooltip is swapped for the "ItemTooltip" found in
            // the scene. The screen size is loaded for both.
            if (Tooltip == null || Tooltip.name != "SkillToolTip")
            {
                Tooltip = GameObject.Find("ItemTooltip").transform;
            }

            // The root RectTransform's size, scaled by the same factor, is used as the screen size
            // for the clamp.
            screenWidth = DpCanvasScaler.CurrentScaleFactor * transform.root.GetComponent<RectTransform>().rect.width;
            screenHeight = DpCanvasScaler.CurrentScaleFactor * transform.root.GetComponent<RectTransform>().rect.height;
        }
    }
}
