/*
 * Lists the fabric collections used by the current sofa's parts, one CollectionItem per
 * collection, and lets a user with the right permissions choose which collection is shown for ads.
 * UpdateInfo groups the parts' fabrics by collection and sorts them with decor last. It then
 * cancels the previous build and starts MakeItems with a fresh CancellationTokenSource, so only
 * the latest build runs to completion. MakeItems creates the rows, syncs the ads toggles from the
 * sofa data, then loads sprites. Toggling ads writes the choice into the sofa entries, saves the
 * sofa store and rebuilds the list.
 */
using System.Runtime;
using System.Threading;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using PelraTro.SelteVelCore.UI.DescriptionWindow;
using PelraTro.UiWindows.MessageWindow;
using Controllers;
using FileExtension.sdk.Tools;
using Ru.Seltevel.Data.V2;
using System;
using System.Collections.Generic;
using System.Linq;
using PelraTro.SelteVelCore.Data;
using PelraTro.SelteVelCore.Data.Entry;
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;
using Windows.DownPanel;
using PelraTro.SelteVelCore;

namespace Windows.DescriptionWindow.Fabric
{
    public class FabricTab : TabUpdateBase
    {
        [SerializeField] private CollectionItem collectionSample;
        [SerializeField] private Transform rootItems;
        [SerializeField] private ButtonAddModelToAds buttonAddModelToAds;
        private readonly List<CollectionItem> _listCollectionItems = new List<CollectionItem>();

        [SerializeField]
        private MessageWindowSceneLoader _messageWindowSceneLoader;

        /// <summary>
        /// Token of the build in progress; UpdateInfo replaces it on every call.
        /// </summary>
        private CancellationTokenSource _cancelMakeItems;
        /// <summary>
        /// The last save started by a toggle click. A new save starts only after this one
        /// completes.
        /// </summary>
        private UniTask _saveDbTask;

        public override void OnEnable()
        {
            base.OnEnable();
            // Subscribed only while enabled; OnDisable removes the same handler.
            GlobalEvents.SofaMaterialUpdatedAction += SofaMaterialUpdatedAction;
        }

        private void OnDisable()
        {
            GlobalEvents.SofaMaterialUpdatedAction -= SofaMaterialUpdatedAction;
        }

        private void SofaMaterialUpdatedAction(SofaEntry sofa)
        {
            // The event's sofa is ignored; the list is rebuilt from the stored _sofa and
            // _projectDto.
            UpdateInfo(_sofa, _projectDto);
        }

        protected override bool IsInvalidateData()
        {
            // True when any row has a sample without a sprite.
            if (_listCollectionItems != null)
            {
                foreach (var collectionItem in _listCollectionItems)
                {
                    if (collectionItem.IsInvalidedIcon())
                        return true;
                }
            }

            return false;
        }

        protected override void UpdateInfo(SofaEntry sofa, ProjectDto projectDto)
        {
            Dictionary<string, CollectionData> dictionary = new Dictionary<string, CollectionData>();
            foreach (SofaEntry.SofaPart part in sofa.parts)
            {
                // Parts with an unknown fabric id are skipped, as are parts whose fabric has no
                // collection in the current project.
                if (DataContainer.Fabrics.ContainsKey(part.fabricId))
                {
                    FabricEntry fabricEntry = DataContainer.Fabrics[part.fabricId];
                    CollectionEntry collectionByFabric = AppliedTilesItemsContainer.GetCollectionByFabricCurrentProject(fabricEntry.productId);
                    if (collectionByFabric != null)
                    {
                        // Example: parts using f1 and f2 from collection C and f3 from D give two
                        // entries, C holding f1 and f2 and D holding f3. A fabric used by two
                        // parts is listed twice.
                        if (!dictionary.TryGetValue(collectionByFabric.id, out var value))
                        {
                            value = new CollectionData();
                            dictionary.Add(collectionByFabric.id, value);
                        }

                        value.collection = collectionByFabric;
                        value.fabrics.Add(fabricEntry);
                        value.sofaEntryId = sofa.productId;
                    }
                }
            }

            IEnumerable<CollectionData> sortedCollections = dictionary.Values.SortSetLastDecor();
            var isShow = Session.SessionInfo.UserData.PermissionsList.CheckPermission(Session.PermissionsNames
                                 .add_model_in_ads)
                         && Session.SessionInfo.UserData.PermissionsList.CheckPermission(Session.PermissionsNames
                             .writeProduct);
            // The ads button needs both permissions and stays hidden for local variants.
            buttonAddModelToAds.gameObject.SetActive(isShow && !sofa.IsLocalVariant);
            buttonAddModelToAds.SetIsAds(sofa.productId);
            // Cancelling the old token stops a build still running from an earlier call before the
            // new one starts.
            _cancelMakeItems?.Cancel();
            _cancelMakeItems = new CancellationTokenSource();
            // Not awaited, so UpdateInfo returns while the rows are still being built.
            MakeItems(sortedCollections, _cancelMakeItems);
        }
        
