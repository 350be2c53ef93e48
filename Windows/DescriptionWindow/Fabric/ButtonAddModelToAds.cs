/*
 * Publishes which variant of a sofa model appears in ads. SetIsAds picks the product and syncs the
 * toggle without firing its event. Pressing update reloads sofa data from disk, sets the chosen
 * variant's showOnAds to the toggle value and clears it on every other variant, then sends each
 * changed entry to the server one at a time. A failed send stops the loop and reverts the unsent
 * flags. After that the data is saved and dependent views are flagged for refresh, all while a
 * message window stays open.
 */
using System;
using System.Collections.Generic;
using Ru.Seltevel.Data.V2;
using Session;
using static PelraTro.SelteVelCore.API.Converter;
using PelraTro.SelteVelCore.Data.Entry;
using FileExtension.sdk.Tools;
using PelraTro.SelteVelCore.API;
using PelraTro.UiWindows.MessageWindow;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using FileExtension.SelteVelCore.ApiNew;
using FileExtension.SelteVelCore.ApiNew.Api_v2;
using PelraTro.SelteVelCore;
namespace Windows.DescriptionWindow.Fabric
{
    public class ButtonAddModelToAds : MonoBehaviour
    {
        [SerializeField]
        private Toggle _isAdModelToggle;

        [SerializeField]
        private MessageWindowSceneLoader _messageWindowSceneLoader;

        /// <summary>
        /// Set by SetIsAds; _sofaShowOnAds looks this id up in DataContainer on every access.
        /// </summary>
        private int sofaProductId;

        SofaEntry _sofaShowOnAds =>
            DataContainer.Sofas.GetValueOrDefault(sofaProductId.ToString());

        async void UpdateAsync()
        {
            // This window stays open until HideWindow at the end, which is reached after success,
            // a failed send or a caught exception.
            var context = await _messageWindowSceneLoader.ShowOnlyMessages("Обновление данных ...");
            // The data is reloaded before editing so the changes start from the stored state.
            await DataContainer.Sofas.ReadFromDiskAsync();

            List<SofaEntry> sofaEntriesSyncro = new List<SofaEntry>();

            try
            {
                var allModelVariants = _sofaShowOnAds.GetAllModelVariants();
                
                // Only entries whose flag actually changes are queued. Example: variants 10, 11
                // and 12, with 11 flagged and the toggle on for 10: 10 becomes true and 11 false,
                // both are sent, and 12 is untouched.
                foreach (var variableKey in allModelVariants)
                {
                    if (variableKey.productId == sofaProductId)
                    {
                        if (variableKey.showOnAds != _isAdModelToggle.isOn)
                        {
                            variableKey.showOnAds = _isAdModelToggle.isOn;
                            sofaEntriesSyncro.Add(variableKey);
                        }
                    }
                    else
                    {
                        if (variableKey.showOnAds)
                        {
                            variableKey.showOnAds = false;
                            sofaEntriesSyncro.Add(variableKey);
                        }
                    }
                }

                foreach (var sofaEntry in sofaEntriesSyncro)
                {                    
                    var oldValue = sofaEntry.isUsingProductId;
                    // This is cleared only while the entry is converted and sent, then restored.
                    sofaEntry.isUsingProductId = false;
                    var networkReply =
                        await NetworkSenderV2.SendAsync(ClientApiV2.Put.product_update, ToLegacyConverter.ConvertEntryToProduct(sofaEntry));
                    sofaEntry.isUsingProductId = oldValue;
                    
                    if (networkReply.HasError)
                    {
                        // Every queued entry had its flag changed, so inverting restores it. This
                        // covers the failed entry and all later unsent ones, while entries already
                        // sent keep the new value.
                        for (var i = sofaEntriesSyncro.IndexOf(sofaEntry); i < sofaEntriesSyncro.Count; i++)
                            sofaEntriesSyncro[i].showOnAds = !sofaEntriesSyncro[i].showOnAds;
                        var reason = MenuManager.Instance.CreateErrorReplyMessage(networkReply);
                        Debug.LogError(MenuManager.Instance.CreateErrorReplyMessage(networkReply));
                        await _messageWindowSceneLoader.ShowWindowErrorWaitCloseAsync(
                            reason,
                            true);
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            // This runs on every path, so the disk keeps the changes that were sent and the
            // restored flags of the rest.
            await DataContainer.Sofas.SaveToJsonAsync();
            UIExportWindow.IsNeedsToUpdateSofas = true;
            SessionInfo.ForceUpdateToWatchedAndFavorites();

            context.HideWindow();
        }

        public void OnPressButtonUpdate()
        {
            UpdateAsync();
        }

        public void OnAdToggleChange(bool isOn)
        {
        }

        public void SetIsAds(int productId)
        {
            sofaProductId = productId;
            // If no entry exists for the id, the toggle keeps its previous state.
            if (_sofaShowOnAds != null)
                _isAdModelToggle.SetIsOnWithoutNotify(_sofaShowOnAds.showOnAds);
        }
    }
}
