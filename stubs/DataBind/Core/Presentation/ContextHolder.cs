// Stand-in for Slash.Unity.DataBind's ContextHolder: the component that holds the context (view
// model) for its GameObject and its children; bindings below it listen for a new context.
using System;
using UnityEngine;

namespace Slash.Unity.DataBind.Core.Presentation
{
    public class ContextHolder : MonoBehaviour
    {
        private object context;

        public event Action<object> ContextChanged;

        public object Context
        {
            get { return this.context; }
            set
            {
                if (ReferenceEquals(this.context, value))
                {
                    return;
                }
                this.context = value;
                var handler = this.ContextChanged;
                if (handler != null)
                {
                    handler(value);
                }
            }
        }
    }
}
