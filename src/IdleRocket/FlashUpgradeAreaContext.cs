/*
 * Holds the bindable state of one bar on the flash-upgrade map: an image, a height in UI units,
 * and flags that trigger a flash and choose its color. FlashUpgradeMapContext writes the heights
 * and calls the flash methods.
 */
using Slash.Unity.DataBind.Core.Data;
using Melnovia;
using UnityEngine;

namespace IdleRocket
{
    public class FlashUpgradeAreaContext : UpdatedContext
    {
        private readonly Property<string> imageStringProperty = new Property<string>();
        private readonly DoubleProperty heightProperty = new DoubleProperty();
        private readonly BoolProperty flashUpgradedProperty = new BoolProperty(false);
        private readonly BoolProperty flashDowngradedProperty = new BoolProperty();
        private readonly BoolProperty colorStateProperty = new BoolProperty(false);

        public FlashUpgradeAreaContext(string image)
        {
            ImageString = image;
        }

        public string ImageString
        {
            get { return imageStringProperty.Value; }
            set { imageStringProperty.Value = value; }
        }

        public double Height
        {
            get { return heightProperty.Value; }
            set { heightProperty.Value = value; }
        }

        public bool FlashUpgraded
        {
            get { return flashUpgradedProperty.Value; }
            set { flashUpgradedProperty.Value = value; }
        }

        public bool FlashDowngraded
        {
            get { return flashDowngradedProperty.Value; }
            set { flashDowngradedProperty.Value = value; }
        }

        public bool ColorState
        {
            get { return colorStateProperty.Value; }
            set { colorStateProperty.Value = value; }
        }

        /// <summary>
        /// Setting FlashUpgraded to true and straight back to false yields a pair of change
        /// notifications that a bound trigger can react to. ColorState false marks the flash as an
        /// upgrade.
        /// </summary>
        public void OnUpgrade()
        {
            ColorState = false;
            FlashUpgraded = true;
            FlashUpgraded = false;
        }

        public void OnDowngrade()
        {
            // Same pulse as OnUpgrade, but with ColorState true so the flash uses the downgrade
            // color.
            ColorState = true;
            FlashUpgraded = true;
            FlashUpgraded = false;
        }

        public override void Update(float elapsed)
        {
            
        }
    }
}
