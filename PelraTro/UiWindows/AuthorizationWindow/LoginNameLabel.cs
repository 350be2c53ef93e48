/*
 * Keeps a label in sync with the signed-in user's login. Every frame it reads the session user,
 * shows an empty name for the anonymous and default accounts, and otherwise shows the login. Two
 * bool events report whether a name is shown, so other objects can switch between named and
 * unnamed views.
 */
using Session;
using TMPro;
using UnityEngine;

namespace PelraTro.UiWindows.AuthorizationWindow
{
	public class LoginNameLabel : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI _loginLabel;
		[SerializeField] public UnityEventBool OnEnableContainName;
		[SerializeField] public UnityEventBool OnEnableInEmptyName;

		/// <summary>
		/// Runs every frame, so both events fire each frame even when the login has not changed.
		/// While the session has no user data nothing is updated and the label keeps its last text.
		/// </summary>
		private void Update()
		{
			if (SessionInfo.UserData != null)
			{
				var login = SessionInfo.UserData.Login;
				// The anonymous and default accounts count as "no name": e.g. a default-user
				// session sets the text to empty, raises OnEnableContainName(false) and raises
				// OnEnableInEmptyName(true).
				if (login == SelteVelCore.API.Data.UserData.FabricAnonymous.Login ||
				    login == SelteVelCore.API.Data.UserData.SofaAnonymous.Login ||
				    login == SelteVelCore.API.Data.UserData.DefaultUser.Login)
				{
					UpdateByName("");
				}
				else
				{
					UpdateByName(SessionInfo.UserData.Login);
				}
			}
		}

		private void UpdateByName(string login)
		{
			if (_loginLabel != null)
			{
				_loginLabel.text = login;
			}

			// The two events always get opposite values, so exactly one of them reports true.
			var isContain = !string.IsNullOrEmpty(login);
			OnEnableContainName?.Invoke(isContain);
			OnEnableInEmptyName?.Invoke(!isContain);
		}
	}
}
