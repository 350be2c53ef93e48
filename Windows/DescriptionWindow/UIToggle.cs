/*
 * Implements a yes/no toggle drawn by two ToggleEnableSwitcher objects. Each switcher activates
 * its ifEnable objects and deactivates its ifDisable objects for a given flag. UIToggle feeds the
 * yes switcher its state and the no switcher the inverse. Setting IsOn redraws both, and
 * OnChangeValue flips the state and reports the change through OnChange.
 */
using System;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using UnityEngine;

namespace Windows.DescriptionWindow
{
    public class ToggleEnableSwitcher : MonoBehaviour
    {
        [SerializeField] private GameObject[] ifEnable;
        [SerializeField] private GameObject[] ifDisable;

        public void OnChangeValue(bool isOn)
        {
            foreach (var gameObjectIfEnable in ifEnable)
            {
                gameObjectIfEnable.SetActive(isOn);
            }

            foreach (var gameObjectIfDisable in ifDisable)
            {
                gameObjectIfDisable.SetActive(!isOn);
            }
        }
    }

    public class UIToggle : MonoBehaviour
    {
        [SerializeField] private ToggleEnableSwitcher _yesToggle;
        [SerializeField] private ToggleEnableSwitcher _noToggle;
        public Action<UIToggle> OnChange;

        private bool _isOn;

        public bool DontChangeValue { get; set; }

        public bool IsOn
        {
            get => _isOn;
            set
            {
                _isOn = value;
                UpdateValues();
            }
        }

        private void UpdateValues()
        {
            if (_yesToggle != null)
            {
                _yesToggle.OnChangeValue(_isOn);
            }

            if (_noToggle != null)
            {
                // The no switcher gets the inverted flag, so its ifEnable objects are active while
                // IsOn is false.
                _noToggle.OnChangeValue(!_isOn);
            }
        }

        /// <summary>
        /// Reapplies the stored state whenever the object becomes active.
        /// </summary>
        private void OnEnable()
        {
            UpdateValues();
        }

        public void HideYes()
        {
            _yesToggle.Hide();
        }

        public void HideNo()
        {
            _noToggle.Hide();
        }

        public void ShowAll()
        {
            _yesToggle.Show();
            _noToggle.Show();
        }

        /// <summary>
        /// When DontChangeValue is true, the press is ignored: there is no flip and no OnChange.
        /// </summary>
        public void OnChangeValue()
        {
            if (DontChangeValue)
            {
                return;
            }

            IsOn = !IsOn;
            OnChange?.Invoke(this);
        }
    }
}
