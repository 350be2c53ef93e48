/*
 * Wraps the V2 network API for products, projects, manufacturers, cities and user data, and saves
 * fetched products into DataContainer. Each request builds a parameter object and sends it through
 * API.NetworkSenderV2.SendAsync. On an error reply, some methods return null and others throw
 * through CastThrowIfError. The paged requests loop page by page, summing PageSize until
 * TotalElements is reached. RequestProductsByIsd splits an id list into batches of 500 on top of
 * that loop. UpdateProducts turns product DTOs into legacy entries, applies deletions and new
 * entries, remaps fabric ids in collections and saves JSON, while the last-update time is kept in
 * a separate file.
 */
using PelraTro.SelteVelCore.API.Data;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using UniRx.Async;
using FileExtension.SelteVelCore.ApiNew;
using FileExtension.SelteVelCore.ApiNew.Api_v2;
using FileExtension.sdk.Tools;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Ru.Seltevel.Data.V2;
using UnityEngine;
using Api_v2 = FileExtension.SelteVelCore.ApiNew.Api_v2;

namespace PelraTro.SelteVelCore.Api2
{
    public static class RequestUtils
    {
        /// <summary>
        /// Any exception is logged and not rethrown, so the returned task completes normally even
        /// when saving stops partway.
        /// </summary>
        public static async UniTask UpdateProducts(UpdateProductsData data)
        {
            try
            {
                // Each dictionary is keyed by productId, so a later DTO with the same id replaces
                // an earlier one; 1000 is only the initial capacity.
                Dictionary<int, FabricEntry> fabricsById = new Dictionary<int, FabricEntry>(1000);
                Dictionary<int, CollectionEntry> collectionsById = new Dictionary<int, CollectionEntry>(1000);
                Dictionary<int, Data.Entry.SofaEntry> sofasById = new Dictionary<int, Data.Entry.SofaEntry>(1000);

                foreach (var pDto in data.ProductsDto)
                {
                    // DTOs in other categories are skipped, as are DTOs whose conversion yields an
                    // entry of a different type than the category implies.
                    switch (pDto.CategoryId)
                    {
                        case (int)CategoryIdV2.Fabric:
                            {
                                if (API.Converter.ToLegacyConverter.ConvertProductToEntry(pDto) is FabricEntry fabricEntry)
                                {
                                    fabricsById[fabricEntry.productId] = fabricEntry;
                                }
                                break;
                            }
                        case (int)CategoryIdV2.Sofa:
                            {
                                if (API.Converter.ToLegacyConverter.ConvertProductToEntry(pDto) is Data.Entry.SofaEntry sofaEntry)
                                {
                                    // For a disabled sofa, every part's fabricId is set to "None"
                                    // before the sofa is stored.
                                    if (sofaEntry.Disabled)
                                    {
                                        foreach (var part in sofaEntry.parts)
                                        {
                                            part.fabricId = "None";
                                        }
                                    }
                                    sofasById[sofaEntry.productId] = sofaEntry;
                                }
                                break;
                            }
                        case (int)CategoryIdV2.Collection:
                            {
                                if (API.Converter.ToLegacyConverter.ConvertProductToEntry(pDto) is CollectionEntry collectionEntry)
                                {
                                    collectionsById[collectionEntry.productId] = collectionEntry;
                                }
                                break;
                            }
                    }
                }


                data.UpdateStatusLog?.Invoke("Сохранение базы");

                // The same id list is removed from all three stores, because the ids carry no
                // category; deletions are applied before the new entries are set.
                DataContainer.Fabrics.RemoveByIds(data.DeleteIdsList);
                DataContainer.Collections.RemoveByIds(data.DeleteIdsList);
                DataContainer.Sofas.RemoveByIds(data.DeleteIdsList);

                DataContainer.Fabrics.SetEntries(fabricsById.Values, data.ClearAll);
                DataContainer.Collections.SetEntries(collectionsById.Values, data.ClearAll);
                DataContainer.Sofas.SetEntries(sofasById.Values, data.ClearAll);

                // This runs after all three stores are updated, because it reads both Collections
                // and Fabrics; it uses the project list described on ProjectsDto.
                ReplaceFabricsInCollectionsUtil.ReplaceInCollectionsOfferIdToProductId(data.ProjectsDto, DataContainer.Collections, DataContainer.Fabrics);
                
                // The stores are saved one after another, and the collection ids in fabrics are
                // updated only after all three saves finish.
                await DataContainer.Fabrics.SaveToJsonAsync();
                await DataContainer.Collections.SaveToJsonAsync();
                await DataContainer.Sofas.SaveToJsonAsync();
                await CollectionsUtils.UpdateInFabricsCollectionId();

            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

        }




        /// <summary>
        /// Return null in a case of error
        /// </summary>
        /// <param name="lastModified"></param>
        /// <returns></returns>
        public static async UniTask<UserUpdateResponseDto> UpdateLastTimeChangesByProductUserAsync( Google.Protobuf.WellKnownTypes.Timestamp lastModified = null)
        {

            // A null lastModified becomes the string for DateTime.FromFileTime(0) in local time
            // with a literal Z appended; in a UTC+3 zone that is 1601-01-01T03:00:00Z.
            var parameters = new Api_v2.ModifiedAfterParam(ConvertTimestampToString(lastModified));
            var reply = await API.NetworkSenderV2.SendAsync(Api_v2.ClientApiV2.Get.user_changes, parameters);
            if (!reply.HasError)
            {
                return reply.data;
            }
            return null;

        }
        /// <summary>
        /// Return null in a case of error
        /// </summary>
        /// <param name="lastModified"></param>
        /// <returns></returns>
        public static async UniTask<ResourceChangesDto> UpdateLastTimeChangesByProductAsync( Google.Protobuf.WellKnownTypes.Timestamp lastModified = null)
        {

            var parameters = new Api_v2.ModifiedAfterParam(ConvertTimestampToString(lastModified));
            // Works the same way as the user-changes request but on the products-changes endpoint;
            // on an error reply it returns null.
            var reply = await API.NetworkSenderV2.SendAsync(Api_v2.ClientApiV2.Get.products_changes, parameters);
            if (!reply.HasError)
            {
                return reply.data;
            }
            return null;

        }


        /// <summary>
        /// Sends one request for the whole project with no page loop, and throws on an error reply.
        /// </summary>
        public static async UniTask<ProductDtoList> RequestProductsPageByPageException(string projectId)
        {

            var parameters = new Api_v2.ProjectIdInUrl()
            {
                projectId = projectId
            };

            var reply = await API.NetworkSenderV2.SendAsync(Api_v2.ClientApiV2.Get.product_in_project, parameters);
            reply.CastThrowIfError();

            return reply.data;

        }

        /// <summary>
        /// Loops over pages until the summed PageSize reaches TotalElements, and throws on an error
        /// reply. It returns null, not an empty list, when ids is non-null but empty; a null ids
        /// still sends requests. It also overwrites size and page on the caller's listGetParam
        /// object.
        /// </summary>
        public static async UniTask<List<ProductDto>> RequestProductsPageByPageException(ListGetParam listGetParam, Action<string> UpdateStatus, int maxRequests = 1000)
        {
            //если пустой list
            if (listGetParam.ids != null && listGetParam.ids.Empty())
                return null;

            var listAll = new List<ProductDto>(1000);

            int countGet = 0;
            int page = 0;
            bool nextPage = true;
            while (nextPage)
            {
                // Despite the name, maxRequests is the page size sent with every request.
                listGetParam.size = maxRequests;
                listGetParam.page = page;
                UpdateStatus?.Invoke($"Запрос продуктов {countGet}");

                var reply = await API.NetworkSenderV2.SendAsync(Api_v2.ClientApiV2.Get.products_list_by_ids, listGetParam);
                reply.CastThrowIfError();
                if (!reply.HasError)
                {
                    var dtoList = reply.data;
                    var pageDto = dtoList.Page;
                    if (pageDto != null)
                    {
                        // With TotalElements 1200 and PageSize 1000, the first page gives countGet
                        // 1000 and page 1, so the loop goes on; the second gives 2000, which is at
                        // least 1200, so it stops.
                        countGet += pageDto.PageSize;
                        page++;
                        if (countGet >= pageDto.TotalElements)
                        {
                            nextPage = false;
                        }
                    }
                    else
                    {
                        // A reply with no page info is treated as the only page.
                        nextPage = false;
                    }


                    // Values are added after the stop check, so the last page's items are kept
                    // too.
                    listAll.AddRange(dtoList.Values);
                }
                else
                {
                    nextPage = false;
                }

                UpdateStatus?.Invoke("Запрос продуктов " + countGet);

            }

            return listAll;
        }


        /// <summary>
        /// A null id list returns an empty dictionary at once. Otherwise the ids go out in batches
        /// of 500, with at most 500 batches. With 1200 ids the batches cover ids 0–499, 500–999 and
        /// 1000–1199, and startIndex goes 500, 1000, 1500. The third batch ends the loop because
        /// 1500 ≥ 1200, and the final progress then reports 1500 downloaded.
        /// </summary>
        public static async UniTask<Dictionary<int, ProductDto>> RequestProductsByIsd(ICollection<int> getIds, Action<RequestProductsProgressUpdate> onUpdate = null)
        {

            Dictionary<int, ProductDto> products = new Dictionary<int, ProductDto>();

            if (getIds is null)
                return products;

            int startIndex = 0;
            int countGet = 500;

            int allCount = getIds.Count;


            int maximumCycles = 500;
            // The loop also ends once the number of fetched products reaches the number of ids
            // asked for.
            while (products.Count < allCount && maximumCycles > 0)
            {
                onUpdate?.Invoke(new RequestProductsProgressUpdate { CountAllProducts = allCount, CountDownloaded = startIndex });

                // Skip and Take walk the collection from its start for each batch; a null status
                // callback keeps inner progress messages from showing.
                List<ProductDto> l_products = await RequestProductsPageByPageException(new Api_v2.ListGetParam()
                {
                    requireOfferId = false,
                    ids = getIds.Skip(startIndex).Take(countGet)
                }, null);

                // An empty or null batch ends the loop, even if later ids have not been asked for
                // yet.
                if (l_products == null || l_products.Count == 0)
                {
                    break;
                }

                startIndex += countGet;
                // Products are keyed by ProductId, not by the id that was requested.
                products.AddRange(l_products, p => p.ProductId);

                if(startIndex >= allCount)
                {
                    break;
                }

                maximumCycles--;
            }

            onUpdate?.Invoke(new RequestProductsProgressUpdate { CountAllProducts = allCount, CountDownloaded = startIndex });

            //async - чтобы  сработал шаг на показ верхнего попапа, так как после этого в будущем может начаться перебор, что грузит процессор
            await UniTask.Yield(PlayerLoopTiming.Update);
            return products;
        }


        /// <summary>
        /// Uses the same page loop as the product request but never throws; an error reply ends the
        /// loop and returns what was collected so far.
        /// </summary>
        public static async UniTask<List<ManufacturerDto>> RequestManufacturerDtoPageByPageAsync(int _maxProductToOneRequest)
        {
            List<ManufacturerDto> listAll = new List<ManufacturerDto>(1000);

            int countGet = 0;
            int page = 0;
            bool nextPage = true;
            while (nextPage)
            {
                SortPageSizeUrlParam parameters = new SortPageSizeUrlParam()
                {
                    size = _maxProductToOneRequest,
                    page = page,
                };

                var reply = await API.NetworkSenderV2.SendAsync(Api_v2.ClientApiV2.Get.manufacturers, parameters);
                if (!reply.HasError)
                {
                    var dtoList = reply.data;
                    var pageDto = dtoList.Page;
                    if (pageDto != null)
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


                    listAll.AddRange(dtoList.Values);
                }
                else
                {
                    nextPage = false;
                }
            }

            return listAll;
        }

        /// <summary>
        /// Throws through CastThrowIfError on an error reply instead of returning null.
        /// </summary>
        public static async UniTask<ProjectDto> RequestProjectByIdExceptionAsync(string projectId)
        {

            var parameters = new Api_v2.ProjectIdInUrl()
            {
                projectId = projectId
            };


            var reply = await API.NetworkSenderV2.SendAsync(Api_v2.ClientApiV2.Get.project_by_id, parameters);
            CastThrowIfError(reply);


            return reply.data;
        }

        public static async UniTask<UserInfoDto> RequestAllCurrentUserDataExceptionAsync()
        {

            var reply = await API.NetworkSenderV2.SendAsync(Api_v2.ClientApiV2.Get.user_current_get_info);
            CastThrowIfError(reply);


            return reply.data;
        }

        /// <summary>
        /// A size of int.MaxValue asks for every project in one page, so there is no page loop.
        /// </summary>
        public static async UniTask<ProjectGetAllResponse> RequestAllProjectsFromServer()
        {

            SortPageSizeUrlParam parameters = new SortPageSizeUrlParam()
            {
                size = int.MaxValue,
            };

            var reply = await API.NetworkSenderV2.SendAsync(Api_v2.ClientApiV2.Get.projects_list, parameters);
            CastThrowIfError(reply);


            return reply.data;
        }
        /// <summary>
        /// When lastUpdate is null, modifiedAfter is left unset; otherwise it is written in the
        /// round-trip "o" format.
        /// </summary>
        public static async UniTask<ProjectDtoList> RequestUserProjectsExceptionAsync(int? projectId = null, DateTime? lastUpdate = null, bool isShort = false)
        {

            var parameters = new Api_v2.IdModifiedAfterParam()
            {
                id = projectId,
                shortly = isShort
            };


            if (lastUpdate.HasValue)
            {
                parameters.modifiedAfter = lastUpdate.Value.ToString("o");
            }

            var reply = await API.NetworkSenderV2.SendAsync(Api_v2.ClientApiV2.Get.user_projects_list, parameters);
            CastThrowIfError(reply);


            return reply.data;
        }

        public static string ConvertTimestampToString(Google.Protobuf.WellKnownTypes.Timestamp timestamp)
        {
            string str = string.Empty;
            // For a null timestamp the result is built from DateTime.FromFileTime(0) in local
            // time, with Z added as literal text.
            if (timestamp == null)
            {
                str = System.DateTime.FromFileTime(0).ToString("yyyy-MM-ddTHH:mm:ssZ");
            }
            else
            {
                // Protobuf's ToString gives the Timestamp as a JSON string literal, so the
                // surrounding quotes are stripped to leave the bare value.
                str = timestamp.ToString();
                str = str.Replace("\"", "");
            }
            return str;
        }


        /// <summary>
        /// Unlike the changes requests, this sets no modifiedAfter at all when the timestamp is
        /// null. It returns only the Values of the reply.
        /// </summary>
        public static async UniTask<ICollection<ProductDto>> RequestUserProducts(Google.Protobuf.WellKnownTypes.Timestamp modifiedAfter = null)
        {

            var parameters = new Api_v2.ProjectIdInUrl();
            if (modifiedAfter != null)
            {
                parameters.modifiedAfter = ConvertTimestampToString(modifiedAfter);
            }


            var reply = await API.NetworkSenderV2.SendAsync(Api_v2.ClientApiV2.Get.user_products, parameters);
            CastThrowIfError(reply);


            return reply.data.Values;
        }

        public static async UniTask<IReadOnlyCollection<CityDto>> RequestCityListExceptionAsync()
        {

            var reply = await API.NetworkSenderV2.SendAsync(Api_v2.ClientApiV2.Get.city_all);
            CastThrowIfError(reply);


            // The null-conditionals return null instead of throwing when the reply or its data is
            // missing.
            return reply?.data?.Items;
        }

        /// <summary>
        /// Wraps the extension method so it can be called as a static helper here.
        /// </summary>
        static void CastThrowIfError<T>(NetworkReply<T> networkReply)
        {
            networkReply.CastThrowIfError();
        }

        /// <summary>
        /// Returns true as soon as any project has show_all_fabrics exactly equal to "1". A missing
        /// attribute, any other value or an empty project list gives false.
        /// </summary>
        public static bool IsNeedLoadAllCollections(IReadOnlyCollection<ProjectDto> projects)
        {
            bool isShowAllFabrics = false;
            foreach (var project in projects)
            {

                if (project.Attributes != null && project.Attributes.TryGetValue(ProjectAttributesKeys.ShowAllFabricsBool, out string result))
                {
                    isShowAllFabrics = result.Equals("1");
                    if (isShowAllFabrics)
                    {
                        break;
                    }
                }
            }

            return isShowAllFabrics;
        }

        /// <summary>
        /// Returns null when the file does not exist or cannot be read or parsed; read and parse
        /// errors are logged.
        /// </summary>
        public static LastModifiedDateTime ReadLastUpdateData()
        {
            try
            {
                string path = Paths.lastUpdateDataDataFullPath;
                if (System.IO.File.Exists(path))
                {
                    return JsonConvert.DeserializeObject<LastModifiedDateTime>(System.IO.File.ReadAllText(path));
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            return null;
        }
        /// <summary>
        /// Overwrites the whole file each time; a write failure is only logged.
        /// </summary>
        public static void SaveLastUpdateData(LastModifiedDateTime updateLastTime)
        {
            try
            {
                string path = Paths.lastUpdateDataDataFullPath;
                string json = JsonConvert.SerializeObject(updateLastTime);
                System.IO.File.WriteAllText(path, json);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

        }
    }


    public class UpdateLastTime
    {
        public DateTime ModifiedAfter { get; set; }
    }

    /// <summary>
    /// Input for UpdateProducts.
    /// </summary>
    public class UpdateProductsData
    {

        public ICollection<ProductDto> ProductsDto { get; set; }

        /// <summary>
        /// Коллекции имеют список тканей, используемых в этой коллекции. Надо менять id там
        /// </summary>
        public IReadOnlyCollection<ProjectDto> ProjectsDto { get; set; }

        /// <summary>
        /// These ids are removed from the fabric, collection and sofa stores alike.
        /// </summary>
        public IEnumerable<int> DeleteIdsList { get; set; }

        /// <summary>
        /// Defaults to true and is passed to every SetEntries call in UpdateProducts.
        /// </summary>
        public bool ClearAll { get; set; } = true;

        /// <summary>
        /// Optional; UpdateProducts calls it once, just before saving the stores.
        /// </summary>
        public Action<string> UpdateStatusLog { get; set; }
    }
}
