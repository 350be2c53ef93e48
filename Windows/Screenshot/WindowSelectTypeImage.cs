/*
 * First screenshot step. The PNG and JPG buttons set the format and transparency on the config
 * given to ShowWindow, then pass it on through onUpdateConfig. Close goes out through OnPressExit.
 * The window never hides itself; its caller does.
 */
using System;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using UnityEngine;

namespace Windows.Screenshot
{
    public class WindowSelectTypeImage : MonoBehaviour
    {
        public Action<ScreenShotConfigData> onUpdateConfig;

        public Action OnPressExit;
        private ScreenShotConfigData _screenShotConfig;

        public void ShowWindow(ScreenShotConfigData screenShotConfig)
        {
            _screenShotConfig = screenShotConfig;
            gameObject.Show();
        }

        public void OnPressExportPng()
        {
            _screenShotConfig.formatImage = ScreenShotFormat.PNG;
            // PNG is always transparent and JPG opaque; WindowConfigExportScreenshot uses this to
            // lock the shadow toggle.
            _screenShotConfig.isTransparent = true;
            onUpdateConfig?.Invoke(_screenShotConfig);
        }

        public void OnPressExportJpg()
        {
            _screenShotConfig.formatImage = ScreenShotFormat.JPG;
            _screenShotConfig.isTransparent = false;
            onUpdateConfig?.Invoke(_screenShotConfig);
        }
        
        public void OnPressClose()
        {
            OnPressExit?.Invoke();
        }
    }
}
