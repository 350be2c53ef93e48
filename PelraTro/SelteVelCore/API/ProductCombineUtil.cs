/*
 * Merges two attribute lists by Name, with entries from add replacing same-named ones from main.
 */
using System.Collections.Generic;
using Google.Protobuf.Collections;
using Ru.Seltevel.Data.V2;

namespace PelraTro.SelteVelCore.API
{
    public static class ProductCombineUtil
    {
        public static RepeatedField<ProductAttributeDto> ProductAttributesCombine(RepeatedField<ProductAttributeDto> main, RepeatedField<ProductAttributeDto> add)
        {
            // Example: main {a:1, b:2} and add {b:3, c:4} give a:1, b:3, c:4. Duplicates inside
            // one list also keep the last entry.
            var productAttributeDict = new Dictionary<string, ProductAttributeDto>();

            foreach (var el in main)
            {
                productAttributeDict[el.Name] = el;
            }
            
            foreach (var el in add)
            {
                productAttributeDict[el.Name] = el;
            }


            var productAttributeRet = new RepeatedField<ProductAttributeDto>();

            // Output order follows Dictionary enumeration, which is not guaranteed to match the
            // input order.
            foreach (var el in productAttributeDict.Values)
            {
                productAttributeRet.Add(el);
            }

            return productAttributeRet;
        }
    }
}
