// Stand-in for Slash.Unity.DataBind's Command: calls the method at Path (e.g. "RocketHUD.OnUpgrade")
// on the context of the nearest ContextHolder among the GameObject's parents.
using System.Linq;
using Slash.Unity.DataBind.Core.Presentation;
using Slash.Unity.DataBind.Core.Utils;

namespace Slash.Unity.DataBind.UI.Unity.Commands
{
    public abstract class Command : DataBindingOperator
    {
        public string Path;

        protected void InvokeCommand(params object[] args)
        {
            var holder = this.GetComponentInParent<ContextHolder>();
            if (holder == null || string.IsNullOrEmpty(this.Path))
            {
                return;
            }
            var lastDot = this.Path.LastIndexOf('.');
            var target = lastDot < 0 ? holder.Context : ContextPath.Resolve(holder.Context, this.Path.Substring(0, lastDot));
            if (target == null)
            {
                return;
            }
            var methodName = this.Path.Substring(lastDot + 1);
            var method = target.GetType().GetMethods().FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == args.Length);
            if (method != null)
            {
                method.Invoke(target, args);
            }
        }
    }
}
