/*
 * Renders one fabric collection as a header plus a row of fabric samples, with an optional toggle
 * that marks the collection for ads. SetInfo resets the toggle, fills the labels and tags, then
 * builds the samples across frames. It checks the shared CancellationTokenSource so that a newer
 * build can stop an older one. LoadSpritesAsync loads sprites separately once the samples exist,
 * and IsInvalidedIcon reports whether any sample still lacks a sprite. Toggle clicks go to the
 * owner through OnSwitchToggleAds.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Controllers;
using FileExtension.sdk.Tools;
using UniRx.Async;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using PelraTro.SelteVelCore.Data;
using PelraTro.SelteVelCore.Data.Entry;

namespace Windows.DescriptionWindow.Fabric
{
    public class CollectionItem : MonoBehaviour
    {
        [SerializeField] private TMPro.TextMeshProUGUI _typeCollection;
        [SerializeField] private TMPro.TextMeshProUGUI _nameCollection;
        [SerializeField] private TMPro.TextMeshProUGUI _categoryCollection;
        /// <summary>
        /// Samples for the current collection in creation order; CreateFabricsItems clears and
        /// refills this list.
        /// </summary>
        private readonly List<FabricSample> _fabricsList = new List<FabricSample>();
        [SerializeField] private FabricSample _fabricSamplePrefab;
        [SerializeField] private Toggle _adsToggleEnable;
        [SerializeField] private UIExtraLines _extraLines;
        [SerializeField] private Transform rootItems;

        /// <summary>
        /// Assigned only for non-null input, so a null SetInfo call keeps the previous value.
        /// </summary>
        public CollectionData CollectionData { get; private set; }

        public bool IsInvalidedIcon()
        {
            if (_fabricsList != null)
            {
                foreach (var f in _fabricsList)
                {
                    if (f.IsInvalidedIcon())
                        return true;
                }
            }

            return false;
        }

        public async UniTask SetInfo(CollectionData collectionData, CancellationTokenSource cancelMakeItem)
        {
            // Before any early return, the toggle is hidden and switched off without notification,
            // so a reused item never shows a stale ads state.
            _adsToggleEnable.Hide();
            SwitchAdsCollectionToggle(false);
            if (collectionData == null)
                return;

            CollectionData = collectionData;

            _typeCollection.text = GetTypeCollection(collectionData);
            _nameCollection.text = collectionData.collection.name.ToUpper();

            UpdateCategory(collectionData);
            _extraLines.SetLinesTags(collectionData.collection.ContainedTags.ToArray());
            // The toggle is shown again only for users holding the add-to-ads permission.
            _adsToggleEnable.gameObject.SetActive(Session.SessionInfo.UserData.PermissionsList.CheckPermission(Session.PermissionsNames.add_model_in_ads));
            // Listeners are cleared first so repeated SetInfo calls on the same item leave a
            // single handler.
            _adsToggleEnable.onValueChanged.RemoveAllListeners();
            _adsToggleEnable.onValueChanged.AddListener(OnChangeToggle);
            await CreateFabricsItems(collectionData, cancelMakeItem);
        }

        public void SwitchAdsCollectionToggle(bool isOn)
        {
            _adsToggleEnable.SetIsOnWithoutNotify(isOn);
        }

        private void OnChangeToggle(bool isOn)
        {
            // The isOn value is not forwarded; the owner receives the toggle itself and sets its
            // state.
            OnSwitchToggleAds?.Invoke(_adsToggleEnable, this, CollectionData);
        }

        private string GetTypeCollection(CollectionData collectionData)
        {
            return collectionData.collection.promote_collection_id;
        }

        private void UpdateCategory(CollectionData collectionData)
        {
            var category = InfoFacade.GetCategoryIfSofaProject(collectionData.collection);
            // Shows the prefixed category value, or clears the label when no category is returned.
            if (category != null)
                _categoryCollection.text = $"КАТЕГОРИЯ {category.Value}";
            else
                _categoryCollection.text = "";
        }

        private void RemoveOldItems()
        {
            rootItems.DestroyAllChildren(false);
        }

        private async UniTask CreateFabricsItems(CollectionData collectionData, CancellationTokenSource cancelMakeItem)
        {
            RemoveOldItems();
            // The template sample is kept hidden; CreateGameobject clones it once per fabric.
            _fabricSamplePrefab.gameObject.SetActive(false);
            _fabricsList.Clear();

            foreach (var entry in collectionData.fabrics)
            {
                // Cancellation is checked before each sample, and samples made so far stay in
                // place.
                if (cancelMakeItem.IsCancellationRequested)
                    return;

                var fabric = _fabricSamplePrefab.CreateGameobject(rootItems);
                _fabricsList.Add(fabric);
                await fabric.SetInfo(entry, collectionData.collection, cancelMakeItem);
                // Yields to the LastUpdate stage after each sample, spreading a large collection's
                // creation over several frames.
                await UniTask.Yield(PlayerLoopTiming.LastUpdate);
            }
        }

        public async UniTask LoadSpritesAsync(CancellationTokenSource stopMakeItems)
        {
            // Sprites load one sample at a time, with cancellation checked before the first load
            // and after each one.
            if (stopMakeItems.IsCancellationRequested)
                return;

            foreach (var fabric in _fabricsList)
            {
                await fabric.LoadSpritesAsync();
                if (stopMakeItems.IsCancellationRequested)
                    return;
            }
        }

        /// <summary>
        /// Set by the owning tab and invoked with the toggle, this item and its data.
        /// </summary>
        public Action<Toggle, CollectionItem, CollectionData> OnSwitchToggleAds;
    }
}
