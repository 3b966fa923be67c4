// Stand-in for Slash.Unity.DataBind's Context: the base of every view model. Its data lives in
// Property<T> fields behind C# properties; bindings find them by name (see Core.Utils.ContextPath).
namespace Slash.Unity.DataBind.Core.Data
{
    public class Context
    {
    }
}
