// Stand-in for the Slash.Unity.DataBind.UI.UnityUI namespace: the game imports it (RocketTestApp.cs)
// but uses none of its types; this empty marker keeps that import valid.
namespace Slash.Unity.DataBind.UI.UnityUI
{
    internal static class NamespaceMarker
    {
    }
}
