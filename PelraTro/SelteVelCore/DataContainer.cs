/*
 * Holds one static container per data set, each bound to a JSON file name, and offers bulk save,
 * load and clear over them. The folder for configs and saves switches on UseCache between the
 * session's local cache and streaming assets. Loading reads every container in turn and then runs
 * CollectionsUtils.UpdateInFabricsCollectionId last. GifAnimationDataContainer is read but not
 * saved or cleared here, and ModelUrlContainer and CityContainer are saved and read but not
 * cleared.
 */
using System.Collections.Generic;
using System.Linq;
using PelraTro.SelteVelCore.Api2;
using PelraTro.SelteVelCore.Common.GifAnimation;
using PelraTro.SelteVelCore.Data;
using PelraTro.SelteVelCore.Data.Entry;
using Session;
using UnityEngine;

namespace PelraTro.SelteVelCore
{
    public static class DataContainer
    {
        /// <summary>
        /// Chooses the path source for PathToConfigs and PathToSaveFolder; true selects the session
        /// cache.
        /// </summary>
        public static bool UseCache = true;
        public static readonly RolesToPermissionsCollection RolesToPermissionsCollection = new RolesToPermissionsCollection("roles.json");
        public static readonly SofaEntryContainer Sofas = new SofaEntryContainer("sofas.json", "sofas_variants.json");
        public static readonly FabricsEntryContainer Fabrics = new FabricsEntryContainer("fabrics.json");
        public static readonly CollectionEntryContainer Collections = new CollectionEntryContainer("collections.json");
        public static readonly ManufacturerEntryContainer Manufacturers = new ManufacturerEntryContainer("manufacturer.json");
        public static readonly ModelUrlContainer ModelUrlContainer = new ModelUrlContainer("modelToUrl.json");
        public static readonly CityContainer CityContainer = new CityContainer("list_of_cities.json");
        public static readonly GifAnimationDataContainer GifAnimationDataContainer = new GifAnimationDataContainer();

        public static IEnumerable<FabricEntry> GetOnlyLocalFabrics()
        {
            return Fabrics.Values.Where(x => x.IsLocalFabric);
        }

        public static void RemoveLocalFabrics()
        {
            // Copied to an array first because the lazy Where would otherwise still be enumerating
            // Fabrics while Remove changes it.
            var localFabrics = GetOnlyLocalFabrics().ToArray();
            foreach (var localFabric in localFabrics)
            {
                // The removal key is the product id as text.
                Fabrics.Remove(localFabric.productId.ToString());
                localFabric.UnloadUnsafe();
            }
        }
        
        public static string PathToConfigs()
        {
            // When UseCache is true, concatenation never yields null (a null cache path gives
            // "/configs"), so the empty-string fallback only applies in the streaming assets
            // branch.
            return (UseCache ? SessionInfo.LocalCachePath + "/configs" : Application.streamingAssetsPath) ?? "";
        }

        public static string PathToSaveFolder()
        {
            return (UseCache ? SessionInfo.LocalCachePath : Application.streamingAssetsPath) ?? "";
        }

        public static bool DataIsNotViable()
        {
            // True if any of fabrics, sofas or collections is empty; e.g. 10 fabrics, 5 sofas and
            // 0 collections gives true.
            return !(Fabrics.Count > 0 && Sofas.Count > 0 && Collections.Count > 0);
        }

        public static async UniRx.Async.UniTask SaveAllDataToDisc()
        {
            // Each save is awaited before the next starts, so they run one after another rather
            // than in parallel.
            await Fabrics.SaveToJsonAsync();
            await Manufacturers.SaveToJsonAsync();
            await Sofas.SaveToJsonAsync();
            await Collections.SaveToJsonAsync();
            await RolesToPermissionsCollection.SaveToJsonAsync();
            await ModelUrlContainer.SaveToJsonAsync();
            await CityContainer.SaveToJsonAsync();
        }

        public static async UniRx.Async.UniTask ReadAllDataFromDisk()
        {
            await Collections.ReadFromDiskAsync();
            await Sofas.ReadFromDiskAsync();
            await Fabrics.ReadFromDiskAsync();
            await Manufacturers.ReadFromDiskAsync();
            await RolesToPermissionsCollection.ReadFromDiskAsync();
            await ModelUrlContainer.ReadFromDiskAsync();
            await GifAnimationDataContainer.ReadDictonaryInfoFromDiskAsync();
            await CityContainer.ReadFromDiskAsync();
            // Runs only after every container read above has finished.
            await CollectionsUtils.UpdateInFabricsCollectionId();
        }

        public static void ClearAll()
        {
            ClearAllData();
            // The containers are cleared first so the assets they referenced can be freed by
            // UnloadUnusedAssets.
            Resources.UnloadUnusedAssets();
        }


        private static void ClearAllData()
        {
            Collections.UploadDataAndClear();
            Sofas.UploadDataAndClear();
            Fabrics.UploadDataAndClear();
            Manufacturers.Clear();
            RolesToPermissionsCollection.Clear();
        }

        #region ProjectData
        
        public static IEnumerable<SofaEntry> GetAdsByProject(ProjectData project)
        {
            var sofas = Sofas.GetByProductIds(project.Products);
            return sofas.Where(x => x.showOnAds);
        }

        public static List<SofaEntry> GetProjectSofas(ProjectData project)
        {
            var sofas = Sofas.GetByProductIds(project.Products);
            return sofas;
        }

        #endregion
    }
}
