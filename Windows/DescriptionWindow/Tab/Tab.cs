/*
 * Shows or hides a tab's content. Setting On stores the state and switches the objects: on-objects
 * and the root follow the value, off-objects take the opposite, and the bool event receives it.
 * PressTab only raises OnPressTab; the state changes only when a listener such as TabSwitcher sets
 * On.
 */
using PelraTro.UiWindows.AuthorizationWindow;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Windows.DescriptionWindow.Tab
{
    public class Tab : MonoBehaviour
    {

        [SerializeField]
        private GameObject _rootOnContent;

        [SerializeField]
        private GameObject[] _onGameObjects;

        [SerializeField]
        private GameObject[] _offGameObjects;

        [SerializeField]
        private UnityEventBool _switchIfOn;
        
        /// <summary>
        /// This is a single delegate, and TabSwitcher assigns it with =, replacing any earlier
        /// handler.
        /// </summary>
        public System.Action<Tab> OnPressTab;
        
        private bool _on;

        public bool On
        {
            get => _on;
            set
            {
                _on = value;
                Switch(value);
            }
        }

        public void PressTab()
        {
            OnPressTab?.Invoke(this);
        }

        void Switch(bool isOn)
        {
            // The off list is handled inside this check too, so a null on list also skips the off
            // list.
            if (_onGameObjects != null)
            {
                foreach (var gameObject in _onGameObjects)
                {
                    gameObject.SetActive(isOn);
                }
                
                foreach (var gameObject in _offGameObjects)
                {
                    gameObject.SetActive(!isOn);
                }
            }

            if (_rootOnContent != null)
            {
                _rootOnContent.SetActive(isOn);
            }

            _switchIfOn?.Invoke(isOn);
        }
    }
}
