// Stand-in for Slash.Unity.DataBind's UnityEventCommand<TBehaviour>: runs its command whenever the
// UnityEvent that GetEvent picks from the Target component is invoked.
using UnityEngine;
using UnityEngine.Events;

namespace Slash.Unity.DataBind.UI.Unity.Commands
{
    public abstract class UnityEventCommand<TBehaviour> : Command where TBehaviour : Component
    {
        public TBehaviour Target;

        private UnityEvent listenedEvent;

        protected override void Awake()
        {
            base.Awake();
            if (this.Target == null)
            {
                this.Target = this.GetComponent<TBehaviour>();
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            this.listenedEvent = this.GetEvent(this.Target);
            if (this.listenedEvent != null)
            {
                this.listenedEvent.AddListener(this.onEvent);
            }
        }

        protected override void OnDisable()
        {
            if (this.listenedEvent != null)
            {
                this.listenedEvent.RemoveListener(this.onEvent);
                this.listenedEvent = null;
            }
            base.OnDisable();
        }

        protected abstract UnityEvent GetEvent(TBehaviour target);

        private void onEvent()
        {
            this.InvokeCommand();
        }
    }
}
