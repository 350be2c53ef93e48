// Stand-in for TextMesh Pro's input field and dropdown.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable, IPointerClickHandler
    {
        private string _text = "";

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

        public string text
        {
            get => _text;
            set
            {
                var newText = value ?? "";
                if (_text == newText)
                {
                    return;
                }

                _text = newText;
                onValueChanged.Invoke(newText);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }
    }

    public class TMP_Dropdown : Selectable
    {
        private int _value;

        public List<OptionData> options { get; set; } = new List<OptionData>();

        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        public int value
        {
            get => _value;
            // Takes any number without clamping it to the options; TMP_Dropdown clamps the value
            // to the range of its options.
            set
            {
                if (_value == value)
                {
                    return;
                }

                _value = value;
                onValueChanged.Invoke(value);
            }
        }

        public void ClearOptions() => options.Clear();

        public void AddOptions(List<string> optionList) => optionList.ForEach(o => options.Add(new OptionData(o)));

        public void AddOptions(List<OptionData> optionList) => options.AddRange(optionList);

        public void RefreshShownValue()
        {
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        public class OptionData
        {
            public OptionData()
            {
            }

            public OptionData(string text)
            {
                this.text = text;
            }

            public string text { get; set; }
        }
    }
}
