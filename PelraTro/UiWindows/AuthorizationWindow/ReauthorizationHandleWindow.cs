/*
 * Handles signing in again. It opens the login window, sends the entered credentials to the login
 * endpoint and, on success, stores the new user, clears cached projects and data, and reloads the
 * main scene. On failure it tints the inputs and logs the server error. The login controls are
 * locked while a request is in flight.
 */
using System.Threading.Tasks;
using Ru.Seltevel.Data.V2;
using PelraTro.SelteVelCore;
using PelraTro.SelteVelCore.Common.Lib;
using PelraTro.SelteVelCore.API.Data;
using FileExtension.SelteVelCore.ApiNew;
using Session;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace PelraTro.UiWindows.AuthorizationWindow
{
	public class ReauthorizationHandleWindow : MonoBehaviour
	{
		[SerializeField] private SceneReference mainScene;
		[SerializeField] private LoginSceneLoader loginSceneLoader;

		private Task _showWindowTask;

		public void OnShowWindow()
		{
			OnShowWindowAsync();
		}

		private async void OnShowWindowAsync()
		{
			// Ignored while the login scene is still loading. Each time the window is shown, its
			// handler is replaced with this component's.
			if (!loginSceneLoader.IsLoading)
			{
				var loginWindow = await loginSceneLoader.ShowWindowAsync();
				loginWindow.OnPressLoginButton = OnPressLoginButton;
			}
		}

		/// <summary>
		/// Is async void, so any exception must be caught here. The catch re-enables the controls
		/// so the form does not stay locked.
		/// </summary>
		private async void OnPressLoginButton(LoginPasswordData data, LoginWindow loginWindow)
		{
			try
			{
				await StartLoginAsync(loginWindow, data);
			}
			catch (System.Exception e)
			{
				Debug.LogException(e);
				loginWindow.SetInteractableControls(true);
			}
		}

		/// <summary>
		/// Controls are disabled before the request and re-enabled after it, on both the success
		/// and the error path.
		/// </summary>
		private async Task StartLoginAsync(LoginWindow loginWindow, LoginPasswordData loginPassword)
		{
			loginWindow.SetInteractableControls(false);
			var loginRequest = new LoginRequest
			{
				Login = loginPassword.Login,
				Password = loginPassword.Password
			};
			var result = await PelraTro.SelteVelCore.API.NetworkSenderV2.SendAsync(FileExtension.SelteVelCore.ApiNew.Api_v2.ClientApiV2.Post.login, loginRequest);
			if (!result.HasError)
			{
				// The user is saved and project and cached data are cleared before the scene
				// loads, so the main scene starts with the new account's state.
				SessionInfo.UserData.SetAndSaveData(result.data, loginPassword);

				SessionInfo.ProjectsCollection.RemoveAll(true);

				ClearDataTools.ClearAllData();

				// Waits for one fixed update before switching scenes.
				await Awaiters.FixedUpdate;

				SceneManager.LoadScene(mainScene.SceneName);
			}
			else
			{
				loginWindow.SetWrongLoginOrPasswordColor();
				Debug.LogError($"Error login {result.ErrorFromServer}");
			}

			loginWindow.SetInteractableControls(true);
		}
	}
}
