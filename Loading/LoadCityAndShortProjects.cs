/*
 * Signs in the mobile user, then loads the city list and the user's project list from the server
 * into the shared containers, and can also write them back to disk. DownloadDataFromServer runs
 * Authorization first and reloads the saved user data. It then requests cities and projects, saves
 * them if SaveToDisk is set, and reports success from the data container's viability check.
 * LoadAllFromDisk restores the same containers from disk without any requests. Before each stage a
 * status line goes to the optional callback, and the code yields one frame.
 */
using System;
using System.Runtime.CompilerServices;
using PelraTro.SelteVelCore.API.Data;
using PelraTro.SelteVelCore.Api2;
using PelraTro.SelteVelCore;
using PelraTro.SelteVelCore.Data.Entry;
using PelraTro.UiWindows.AuthorizationWindow;
using FileExtension.SelteVelCore.ApiNew.Api_v2;
using FileExtension.sdk.Tools;
using Ru.Seltevel.Data.V2;
using Session;
using UnityEngine;
using CityDto = Ru.Seltevel.Data.V2.CityDto;
using UniRx;
using UniRx.Async;


namespace Loading
{
    public static class LoadCityAndShortProjects
    {
        /// <summary>
        /// When true, DownloadDataFromServer saves the city container and the project collection
        /// right after loading them; false by default.
        /// </summary>
        public static bool SaveToDisk = false;

        private static readonly LoginPasswordData UserDefault = UserData.MobileUser;

        public static async UniTask LoadAllFromDisk()
        {
            await DataContainer.CityContainer.ReadFromDiskAsync();
            await SessionInfo.LoadSavedUserDataFromDisk();
            await DataContainer.ReadAllDataFromDisk();
        }

        private static async UniTask Authorization(Action<string> onLogLoad = null)
        {
            await SetTextInfoAsync("Авторизация", onLogLoad);


            // The mobile account becomes the default user, and its login is copied into the
            // session before the token is checked.
            UserData.DefaultUser = UserData.MobileUser;
            SessionInfo.UserData.Login = UserData.DefaultUser.Login;

            // If a token is stored, the session's user data is refreshed from the server. If that
            // leaves no token, or none was stored, the second check signs in with the default
            // login and password.
            if (SessionInfo.UserData != null && !string.IsNullOrEmpty(SessionInfo.UserData.Token))
            {
                await RequestUtils.RequestAllCurrentUserDataExceptionAsync();
            }

            if (SessionInfo.UserData == null || string.IsNullOrEmpty(SessionInfo.UserData.Token))
            {
                await SessionInfo.FitUserDataExceptionAsync(new LoginPasswordData(UserData.DefaultUser.Login, UserData.DefaultUser.Password));
            }
        }

        /// <summary>
        /// Returns false when DataContainer.DataIsNotViable reports the loaded data as unusable,
        /// and true otherwise.
        /// </summary>
        public static async UniTask<bool> DownloadDataFromServer(Action<string> onLogLoad = null)
        {
            await Authorization(onLogLoad);

            //Чтение с диска данных (Тут токен)
            await SessionInfo.LoadSavedUserDataFromDisk();

            await SetTextInfoAsync("Запрос списка городов", onLogLoad);

            var cityList = await RequestUtils.RequestCityListExceptionAsync();
            DataContainer.CityContainer.SetEntries(cityList);

            await SetTextInfoAsync("Запрос списка проектов", onLogLoad);
            // Passes no project id, unlike the single-project request in LoadingProducts, and
            // merges every returned project into the session's project collection.
            var projectsList = await RequestUtils.RequestUserProjectsExceptionAsync(null, null, true);
            SessionInfo.ProjectsCollection.AddProjects(projectsList.Values);

            if (SaveToDisk)
            {
                await DataContainer.CityContainer.SaveToJsonAsync();
                SessionInfo.ProjectsCollection.SaveToDisc();
            }

            //Если кол-во продуктов будет равно нулю, то возвращаем false иначе true
            return !DataContainer.DataIsNotViable();
        }

        private static async UniTask SetTextInfoAsync(string text, Action<string> onLogLoad)
        {
            onLogLoad?.Invoke(text);
            // Yielding one frame lets the callback's text render before the next, possibly long,
            // await starts.
            await UniTask.Yield();
        }
    }
}
