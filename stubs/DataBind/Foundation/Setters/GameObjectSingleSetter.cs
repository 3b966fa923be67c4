// Stand-in for Slash.Unity.DataBind's GameObjectSingleSetter<T>: a single setter that acts on a
// Target GameObject (its own when none is set).
using UnityEngine;

namespace Slash.Unity.DataBind.Foundation.Setters
{
    public abstract class GameObjectSingleSetter<T> : SingleSetter<T>
    {
        public GameObject Target;

        protected override void Awake()
        {
            if (this.Target == null)
            {
                this.Target = this.gameObject;
            }
            base.Awake();
        }
    }
}
