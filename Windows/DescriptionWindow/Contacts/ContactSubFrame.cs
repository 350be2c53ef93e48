/*
 * Contact block that hands one contact record and the press callback to each of its assigned text
 * lines.
 */
using Newtonsoft.Json;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using PelraTro.SelteVelCore.Common.Lib.Extensions;

namespace Windows.DescriptionWindow.Contacts
{
    public class ContactSubFrame : MonoBehaviour
    {
        [SerializeField]
        private TextLineContact[] _textLineContacts;

        public void SetInfo(ContactInfoJsonData contactInfoJsonData, Action<ContactInfoJsonData, ContactField> onPressContactFieldItem)
        {
            // A null array or null elements are skipped, so empty inspector slots cause no errors.
            if (_textLineContacts != null)
            {
                foreach (var textLineContact in _textLineContacts)
                {
                    if (textLineContact != null)
                        textLineContact.SetInfo(contactInfoJsonData, onPressContactFieldItem);
                }
            }
        }
    }
}
