/*
 * On Awake, reads saved user data from disk and, when any is found, passes it to the session's
 * UserData through SetAndSaveData with a false flag.
 */
using PelraTro.SelteVelCore.API.Data;
using UnityEngine;

namespace PelraTro.SelteVelCore.Sdk.Tools {
    public class PreloadDataFromDisk : MonoBehaviour
    {
        public async void Awake()
        { 
            var userDataFromDisk = SaveSerializationDataBase<UserData, UserDataSaveLoadTools>.LoadFromDisk();
            if (userDataFromDisk != null) {
                Session.SessionInfo.UserData.SetAndSaveData(userDataFromDisk, false);
            }
        }
    }
}
