/*
 * Mirrors another PriceComponentBase. It subscribes to hostComponent.onUpdate in Awake and
 * unsubscribes in OnDestroy. On each host update, and on every enable, it copies the host's
 * GetValueTextString into its own value text and reapplies nameReplace. SetSofa fills the line
 * from the first value of the sofa attribute instead.
 */
using System.Collections.Generic;
using System.Linq;
using Ru.Seltevel.Data.V2;
using PelraTro.SelteVelCore.Data.Entry;
using FileExtension.sdk.Tools;
using TMPro;
using UnityEngine;

namespace Windows.DescriptionWindow
{
    public class TextLineDescriptionConnector : PriceComponentBase
    {
        [SerializeField]
        PriceComponentBase hostComponent;

        [SerializeField]
        private TextMeshProUGUI valueText;

        [Header("Optional")]
        [SerializeField]
        private string nameReplace;

        private void Awake()
        {
            if (hostComponent != null)
            {
                hostComponent.onUpdate += HostComponentUpdate;
            }
        }

        private void OnEnable()
        {
            // This is called even when hostComponent is null; HostComponentUpdate then leaves the
            // value text unchanged.
            HostComponentUpdate(hostComponent);
        }

        private void OnDestroy()
        {
            if (hostComponent != null)
            {
                hostComponent.onUpdate -= HostComponentUpdate;
            }
        }

        private void HostComponentUpdate(PriceComponentBase obj)
        {
            if (!string.IsNullOrEmpty(nameReplace))
                nameText.text = nameReplace;
            if (obj != null)
                valueText.text = obj.GetValueTextString();
        }

        public override void SetSofa(SofaEntry sofa)
        {
            var attribute = DictExtensions.GetValueOrDefault(sofa.attributeDictionary, nameAttribute);

            bool detect = false;
            if (attribute != null)
            {
                if (nameText != null) nameText.text = attribute.Name;
                
                if (nameText != null && !string.IsNullOrEmpty(nameReplace))
                {
                    nameText.text = nameReplace;
                }

                // Unlike TextLineDescription, one value is enough to show the line, even if that
                // value is empty, and only the first value is used.
                if (valueText != null && attribute.Values.Count>0)
                {
                    valueText.text = UpdateString(attribute.Values.FirstOrDefault()?.Value);
                    detect = true;
                }
            }
            else
            {
                Debug.LogWarning("Dont find attribute " + nameAttribute);
            }
            // A missing attribute, a missing valueText or an empty value list hides the line.
            gameObject.SetActive(detect);
        }

        public override string GetValueTextString()
        {
            return valueText.text;
        }
    }
}
