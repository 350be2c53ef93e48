/*
 * Controls the start screen by restoring a saved account each time the component is enabled. An
 * anonymous user is then asked to log in, while a known user moves on to the start-type selection.
 * Logging out resets the account and returns to the start window.
 */
using PelraTro.SelteVelCore.API.Data;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using UnityEngine;

public class StartMainFrame : MonoBehaviour
{
    [SerializeField]
    private ChangeLogin _changeLogin;
    [SerializeField]
    private Transform          _startWindow;
    [SerializeField]
    private Transform          _selectTypeStart;

    private void Awake()
    {
        _startWindow.Show();
        _selectTypeStart.Hide();
    }

    private void OnEnable()
    {
        LoadUserData();
    }

    public void OnExitUser()
    {
        Session.SessionInfo.UserData.ResetAccountToAnonymous(true);
        _selectTypeStart.Hide();
        _startWindow.Show();
    }
    private bool IsDefaultUser()
    {
        var login = Session.SessionInfo.UserData.Login;
        // Any of the three built-in anonymous logins counts as not logged in.
        return login == PelraTro.SelteVelCore.API.Data.UserData.FabricAnonymous.Login ||
               login == PelraTro.SelteVelCore.API.Data.UserData.SofaAnonymous.Login ||
               login == PelraTro.SelteVelCore.API.Data.UserData.DefaultUser.Login;
    }

    public void OnPressButtonLogin()
    {
        if (IsDefaultUser())
        {
            _changeLogin.OnLoginComplete = OnLoginComplete;
            _changeLogin.OnShowWindow();
        }
        else
        {
            _selectTypeStart.Show();
            _startWindow.Hide();
        }
    }

    /// <summary>
    /// On success the login check runs again, so a login that replaced the anonymous one moves on
    /// to the selection screen. A failed login leaves the start window as it is.
    /// </summary>
    private void OnLoginComplete(bool isOk)
    {
        if (isOk)
        {
            OnPressButtonLogin();
        }
    }

    /// <summary>
    /// Восстановить УЗ пользователя
    /// </summary>
    private void LoadUserData()
    {
        if (UserDataSaveLoadTools.LoadFromDisk() is UserData savedUserData)
        {
            Session.SessionInfo.UserData.SetAndSaveData(savedUserData, false);
        }
    }

}
