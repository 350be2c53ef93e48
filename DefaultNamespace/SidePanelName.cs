/*
 * Exposes the filter window's UIWindow value under a side-panel name.
 */
namespace DefaultNamespace
{
    public static class SidePanelName
    {
        public const UIWindow FilterWindow = UIWindow.FilterWindow;
    }
}
