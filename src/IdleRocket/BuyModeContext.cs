/*
 * Tracks which purchase quantity mode the player has selected. The mode lives in a static property
 * so other code can read it without this instance. Four bound flags mirror it so that exactly one
 * mode button shows as selected, and every OnSelect handler routes through selectBuyMode to keep
 * the two in step.
 */
using System;
using Melnovia;
using Slash.Unity.DataBind.Core.Data;
using Slash.Unity.DataBind.Core.Presentation;
using UnityEngine;

namespace IdleRocket
{
    public class BuyModeContext : Context
    {
        /// <summary>
        /// Each numeric value equals the count its name gives: Info is 0 and Max is int.MaxValue.
        /// </summary>
        public enum BuyMode
        {
            Info = 0,
            Single = 1,
            Ten = 10,
            Max = int.MaxValue // MaxInt
        };

        private readonly BoolProperty infoSelectedProperty = new BoolProperty(false);
        private readonly BoolProperty singleSelectedProperty = new BoolProperty(false);
        private readonly BoolProperty tenSelectedProperty = new BoolProperty(false);
        private readonly BoolProperty maxSelectedProperty = new BoolProperty(false);

        /// <summary>
        /// Static, so every instance shares it, and constructing a new instance resets it to
        /// Single.
        /// </summary>
        public static BuyMode CurrentBuyMode { get; private set; }
        public bool InfoSelected
        {
            get { return infoSelectedProperty.Value; }
            set { infoSelectedProperty.Value = value; }
        }
        public bool SingleSelected
        {
            get { return singleSelectedProperty.Value; }
            set { singleSelectedProperty.Value = value; }
        }
        public bool TenSelected
        {
            get { return tenSelectedProperty.Value; }
            set { tenSelectedProperty.Value = value; }
        }

        public bool MaxSelected
        {
            get { return maxSelectedProperty.Value; }
            set { maxSelectedProperty.Value = value; }
        }
        public BuyModeContext()
        {
            selectBuyMode(BuyMode.Single);
        }
        /// <summary>
        /// Writes the shared mode first, then sets exactly one flag to true and the other three to
        /// false.
        /// </summary>
        void selectBuyMode(BuyMode mode)
        {
            CurrentBuyMode = mode;
            InfoSelected = mode == BuyMode.Info;
            SingleSelected = mode == BuyMode.Single;
            TenSelected = mode == BuyMode.Ten;
            MaxSelected = mode == BuyMode.Max;
        }
        public void OnSelectInfo()
        {
            selectBuyMode(BuyMode.Info);
            Debug.Log("Buy mode info selected");
        }
        public void OnSelectSingle()
        {
            selectBuyMode(BuyMode.Single);
            Debug.Log("Buy mode single selected");
        }
        public void OnSelectTen()
        {
            selectBuyMode(BuyMode.Ten);
            Debug.Log("Buy mode ten selected");
        }
        public void OnSelectMax()
        {
            selectBuyMode(BuyMode.Max);
            Debug.Log("Buy mode max selected");
        }
    }
}
