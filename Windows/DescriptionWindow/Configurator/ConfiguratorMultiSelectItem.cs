/*
 * One checkbox entry for an attribute value: it shows the value, keeps it in nameAttribute and
 * reports each toggle change.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Windows.DescriptionWindow.Configurator
{
    public class ConfiguratorMultiSelectItem : MonoBehaviour
    {
        [SerializeField] private Toggle _toggle;
        [SerializeField] private TextMeshProUGUI _label;
        public bool On => _toggle.isOn;

        public Action<ConfiguratorMultiSelectItem> OnChangeValue;

        [NonSerialized] public string nameAttribute;

        private void Awake()
        {
            // OnChangeValue is read at the moment of each change, so handlers assigned after Awake
            // still receive events. With no handler, nothing happens.
            _toggle.onValueChanged.AddListener(delegate { OnChangeValue?.Invoke(this); });
        }

        public void SetInfo(Ru.Seltevel.Data.V2.ProductAttributeValueDto productAttribute)
        {
            _label.text = productAttribute.Value;
            nameAttribute = productAttribute.Value;
        }
    }
}