        private void RemoveOldItems()
        {
            rootItems.DestroyAllChildrenByType<CollectionItem>(false);
        }

        private async void MakeItems(
            IEnumerable<CollectionData> data
            , CancellationTokenSource stopMakeItems)
        {
            // Old rows are destroyed and the template row hidden before new rows are cloned.
            RemoveOldItems();
            collectionSample.gameObject.SetActive(false);
            _listCollectionItems.Clear();


            foreach (CollectionData collectionData in data)
            {
                // Checked before each row so a cancelled build stops adding rows.
                if (stopMakeItems.IsCancellationRequested)
                    return;

                CollectionItem collectionItem = collectionSample.CreateGameobject(rootItems);
                collectionItem.OnSwitchToggleAds = OnSwitchToggleAds;
                _listCollectionItems.Add(collectionItem);
                // Each row finishes creating its samples before the next row starts.
                await collectionItem.SetInfo(collectionData, stopMakeItems);
                await UniTask.Yield(PlayerLoopTiming.LastUpdate);
            }

            // Once every row exists, a row's toggle is turned on only when its collection product
            // id equals its sofa's stored ads id. All other rows are switched off without
            // notification.
            foreach (var collectionItem in _listCollectionItems)
            {
               var collectionData = collectionItem.CollectionData;
               var isOn = collectionData.collection.productId == collectionData.SofaEntry.adsCollectionProductIdShow;
               collectionItem.SwitchAdsCollectionToggle(isOn);
            }
            
            if (stopMakeItems.IsCancellationRequested)
                return;
            
            // Sprites load row by row over a copy of the list, so a rebuild that clears
            // _listCollectionItems does not disturb this loop.
            var collectionItems = _listCollectionItems.ToArray();
            foreach (CollectionItem item in collectionItems)
            {
                await item.LoadSpritesAsync(stopMakeItems);
                if (stopMakeItems.IsCancellationRequested)
                    return;
            }
        }

        private void OnSwitchToggleAds(Toggle toggle, CollectionItem collectionItem, CollectionData collectionData)
        {
            // Works like a radio group. Every row is switched off and its sofa's ads id reset to
            // 0. Then the clicked row is switched on and its collection's product id stored.
            foreach (CollectionItem item in _listCollectionItems)
            {
                item.SwitchAdsCollectionToggle(false);
                item.CollectionData.SofaEntry.adsCollectionProductIdShow = 0;
            }
            
            toggle.SetIsOnWithoutNotify(true);
            collectionData.SofaEntry.adsCollectionProductIdShow = collectionData.collection.productId;
            // Clicks during a running save update the in-memory choice but start no new save.
            if (_saveDbTask.IsCompleted)
                _saveDbTask = UpdateBase();
        }

        private async UniTask UpdateBase()
        {
            if (_messageWindowSceneLoader != null)
            {
                // With a message loader, a message is shown while the sofas save asynchronously
                // and is hidden afterwards.
                MessageWindowScene messageScene = await
   _messageWindowSceneLoader.ShowOnlyMessages("Сохранение базы");

                await DataContainer.Sofas.SaveToJsonAsync();

                if (messageScene != null)
                    messageScene.HideWindow();
            }
            else
            {
                // Without a loader, the save runs synchronously inside this call.
                DataContainer.Sofas.SaveToJson();
            }

            // Rebuilds the rows so the toggles reflect the saved data.
            UpdateInfo(_sofa, _projectDto);
        }
    }
}
