// Stand-in for the Slash.Unity.DataBind.Ext.Unity.UI namespace: the game imports it
// (MelnoviaMain.2.cs) but uses none of its types; this empty marker keeps that import valid.
namespace Slash.Unity.DataBind.Ext.Unity.UI
{
    internal static class NamespaceMarker
    {
    }
}
