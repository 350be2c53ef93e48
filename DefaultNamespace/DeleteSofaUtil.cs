/*
 * Deletes a sofa. A variant is removed locally and the variants JSON is saved. Any other sofa is
 * first deleted on the server, then removed locally and from the projects. Afterwards the watched
 * and favorite listeners are refreshed and onDeleted runs.
 */
using System;
using FileExtension.SelteVelCore.ApiNew.Api_v2;
using PelraTro.SelteVelCore;
using PelraTro.SelteVelCore.API;
using PelraTro.SelteVelCore.Data.Entry;
using UnityEngine;

namespace DefaultNamespace
{
    public static class DeleteSofaUtil
    {
        public static async void TryDeleteSofa(bool isVariant, SofaEntry sofaEntry, string id, Action onDeleted)
        {
            if (isVariant)
            {
                DataContainer.Sofas.Remove(id);
                DataContainer.Sofas.SaveSofasVariantsJson();
            }
            else
            {
                var result = await NetworkSenderV2.SendAsync(ClientApiV2.Delete.delete_product, new ProductIdInUrl(sofaEntry.productId));
                // On a server error nothing changes locally, and neither the refresh nor onDeleted
                // runs.
                if (result.HasError)
                {
                    Debug.LogError($"Sofa {id} is not deleted: {result.ErrorFromServer?.message}");
                    return;
                }

                DataContainer.Sofas.Remove(id);
                Session.SessionInfo.ProjectsCollection.RemoveProductById(sofaEntry.productId);
                await DataContainer.Sofas.SaveToJsonAsync();
            }

            Session.SessionInfo.ForceUpdateToWatchedAndFavorites();
            onDeleted?.Invoke();
        }
    }
}
