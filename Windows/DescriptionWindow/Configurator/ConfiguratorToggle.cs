/*
 * Price component for a yes/no sofa attribute named by nameAttribute. SetSofa reads the
 * attribute's first value with bool.TryParse, so a missing or unparseable value counts as false.
 * If the sofa has a variant with the same name, the toggle can be changed and adds that variant's
 * price while on. Otherwise it is locked and shown only when true, with the "no" option hidden.
 * Each user change calls SendOnUpdate.
 */
using System.Linq;
using FileExtension.sdk.Tools;
using UnityEngine;

namespace Windows.DescriptionWindow.Configurator
{
    public class ConfiguratorToggle : PriceComponentBase
    {
        [SerializeField] private UIToggle _toggle;

        private void Awake()
        {
            _toggle.OnChange = toggle => { SendOnUpdate(); };
        }

        public override void SetSofa(PelraTro.SelteVelCore.Data.Entry.SofaEntry sofa)
        {
            base.SetSofa(sofa);

            var attr = sofa.attributeDictionary.GetValueOrDefault(nameAttribute);

            // The label is cleared and both options are shown first, so values from the previous
            // sofa do not carry over.
            nameText.text = "";
            _toggle.ShowAll();

            var active = false;
            if (attr != null)
            {
                nameText.text = attr.Name;
                var productAttribute = attr.Values?.FirstOrDefault();
                var isOn = false;

                if (productAttribute != null)
                    bool.TryParse(productAttribute.Value, out isOn);

                if (IsFindPrice())
                {
                    _toggle.DontChangeValue = false;
                    _toggle.IsOn = _toggle.IsOn;
                    _toggle.IsOn = isOn;
                    active = true;
                }
                else
                {
                    _toggle.DontChangeValue = true;
                    _toggle.IsOn = isOn;
                    active = true;
                    if (_toggle.IsOn) _toggle.HideNo();
                    else active = false;
                }
            }

            // The component is hidden when the attribute is missing, or when it is locked and
            // false.
            gameObject.SetActive(active);
        }


        private bool IsFindPrice()
        {
            if (_currentSofa != null)
            {
                foreach (var variant in _currentSofa.VariantCollection)
                {
                    if (variant.name == nameAttribute)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// For example, a variant named like nameAttribute with price 1500 gives 1500 while the
        /// toggle is on. It gives 0 when the toggle is off, when no sofa is set, or when no variant
        /// matches.
        /// </summary>
        public override float PriceChange()
        {
            if (_currentSofa != null && _toggle.IsOn)
            {
                foreach (var variant in _currentSofa.VariantCollection)
                {
                    if (variant.name == nameAttribute)
                    {
                        return variant.price;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Returns an empty string until a sofa is set, and otherwise a yes or no word that follows
        /// the toggle.
        /// </summary>
        public override string GetValueTextString()
        {
            if (_currentSofa != null)
            {
                if (_toggle.IsOn == false) return "Нет";
                return "Да";
            }

            return "";
        }
    }
}
