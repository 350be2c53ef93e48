/*
 * Collects product attributes to write and merges them into an existing attribute list. Typed
 * SetValue overloads turn strings, booleans, numbers, enums and sequences into string attribute
 * values. They all lead to one overload that appends a new attribute, while null strings, floats
 * and enums instead mark the name for deletion. Merge replaces existing attributes by name and
 * then removes deleted names. Build returns only the appended attributes and ignores deletions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using JetBrains.Annotations;
using Ru.Seltevel.Data.V2;

namespace PelraTro.SelteVelCore.Data.Product.Legacy.Converter.Impl
{
    public class ProductAttributeBuilder<T>
    {
        /// <summary>
        /// Deletions are not applied here, so a null value set on a fresh builder simply yields no
        /// attribute.
        /// </summary>
        public IEnumerable<ProductAttributeDto> Build()
        {
            return _attributes;
        }

        public void SetValue(string attributeName, ProductAttributeValueDto valueDto)
        {
            SetValue(attributeName, new List<ProductAttributeValueDto>{valueDto});
        }
        /// <summary>
        /// Each call appends a new attribute even if the name was set before, and Merge keeps the
        /// last one. Setting a name also cancels an earlier deletion of it.
        /// </summary>
        public void SetValue(string attributeName, IEnumerable<ProductAttributeValueDto> valuesDto)
        {
            var attribute = new ProductAttributeDto {Name = attributeName};
            attribute.Values.AddRange(valuesDto);
            _attributes.Add(attribute);
            _deletedAttributes.Remove(attributeName);
        }

        private void DeleteAttribute(string attributeName)
        {
            _deletedAttributes.Add(attributeName);
        }

        public void SetValue(string attributeName, [NotNull] params string[] values)
        {
            // The cast routes the call to the IEnumerable overload; passing the array directly
            // would pick this params overload again and recurse without end.
            SetValue(attributeName, values as IEnumerable<string>);
        }

        public void SetValue(string attributeName, [NotNull] IEnumerable<string> values)
        {
            // Select is lazy, but the AddRange in the called overload enumerates it at once.
            var valuesDto = values.Select(value => new ProductAttributeValueDto
            {
                Value = value
            });
            SetValue(attributeName, valuesDto);
        }

        public void SetValue(GenericProductAttribute<T, string> attribute, string value)
        {
            if (value != null)
            {
                SetValue(attribute.Name, value);
            }
            else
            {
                DeleteAttribute(attribute.Name);
            }
        }

        public void SetValue(GenericProductAttribute<T, bool> attribute, bool value)
        {
            // False is written as an empty string, not removed, so the attribute stays present
            // with an empty value.
            SetValue(attribute.Name, value ? "true" : "");
        }

        public void SetValue(GenericProductAttribute<T, float> attribute, float value)
        {
            // The invariant culture writes 1.5f as 1.5 whatever the machine's locale.
            SetValue(attribute.Name, value.ToString(CultureInfo.InvariantCulture));
        }

        public void SetValue(GenericProductAttribute<T, float> attribute, float? value)
        {
            if (value != null)
            {
                SetValue(attribute, value.Value);
            }
            else
            {
                DeleteAttribute(attribute.Name);
            }
        }

        public void SetValue(GenericProductAttribute<T, int> attribute, int value)
        {
            SetValue(attribute.Name, value.ToString());
        }

        public void SetValue<TValue>(
            GenericProductAttribute<T, TValue> attribute, TValue value,
            Func<TValue, ProductAttributeValueDto> valueToDto)
        {
            SetValue(attribute.Name, valueToDto(value));
        }

        public void SetValue<TEnum>(GenericProductAttribute<T, TEnum> attribute, TEnum value) 
            where TEnum : struct, Enum
        {
            // Enums are written by member name.
            SetValue(attribute.Name, value.ToString());
        }

        public void SetValue<TEnum>(GenericProductAttribute<T, TEnum> attribute, TEnum? value) 
            where TEnum : struct, Enum
        {
            if (value != null)
            {
                SetValue(attribute.Name, value.ToString());
            }
            else
            {
                DeleteAttribute(attribute.Name);
            }
        }

        public void SetValue(GenericProductAttribute<T, string[]> attribute, IEnumerable<string> valueArray)
        {
            SetValue(attribute.Name, valueArray);
        }

        public void SetValue<TValue>(
            GenericProductAttribute<T, TValue[]> attribute, IEnumerable<TValue> valueArray,
            Func<TValue, ProductAttributeValueDto> valueToDto)
        {
            SetValue(attribute.Name, valueArray.Select(valueToDto));
        }

        public void SetValue<TEnum>(GenericProductAttribute<T, TEnum[]> attribute, IEnumerable<TEnum> valueArray)
            where TEnum : Enum
        {
            SetValue(attribute.Name, valueArray.Select(it => it.ToString()));
        }

        /// <summary>
        /// Existing attributes are indexed by name, so duplicate names in the input make
        /// ToDictionary throw. New attributes overwrite existing ones and deletions run last, so a
        /// name deleted after being set is absent from the result.
        /// </summary>
        public IEnumerable<ProductAttributeDto> Merge(IEnumerable<ProductAttributeDto> productDtoAttributes)
        {
            var attributes = productDtoAttributes.ToDictionary(it => it.Name);
            foreach (var newAttributeDto in _attributes)
            {
                attributes[newAttributeDto.Name] = newAttributeDto;
            }
            foreach(var deletedAttributeName in _deletedAttributes)
            {
                attributes.Remove(deletedAttributeName);
            }

            return attributes.Values.ToList();
        }

        private readonly List<ProductAttributeDto> _attributes = new List<ProductAttributeDto>();

        private readonly HashSet<string> _deletedAttributes = new HashSet<string>();
    }
}
