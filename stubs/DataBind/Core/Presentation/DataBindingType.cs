// Stand-in for Slash.Unity.DataBind's DataBindingType: where a binding takes its value from.
namespace Slash.Unity.DataBind.Core.Presentation
{
    public enum DataBindingType
    {
        /// <summary>The Constant string.</summary>
        Constant,

        /// <summary>A path from the context of the nearest ContextHolder.</summary>
        Context,

        /// <summary>The value of a DataProvider component.</summary>
        Provider
    }
}
