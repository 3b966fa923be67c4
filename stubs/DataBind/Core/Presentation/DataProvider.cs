// Stand-in for Slash.Unity.DataBind's DataProvider: a component that computes a value from its own
// bindings (e.g. a formatted number) and offers it to other bindings.
using System;

namespace Slash.Unity.DataBind.Core.Presentation
{
    public abstract class DataProvider : DataBindingOperator
    {
        public event Action<object> ValueChanged;

        public abstract object Value { get; }

        /// <summary>
        /// Called whenever one of the provider's bindings changes.
        /// </summary>
        protected abstract void UpdateValue();

        protected void OnValueChanged(object newValue)
        {
            var handler = this.ValueChanged;
            if (handler != null)
            {
                handler(newValue);
            }
        }

        public new void AddBinding(DataBinding binding)
        {
            base.AddBinding(binding);
            if (binding != null)
            {
                binding.ValueChanged += this.onBindingValueChanged;
            }
        }

        private void onBindingValueChanged(object newValue)
        {
            this.UpdateValue();
        }
    }
}
