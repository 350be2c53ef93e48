/*
 * Runs the two-step screenshot dialog: choose an image format, then a size and options.
 * StartCreateScreenShot shows the format window. Confirming a format hides that window and opens
 * the config window with the same ScreenShotConfigData. Confirming there passes the filled config
 * out through OnUpdateConfig. Exit in either step goes out through OnPressExit.
 */
using System;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using UnityEngine;

namespace Windows.Screenshot
{
    public class ScreenShotConfigurator : MonoBehaviour
    {
        [SerializeField] private WindowSelectTypeImage _windowSelectTypeImage;
        [SerializeField] private WindowConfigExportScreenshot _windowConfigExportScreenshot;
        /// <summary>
        /// One config object shared with both windows, which write format, transparency, size and
        /// toggles into it.
        /// </summary>
        private ScreenShotConfigData _screenShotConfig = new ScreenShotConfigData();

        public Action<ScreenShotConfigData> OnUpdateConfig;
        public Action OnPressExit;

        public void StartCreateScreenShot()
        {
            _windowConfigExportScreenshot.Hide();
            _windowSelectTypeImage.ShowWindow(_screenShotConfig);
            _windowSelectTypeImage.OnPressExit = () =>
            {
                _windowSelectTypeImage.Hide();
                ExitScreenShot();
            };
            // The format argument is ignored, because the window has already written it into the
            // shared config.
            _windowSelectTypeImage.onUpdateConfig = (format) =>
            {
                _windowSelectTypeImage.Hide();
                SelectConfig(_screenShotConfig);
            };
        }

        private void SelectConfig(ScreenShotConfigData screenShotConfig)
        {
            _windowConfigExportScreenshot.ShowWindow(screenShotConfig);
            // Handlers are reassigned on each showing, so each window has exactly one handler at a
            // time.
            _windowConfigExportScreenshot.OnUpdateConfig = (config) =>
            {
                _screenShotConfig = config;
                _windowConfigExportScreenshot.Hide();
                
                OnUpdateConfig?.Invoke(_screenShotConfig);
            };
            
            _windowConfigExportScreenshot.OnPressExit = () =>
            {
                _windowSelectTypeImage.Hide();
                ExitScreenShot();
            };
        }

        private void ExitScreenShot()
        {
            OnPressExit?.Invoke();
        }
    }
}
