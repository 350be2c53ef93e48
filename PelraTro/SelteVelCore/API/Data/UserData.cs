/*
 * Holds the signed-in account's login, token and permissions, persists them through
 * UserDataSaveLoadTools and announces each change through onChangeUserData. Each setter copies
 * fields, saves, then publishes, so subscribers fire after the file write. Saving is optional in
 * ResetAccountToAnonymous and the UserData overload, and always done in the other two.
 */
using System;
using UnityEngine;

namespace PelraTro.SelteVelCore.API.Data
{
    public class UserData
    {
        public string Login = DefaultUser.Login;
        
        /// <summary>
        /// JsonIgnore keeps the password out of the saved JSON, so a loaded UserData has an empty
        /// Password.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string Password = String.Empty;
        public string Token = String.Empty;
        
        /// <summary>
        /// JsonProperty lets Json.NET set this private setter when loading.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        public Session.PermissionsList PermissionsList { get; private set; } = new Session.PermissionsList();
        
        [Newtonsoft.Json.JsonIgnore]
        
        public readonly UniRx.Subject<UserData> onChangeUserData = new UniRx.Subject<UserData>();
       
        public static readonly UiWindows.AuthorizationWindow.LoginPasswordData FabricAnonymous = new UiWindows.AuthorizationWindow.LoginPasswordData("FabricAnonymous", "FabricAnonymous");
        public static readonly UiWindows.AuthorizationWindow.LoginPasswordData SofaAnonymous = new UiWindows.AuthorizationWindow.LoginPasswordData("SofaAnonymous", "SofaAnonymous");
        public static readonly UiWindows.AuthorizationWindow.LoginPasswordData MobileUser = new UiWindows.AuthorizationWindow.LoginPasswordData("MobileUser", "MobileUser");

        /// <summary>
        /// Mutable static: changing it changes the login that ResetAccountToAnonymous assigns
        /// afterwards.
        /// </summary>
        public static UiWindows.AuthorizationWindow.LoginPasswordData DefaultUser = FabricAnonymous;

        /// <summary>
        /// Only Login and Token change here; Password and PermissionsList keep their values.
        /// Subscribers are notified even when saveToDisk is false.
        /// </summary>
        public void ResetAccountToAnonymous(bool saveToDisk = true)
        {
            Login = DefaultUser.Login;
            Token = String.Empty;

            if (saveToDisk)
            {
                UserDataSaveLoadTools.SaveToDisk(this);
            }
            
            onChangeUserData.OnNext(this);
        }

        /// <summary>
        /// A null argument returns without saving or notifying.
        /// </summary>
        public void SetAndSaveData(UserData userData, bool saveToDisk = true)
        {
            if (userData == null) return;

            this.Login = userData.Login;
            this.Password = userData.Password;
            this.Token = userData.Token;
            this.PermissionsList = userData.PermissionsList;



            if (saveToDisk)
            {
                UserDataSaveLoadTools.SaveToDisk(this);
            }
            
            onChangeUserData.OnNext(this);
        }
        
        /// <summary>
        /// Always saves, with no saveToDisk option. PermissionsList is updated through
        /// SetPermissions on the existing object instead of being reassigned.
        /// </summary>
        public void SetAndSaveData(Ru.Seltevel.Data.V2.LoginResponse loginResult, UiWindows.AuthorizationWindow.LoginPasswordData loginPassword)
        {
            if (loginResult == null) return;
            
            this.Token = loginResult.Token;
            this.Login = loginPassword.Login;
            this.Password = loginPassword.Password;
            this.PermissionsList.SetPermissions(loginResult.Permissions);

            UserDataSaveLoadTools.SaveToDisk(this);
            
            onChangeUserData.OnNext(this);
        }
        
        /// <summary>
        /// Token and Password are left unchanged; permissions are set first, then roles are added
        /// to the same list.
        /// </summary>
        public void SetAndSaveData(Ru.Seltevel.Data.V2.UserInfoDto loginResultData)
        {
            if (loginResultData == null) return;

            Login = loginResultData.Login;
            PermissionsList.SetPermissions(loginResultData.Permissions);
            PermissionsList.AddPermissions(loginResultData.Roles);
            UserDataSaveLoadTools.SaveToDisk(this);
            
            onChangeUserData.OnNext(this);
        }
    }
}
