// Stand-in for Slash.Unity.DataBind's Setter: a component with one Data binding that hands the
// bound value on, when it is enabled and each time the value changes.
using Slash.Unity.DataBind.Core.Presentation;

namespace Slash.Unity.DataBind.Foundation.Setters
{
    public abstract class Setter : DataBindingOperator
    {
        /// <summary>
        /// Bind it to the context by its path, e.g. <c>setter.Data.Path = "RocketHUD.Level"</c>.
        /// </summary>
        public DataBinding Data = new DataBinding();

        private bool enabling;

        protected override void Awake()
        {
            base.Awake();
            this.AddBinding(this.Data);
            this.Data.ValueChanged += this.onDataValueChanged;
        }

        protected override void OnEnable()
        {
            this.enabling = true;
            base.OnEnable();
            this.enabling = false;
            this.OnObjectValueChanged(this.Data.Value);
        }

        protected override void OnDestroy()
        {
            this.Data.ValueChanged -= this.onDataValueChanged;
            base.OnDestroy();
        }

        private void onDataValueChanged(object newValue)
        {
            if (!this.enabling)
            {
                this.OnObjectValueChanged(newValue);
            }
        }

        protected abstract void OnObjectValueChanged(object newValue);
    }
}
