using System.Collections.Generic;
using System.IO;
using FileExtension;
using FileExtension.SelteVelCore.ApiNew.Api_v2;
using PelraTro.ApiMonitor;
using PelraTro.SelteVelCore.API;
using PelraTro.SelteVelCore.API.Data;
using PelraTro.SelteVelCore.Api2;
using PelraTro.SelteVelCore.Data.Entry;
using PelraTro.UiWindows.AuthorizationWindow;
using Ru.Seltevel.Data.V2;
using UniRx.Async;
using UnityEngine;

namespace Session
{
    public static class SessionInfo
    {
        private static ProductByProjectCollection _favoriteFabrics;
        private static Dictionary<string, SofaEntry> _favoriteSofas;
        private static ProductByProjectCollection _watchedFabrics;
        private static ProductByProjectCollection _watchedSofas;

        static SessionInfo()
        {
            ApiMonitorConnector.apiMonitor = new ApiMonitorLog();
        }

        public static string ServerUrl => NetworkValues.ServerUrl;

        public static string ContentUrl => NetworkValues.ContentUrl;

        public static string LocalCachePath => Caching.defaultCache.path;

        public static UserData UserData { get; } = new UserData();

        public static ProjectsCollection ProjectsCollection { get; } = new ProjectsCollection();

        public static ProjectData CurrentProject { get; set; }

        public static int CurrentProjectId => CurrentProject?.Id ?? 0;

        public static SofaEntry CurrentSofa { get; set; }

        public static CollectionEntry CurrentCollection { get; set; }

        public static FabricEntry CurrentFabric { get; set; }

        public static ProductByProjectCollection FavoriteFabrics
        {
            get => _favoriteFabrics ??= new ProductByProjectCollection();
            set => _favoriteFabrics = value;
        }

        public static Dictionary<string, SofaEntry> FavoriteSofas
        {
            get => _favoriteSofas ??= new Dictionary<string, SofaEntry>();
            set => _favoriteSofas = value;
        }

        public static ProductByProjectCollection WatchedFabrics
        {
            get => _watchedFabrics ??= new ProductByProjectCollection();
            set => _watchedFabrics = value;
        }

        public static ProductByProjectCollection WatchedSofas
        {
            get => _watchedSofas ??= new ProductByProjectCollection();
            set => _watchedSofas = value;
        }

        public static string PathToUserFolder(string fileName)
        {
            return Path.Combine(LocalCachePath, "users", UserData.Login, fileName);
        }

        public static async UniTask LoadSavedUserDataFromDisk()
        {
            UserData.SetAndSaveData(await UserDataSaveLoadTools.LoadFromDiskAsync(), false);
        }

        public static async UniTask FitUserDataExceptionAsync(LoginPasswordData loginPassword)
        {
            var reply = await NetworkSenderV2.SendAsync(ClientApiV2.Post.login,
                new LoginRequest { Login = loginPassword.Login, Password = loginPassword.Password });
            reply.CastThrowIfError();
            UserData.SetAndSaveData(reply.data, loginPassword);
        }

        public static void AddWatchedFabric(FabricEntry fabricEntry)
        {
            WatchedFabrics.AddProductsByProject(CurrentProjectId, fabricEntry.id);
        }
    }
}
