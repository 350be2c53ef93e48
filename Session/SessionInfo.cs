/*
 * Static session state shared across the app: the logged-in user, projects, the current project,
 * sofa, collection and fabric, the fabric filter, and the favorite and watched lists. The lists
 * live in favorites.json inside a per-user folder under Unity's cache path. Every add or remove
 * rewrites the whole file and then raises the matching change event. Loading has to begin with the
 * saved user data, because the user folder depends on the login. Favorite sofas are resolved
 * against DataContainer.Sofas, so that catalog must already be loaded. A static constructor
 * installs a logging API monitor before any member is used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FileExtension;
using FileExtension.SelteVelCore.ApiNew.Api_v2;
using PelraTro.ApiMonitor;
using PelraTro.SelteVelCore;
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
        /// <summary>
        /// Backing fields that the list properties below create lazily, so those getters never
        /// return null.
        /// </summary>
        private static ProductByProjectCollection _favoriteFabrics;
        private static Dictionary<string, SofaEntry> _favoriteSofas;
        private static ProductByProjectCollection _watchedFabrics;
        private static ProductByProjectCollection _watchedSofas;

        static SessionInfo()
        {
            // Runs once, before SessionInfo is first used, so the monitor is in place before this
            // class sends any request.
            ApiMonitorConnector.apiMonitor = new ApiMonitorLog();
        }

        /// <summary>
        /// favorites.json lives in the user's folder, while the other two files live in the shared
        /// config folder.
        /// </summary>
        private const string FavoritesFileName = "favorites.json";
        private const string LastUpdateTimeFileName = "last_update_time.json";
        private const string LoadingCompletedFileName = "loading_completed.json";

        /// <summary>
        /// The empty starting delegates let the events be raised with no subscribers and no null
        /// check.
        /// </summary>
        public static event Action onFavoriteListUpdate = delegate { };
        public static event Action onWatchedListUpdate = delegate { };

        public static bool skipLoading { get; set; }

        public static bool errorLoading { get; set; }

        public static Dictionary<string, GameObject> adsModels { get; set; } = new Dictionary<string, GameObject>();

        public static FilterFabricStats CurrentFabricFilter { get; set; } = new FilterFabricStats();

        public static string ServerUrl => NetworkValues.ServerUrl;

        public static string ContentUrl => NetworkValues.ContentUrl;

        public static string LocalCachePath => Caching.defaultCache.path;

        public static UserData UserData { get; } = new UserData();

        public static ProjectsCollection ProjectsCollection { get; } = new ProjectsCollection();

        public static ProjectData CurrentProject { get; set; }

        /// <summary>
        /// This is 0 when no project is selected, so lists edited at that time are filed under
        /// project 0.
        /// </summary>
        public static int CurrentProjectId => CurrentProject?.Id ?? 0;

        public static SofaEntry CurrentSofa { get; set; }

        public static CollectionEntry CurrentCollection { get; set; }

        public static FabricEntry CurrentFabric { get; set; }

        public static ProductByProjectCollection FavoriteFabrics
        {
            // Assigning null is allowed, and the next read creates a fresh empty collection.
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

        /// <summary>
        /// Builds the cache path, then users, then the login, then the file name, so the login must
        /// be set before any list is read or saved.
        /// </summary>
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
            // The reply goes through CastThrowIfError before anything is stored, and only then are
            // the user data and credentials passed on.
            var reply = await NetworkSenderV2.SendAsync(ClientApiV2.Post.login,
                new LoginRequest { Login = loginPassword.Login, Password = loginPassword.Password });
            reply.CastThrowIfError();
            UserData.SetAndSaveData(reply.data, loginPassword);
        }

        public static async UniTask UpdateUserData()
        {
            UserData.SetAndSaveData(await RequestUtils.RequestAllCurrentUserDataExceptionAsync());
        }

        public static async UniTask LoadSavedDataFromDiscAsync()
        {
            // User data comes first because PathToUserFolder needs the login.
            await LoadSavedUserDataFromDisk();
            var saved = await DeserializerFileUtils.LoadObjectFromThreadAsync<SavedLists>(PathToUserFolder(FavoritesFileName));
            // When nothing is loaded (null), the current lists stay as they are.
            if (saved != null)
            {
                FavoriteFabrics = saved.FavoriteFabrics;
                WatchedFabrics = saved.WatchedFabrics;
                WatchedSofas = saved.WatchedSofas;
                // Only ids still present in DataContainer.Sofas survive: saved ids [a, b] with
                // only a in the catalog give one favorite, a.
                FavoriteSofas = saved.FavoriteSofaIds.Where(DataContainer.Sofas.ContainsKey).ToDictionary(id => id, id => DataContainer.Sofas[id]);
            }
        }

        public static async UniTask SaveLastUpdateTimeAsync(DateTime lastUpdate)
        {
            await DeserializerFileUtils.SaveObjectToFileThreadAsync(Path.Combine(DataContainer.PathToConfigs(), LastUpdateTimeFileName), lastUpdate);
        }

        public static bool IsThisFirstStart()
        {
            // The first start lasts until CompleateLoading writes its marker file, and after that
            // this returns false.
            return !File.Exists(Path.Combine(DataContainer.PathToConfigs(), LoadingCompletedFileName));
        }

        public static void CompleateLoading()
        {
            // The file's existence is the marker, and its content is the UTC time of completion.
            DeserializerFileUtils.SaveObjectToFile(Path.Combine(DataContainer.PathToConfigs(), LoadingCompletedFileName), DateTime.UtcNow);
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            return Resources.UnloadUnusedAssets();
        }

        public static void ResetSession()
        {
            ClearDataTools.ClearSessionInfo();
            // Also resets the fabric filter, so its lists become null and its switches false.
            CurrentFabricFilter.Clear();
        }

        public static void SelectSofa(SofaEntry sofaEntry)
        {
            CurrentSofa = sofaEntry;
        }

        public static void SelectFabric(FabricEntry fabricEntry)
        {
            CurrentFabric = fabricEntry;
        }

        public static void SelectCollection(CollectionEntry collectionEntry)
        {
            CurrentCollection = collectionEntry;
        }

        public static void ResetFabric()
        {
            CurrentFabric = null;
        }

        public static void ResetCollection()
        {
            CurrentCollection = null;
        }

        public static FabricEntry[] FilteringItems(FabricEntry[] items)
        {
            // Keeps the first entry for each name, in first-seen order: [A#1, B, A#2] gives [A#1,
            // B].
            return items.GroupBy(item => item.name).Select(group => group.First()).ToArray();
        }

        public static bool CompareDepartments(List<string> departments, IEnumerable<FabricEntry> fabrics)
        {
            // True when any fabric has a manufacturer whose name is in the list, or whose raw id
            // is in it when the manufacturer is unknown. An empty fabric sequence gives false.
            return fabrics.Any(fabric => fabric.manufacturerIds.Any(id =>
                departments.Contains(DataContainer.Manufacturers.TryGetValue(id, out var maker) ? maker.name : id)));
        }

        public static bool CompareDesignType(List<string> designs, IEnumerable<FabricEntry> fabrics)
        {
            // True when the design type name of any fabric is in the list.
            return fabrics.Any(fabric => designs.Contains(fabric.designTypeName));
        }

        public static bool CompareFilterTypes(List<string> types, IEnumerable<FabricEntry> fabrics)
        {
            // Type names are compared with underscores read as spaces, so a member named X_Y
            // matches X Y.
            return fabrics.Any(fabric => types.Contains(fabric.type.ToString().Replace('_', ' ')));
        }

        public static bool CompareFilterColors(List<UIColors> colors, IEnumerable<FabricEntry> fabrics)
        {
            // True when any fabric shares at least one color with the list.
            return fabrics.Any(fabric => fabric.colors.Any(colors.Contains));
        }

        public static void AddFavoriteFabric(FabricEntry fabricEntry)
        {
            // Fabric favorites are filed under the current project id, and the whole list file is
            // rewritten on every change.
            FavoriteFabrics.AddProductsByProject(CurrentProjectId, fabricEntry.id);
            SaveFavorites();
        }

        public static void RemoveFavoriteFabric(FabricEntry fabricEntry)
        {
            FavoriteFabrics.RemoveProduct(CurrentProjectId, fabricEntry.id);
            SaveFavorites();
        }

        public static void AddFavoriteCollection(CollectionEntry collectionEntry)
        {
            // All the fabrics are added before a single save and a single event, rather than one
            // of each per fabric.
            collectionEntry.Fabrics.ForEach(fabric => FavoriteFabrics.AddProductsByProject(CurrentProjectId, fabric.id));
            SaveFavorites();
        }

        public static void RemoveFavoriteCollection(CollectionEntry collectionEntry)
        {
            collectionEntry.Fabrics.ForEach(fabric => FavoriteFabrics.RemoveProduct(CurrentProjectId, fabric.id));
            SaveFavorites();
        }

        public static void AddFavoriteSofa(SofaEntry sofaEntry)
        {
            // Sofa favorites are keyed by sofa id across all projects, and adding the same sofa
            // again replaces its entry.
            FavoriteSofas[sofaEntry.id] = sofaEntry;
            SaveFavorites();
        }

        public static void RemoveFavoriteSofa(SofaEntry sofaEntry)
        {
            FavoriteSofas.Remove(sofaEntry.id);
            SaveFavorites();
        }

        public static void AddWatchedFabric(FabricEntry fabricEntry)
        {
            WatchedFabrics.AddProductsByProject(CurrentProjectId, fabricEntry.id);
            SaveWatched();
        }

        public static void AddWatchedSofa(SofaEntry sofaEntry)
        {
            // Watched sofas, unlike favorite sofas, are stored per project.
            WatchedSofas.AddProductsByProject(CurrentProjectId, sofaEntry.id);
            SaveWatched();
        }

        public static void ForceUpdateToWatchedAndFavorites()
        {
            // Raises both events without saving, for changes made elsewhere such as a deleted
            // sofa.
            onWatchedListUpdate();
            onFavoriteListUpdate();
        }

        private static void SaveFavorites()
        {
            // Writes all four lists first, then notifies only the favorite listeners.
            SaveLists();
            onFavoriteListUpdate();
        }

        private static void SaveWatched()
        {
            // Performs the same full write, but notifies only the watched listeners.
            SaveLists();
            onWatchedListUpdate();
        }

        private static void SaveLists()
        {
            // Sofa favorites are saved as ids only, and the entries are looked up again when the
            // file is loaded.
            DeserializerFileUtils.SaveObjectToFile(PathToUserFolder(FavoritesFileName), new SavedLists
            {
                FavoriteFabrics = FavoriteFabrics,
                WatchedFabrics = WatchedFabrics,
                WatchedSofas = WatchedSofas,
                FavoriteSofaIds = FavoriteSofas.Keys.ToList(),
            });
        }

        /// <summary>
        /// Shape of favorites.json: three per-project collections and a flat list of favorite sofa
        /// ids.
        /// </summary>
        private class SavedLists
        {
            public ProductByProjectCollection FavoriteFabrics;
            public ProductByProjectCollection WatchedFabrics;
            public ProductByProjectCollection WatchedSofas;
            public List<string> FavoriteSofaIds;
        }
    }
}
