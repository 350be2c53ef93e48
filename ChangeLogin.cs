/*
 * Opens a login window through the scene loader and sends a login request when the window's button
 * is pressed. On success it stores the returned data with the credentials via SetAndSaveData,
 * removes all session projects, calls ClearDataTools.ClearAllData and hides the window. On failure
 * it marks the fields as wrong and logs the server error. Either way it reports the result through
 * OnLoginComplete and then re-enables the window's controls.
 */
using System;
using System.Threading.Tasks;
using PelraTro.SelteVelCore;
using PelraTro.SelteVelCore.API;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using PelraTro.UiWindows.AuthorizationWindow;
using FileExtension.SelteVelCore.ApiNew.Api_v2;
using NaughtyAttributes;
using Ru.Seltevel.Data.V2;
using UnityEngine;
using LoginRequest = Ru.Seltevel.Data.V2.LoginRequest;
using LoginResponse = Ru.Seltevel.Data.V2.LoginResponse;

public class ChangeLogin : MonoBehaviour
{
    [SerializeField] private LoginSceneLoader loginSceneLoader;
    
    public Action<bool> OnLoginComplete;

    public void OnShowWindow()
    {
        OnShowWindowAsync();
    }

    private async void OnShowWindowAsync()
    {
        // While a load is already in progress the call does nothing, so repeated presses cannot
        // open a second window.
        if (!loginSceneLoader.IsLoading)
        {
            var instantiatedLoginWindow = await loginSceneLoader.ShowWindowAsync();
            instantiatedLoginWindow.OnPressLoginButton = OnPressLoginButton;
        }
    }


    private void OnPressLoginButton(LoginPasswordData data, LoginWindow loginWindow)
    {
        StartLoginAsync(loginWindow, data);
    }

    private async Task StartLoginAsync(LoginWindow loginWindow, LoginPasswordData loginPassword)
    {
        // The controls stay disabled for the whole awaited request, which blocks a second
        // submission until the server answers.
        loginWindow.SetInteractableControls(false);

        LoginRequest loginRequest = new LoginRequest()
        {
            Login = loginPassword.Login,
            Password = loginPassword.Password
        };

        var resultLogin = await NetworkSenderV2.SendAsync(ClientApiV2.Post.login, loginRequest);

        if (!resultLogin.HasError)
        {
            Session.SessionInfo.UserData.SetAndSaveData(resultLogin.data, loginPassword);
            Session.SessionInfo.ProjectsCollection.RemoveAll(true);
            ClearDataTools.ClearAllData();
            loginWindow.HideWindow();
            OnLoginComplete?.Invoke(true);
        }
        else
        {
            loginWindow.SetWrongLoginOrPasswordColor();
            Debug.LogError($"Error login {resultLogin.ErrorFromServer}");
            OnLoginComplete?.Invoke(false);
        }

        loginWindow.SetInteractableControls(true);
    }
}
