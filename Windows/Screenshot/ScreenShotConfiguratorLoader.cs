/*
 * Loads and shows a ScreenShotConfigurator through the generic SceneLoader base.
 */
using PelraTro.UiWindows.AuthorizationWindow;

namespace Windows.Screenshot
{
    public class ScreenShotConfiguratorLoader : SceneLoader<ScreenShotConfigurator>
    {
    }
}
