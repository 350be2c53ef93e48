/*
 * Second screenshot step. Pressing a size button writes its size and name, plus the shadow and
 * logo toggles, into the config and reports it through OnUpdateConfig. Closing reports through
 * OnPressExit. Button listeners are bound once in Awake.
 */
using System;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Windows.Screenshot
{
    public class WindowConfigExportScreenshot : MonoBehaviour
    {
        [SerializeField] private SizeScreenShot[] pressButtons;

        public Action<ScreenShotConfigData> OnUpdateConfig;
        public Action OnPressExit;
        [SerializeField] private Toggle _shadowToggle;
        [SerializeField] private Toggle _showLogoToggle;
        private ScreenShotConfigData _screenShotConfig;

        private void Awake()
        {
            if (pressButtons != null)
            {
                foreach (var sizeScreenShot in pressButtons)
                {
                    // Each lambda captures its own foreach variable, so every button reports its
                    // own size.
                    sizeScreenShot.GetComponent<Button>().onClick.AddListener(() => { OnPressButton(sizeScreenShot); });
                }
            }
        }

        public void ShowWindow(ScreenShotConfigData config)
        {
            _screenShotConfig = config;
            // Transparent PNG locks the shadow toggle, and because the toggle is reset to off
            // below, shadows stay off in that case.
            if (_screenShotConfig.isTransparent && _screenShotConfig.formatImage == ScreenShotFormat.PNG)
            {
                _shadowToggle.interactable = false;
            }
            else
            {
                _shadowToggle.interactable = true;
            }

            // Both toggles reset on each showing, so earlier choices are not carried over.
            _shadowToggle.isOn = false;
            _showLogoToggle.isOn = false;
            this.Show();
        }

        private void OnPressButton(SizeScreenShot sizeScreenShot)
        {
            HandleSelectConfig(sizeScreenShot);
        }

        public void OnPressClose()
        {
            this.Hide();
            OnPressExit?.Invoke();
        }

        /// <summary>
        /// ShowWindow must have set the config first. The shared instance is modified in place and
        /// passed on.
        /// </summary>
        private void HandleSelectConfig(SizeScreenShot sizeScreenShot)
        {
            _screenShotConfig.imageSize = sizeScreenShot.size;
            _screenShotConfig.sizeName = sizeScreenShot.name;
            _screenShotConfig.isShadowEnable = _shadowToggle.isOn;
            _screenShotConfig.isShowLogo = _showLogoToggle.isOn;
            OnUpdateConfig?.Invoke(_screenShotConfig);
        }
    }
}
