/*
 * Brings the local product cache for one project up to date with the server and writes the result
 * into the shared data container. LoadingAllProductByProjectAsync reads saved data from disk once
 * per run, fetches the project and collects fresh products into one dictionary through two passes.
 * UpdateProductProject handles the project's own products and uses a last-modified stamp kept per
 * project. UpdateProductByOfferId handles the fabric and collection catalogues and uses a single
 * global stamp. The dictionary and the deletion ids go to RequestUtils.UpdateProducts only when
 * either pass reports an update.
 */
using System.Collections.Generic;
using System.Linq;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using PelraTro.SelteVelCore.Api2;
using PelraTro.SelteVelCore;
using PelraTro.SelteVelCore.Data.Entry;
using FileExtension.sdk.Tools;
using FileExtension.SelteVelCore.ApiNew.Api_v2;
using Ru.Seltevel.Data.V2;
using Session;
using UnityEngine;
using PelraTro.SelteVelCore.API;
using PelraTro.SelteVelCore.API.Data;
using Google.Protobuf.WellKnownTypes;
using System;
using UniRx.Async;


namespace Loading
{
    public static class LoadingProducts
    {
        /// <summary>
        /// When true, the whole data container and the project collection are written to disk at
        /// the end of each project load.
        /// </summary>
        public static bool SaveToDisk;

        /// <summary>
        /// Set after the first disk read, so later project loads in the same run skip re-reading
        /// the saved data.
        /// </summary>
        private static bool isRead;

        /// <summary>
        /// Thrown when the project request returns no project for the given id.
        /// </summary>
        public class DontFindProjectException : Exception
        {
        }

        /// <summary>
        /// 1) запрашивает продукты проекта (бежит по его айди, смотрит изменений есть ли
        /// если есть то загружает только измененные данные, иначе формирует запрос с конкретными айди)
        ///
        /// 2) Запрашиваются все коллекции (смотрит на дату последнего обращения, если она изменилась, то все продукты загружаются заново,
        /// иначе читается из памяти) (только те, которые отосланы операторам по определенным признакам)
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="onLogLoad"></param>
        /// <returns></returns>
        public static async UniTask LoadingAllProductByProjectAsync(int projectId, Action<string> onLogLoad = null)
        {
            if (!isRead)
            {
                await SetTextInfoAsync("Чтение сохраненных данных", onLogLoad);
                await DataContainer.ReadAllDataFromDisk();
                isRead = true;
            }

            await SetTextInfoAsync("Загрузка данных о проекте", onLogLoad);


            //Кэш проектов получается в расчет на то, что в дальнейшем
            //можно будет сохранять их всех.
            var allProjects = await RequestUtils.RequestUserProjectsExceptionAsync(projectId, null, false);
            // The request is filtered by projectId, and only the first project in the result is
            // used.
            var currentProject = allProjects.Values.FirstOrDefault();

            if (currentProject == null)
                throw new DontFindProjectException();

            // The project must be in the session collection, because its DTOs are later sent with
            // UpdateProducts and saved by SaveToDisc.
            SessionInfo.ProjectsCollection.AddProject(currentProject);


            // Accumulator keyed by ProductId; both update passes add the products they download
            // into it.
            var products = new Dictionary<int, ProductDto>();


            await SetTextInfoAsync("Загрузка продуктов проекта", onLogLoad);

            var deleteIds = new List<int>();
            var isUpdateProducts = await UpdateProductProject(currentProject, products, deleteIds);

            // Decided from the current project. When false, UpdateProductByOfferId requests
            // nothing and returns false.
            var isNeedLoadAllCollections = RequestUtils.IsNeedLoadAllCollections(new[] { currentProject });
            var isUpdateCollections = await UpdateProductByOfferId(isNeedLoadAllCollections, products);

            //Если хоть что-то было обновлено, то пере записываем 
            if (isUpdateProducts || isUpdateCollections)
            {
                await SetTextInfoAsync("Обработка данных", onLogLoad);
                await RequestUtils.UpdateProducts(new UpdateProductsData()
                {
                    ProductsDto = products.Values,
                    ProjectsDto = SessionInfo.ProjectsCollection.GetProjectsDto(),
                    DeleteIdsList = deleteIds,
                    ClearAll = false
                });
            }

            if (SaveToDisk)
            {
                await DataContainer.SaveAllDataToDisc();
                SessionInfo.ProjectsCollection.SaveToDisc();
            }
        }

