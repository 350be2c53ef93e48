/*
 * Asks the user to confirm logging out and, on confirmation, resets the session account to
 * anonymous. The message window is loaded asynchronously, and a second request made while it is
 * still loading is ignored.
 */
using PelraTro.UiWindows.MessageWindow;
using Session;
using UnityEngine;

namespace PelraTro.UiWindows.AuthorizationWindow
{
	public class LogoutFromAccount : MonoBehaviour
	{
		[SerializeField] private MessageWindowSceneLoader _messageWindow;

		public void OnStartExit()
		{
			OnStartExitAsync();
		}

		private async void OnStartExitAsync()
		{
			// Skips the request while the loader is busy, so repeated clicks do not open several
			// windows.
			if (!_messageWindow.IsLoading)
			{
				var showWindow = await _messageWindow.ShowWindowAsync();

				showWindow.ShowWindow(new MessageWindowContext
				{
					Message = "Выйти из аккаунта?",
					ButtonContexts = new MessageWindowButtonContext[]
					{
						new MessageWindowButtonContext
						{
							// The first button performs the logout and the second only hides the
							// window. OnPressExit itself does not hide the window.
							TextButton = "Ок",
							OnPressButton = OnPressExit
						},
						new MessageWindowButtonContext
						{
							TextButton = "Закрыть",
							OnPressButton = (scene, component) => { showWindow.HideWindow(); }
						},
						
					}
				});
			}
		}

		private void OnPressExit(MessageWindowScene scene, ButtonContextComponent button)
		{
			SessionInfo.UserData.ResetAccountToAnonymous(true);
		}
	}
}
