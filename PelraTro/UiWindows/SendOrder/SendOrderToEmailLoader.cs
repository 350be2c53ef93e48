using PelraTro.UiWindows.AuthorizationWindow;

namespace PelraTro.UiWindows.SendOrder
{
	/// <summary>
	/// SendOrderToEmail-typed loader; all behaviour comes from SceneLoader.
	/// </summary>
	public class SendOrderToEmailLoader : SceneLoader<SendOrderToEmail>
	{
	}
}
