/*
 * Builds a single-choice dropdown from one sofa attribute and prices the chosen value. SetSofa
 * fills _optionData and the dropdown's options in the same loop, so index i in both lists refers
 * to the same attribute value. PriceChange and GetValueTextString then map the dropdown's current
 * index back into _optionData. Every selection change is reported through the base class's
 * SendOnUpdate.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using FileExtension.sdk.Tools;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using PelraTro.SelteVelCore.Data.Entry;
using TMPro;
using Ru.Seltevel.Data.V2;
using UnityEngine.Events;

namespace Windows.DescriptionWindow.Configurator
{
    /// <summary>
    /// Pairs the cleaned text shown in the dropdown with the raw attribute value. Pricing compares
    /// the raw value against variant values.
    /// </summary>
    public class OptionData
    {
        public string textLabel;
        public string originalText;
    }

    public class ConfiguratorDropdown : PriceComponentBase
    {
        [SerializeField] private TMP_Dropdown dropdown;
        private List<OptionData> _optionData = new List<OptionData>();

        [SerializeField] private Transform _arrowImage;
        
        [Header("Change \\ to \\n ")]
        [SerializeField] private bool multiLine;

        private void Awake()
        {
            // The new index passed in is ignored; callers read dropdown.value later through
            // PriceChange and GetValueTextString.
            dropdown.onValueChanged.AddListener(x=> SendOnUpdate());
        }

        public override void SetSofa(SofaEntry sofa)
        {
            base.SetSofa(sofa);

            var attribute = DictExtensions.GetValueOrDefault(sofa.attributeDictionary, nameAttribute);
            nameText.text = "";
            var isShow = false;
            // Cleared before rebuilding so the stored options stay index-aligned with the options
            // list assigned below.
            _optionData.Clear();

            if (attribute != null)
            {
                nameText.text = attribute.Name;
                var options = new List<TMP_Dropdown.OptionData>();
                foreach (ProductAttributeValueDto productAttributeValue in attribute.Values)
                {
                    // Empty values are skipped in both lists, which keeps them in step. If every
                    // value is empty, isShow stays false and the component is hidden.
                    if (!string.IsNullOrEmpty(productAttributeValue.Value))
                    {
                        var option = new OptionData
                        {
                            originalText = productAttributeValue.Value,
                            textLabel = UpdateString(productAttributeValue.Value)
                        };
                        _optionData.Add(option);
                        options.Add(new TMP_Dropdown.OptionData(option.textLabel));
                        isShow = true;
                    }
                }

                dropdown.options = options;
            }

            // With zero or one option the dropdown is locked, its arrow hidden and the selection
            // forced back to the first entry.
            bool interactable = dropdown.options.Count > 1;
            dropdown.interactable = interactable;
            if (_arrowImage != null) _arrowImage.gameObject.SetActive(interactable);
            if (!interactable) dropdown.value = 0;

            gameObject.SetActive(isShow);
        }

        private string UpdateString(string inString)
        {
            var outString = inString;
            outString = outString.Trim();
            // Example with multiLine on: a value made of a space, Sofa, a backslash, Bed and a
            // newline is trimmed and loses embedded newlines. The backslash then becomes a line
            // break, so Sofa and Bed show on two lines.
            outString = outString.Replace("\n", "");
            if (multiLine)
                outString = outString.Replace("\\", "\n");
            return outString;
        }

        public override float PriceChange()
        {
            if (_currentSofa == null || _optionData.Empty() || dropdown.options.Empty())
                return 0;

            // An index past the stored options gives no price change rather than an out-of-range
            // read.
            if (dropdown.value >= _optionData.Count)
                return 0;

            var selectName = _optionData[dropdown.value];

            // The first variant that matches this attribute's name and the raw, uncleaned text
            // supplies the price. No match yields 0.
            foreach (var variant in _currentSofa.VariantCollection)
            {
                if (variant.name == nameAttribute && variant.value == selectName.originalText)
                    return variant.price;
            }

            return 0;
        }

        public override string GetValueTextString()
        {
            if (_currentSofa == null || _optionData.Empty() || dropdown.options.Empty())
                return "";

            if (dropdown.value >= _optionData.Count)
                return "";

            // Returns the cleaned label, so multi-line values keep their line breaks.
            return _optionData[dropdown.value].textLabel;
        }
    }
}
