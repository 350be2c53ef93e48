/*
 * Builds one titled group of contacts under _rootContent from an array of contact records. SetInfo
 * hides the template objects and sets the header. For each record that passes IsValidateData it
 * creates a separator and a ContactSubFrame clone, then adds a closing separator. The frame stays
 * visible only if at least one record was valid.
 */
using System;
using System.Collections.Generic;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;

namespace Windows.DescriptionWindow.Contacts
{
    public class ContactsFrame : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI _header;
        [SerializeField]
        private ContactSubFrame _contactSubFramePrefab;
        [SerializeField]
        private Transform _linePrefab;
        [SerializeField]
        private Transform _subLinePrefab;
        [SerializeField]
        private Transform _rootContent;
        [SerializeField]
        private Transform _lineAfterPrefab;

        public void SetInfo(ContactInfoJsonData[] contactJsonData, string headerText, Action<ContactInfoJsonData, ContactField> OnPressContactFieldItem)
        {
            // Templates are hidden first so that only the clones made from them show.
            HideAllScenePrefabs();

            _header.text = headerText;
            // Returns before the visibility update at the end, so the frame's active state stays
            // as it was.
            if (contactJsonData == null)
                return;




            var noEmpty = false;
            var lines = new List<Transform>();
            for (int i = 0; i < contactJsonData.Length; i++)
            {
                var jsonValue = contactJsonData[i];
                if (jsonValue.IsValidateData())
                {
                    noEmpty = true;
                    //Первая строка
                    if (lines.Empty())
                    {
                        // The first valid record gets _linePrefab and later ones get
                        // _subLinePrefab. If _linePrefab is missing, lines stays empty, so the
                        // next record is treated as first again.
                        if (_linePrefab != null)
                        {
                            var line = _linePrefab.CreateGameobject(_rootContent);
                            lines.Add(line);
                        }
                    }
                    else if (_subLinePrefab != null)
                    {
                        var line = _subLinePrefab.CreateGameobject(_rootContent);
                        lines.Add(line);
                    }

                    // Invalid records create nothing, so records [valid, invalid, valid] produce a
                    // line, a contact, a sub-line and a contact.
                    var contact = _contactSubFramePrefab.CreateGameobject(_rootContent);
                    contact.SetInfo(contactJsonData[i], OnPressContactFieldItem);
                }
            }

            //Последняя секция
            if (_lineAfterPrefab != null)
            {
                // The closing separator is added even when no record was valid, but then the whole
                // frame is hidden.
                var lineSection = _lineAfterPrefab.CreateGameobject(_rootContent);
            }

            this.gameObject.SetActive(noEmpty);
        }


        private void HideAllScenePrefabs()
        {
            _linePrefab.Hide();
            _subLinePrefab.Hide();
            _contactSubFramePrefab.Hide();
            _lineAfterPrefab.Hide();

        }
    }
}
