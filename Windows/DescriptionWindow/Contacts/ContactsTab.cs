/*
 * Description-window tab that shows a project's contacts grouped as office, dealers and retail
 * shops. UpdateInfo rebuilds the content only when the project id differs from the last one shown.
 * It destroys earlier ContactsFrame clones and creates one frame for each matching attribute,
 * whose value is a JSON array of contact records. OnPressContactFieldItem is passed down to every
 * frame and contact line.
 */
using System;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using PelraTro.SelteVelCore.UI.DescriptionWindow;
using UnityEngine;
using UnityEngine.UI;
using PelraTro.SelteVelCore.Data.Entry;
using PelraTro.UiCartListWindow.CartListWindow;
using PelraTro.SelteVelCore.UI;
using FileExtension.sdk.Tools;
using Newtonsoft.Json;
using Ru.Seltevel.Data.V2;

namespace Windows.DescriptionWindow.Contacts
{
    public class ContactsTab : TabUpdateBase
    {
        [SerializeField]
        private Transform rootContent;
        [SerializeField]
        private ContactsFrame _contactsFramePrefab;

        /// <summary>
        /// Id of the project last shown, used to skip rebuilding for the same project.
        /// </summary>
        private int? _oldProject;

        private object _onPressItem;

        [NonSerialized]
        public Action<ContactInfoJsonData, ContactField> OnPressContactFieldItem;

        protected override void UpdateInfo(SofaEntry sofa, ProjectDto projectDto)
        {
            // The template frame is hidden on every call, including the early return.
            _contactsFramePrefab.Hide();
            if (this._oldProject.HasValue && _oldProject.Value == projectDto.Id )
                return;
            this._oldProject = projectDto?.Id;

            // Inactive children are included, so the hidden template is found too;
            // DestroyOldFrames skips it.
            var allLines = rootContent.GetComponentsInChildren<ContactsFrame>(true);
            DestroyOldFrames(allLines);

            foreach (var attribute in projectDto.Attributes)
            {
                // Each of these three keys gets its own header; attributes with other keys are
                // ignored.
                if (attribute.Key == "office")
                {
                    CreateFrame(attribute.Value, "Офис");
                }
                if (attribute.Key == "dealer")
                {
                    CreateFrame(attribute.Value, "Дилеры");
                }
                if (attribute.Key == "shop")
                {
                    CreateFrame(attribute.Value, "Розничные магазины");
                }
            }
        }

        private void CreateFrame(string json, string header)
        {
            try
            {
                // A deserialization or creation error is logged, and the other attributes still
                // render.
                var contacts = JsonConvert.DeserializeObject<ContactInfoJsonData[]>(json);
                var frame = _contactsFramePrefab.CreateGameobject(rootContent);
                frame.SetInfo(contacts, header, OnPressContactFieldItem);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }



        private void DestroyOldFrames(ContactsFrame[] allLines)
        {
            foreach (var line in allLines)
            {
                if (_contactsFramePrefab != line)
                {
                    // DestroyImmediate removes old frames at once, so they are gone before new
                    // ones are added in the same call.
                    DestroyImmediate(line.gameObject);
                }
            }
        }
    }
}
