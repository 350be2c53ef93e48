/*
 * Brings the local data in line with the server in a fixed order. It reloads a GIF file list, then
 * roles, then manufacturers, then the project list chosen by the user's permissions and those
 * projects' permissions. It then fetches the products that are missing locally or changed since
 * the saved timestamp, drops local sofa variants whose parent is gone, and writes everything to
 * disk. Status text goes out through onProgress. Request failures that don't throw are gathered in
 * the shared static WarningsList and reported once by the public entry point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelraTro.SelteVelCore.API;
using static PelraTro.SelteVelCore.API.Converter;
using PelraTro.SelteVelCore.API.Data;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using PelraTro.SelteVelCore.Data.Entry;
using Session;
using UniRx.Async;
using FileExtension.SelteVelCore.ApiNew;
using FileExtension.SelteVelCore.ApiNew.Api_v2;
using Api_v2 = FileExtension.SelteVelCore.ApiNew.Api_v2;
using Google.Protobuf;
using Google.Protobuf.Collections;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Ru.Seltevel.Data.V2;
using Settings;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using ProductDto = Ru.Seltevel.Data.V2.ProductDto;
using SofaEntry = PelraTro.SelteVelCore.Data.Entry.SofaEntry;

namespace PelraTro.SelteVelCore.Api2
{
    public static class DownloadInfoFromServer
    {
        /// <summary>
        /// Receives every status string sent through UpdateStatus; it may be left null, since it is
        /// only called with ?.Invoke.
        /// </summary>
        public static Action<string> onProgress;
        /// <summary>
        /// Called at most once per run, after all steps finish, with the WarningsList instance
        /// itself, and only when that list holds at least one warning.
        /// </summary>
        public static Action<IEnumerable<string>> onErrorMessage;
        private static DateTime? _savedUpdateLastTime = null;
        /// <summary>
        /// Page size sent with every paged request here, and also the starting capacity of the
        /// lists and dictionaries that collect the results.
        /// </summary>
        const int _maxProductToOneRequest = 1000;

        /// <summary>
        /// Shared by all steps of a run: AddErrorMessageToList appends to it, and the public entry
        /// point clears it at the start of each run.
        /// </summary>
        private static readonly List<string> WarningsList = new List<string>();

        /// <summary>
        /// Public entry point. If a step throws, the exception leaves this method before the check
        /// below, so warnings gathered so far are not reported.
        /// </summary>
        public static async UniTask UpdateDataFromServerErrorExceptionAsync()
        {
            WarningsList.Clear();

            await UpdateDataFromServerAsync();

            if (WarningsList.Any())
            {
                onErrorMessage?.Invoke(WarningsList);
            }
        }

        /// <summary>
        /// Later steps depend on earlier ones. The project list feeds both the permission request
        /// and the set of product ids, so projects must be loaded before products.
        /// </summary>
        private static async UniTask UpdateDataFromServerAsync()
        {
            await DataContainer.GifAnimationDataContainer.LoadListFilesAsync();
            UpdateStatus("Запрос ролей");
            await UpdateRolesAsync();

            UpdateStatus("Запрос производителей");
            await UpdateManufacturerAsync();

#pragma warning disable 612
            UpdateStatus("Запрос проектов");
            IReadOnlyCollection<ProjectDto> projects;

            // The all-projects permission is checked first, so a user holding both permissions
            // gets the full list.
            if (IsShowAllProjects())
            {
                projects = await GetAllProjectsListAsync();
            }
            else if (IsShowOnlyUserProjects())
            {
                projects = await GetUserProjectsListAsync();
            }
            else
            {
                // With neither permission the run stops here. Roles and manufacturers have already
                // been saved, but projects and products are left untouched.
                throw ThrowErrorPermissionsShowProject();
            }

            await UpdateProjectsPermissions(projects);

            UpdateStatus("Запрос списка продуктов для обновления");
            // The needed ids are worked out before anything is downloaded, so the download below
            // asks only for new or changed products.
            UpdateProducts products = await GetProductNeedUpdate(projects);
            await DownloadAndUpdateProducts(products, projects);
        }

        /// <summary>
        /// Downloads the full data for the chosen ids and merges it into the containers. It then
        /// prunes orphaned local variants and saves to disk. Only after that does it store the
        /// server's change timestamp and the project file, so if an earlier step throws, the
        /// previously saved timestamp is kept.
        /// </summary>
        private static async UniTask DownloadAndUpdateProducts(UpdateProducts products, IReadOnlyCollection<ProjectDto> projects)
        {
            Dictionary<int, ProductDto> dictUpdateProducts = await RequestUtils.RequestProductsByIsd(products.updateProducts, (update) =>
            {
                UpdateStatus($"Запрос продуктов {update.CountDownloaded} из {update.CountAllProducts}");
            });

            UpdateStatus($"Обработка базы данных");
            // Lets one Update pass of the player loop run before the synchronous conversion work
            // that follows.
            await UniTask.Yield(PlayerLoopTiming.Update);

            // clearAll is false, so existing entries are kept and only the fetched ones are added
            // or replaced.
            await UpdateProducts(dictUpdateProducts.Values, projects, products.deleteProducts, false);

            await CheckParentsInLocalVariants();

            await SaveDataToDisc();

            // The stored timestamp comes from the server's change response, not from the local
            // clock.
            RequestUtils.SaveLastUpdateData(new LastModifiedDateTime()
                {products_last_modified = products.resourceChangesDto.LastModifiedAt});

            SaveProjectsToFile(projects);
        }

        /// <summary>
        /// Finds sofa entries marked as local variants and asks the server, by header only, which
        /// of their parent product ids still exist. Every variant whose parent is not returned is
        /// removed from DataContainer.Sofas. This runs before SaveDataToDisc, so the removal is
        /// saved in the same run.
        /// </summary>
        private static async UniTask CheckParentsInLocalVariants()
        {
            UpdateStatus("Проверка локальных вариантов");
            IEnumerable<SofaEntry> localVariants = DataContainer.Sofas.Values.Where(x => x.IsLocalVariant);
            // Materialized so that removing entries from DataContainer.Sofas in the second loop
            // doesn't change the sequence being iterated.
            List<SofaEntry> localVariantsList = localVariants.ToList();
            
            // A set, so a parent shared by several variants is requested once.
            HashSet<int> parentIds = new HashSet<int>();
            foreach (var sofaEntry in localVariantsList)
            {
                if (sofaEntry.cloneVariantProductId.HasValue)
                {
                    int variantId = sofaEntry.cloneVariantProductId.Value;
                    parentIds.Add(variantId);
                }
            }

            if (parentIds.Count > 0)
            {
                // Example: variants point to parents 10 and 20, and the server returns only 10.
                // The variant pointing to 20 is then removed below.
                var parentProductsList = await RequestUtils.RequestProductsPageByPageException(new ListGetParam()
                {
                    categoryId = (int)Api_v2.CategoryIdV2.Sofa,
                    requireOfferId = false,
                    headerOnly = true,
                    ids = parentIds
                }, UpdateStatus, _maxProductToOneRequest);

                // If no list comes back, no variant is removed.
                if (parentProductsList is not null)
                {
                    var newParentIds = new HashSet<int>(parentProductsList.Select(x => x.ProductId));
                    
                    foreach (SofaEntry sofaEntry in localVariantsList)
                    {
                        if (sofaEntry.cloneVariantProductId.HasValue)
                        {
                            int variantId = sofaEntry.cloneVariantProductId.Value;
                            if (newParentIds.Contains(variantId) == false)
                            {
                                // The container is keyed by the entry's id as a string, not by
                                // cloneVariantProductId.
                                DataContainer.Sofas.Remove(sofaEntry.id.ToString());
                            }
                        }
                    }
                }
            }


        }

        /// <summary>
        /// An id is queued for download if no local container holds it, or if a container holds it
        /// and the server lists it as changed. Example: the user's ids are {1,2,3}, 1 and 2 are
        /// stored locally, and the changed ids are {2,5}. The update set is then {2,3}; 5 is
        /// ignored because it is not among the user's ids. Delete ids from the server are passed on
        /// unfiltered.
        /// </summary>
        private static async UniTask<UpdateProducts> GetProductNeedUpdate(IReadOnlyCollection<ProjectDto> projects)
        {
            // When no update data has been saved yet, ?. passes a null timestamp.
            ResourceChangesDto resourceChangesDto = await RequestUtils.UpdateLastTimeChangesByProductAsync(RequestUtils.ReadLastUpdateData()?.products_last_modified);

            List<int> projectsProductIds = GetProjectIds(projects);

            List<int> allOffers = new List<int>();

            // Global fabric and collection offers are added only when RequestUtils decides all
            // collections are needed for these projects.
            if (RequestUtils.IsNeedLoadAllCollections(projects))
            {
                allOffers = await GetOfferIds();
            }

            // The set removes ids that appear in several projects or in both the project and offer
            // lists.
            HashSet<int> allUserProducts = new HashSet<int>();
            projectsProductIds.ForEach(i => allUserProducts.Add(i));
            allOffers.ForEach(i => allUserProducts.Add(i));

            // A set, for fast lookups inside the loop below.
            var updatedIds = resourceChangesDto.ChangeIds.ToHashSet(x=>x);
            var deleteIds = resourceChangesDto.DeleteIds;

            HashSet<int> needUpdate = new HashSet<int>();

            foreach (int productId in allUserProducts)
            {
                if (IsProductContainsToDataContainer(productId))
                {
                    if (updatedIds.Contains(productId))
                    {
                        needUpdate.Add(productId);
                    }
                }
                else
                {
                    needUpdate.Add(productId);
                }
            }

            return new UpdateProducts() {deleteProducts = deleteIds.ToArray() , 
                updateProducts = needUpdate.ToArray(), resourceChangesDto = resourceChangesDto};
        }

        /// <summary>
        /// Concatenates the product ids of every project; an id used by two projects appears twice.
        /// </summary>
        private static List<int> GetProjectIds(IReadOnlyCollection<ProjectDto> projects)
        {
            List<int> list = new List<int>();
            foreach (ProjectDto projectDto in projects)
            {
                list.AddRange(projectDto.Products.Select(x => x.ProductId));
            }
            return list;
        }

        /// <summary>
        /// Looks up the id as a string key in the collection, fabric and sofa containers, and
        /// returns true as soon as any one of them holds it.
        /// </summary>
        public static bool IsProductContainsToDataContainer(int productId)
        {
            string id = productId.ToString();
            if(DataContainer.Collections.ContainsKey(id))
                return true;
            if (DataContainer.Fabrics.ContainsKey(id))
                return true;
            if (DataContainer.Sofas.ContainsKey(id))
                return true;

            return false;
        }

        /// <summary>
        /// Two header-only paged requests with requireOfferId set, one for fabrics and one for
        /// collections. Their product ids are joined into one list. No progress callback is passed,
        /// so only the two status lines below are shown.
        /// </summary>
        private static async UniTask<List<int>> GetOfferIds()
        {
            UpdateStatus("Запрос списка глобальных тканей");
            List<ProductDto> loadedAllOffersFabrics = await RequestUtils.RequestProductsPageByPageException(new ListGetParam()
            {
                categoryId = (int) CategoryIdV2.Fabric,
                requireOfferId = true,
                headerOnly = true
            }, null, _maxProductToOneRequest);


            UpdateStatus("Запрос списка глобальных коллекций");
            List<ProductDto> loadedAllOffersCollections = await RequestUtils.RequestProductsPageByPageException(new ListGetParam()
            {
                categoryId = (int) CategoryIdV2.Collection,
                requireOfferId = true,
                headerOnly = true
            }, null, _maxProductToOneRequest);


            List<int> allOffers = new List<int>();

            allOffers.AddRange(loadedAllOffersFabrics.Select(x => x.ProductId));
            allOffers.AddRange(loadedAllOffersCollections.Select(x => x.ProductId));

            return allOffers;
        }

        private static void UpdateStatus(string status)
        {
            onProgress?.Invoke(status);
        }

        private static bool IsShowAllProjects()
        {
            return SessionInfo.UserData.PermissionsList.CheckPermission(PermissionsNames.list_all_projects);
        }

        private static bool IsShowOnlyUserProjects()
        {
            return SessionInfo.UserData.PermissionsList.CheckPermission(PermissionsNames.view_self_projects);
        }

        /// <summary>
        /// On success the role collection is cleared, rebuilt from the reply and saved. On failure
        /// the existing roles stay in place and a warning is recorded.
        /// </summary>
        private static async UniTask UpdateRolesAsync()
        {
            var response = await NetworkSenderV2.SendAsync<NoParams, RoleGetAllResponse>(Api_v2.ClientApiV2.Get.roles);

            if (!response.HasError)
            {
                DataContainer.RolesToPermissionsCollection.Clear();
                foreach (RoleDto roleDto in response.data.Values)
                {
                    DataContainer.RolesToPermissionsCollection.AddRole(roleDto);
                }

                await DataContainer.RolesToPermissionsCollection.SaveToJsonAsync();
            }
            else
            {
                AddErrorMessageToList(response);
            }
        }

        /// <summary>
        /// Returns the exception rather than throwing it; the caller writes throw.
        /// </summary>
        private static Exception ThrowErrorPermissionsShowProject()
        {
            // Names the first entry of each of the two permission name sequences.
            return new Exception(
                $"Вы не можете просматривать список проектов, установите права доступа {PermissionsNames.list_all_projects.First()} или {PermissionsNames.view_self_projects.First()}");
        }

        /// <summary>
        /// Receives null when any manufacturer page fails, and hands that value to SetEntries as it
        /// is.
        /// </summary>
        private static async UniTask UpdateManufacturerAsync()
        {
            List<ManufacturerDto> listManufacturerDtoAll = await RequestManufacturerDtoPageByPageAsync();
            DataContainer.Manufacturers.SetEntries(listManufacturerDtoAll);
            await DataContainer.Manufacturers.SaveToJsonAsync();
        }

        /// <summary>
        /// Records nothing for a successful reply. For a failed one it records the URL cut to 60
        /// characters plus "...", then " - " and the server's message. Example: a 75-character URL
        /// becomes its first 60 characters followed by "...".
        /// </summary>
        private static void AddErrorMessageToList<T>(NetworkReply<T> error)
        {
            if (error.HasError)
            {
                string trimmedString = error.url;
                const int trimLength = 60;
                if (trimmedString.Length > trimLength)
                {
                    trimmedString = error.url.Substring(0, trimLength) + "...";
                }

                WarningsList.Add(trimmedString +
                                 " - " + error.ErrorFromServer.message);
            }
            
        }

        /// <summary>
        /// The session project collection is cleared in both branches. Only a non-empty list is
        /// added back and has its permissions requested.
        /// </summary>
        private static async UniTask UpdateProjectsPermissions(IReadOnlyCollection<ProjectDto> projects)
        {
            UpdateStatus("Запрос разрешений");
            if (projects is not null && projects.Any())
            {
                SessionInfo.ProjectsCollection.RemoveAll(true);
                SessionInfo.ProjectsCollection.AddProjects(projects);
                await GetAndUpdatePermissions(projects);
            }
            else
            {
                SessionInfo.ProjectsCollection.RemoveAll(true);
            }
        }

        /// <summary>
        /// Writes the project list as a protobuf message to Paths.projectsFullPath. It is the last
        /// step of a successful run.
        /// </summary>
        private static void SaveProjectsToFile(IReadOnlyCollection<ProjectDto> projects)
        {
            ProjectDtoList projectDtoList = new ProjectDtoList();
            projectDtoList.Values.AddRange(projects);
            DeserializerFileUtils.SaveObjectToFileGoogleProto(Paths.projectsFullPath, projectDtoList);
        }

        /// <summary>
        /// Sends one request carrying the ids of all projects. On success the permissions are
        /// applied to the session and the raw reply is written to disk. On failure only a warning
        /// is recorded.
        /// </summary>
        private static async UniTask GetAndUpdatePermissions(IReadOnlyCollection<ProjectDto> projects)
        {
            SortPageSizeUrlIdsParam urlParam = new SortPageSizeUrlIdsParam()
            {
                ids = projects.Select(x => x.Id)
            };

            var response =
                await NetworkSenderV2.SendAsync<NoParams, ProjectsPermissionsDto, SortPageSizeUrlIdsParam>(Api_v2.ClientApiV2.Get
                    .user_projects_permissions, urlParam);

            if (!response.HasError)
            {
                RepeatedField<ProjectPermissionsDto> permissions = response.data.Values;
                SessionInfo.ProjectsCollection.SetPermissions(permissions);
                DeserializerFileUtils.SaveObjectToFileGoogleProto(Paths.permissionsProjectsFullPath, response.data);
            }
            else
            {
                AddErrorMessageToList(response);
            }
        }

        /// <summary>
        /// Walks the pages until the sum of the reported PageSize values reaches TotalElements.
        /// Example: with 2500 elements and size 1000, pages 0, 1 and 2 are requested, and countGet
        /// reaches 3000. A reply without Page ends the loop after that page. Any failed page
        /// records a warning and makes the whole result null, dropping pages already received.
        /// </summary>
        private static async UniTask<List<ManufacturerDto>> RequestManufacturerDtoPageByPageAsync()
        {
            UpdateStatus($"Запрос производителей");

            List<ManufacturerDto> listAll = new List<ManufacturerDto>(_maxProductToOneRequest);
            int countGet = 0;
            int page = 0;
            bool nextPage = true;
            while (nextPage)
            {
                var urlParam = new SortPageSizeUrlParam()
                    { size = _maxProductToOneRequest, page = page };
                NetworkReply<ManufacturerGetAllResponse> responseList = await NetworkSenderV2
                    .SendAsync<NoParams, ManufacturerGetAllResponse, SortPageSizeUrlParam>(Api_v2.ClientApiV2.Get.manufacturers, urlParam);


                if (responseList.HasError)
                {
                    AddErrorMessageToList(responseList);
                }

                if (!responseList.HasError)
                {

                    PageDto pageDto = responseList.data.Page;
                    if (pageDto is not null)
                    {
                        countGet += pageDto.PageSize;
                        page++;
                        if (countGet >= pageDto.TotalElements)
                        {
                            nextPage = false;
                        }
                    }
                    else
                    {
                        nextPage = false;
                    }

                    
                    listAll.AddRange(responseList.data.Values);
                }
                else
                {
                    return null;
                }


                // countGet sums page sizes rather than items received, so the shown count can
                // exceed the real number.
                UpdateStatus($"Запрос продуктов {countGet}");
            }
            

            return listAll;
        }

        /// <summary>
        /// Same paging loop over the product list endpoint, optionally limited to one category. A
        /// failed page records a warning and ends the loop, returning the pages gathered so far.
        /// </summary>
        private static async UniTask<List<ProductDto>> RequestProductsPageByPageOfferIdAsync(int? categoryId = null)
        {
            List<ProductDto> listAll = new List<ProductDto>(_maxProductToOneRequest);
            int countGet = 0;
            int page = 0;
            bool nextPage = true;
            while (nextPage)
            {
                var urlParam = new ListGetParam()
                {
                    size = _maxProductToOneRequest, page = page, headerOnly = false, requireOfferId = false,
                    categoryId = categoryId
                };
                NetworkReply<ProductGetAllResponse> responseList = await NetworkSenderV2
                    .SendAsync<NoParams, ProductGetAllResponse, SortPageSizeUrlIdsParam>(
                        Api_v2.ClientApiV2.Get.products_list_by_ids, urlParam);


                if (responseList.HasError)
                {
                    AddErrorMessageToList(responseList);
                }

                if (!responseList.HasError)
                {
                    PageDto pageDto = responseList.data.Page;
                    if (pageDto is not null)
                    {
                        countGet += pageDto.PageSize;
                        page++;
                        if (countGet >= pageDto.TotalElements)
                        {
                            nextPage = false;
                        }
                    }
                    else
                    {
                        nextPage = false;
                    }

                    
                    
                    listAll.AddRange(responseList.data.Values);
                }
                else
                {
                    nextPage = false;
                }


                UpdateStatus($"Запрос продуктов {countGet}");
            }
            

            return listAll;
        }

        /// <summary>
        /// An ids set that is present but empty returns null without any request; a null ids set
        /// means no id filter. With throwIfError, a failed reply has CastThrowIfError called on it
        /// instead of being added as a warning.
        /// </summary>
        private static async UniTask<List<ProductDto>> RequestProductsPageByPage(ListGetParam listGetParam, bool throwIfError = false)
        {
            if (listGetParam.ids is not null && listGetParam.ids.Empty())
            {
                return null;
            }
            
            List<ProductDto> listAll = new List<ProductDto>(_maxProductToOneRequest);
            int countGet = 0;
            int page = 0;
            bool nextPage = true;
            while (nextPage)
            {
                // Overwrites the caller's size and page on each pass, so the passed object is left
                // holding the last page number.
                listGetParam.size = _maxProductToOneRequest;
                listGetParam.page = page;

                UpdateStatus($"Запрос продуктов {countGet}");
                var response = await NetworkSenderV2
                    .SendAsync<NoParams, ProductGetAllResponse, SortPageSizeUrlIdsParam>(
                        Api_v2.ClientApiV2.Get.products_list_by_ids, listGetParam);

                if (response.HasError)
                {
                    if (throwIfError)
                    {
                        response.CastThrowIfError();
                    }
                    else
                    {
                        AddErrorMessageToList(response);
                    }
                }

                if (!response.HasError)
                {
                    PageDto pageDto = response.data.Page;
                    if (pageDto is not null)
                    {
                        countGet += pageDto.PageSize;
                        page++;
                        if (countGet >= pageDto.TotalElements)
                        {
                            nextPage = false;
                        }
                    }
                    else
                    {
                        nextPage = false;
                    }

                    listAll.AddRange(response.data.Values);
                }
                else
                {
                    // Ends the loop on error, returning the pages gathered so far.
                    nextPage = false;
                }


                UpdateStatus($"Запрос продуктов {countGet}");
            }
            

            return listAll;
        }

        /// <summary>
        /// Converts each DTO by its category into one of three dictionaries keyed by productId. A
        /// later DTO with the same productId replaces an earlier one, and DTOs of other categories
        /// or conversions of the wrong type are skipped. It then removes the deleted ids from all
        /// three containers and sets the new entries. Any exception is logged and rethrown.
        /// </summary>
        private static async UniTask UpdateProducts(ICollection<ProductDto> dataValues, 
            IReadOnlyCollection<ProjectDto> projects, IEnumerable<int> deleteList = null, bool clearAll = true)
        {
            try
            {
                Dictionary<int, FabricEntry> fabricList = new Dictionary<int, FabricEntry>(_maxProductToOneRequest);
                Dictionary<int, CollectionEntry> collectionList =
                    new Dictionary<int, CollectionEntry>(_maxProductToOneRequest);
                Dictionary<int, SofaEntry> sofaList = new Dictionary<int, SofaEntry>(_maxProductToOneRequest);

                foreach (var productDto in dataValues)
                {
                    var category = productDto.CategoryId;
                    switch (category)
                    {
                        case (int)CategoryIdV2.Fabric:
                        {
                            FabricEntry fabricEntry = ToLegacyConverter.ConvertProductToEntry(productDto) as FabricEntry;
                            if (fabricEntry is not null)
                            {
                                fabricList[fabricEntry.productId] = fabricEntry;
                            }

                            break;
                        }
                        case (int)CategoryIdV2.Sofa:
                        {
                            SofaEntry sofaEntry = ToLegacyConverter.ConvertProductToEntry(productDto) as SofaEntry;
                            if (sofaEntry is not null)
                            {
                                // Every part of a disabled sofa gets the fabric id "None".
                                if (sofaEntry.Disabled)
                                {
                                    foreach (SofaEntry.SofaPart sofaPart in sofaEntry.parts)
                                    {
                                        sofaPart.fabricId = "None";
                                    }
                                }

                                sofaList[sofaEntry.productId] = sofaEntry;
                            }

                            break;
                        }
                        case (int) CategoryIdV2.Collection:
                        {
                            CollectionEntry collectionEntry =
                                ToLegacyConverter.ConvertProductToEntry(productDto) as CollectionEntry;
                            if (collectionEntry is not null)
                            {
                                collectionList[collectionEntry.productId] = collectionEntry;
                            }

                            break;
                        }
                    }
                }

                UpdateStatus($"Обработка новых данных");
                await UniTask.Yield(PlayerLoopTiming.Update);

                // Deleted ids are removed from every container before the new entries are set. An
                // id that is both deleted and re-fetched is therefore passed to SetEntries after
                // its removal.
                DataContainer.Fabrics.RemoveByIds(deleteList);
                DataContainer.Collections.RemoveByIds(deleteList);
                DataContainer.Sofas.RemoveByIds(deleteList);

                DataContainer.Fabrics.SetEntries(fabricList.Values, clearAll);
                DataContainer.Collections.SetEntries(collectionList.Values, clearAll);
                DataContainer.Sofas.SetEntries(sofaList.Values, clearAll);

                // Runs after all three containers are set, because it reads both the collections
                // and the fabrics.
                ReplaceFabricsInCollectionsUtil.ReplaceInCollectionsOfferIdToProductId(projects,
                    DataContainer.Collections, DataContainer.Fabrics);
            }
            catch (Exception exception)
            {
                UnityEngine.Debug.LogException(exception);
                throw;
            }
        }

        /// <summary>
        /// Each container is saved in turn, then CollectionsUtils updates the collection ids in the
        /// fabrics.
        /// </summary>
        private static async UniTask SaveDataToDisc()
        {
            UpdateStatus($"Сохранение базы данных на диск");
            await UniTask.Yield(PlayerLoopTiming.Update);

            await DataContainer.Fabrics.SaveToJsonAsync();
            await DataContainer.Collections.SaveToJsonAsync();

            await DataContainer.Sofas.SaveToJsonAsync();
            await CollectionsUtils.UpdateInFabricsCollectionId();
        }

        /// <summary>
        /// A null Values becomes an empty array, so later steps can enumerate the result without a
        /// null check.
        /// </summary>
        private static async UniTask<IReadOnlyCollection<ProjectDto>> GetAllProjectsListAsync()
        {
            UpdateStatus("Запрос всех проектов");
            ProjectGetAllResponse allProjects = await RequestUtils.RequestAllProjectsFromServer();
            
            if (allProjects.Values is not null)
            {
                return allProjects.Values;
            }

            return Array.Empty<ProjectDto>();
        }

        /// <summary>
        /// A null reply, or one with no projects, gives an empty array.
        /// </summary>
        private static async UniTask<IReadOnlyCollection<ProjectDto>> GetUserProjectsListAsync()
        {
            ProjectDtoList userProjects = await RequestUtils.RequestUserProjectsExceptionAsync();
            if (userProjects is not null && userProjects.Values.Count > 0)
            {
                return userProjects.Values;
            }

            return Array.Empty<ProjectDto>();
        }

        private static void CastThrowIfError<T>(NetworkReply<T> networkReply)
        {
            networkReply.CastThrowIfError();
        }
    }

}
