/*
 * Shows one contact line. The inspector-set _contactField selects which field of a
 * ContactInfoJsonData to show. SetInfo fills a label and a value, and deactivates the whole object
 * when the value is empty. Awake hooks a PointerClick handler onto an EventTrigger on the same
 * object. A click passes the stored data and field to the callback given in SetInfo.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Windows.DescriptionWindow.Contacts
{
    public class TextLineContact : MonoBehaviour
    {
        [SerializeField]
        private ContactField _contactField;

        [SerializeField]
        private TextMeshProUGUI _nameField;

        [SerializeField]
        private TextMeshProUGUI _textLineField;

        private EventTrigger _pressTrigger;
        private ContactInfoJsonData _contactInfoJsonData;
        private Action<ContactInfoJsonData, ContactField> _onPressContactFieldItem;

        private void Awake()
        {
            // The click entry must exist before any click, so it is added once per component
            // lifetime here.
            ConnectEvent();
        }

        public void SetInfo(ContactInfoJsonData contactInfoJsonData, Action<ContactInfoJsonData, ContactField> onPressContactFieldItem)
        {
            string fieldNameText = "";
            string fieldText = "";
            _onPressContactFieldItem = onPressContactFieldItem;
            _contactInfoJsonData = contactInfoJsonData;

            // The field is fixed per instance, so each row in a contacts list is a separate object
            // set to a different field.
            switch (_contactField)
            {
                case ContactField.Name:
                    fieldNameText = "Название";
                    fieldText = contactInfoJsonData.name;
                    break;
                case ContactField.City:
                    fieldNameText = "Город";
                    fieldText = contactInfoJsonData.city;
                    break;
                case ContactField.Address:
                    fieldNameText = "Адрес";
                    fieldText = contactInfoJsonData.address;
                    break;
                case ContactField.Email:
                    fieldNameText = "E-mail";
                    fieldText = contactInfoJsonData.email;
                    break;
                case ContactField.Work_time:
                    fieldNameText = "Время работы";
                    fieldText = contactInfoJsonData.work_time;
                    break;
                case ContactField.Phone_number:
                    // The phone field takes its label from how many numbers there are, and its
                    // value lists one number per line.
                    fieldNameText = CreateFiledText(contactInfoJsonData.phone_number);
                    fieldText = CreatePhoneText(contactInfoJsonData.phone_number);
                    break;
                default:
                    // A ContactField value with no case throws, which stops filling the row.
                    throw new ArgumentOutOfRangeException();
            }

            if (_nameField != null)
            {
                _nameField.text = fieldNameText;
            }

            if (_textLineField != null)
            {
                _textLineField.text = fieldText;
            }

            // Rows with no value hide themselves; null phone data yields an empty string and so is
            // hidden too.
            gameObject.SetActive(!string.IsNullOrEmpty(fieldText));
        }

        /// <summary>
        /// Null or exactly one number gives the singular label; any other count, including an empty
        /// array, gives the plural.
        /// </summary>
        private string CreateFiledText(string[] phoneNumber)
        {
            string result = "";
            if (phoneNumber == null || phoneNumber.Length == 1)
            {
                result = "Телефон";
            }
            else
            {
                result = "Телефоны";
            }

            return result;
        }

        private string CreatePhoneText(string[] phoneNumber)
        {
            string result = "";
            if (phoneNumber != null)
            {
                // Each number goes on its own line, for example {"1","2"} becomes "1\n2".
                result = string.Join("\n", phoneNumber);
            }

            return result;
        }

        private void ConnectEvent()
        {
            // The EventTrigger is looked up on this object; if there is none, the row ignores
            // clicks.
            if (_pressTrigger == null)
            {
                _pressTrigger = GetComponent<EventTrigger>();
            }

            if (_pressTrigger != null)
            {
                var entry = new EventTrigger.Entry
                {
                    eventID = EventTriggerType.PointerClick,
                    callback = new EventTrigger.TriggerEvent()
                };
                // Each call adds a new entry; only Awake calls this, so there is one entry.
                _pressTrigger.triggers.Add(entry);

                entry.callback.AddListener(OnPressThis);
            }
        }
        
        private void OnPressThis(BaseEventData eventData)
        {
            // The null-conditional call means a row set up without a callback does nothing on
            // click.
            _onPressContactFieldItem?.Invoke(_contactInfoJsonData, _contactField);
        }
    }
}
