// Stand-in for UnityEngine.UI's controls: they keep their values and raise their events when set.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum FontStyle
    {
        Normal = 0,
        Bold = 1,
    }

    public class Font : Object
    {
    }
}

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color normalColor { get; set; }

        public Color pressedColor { get; set; }

        public Color disabledColor { get; set; }

        public Color highlightedColor { get; set; }
    }

    public class Toggle : Selectable
    {
        private bool _isOn;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        public bool isOn
        {
            get => _isOn;
            set
            {
                if (_isOn == value)
                {
                    return;
                }

                _isOn = value;
                onValueChanged.Invoke(value);
            }
        }

        public void SetIsOnWithoutNotify(bool value)
        {
            _isOn = value;
        }

        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }
    }

    public class Slider : Selectable
    {
        private float _value;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        /// <summary>
        /// Changing minValue or maxValue here does not re-clamp the stored value, as Unity's Slider
        /// does.
        /// </summary>
        public float minValue { get; set; }

        public float maxValue { get; set; } = 1f;

        public float value
        {
            get => _value;
            set
            {
                var clamped = Mathf.Clamp(value, minValue, maxValue);
                if (_value.Equals(clamped))
                {
                    return;
                }

                _value = clamped;
                onValueChanged.Invoke(clamped);
            }
        }

        public void SetValueWithoutNotify(float input)
        {
            _value = Mathf.Clamp(input, minValue, maxValue);
        }

        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }
    }

    public class Scrollbar : Selectable
    {
        /// <summary>
        /// A plain value in this stub; Unity's Scrollbar clamps it to 0–1 and raises
        /// onValueChanged.
        /// </summary>
        public float value { get; set; }
    }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform content { get; set; }

        public RectTransform viewport { get; set; }

        public Vector2 velocity { get; set; }

        public Scrollbar verticalScrollbar { get; set; }

        public float verticalNormalizedPosition { get; set; } = 1f;

        public float horizontalNormalizedPosition { get; set; }
    }

    public class LayoutElement : UIBehaviour
    {
        public float minWidth { get; set; } = -1;

        public float minHeight { get; set; } = -1;

        public float preferredWidth { get; set; } = -1;

        public float preferredHeight { get; set; } = -1;
    }

    public class ContentSizeFitter : UIBehaviour
    {
    }

    public class CanvasScaler : UIBehaviour
    {
        public float scaleFactor { get; set; } = 1f;
    }

    public class Dropdown : Selectable
    {
        public List<OptionData> options { get; set; } = new List<OptionData>();

        /// <summary>
        /// Stored as given here; Unity's Dropdown clamps it to the option range, refreshes the
        /// caption and raises onValueChanged.
        /// </summary>
        public int value { get; set; }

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
