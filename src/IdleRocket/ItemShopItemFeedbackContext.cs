/*
 * Holds the bindable values for one feedback entry about an item being used or bought: an icon,
 * result text, a target and, for resource results, a numeric amount. All values are set in the
 * constructor. Update does nothing, so the entry changes only when a caller sets a property.
 */
using Melnovia;
using Slash.Unity.DataBind.Core.Data;

namespace IdleRocket
{
    public class ItemShopItemFeedbackContext : UpdatedContext
    {
        private readonly BoolProperty isUseProperty = new BoolProperty();
        private readonly Property<string> iconProperty = new Property<string>();
        private readonly Property<double> resourceResultProperty = new Property<double>();
        private readonly Property<string> resultProperty = new Property<string>();
        private readonly Property<ItemFeedbackTarget> targetProperty = new Property<ItemFeedbackTarget>();
        private readonly BoolProperty isResourceProperty = new BoolProperty();

        /// <summary>
        /// isResource and resourceResult are optional and default to false and 0, for entries whose
        /// result is text only; the two values are stored independently of each other.
        /// </summary>
        public ItemShopItemFeedbackContext(bool isUse, string icon, string result, ItemFeedbackTarget target, bool isResource = false, double resourceResult = 0d)
        {
            this.Icon = icon;
            this.Result = result;
            this.IsUse = isUse;
            this.Target = target;
            this.IsResource = isResource;
            this.ResourceResult = resourceResult;
        }


        public bool IsUse
        {
            get { return isUseProperty.Value; }
            set { isUseProperty.Value = value; }
        }

        public string Icon
        {
            get { return iconProperty.Value; }
            set { iconProperty.Value = value; }
        }

        public double ResourceResult
        {
            get { return resourceResultProperty.Value; }
            set { resourceResultProperty.Value = value; }
        }

        public string Result
        {
            get { return resultProperty.Value; }
            set { resultProperty.Value = value; }
        }

        public ItemFeedbackTarget Target
        {
            get { return targetProperty.Value; }
            set { targetProperty.Value = value; }
        }

        public bool IsResource
        {
            get { return isResourceProperty.Value; }
            set { isResourceProperty.Value = value; }
        }


        /// <summary>
        /// Nothing to refresh, since every value comes from the constructor or a caller's setter.
        /// </summary>
        public override void Update(float elapsed)
        {
        }
    }
}
