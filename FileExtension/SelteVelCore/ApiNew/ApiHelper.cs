/*
 * Wraps delete calls for collections, manufacturers, sofas and fabrics. Each single-item method
 * sends one request through NetworkSenderV1 with the id as the URL parameter. It runs the optional
 * callback only when the reply reports no error. Each sequence method awaits the single-item
 * method for every entry in turn.
 */
using PelraTro.SelteVelCore.Data.Entry;
using System.Collections.Generic;
using FileExtension.SelteVelCore.ApiNew;
using System.Threading.Tasks;
using PelraTro.SelteVelCore.Data;
using FileExtension.SelteVelCore.ApiNew.Api_v2;
using ClientApi = FileExtension.SelteVelCore.ApiNew.ClientApi;

namespace FileExtension.SelteVelCore.ApiNew
{
    public static class ApiHelper
    {
        /// <summary>
        /// The id goes in as an IdUrlParamV1 for the Delete.collections endpoint. A failed reply is
        /// neither thrown nor returned, so the caller learns of success only through onDeleteOk.
        /// </summary>
        public static async Task DeleteCollection(string collectionId, System.Action onDeleteOk = null)
        {
            var response = await NetworkSenderV1.SendAsync(ClientApi.Delete.collections,
                new IdUrlParamV1(collectionId));


            if (!response.HasError)
                onDeleteOk?.Invoke();
        }

        /// <summary>
        /// Deletes run one at a time, each awaited before the next, and a failed delete does not
        /// stop the loop. The same callback fires once per successful item, so three entries can
        /// invoke it up to three times.
        /// </summary>
        public static async Task DeleteCollection(IEnumerable<CollectionEntry> collections, System.Action onDeleteOk = null)
        {
            foreach (var collection in collections)
            {
               await DeleteCollection(collection.id, onDeleteOk);
            }
        }
        public static async Task DeleteManufacturer(string id, System.Action onDeleteOk = null)
        {
            var response = await NetworkSenderV1.SendAsync(ClientApi.Delete.manufacturers,
                new IdUrlParamV1(id));


            if (!response.HasError)
                onDeleteOk?.Invoke();
        }

        /// <summary>
        /// Follows the same one-at-a-time pattern as the collection overload. An empty sequence
        /// sends nothing and never calls onDeleteOk.
        /// </summary>
        public static async Task DeleteManufacturers(IEnumerable<ManufacturerEntry> manufacturers, System.Action onDeleteOk = null)
        {
            foreach (var manufacturer in manufacturers)
            {
                await DeleteManufacturer(manufacturer.id, onDeleteOk);
            }
        }

        public static async Task DeleteSofa(string id, System.Action onDeleteOk = null)
        {
            var response = await NetworkSenderV1.SendAsync(ClientApi.Delete.sofas,
                new IdUrlParamV1(id));

            if (!response.HasError)
                onDeleteOk?.Invoke();
        }

        public static async Task DeleteSofas(IEnumerable<SofaEntry> sofas, System.Action onDeleteOk = null)
        {
            foreach (var sofa in sofas)
            {
                await DeleteSofa(sofa.id, onDeleteOk);
            }
        }
        public static async Task DeleteFabric(string id, System.Action onDeleteOk = null)
        {
            var response = await NetworkSenderV1.SendAsync(ClientApi.Delete.fabric,
                new IdUrlParamV1(id));

            if (!response.HasError)
                onDeleteOk?.Invoke();
        }

        public static async Task DeleteFabrics(IEnumerable<FabricEntry> fabrics, System.Action onDeleteOk = null)
        {
            foreach (var fabric in fabrics)
            {
                await DeleteFabric(fabric.id, onDeleteOk);
            }
        }

    }


}