        /// <summary>
        /// Refreshes the project's own products and returns true when it requested any. If a stamp
        /// is saved for this project and the server's LastModifiedAt differs from it, the method
        /// gathers the changed ids, records the deleted ids and downloads those products. With no
        /// saved stamp it downloads every product the project lists. In both cases the new stamp is
        /// stored for the project and the mobile container is saved.
        /// </summary>
        private static async UniTask<bool> UpdateProductProject(ProjectDto currentProject,
            Dictionary<int, ProductDto> products, List<int> deleteIds)
        {
            var projectId = currentProject.Id;


            var isUpdate = false;

            // The per-project stamps live in the mobile container, so it is loaded before one is
            // read.
            await DataContainerMobile.ReadAllDataFromDisk();

            var savedLastUpdate = DictExtensions.GetValueOrDefault(DataContainerMobile.LastUpdateProjects, projectId);
            ResourceChangesDto resourceChangesDto = null;


            if (savedLastUpdate != null)
            {
                resourceChangesDto = await RequestUtils.UpdateLastTimeChangesByProductAsync(savedLastUpdate
                    ?.products_last_modified);

                // An equal stamp means nothing changed since the last load: no products are
                // requested, the method returns false, and the same stamp is written back below.
                if (!resourceChangesDto.LastModifiedAt.Equals(savedLastUpdate?.products_last_modified))
                {
                    // Seeded with every changed id the server reports, not only this project's
                    // products, so the download can include ids outside the project.
                    var needUpdate = new HashSet<int>(resourceChangesDto.ChangeIds);
                    deleteIds.AddRange(resourceChangesDto.DeleteIds);

                    //Проверяем через проекты
                    foreach (var productId in currentProject.Products)
                    {
                        // For each project product that is in the change set and already stored as
                        // a fabric, collection or sofa, that stored entry's productId is also
                        // added. Checking stops at the first container that holds the product.
                        var fabricEntry = DataContainer.Fabrics.GetValueOrDefault(productId.ProductId.ToString());
                        if (fabricEntry != null && needUpdate.Contains(productId.ProductId))
                        {
                            needUpdate.Add(fabricEntry.productId);
                            continue;
                        }

                        var collectionEntry = DataContainer.Collections.GetValueOrDefault(productId.ProductId.ToString());
                        if (collectionEntry != null && needUpdate.Contains(productId.ProductId))
                        {
                            needUpdate.Add(collectionEntry.productId);
                            continue;
                        }

                        var sofa = DataContainer.Sofas.GetValueOrDefault(productId.ProductId.ToString());
                        if (sofa != null && needUpdate.Contains(productId.ProductId))
                        {
                            needUpdate.Add(sofa.productId);
                        }
                    }

                    // Example: ChangeIds {5, 9} and DeleteIds {3} download products 5 and 9 and
                    // pass 3 on for deletion.
                    var prods = await RequestUtils.RequestProductsByIsd(needUpdate);

                    if (prods != null)
                    {
                        products.AddRange(prods.Values, dto => dto.ProductId);
                    }

                    isUpdate = true;
                }
            }
            else
            {
                // A first load also fetches the current stamp, with no previous one, so the next
                // load has a stamp to compare against.
                resourceChangesDto = await RequestUtils.UpdateLastTimeChangesByProductAsync(null);
                var prods = await RequestUtils.RequestProductsByIsd(currentProject.Products.Select(x => x.ProductId)
                    .ToArray());
                if (prods != null)
                {
                    products.AddRange(prods.Values, dto => dto.ProductId);
                }

                isUpdate = true;
            }

            // Written after every run, so the next call compares against the stamp seen now.
            DataContainerMobile.LastUpdateProjects[currentProject.Id] = new LastModifiedDateTime()
                {products_last_modified = resourceChangesDto?.LastModifiedAt};

            await DataContainerMobile.SaveAllDataToDisc();
            return isUpdate;
        }
        

