/*
 * Builds a multi-choice list of toggle items from one sofa attribute and sums the prices of the
 * items that are switched on. SetSofa destroys the previous sofa's items, then clones the hidden
 * prefab once per non-empty attribute value and routes each clone's change callback to
 * SendOnUpdate. PriceChange and GetValueTextString walk the same items against the sofa's variants
 * with an identical match rule. The price and the text therefore describe the same selection.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using FileExtension.sdk.Tools;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using PelraTro.SelteVelCore.Data.Entry;
using Ru.Seltevel.Data.V2;

namespace Windows.DescriptionWindow.Configurator
{
    public class ConfiguratorMultiSelect : PriceComponentBase
    {
        [SerializeField] private ConfiguratorMultiSelectItem _itemPrefab;
        [SerializeField] private Transform _rootContent;

        [Header("Optional")]
        [SerializeField] private string nameReplace;

        /// <summary>
        /// Holds the clones made for the current sofa. It is null before the first build and after
        /// RemoveOld.
        /// </summary>
        IEnumerable<ConfiguratorMultiSelectItem> _items;

        private void Awake()
        {
            // The prefab itself stays hidden; SetSofa clones it per value.
            _itemPrefab.gameObject.SetActive(false);
        }

        public override void SetSofa(SofaEntry sofa)
        {
            base.SetSofa(sofa);
            RemoveOld();

            var attribute = DictExtensions.GetValueOrDefault(sofa.attributeDictionary, nameAttribute);
            nameText.text = "";
            var isShow = false;
            
            if (attribute != null)
            {
                nameText.text = attribute.Name;
                if(!string.IsNullOrEmpty(nameReplace))
                    nameText.text = nameReplace;

                var items = new List<ConfiguratorMultiSelectItem>();
                foreach (ProductAttributeValueDto current in attribute.Values)
                {
                    if (!string.IsNullOrEmpty(current.Value))
                    { 
                        // Each clone is parented under _rootContent and filled from its attribute
                        // value.
                        var item = _itemPrefab.CreateGameobject(_rootContent);
                        item.SetInfo(current);
                        item.OnChangeValue = OnChangeValueItem;
                        items.Add(item);
                        isShow = true;
                    }
                }
                _items = items;
            }
            // Hidden when the attribute is missing or all of its values are empty.
            gameObject.SetActive(isShow);
        }

        void OnChangeValueItem(ConfiguratorMultiSelectItem item)
        {
            SendOnUpdate();
        }

        private void RemoveOld()
        {
            if (_items == null)
                return;
            
            foreach (var item in _items)
            {
                // DestroyImmediate removes the old clones within this call, before new clones are
                // added under the same parent.
                DestroyImmediate(item.gameObject);
            }
            _items = null;
        }

        public override float PriceChange()
        {
            var val = 0f;
            if (_currentSofa == null)
                return val;
            
            if (_items != null)
            {
                foreach (var item in _items)
                {
                    var value = item.nameAttribute;
                    foreach (Variant variant in _currentSofa.VariantCollection)
                    {
                        // An item counts only while On. Every variant matching the attribute name
                        // and the item's nameAttribute adds its price, so duplicate matching
                        // variants add more than once. Example: two items priced 100 and 250, both
                        // on, give 350.
                        if (variant.name == nameAttribute && item.On && variant.value == value)
                        {
                            val += variant.price;
                        }
                    }
                }
            }

            return val;
        }

        public override string GetValueTextString()
        {
            var valueSecondString = new List<string>();
            if (_currentSofa == null)
                return string.Join(",", valueSecondString);

            if (_items != null)
            {
                foreach (var item in _items)
                {
                    var value = item.nameAttribute;
                    foreach (Variant variant in _currentSofa.VariantCollection)
                    {
                        if (variant.name == nameAttribute && item.On && variant.value == value)
                        {
                            valueSecondString.Add(variant.value);
                        }
                    }
                }
            }
            
            // Example: items A and C on and B off give A,C, with no spaces and in item order.
            return string.Join(",", valueSecondString);
        }
    }
}
