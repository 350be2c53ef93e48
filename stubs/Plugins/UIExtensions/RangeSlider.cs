// Replacement for Unity UI Extensions' RangeSlider: a low and a high value within a range.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine.UI.Extensions
{
    /// <summary>
    /// Each setter clamps against the other value and raises OnValueChanged; UpdateVisuals is
    /// empty, so no handles or fill move.
    /// </summary>
    public class RangeSlider : Selectable
    {
        private float _lowValue;
        private float _highValue = 1f;

        public RangeSliderEvent OnValueChanged { get; set; } = new RangeSliderEvent();

        public float MinValue { get; set; }

        public float MaxValue { get; set; } = 1f;

        public float LowValue
        {
            get => _lowValue;
            set
            {
                _lowValue = Mathf.Clamp(value, MinValue, _highValue);
                OnValueChanged.Invoke(_lowValue, _highValue);
            }
        }

        public float HighValue
        {
            get => _highValue;
            set
            {
                _highValue = Mathf.Clamp(value, _lowValue, MaxValue);
                OnValueChanged.Invoke(_lowValue, _highValue);
            }
        }

        public void UpdateVisuals()
        {
        }

        [Serializable]
        public class RangeSliderEvent : UnityEvent<float, float>
        {
        }
    }
}