        /// <summary>
        /// Refreshes the fabric and collection catalogues and returns true when it requested
        /// anything; it does nothing when isNeedLoadAllCollections is false. If a global stamp is
        /// saved and differs from the server's, it lists headers of all offered fabrics and
        /// collections. It then downloads every listed collection and any fabric that is missing
        /// locally or changed. With no saved stamp it loads full fabric and collection pages
        /// directly.
        /// </summary>
        private static async UniTask<bool> UpdateProductByOfferId(bool isNeedLoadAllCollections,
            Dictionary<int, ProductDto> products)
        {
            // The global stamp, separate from the per-project stamps in DataContainerMobile.
            var savedLastUpdate = RequestUtils.ReadLastUpdateData();

            var isUpdate = false;


            if (isNeedLoadAllCollections)
            {
                //Обновление данных отделки
                if (savedLastUpdate != null)
                {
                    var resourceChangesDto =
                        await RequestUtils.UpdateLastTimeChangesByProductAsync(savedLastUpdate?.products_last_modified);
                    if (!resourceChangesDto.LastModifiedAt.Equals(savedLastUpdate.products_last_modified))
                    {
                        var needUpdate = new HashSet<int>(resourceChangesDto.ChangeIds);
                        var needUpdateProducts = new List<int>();


                        // headerOnly keeps the listing light; only each header's ProductId is used
                        // below to choose what to download.
                        var loadedAllOffersFabrics = await RequestUtils.RequestProductsPageByPageException(
                            new ListGetParam()
                            {
                                categoryId = (int)CategoryIdV2.Fabric,
                                requireOfferId = true,
                                headerOnly = true
                            }, UpdateStatus);


                        var loadedAllOffersCollsections = await RequestUtils.RequestProductsPageByPageException(
                            new ListGetParam()
                            {
                                categoryId = (int)CategoryIdV2.Collection,
                                requireOfferId = true,
                                headerOnly = true
                            }, UpdateStatus);

                        //Проходится по всем и определенной категории. Если это отделка, то дополнительно проверяет изменилась она или нет
                        // Если отделки не существовало, то добавляет принудительно, если она существует то проверяет на необходимость обновления. 
                        //передает через метод RequestProductsByIsd
                        foreach (var dto in loadedAllOffersFabrics)
                        {
                            // A fabric is queued when it is not in the local container or its id
                            // is in the server's change set.
                            if (DataContainer.Fabrics.GetValueOrDefault(dto.ProductId.ToString()) == null ||
                                needUpdate.Contains(dto.ProductId))
                            {
                                needUpdateProducts.Add(dto.ProductId);
                            }
                        }

                        //Обрабатывает коллекции
                        foreach (var dto in loadedAllOffersCollsections)
                        {
                            if (DataContainer.Collections.GetValueOrDefault(dto.ProductId.ToString()) != null)
                            {
                                needUpdate.Contains(dto.ProductId);
                            }

                            // Every listed collection is queued, whatever its local state or
                            // change status.
                            needUpdateProducts.Add(dto.ProductId);
                        }


                        var prods = await RequestUtils.RequestProductsByIsd(needUpdateProducts);

                        if (prods != null)
                        {
                            products.AddRange(prods.Values, dto => dto.ProductId);
                        }

                        // Reached only when the stamp changed; an equal stamp leaves
                        // savedLastUpdate as it was read, and it is saved back unchanged.
                        savedLastUpdate = new LastModifiedDateTime()
                            {products_last_modified = resourceChangesDto.LastModifiedAt};
                        isUpdate = true;
                    }
                }
                else
                {
                    // Without headerOnly the pages carry full products, so they go straight into
                    // the accumulator with no second request.
                    var loadedAllOffersFabrics = await RequestUtils.RequestProductsPageByPageException(
                        new ListGetParam()
                        {
                            categoryId = (int)CategoryIdV2.Fabric,
                            requireOfferId = true
                        }, UpdateStatus);
                    products.AddRange(loadedAllOffersFabrics, dto => dto.ProductId);


                    var loadedAllOffersCollsections = await RequestUtils.RequestProductsPageByPageException(
                        new ListGetParam()
                        {
                            categoryId = (int)CategoryIdV2.Collection,
                            requireOfferId = true
                        }, UpdateStatus);
                    products.AddRange(loadedAllOffersCollsections, dto => dto.ProductId);

                    // The stamp is fetched after both catalogues have been downloaded.
                    var resourceChangesDto = await RequestUtils.UpdateLastTimeChangesByProductAsync(null);
                    savedLastUpdate = new LastModifiedDateTime()
                        {products_last_modified = resourceChangesDto.LastModifiedAt};

                    isUpdate = true;
                }

                RequestUtils.SaveLastUpdateData(savedLastUpdate);
            }

            return isUpdate;
        }

        /// <summary>
        /// Progress callback for the paged requests; it ignores the messages.
        /// </summary>
        private static void UpdateStatus(string obj)
        {
        }


        /// <summary>
        /// Passes the status text to the callback, then yields a frame so the text can appear.
        /// </summary>
        private static async UniTask SetTextInfoAsync(string text, System.Action<string> onLogLoad)
        {
            onLogLoad?.Invoke(text);
            await UniTask.Yield();
        }
    }
}
