/*
 * Fills the top block of the description window with the sofa's type, name, upper-cased
 * manufacturer, status and price. The price comes from GetPrice: it finds the highest-category
 * fabric collection of the current project used by the sofa, then reads the price of the sofa
 * variant tagged with that category. UpdateInfo writes the plain price. UpdateChangePrice lets
 * other code add a price change and shows a grouped total.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PelraTro.SelteVelCore.Data.Entry;
using PelraTro.SelteVelCore.UI.DescriptionWindow;
using FileExtension.sdk.Tools;
using Ru.Seltevel.Data.V2;
using TMPro;
using UnityEngine;
using PelraTro.SelteVelCore;

namespace Windows.DescriptionWindow
{
    public class DescriptionTopInfo : TabUpdateBase
    {
        [SerializeField] 
        private TextMeshProUGUI _typeSofa;
        [SerializeField]
        private TextMeshProUGUI _nameSofa;
        [SerializeField]
        private TextMeshProUGUI _manufacturerSofa;

        [SerializeField]
        private TextMeshProUGUI _priceSofa;
        
        [SerializeField]
        private TextMeshProUGUI _statusLabel;

        private SofaEntry _currentSofa;

        protected override void UpdateInfo(SofaEntry sofa, ProjectDto projectDto)
        {
            _currentSofa = sofa;
            _typeSofa.text = sofa.GetSofaAttribute("type_of_furniture");
            _nameSofa.text = sofa.name;
            _manufacturerSofa.text = InfoFacade.GetManufacturerById(sofa.manufacturerId, true);
            SetStatus(sofa);
            UpdatePrice(sofa);
        }

        private void SetStatus(SofaEntry sofa)
        {
            _statusLabel.text = sofa.GetSofaAttributeByParentClone("status");
        }

        /// <summary>
        /// Adds the change sum to the base price, which is 0 when GetPrice finds none. The result
        /// is formatted with no decimals and a space as group separator, e.g. 12500 + 1500 shows
        /// "14 000". The unformatted total is returned.
        /// </summary>
        public float UpdateChangePrice(SofaEntry sofa, float sumChangePrice)
        {
            var price = GetPrice(sofa);
            var priceWithNewAttributes = price.GetValueOrDefault() + sumChangePrice;
            var format = new NumberFormatInfo() { NumberGroupSeparator = " " };
            this._priceSofa.text = priceWithNewAttributes.ToString("N0", format);
            return priceWithNewAttributes;
        }
        
        /// <summary>
        /// Unlike UpdateChangePrice, this writes the plain float string with no grouping, e.g.
        /// "12500", or "0" when no price is found.
        /// </summary>
        private void UpdatePrice(SofaEntry sofa)
        {
            var price = GetPrice(sofa);
            this._priceSofa.text = price.GetValueOrDefault().ToString();
        }

        private float? GetPrice(SofaEntry sofa)
        {
            // A set, so a fabric used on several parts is checked only once.
            var fabricsId = new HashSet<string>();
            if (sofa?.parts != null)
            {
                foreach (var part in sofa.parts)
                {
                    var id = part.fabricId;
                    fabricsId.Add(id);
                }
            }
            
            CollectionEntry collectionEntry = null;
            foreach (var fabricCollectionEntry in DataContainer.Collections.Values)
            {
                // Only collections whose product belongs to the current project are considered.
                if (Session.SessionInfo.CurrentProject.IsContentProduct(fabricCollectionEntry.productId))
                {
                    foreach (var fabricId in fabricsId)
                    {
                        if (fabricCollectionEntry.fabricProductId.Any(x => x == fabricId))
                        {
                            // The highest category wins, e.g. matches in categories 2 and 4 select
                            // 4. The strict comparison keeps the first collection found among
                            // equal categories.
                            if (collectionEntry == null || collectionEntry.category < fabricCollectionEntry.category)
                            {
                                collectionEntry = fabricCollectionEntry;
                            }
                        }
                    }
                }
            }

            float? sum = null;
            if (collectionEntry != null)
            {
                if (sofa?.VariantCollection != null)
                {
                    foreach (var variant in sofa.VariantCollection)
                    {
                        // The variant is matched by the category's string form, and if several
                        // match, the last one's price is kept. With no collection or no matching
                        // variant the result stays null.
                        if (variant.name == "price_category" && variant.value == collectionEntry.category.ToString())
                        {
                            sum = variant.price;
                        }
                    }
                }
            }

            return sum;
        }
    }
}
