/*
 * Binds the generic scene loader to LoginWindow, so ShowWindowAsync yields a LoginWindow.
 */
namespace PelraTro.UiWindows.AuthorizationWindow
{
	public class LoginSceneLoader : SceneLoader<LoginWindow>
	{
	}
}
