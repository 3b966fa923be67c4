// Stand-in for Slash.Unity.DataBind's DataBindingOperator: base of the components that use
// bindings (setters, providers, commands). A binding follows its source while the component is
// enabled.
using System.Collections.Generic;
using UnityEngine;

namespace Slash.Unity.DataBind.Core.Presentation
{
    public abstract class DataBindingOperator : MonoBehaviour
    {
        private readonly List<DataBinding> bindings = new List<DataBinding>();

        protected virtual void Awake()
        {
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnEnable()
        {
            foreach (var binding in this.bindings.ToArray())
            {
                binding.Init(this.gameObject);
            }
        }

        protected virtual void OnDisable()
        {
            foreach (var binding in this.bindings)
            {
                binding.Deinit();
            }
        }

        protected virtual void OnDestroy()
        {
            foreach (var binding in this.bindings)
            {
                binding.Deinit();
            }
            this.bindings.Clear();
        }

        /// <summary>
        /// The binding takes its value at once; ValueChanged tells of later changes.
        /// </summary>
        public void AddBinding(DataBinding binding)
        {
            if (binding == null)
            {
                return;
            }
            this.bindings.Add(binding);
            binding.Init(this.gameObject);
        }

        public void RemoveBinding(DataBinding binding)
        {
            if (binding == null)
            {
                return;
            }
            binding.Deinit();
            this.bindings.Remove(binding);
        }
    }
}
