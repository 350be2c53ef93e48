/*
 * Shows one fabric inside a collection row: its name, type, price text, and a sprite loaded on
 * request. SetInfo only fills the text and stores the fabric and collection. The image is fetched
 * later through LoadSpritesAsync, so IsInvalidedIcon stays true until that load delivers a sprite.
 * Pressing the sample opens the collection window for the stored collection.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Controllers;
using FileExtension.sdk.Tools;
using TMPro;
using UnityEngine.UI;
using NaughtyAttributes;
using System;
using UnityEngine;
using System.Threading;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using PelraTro.SelteVelCore.Data.Entry;
using UniRx.Async;
using UnityEngine.Events;

namespace Windows.DescriptionWindow.Fabric
{
    public class FabricSample : MonoBehaviour
    {
        [SerializeField] private Image _itemImage;
        [SerializeField] private TextMeshProUGUI _nameLabel;
        [SerializeField] private TextMeshProUGUI _priceLabel;
        [SerializeField] private TextMeshProUGUI _countByPriceLabel;
        [SerializeField] private TextMeshProUGUI _fabricType;
        private CollectionEntry _collectionEntry;
        private FabricEntry _fabric;

        public bool IsInvalidedIcon()
        {
            return _itemImage.sprite == null;
        }

        public async UniTask SetInfo(
            FabricEntry fabric
            , CollectionEntry collectionEntry
            , CancellationTokenSource cancelMakeItem)
        {
            _fabric = fabric;
            _collectionEntry = collectionEntry;
            _nameLabel.text = fabric.name;
            // Without a type, the label keeps whatever text it already had.
            if (fabric.type.HasValue)
                _fabricType.text = fabric.type.ToDescription();
            UpdateLabelPrice(fabric, collectionEntry);
        }

        public async UniTask LoadSpritesAsync()
        {
            await LoadSpritesAsync(_fabric);
        }

        private async UniTask LoadSpritesAsync(FabricEntry fabric)
        {
            await fabric.Load(sprite =>
           {
               // Unity's null check is also true for a destroyed Image, so a sprite that arrives
               // after the sample is gone is dropped.
               if (_itemImage != null)
                   _itemImage.sprite = sprite;
           }, ImageQuality.MQ);
        }

        private void UpdateLabelPrice(FabricEntry fabric, CollectionEntry collectionEntry)
        {
            // Inside sofa projects both price labels are hidden.
            if (!Session.SessionInfo.CurrentProject.IsSofaProject())
            {
                // A numeric price needs three things: the collection's product and the fabric's
                // product must both be content products of the current project, and the store
                // price must be positive. Example: storePrice 1200 shows 1200 .– plus a per-unit
                // line ending in storeUnits. A price of 0 falls through to the on-request text.
                if (
                    Session.SessionInfo.CurrentProject.IsContentProduct(collectionEntry.productId)
                &&   Session.SessionInfo.CurrentProject.IsContentProduct(fabric.productId)
                    && fabric.storePrice > 0)
                {
                    _priceLabel.text = $"{fabric.storePrice} .–";
                    _countByPriceLabel.text = "цена за 1 " + fabric.storeUnits;
                    
                    _priceLabel.Show();
                    _countByPriceLabel.Show();
                }
                else
                {
                    _priceLabel.text = "По запросу";
                    _priceLabel.Show();
                    _countByPriceLabel.Hide();
                }
            }
            else
            {
                _priceLabel.Hide();
                _countByPriceLabel.Hide();
            }
        }

        public void OnPressThis()
        {
            // Does nothing until SetInfo has supplied a collection.
            if (_collectionEntry != null)
            {
                // The collection window is shown first, then given this sample's collection.
                MenuManager.Instance.ShowWindow(UIWindow.Collection, true, true);
                MenuManager.Instance.ActionSetCollection(_collectionEntry);
            }
        }
    }
}
