/*
 * Indexes a product's attribute DTOs by name and reads them as typed values; T only ties each
 * attribute handle to its description class. Every typed overload goes through FindAttribute,
 * which marks the name as used. Array overloads convert all values of the attribute, while scalar
 * overloads read only the first. Parsers cover strings, floats, ints, bools and enums.
 * GetUnusedAttributeNames then reports stored attributes that were never requested, so callers
 * should finish all reads before asking for it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using JetBrains.Annotations;
using Ru.Seltevel.Data.V2;
using UnityEngine;

namespace PelraTro.SelteVelCore.Data.Product.Legacy.Converter
{
    public class ProductAttributeMap<T>
    {
        /// <summary>
        /// Keyed by attribute name. On duplicate names the first DTO wins and each later one is
        /// only logged as an error.
        /// </summary>
        private readonly Dictionary<string, ProductAttributeDto> map;
        /// <summary>
        /// Collects every name requested so far, whether or not it was found.
        /// </summary>
        private readonly HashSet<string> usedAttributeNames = new HashSet<string>();

        public ProductAttributeMap(IEnumerable<ProductAttributeDto> productDtoAttributes)
        {
            map = new Dictionary<string, ProductAttributeDto>();
            foreach (var dto in productDtoAttributes)
            {
                if(!map.ContainsKey(dto.Name))
                    map.Add(dto.Name, dto);
                else
                    Debug.LogError(dto.Name + " already");
            }
        }

        private bool TryGetAttribute(string key, out ProductAttributeDto attribute)
        {
            // The name is recorded before the lookup, so asking for a missing attribute also
            // counts; GetUnusedAttributeNames only walks stored keys, so that extra name never
            // shows up.
            usedAttributeNames.Add(key);
            return map.TryGetValue(key, out attribute);
        }

        [CanBeNull]
        public ProductAttributeDto FindAttribute(string name)
        {
            if (TryGetAttribute(name, out var attribute))
                return attribute;
            return null;
        }

        public string[] GetValue(GenericProductAttribute<T, string[]> productAttribute, string[] def = null)
        {
            return GetValue(productAttribute, StringValue, def);
        }

        public TEnum[] GetValue<TEnum>(GenericProductAttribute<T, TEnum[]> productAttribute, TEnum[] def = null)
            where TEnum : struct, Enum
        {
            return GetValue(productAttribute, EnumValue<TEnum>, def);
        }

        public TValue[] GetValue<TValue>(GenericProductAttribute<T, TValue[]> productAttribute,
            Func<ProductAttributeValueDto, TValue> valueGetter,
            TValue[] def = null
        )
            where TValue : class
        {
            var attribute = FindAttribute(productAttribute.Name);
            // A missing attribute returns def, which is null unless given. A present attribute
            // with no values returns an empty array, not def. Null results from the getter are
            // dropped, so a raw null string value disappears from a string[] result.
            return attribute?.Values.Select(valueGetter).Where(it => it != null).ToArray() ?? def;
        }

        private TValue[] GetValue<TValue>(GenericProductAttribute<T, TValue[]> productAttribute,
            Func<ProductAttributeValueDto, TValue?> valueGetter, 
            TValue[] def = null
        )
            where TValue : struct
        {
            var attribute = FindAttribute(productAttribute.Name);
            // OfType drops the nulls that failed parses produce. For example, three values whose
            // middle one does not parse give a two-element array.
            return attribute?.Values.Select(valueGetter).OfType<TValue>().ToArray() ?? def;
        }

        [CanBeNull]
        public string GetValue(GenericProductAttribute<T, string> productAttribute, string def = null)
        {
            return GetValue(productAttribute, StringValue, def);
        }

        [CanBeNull]
        public float? GetValue(GenericProductAttribute<T, float?> productAttribute)
        {
            return GetValue(productAttribute, FloatValue);
        }

        [CanBeNull]
        public bool? GetValue(GenericProductAttribute<T, bool?> productAttribute)
        {
            return GetValue(productAttribute, BoolValue);
        }

        [CanBeNull]
        public TValue GetValue<TValue>(GenericProductAttribute<T, TValue> productAttribute, Func<ProductAttributeValueDto, TValue> valueGetter, TValue def = null)
            where TValue : class
        {
            return GetValue(productAttribute.Name, valueGetter, def);
        }

        [CanBeNull]
        private TValue GetValue<TValue>(string attributeName, Func<ProductAttributeValueDto, TValue> valueGetter, TValue def = null)
            where TValue : class
        {
            var attribute = FindAttribute(attributeName);
            var value = attribute?.Values.FirstOrDefault();
            // Only the first value is read. A missing attribute or an empty value list gives def,
            // but a first value whose getter returns null gives null, not def.
            return value == null ? def : valueGetter(value);
        }

        private TValue? GetValue<TValue>(GenericProductAttribute<T, TValue?> productAttribute, Func<ProductAttributeValueDto, TValue?> valueGetter)
            where TValue : struct
        {
            return GetValue(productAttribute.Name, valueGetter);
        }

        private TValue? GetValue<TValue>(string attributeName, Func<ProductAttributeValueDto, TValue?> valueGetter)
            where TValue : struct
        {
            var attribute = FindAttribute(attributeName);
            var value = attribute?.Values.FirstOrDefault();
            // A missing attribute or an empty value list gives null, and so does a first value the
            // getter cannot parse.
            return value == null ? null : valueGetter(value);
        }

        public bool GetValue(GenericProductAttribute<T, bool> productAttribute, bool def = false)
        {
            return GetValue(productAttribute, BoolValue, def);
        }
        
        public float GetValue(GenericProductAttribute<T, float> productAttribute, float def = 0f)
        {
            return GetValue(productAttribute, FloatValue, def);
        }

        public int GetValue(GenericProductAttribute<T, int> productAttribute, int def = 0)
        {
            return GetValue(productAttribute, IntValue, def);
        }

        public int? GetValue(GenericProductAttribute<T, int?> productAttribute)
        {
            return GetValue(productAttribute, IntValue);
        }

        public TEnum? GetValue<TEnum>(GenericProductAttribute<T, TEnum?> productAttribute)
            where TEnum: struct, Enum
        {
            return GetValue(productAttribute, EnumValue<TEnum>);
        }

        public TEnum GetValue<TEnum>(GenericProductAttribute<T, TEnum> productAttribute, TEnum? def = null)
            where TEnum: struct, Enum
        {
            return GetValue(productAttribute, EnumValue<TEnum>, def);
        }

        private TValue GetValue<TValue>(GenericProductAttribute<T, TValue> productAttribute, Func<ProductAttributeValueDto, TValue?> valueGetter, TValue? def)
            where TValue: struct
        {
            var attribute = FindAttribute(productAttribute.Name);
            var value = attribute?.Values.FirstOrDefault();
            // Fallback chain: no first value gives def, a failed parse gives def, and
            // GetValueOrDefault turns a null def into default(TValue). For example, store_price
            // "abc" with def 0f: FloatValue returns null, def is 0, and the result is 0.
            return (value == null ? def : valueGetter(value) ?? def).GetValueOrDefault();
        }

        private string StringValue(ProductAttributeValueDto valueDto)
        {
            return valueDto.Value;
        }

        [CanBeNull]
        private float? FloatValue(ProductAttributeValueDto valueDto)
        {
            const NumberStyles style = NumberStyles.Any;
            // NumberStyles.Any with the invariant culture treats the comma as a group separator.
            // So "1,234.5" parses as 1234.5, and "12,5" parses as 125 rather than 12.5.
            return float.TryParse(valueDto.Value, style, CultureInfo.InvariantCulture, out var value) ? value : (float?) null;
        }

        [CanBeNull]
        private int? IntValue(ProductAttributeValueDto valueDto)
        {
            // Uses the current culture and integer style only, so "12.0" or "1e3" fail and give
            // null.
            return int.TryParse(valueDto.Value, out var value) ? value : (int?) null;
        }

        [CanBeNull]
        private bool? BoolValue(ProductAttributeValueDto valueDto)
        {
            // A null string gives null. "true" or "False" parse case-insensitively. Any other
            // non-empty string counts as true and an empty string as false, so "0" and "no" both
            // read as true.
            return valueDto.Value != null ? bool.TryParse(valueDto.Value, out var value) ? value : valueDto.Value.Length > 0 : (bool?) null;
        }

        [CanBeNull]
        private TEnum? EnumValue<TEnum>(ProductAttributeValueDto valueDto) where TEnum: struct, Enum
        {
            // Matching ignores case. Enum.TryParse also accepts numeric strings, even for
            // undefined members, and comma-separated name lists.
            return Enum.TryParse(valueDto.Value, true, out TEnum res) ? res : (TEnum?) null;
        }

        public IList<string> GetUnusedAttributeNames()
        {
            // Reflects only the reads made so far on this instance.
            return map.Keys.Where(attributeName => !usedAttributeNames.Contains(attributeName)).ToList();
        }
    }
}
