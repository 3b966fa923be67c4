// Stand-in for Slash.Unity.DataBind's ComponentSingleSetter<TComponent,T>: a single setter that
// writes to a Target component (its own component of that type when none is set).
using UnityEngine;

namespace Slash.Unity.DataBind.Foundation.Setters
{
    public abstract class ComponentSingleSetter<TComponent, T> : SingleSetter<T> where TComponent : Component
    {
        public TComponent Target;

        protected override void Awake()
        {
            if (this.Target == null)
            {
                this.Target = this.GetComponent<TComponent>();
            }
            base.Awake();
        }
    }
}
