/*
 * Runs a screenshot export: it opens the configurator window, applies the chosen options to the
 * scene, captures through ScreenCapExporter, then restores the scene. ExportScreenShot stores the
 * completion callback, and StartExportScreen loads the configurator and wires its callbacks.
 * CreateScreenShot changes the camera clear flags, backgrounds, ground shadows and logo before the
 * awaited capture and puts them back afterwards. One instance is exposed through the static
 * instance property.
 */
using System;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using PelraTro.UiWindows.AuthorizationWindow;
using PelraTro.UiWindows.ConfigViewSofa;
using UnityEngine;

namespace Windows.Screenshot
{
    public class ScreenShotComponent : MonoBehaviour
    {
        [SerializeField] private ScreenShotConfiguratorLoader _screenShotConfiguratorLoader;
        /// <summary>
        /// Callback from the most recent ExportScreenShot; a later call replaces it.
        /// </summary>
        private Action OnComplete;
        [SerializeField] private Camera _cameraScreenShot;

        [SerializeField] private Transform _logoRoot;
        [SerializeField] private Transform _transparentBackgrond;
        [SerializeField] private Transform _background;
        [SerializeField] private Transform _imageFotoBackgrond;
        [SerializeField] public MeshRenderer _groundPlane;
        [SerializeField] private SofaColorAndLightController _sofaColorAndLightController;
        public static ScreenShotComponent instance { get; private set; }

        private void Awake()
        {
            // The first instance becomes the singleton; a later one destroys only its own
            // component, not its GameObject.
            if (instance == null)
            {
                instance = this;
            }
            else if (!Equals(instance))
            {
                Destroy(this);
            }

            // The logo stays hidden until a capture asks for it.
            _logoRoot.Hide();
        }

        public void ExportScreenShot(Action onComplete)
        {
            OnComplete = onComplete;
            StartExportScreen();
        }

        /// <summary>
        /// Cannot be awaited by callers; completion is signalled only through OnComplete.
        /// </summary>
        private async void StartExportScreen()
        {
            ScreenShotConfigurator windowMessage = await _screenShotConfiguratorLoader.ShowWindowAsync();
            windowMessage.StartCreateScreenShot();
            // Callbacks are attached after the first window shows; both confirm and exit hide the
            // configurator and then invoke completion.
            windowMessage.OnUpdateConfig = config =>
            {
                CreateScreenShot(config, () =>
                {
                    windowMessage.Hide();
                    OnComplete?.Invoke();
                });
            };
            windowMessage.OnPressExit = () =>
            {
                windowMessage.Hide();
                OnComplete?.Invoke();
            };
        }

        private async void CreateScreenShot(ScreenShotConfigData config, Action onComplete)
        {
            // The clear flags are saved for restoring. Transparent captures clear only depth and
            // hide the background.
            CameraClearFlags cameraClearFlags = _cameraScreenShot.clearFlags;
            if (config.isTransparent)
            {
                _cameraScreenShot.clearFlags = CameraClearFlags.Depth;
                _background.Hide();
            }

            _groundPlane.receiveShadows = config.isShadowEnable;
            bool isActive = _imageFotoBackgrond.gameObject.activeSelf;
            // The photo background follows the shadow option during the capture, and its earlier
            // visibility is restored afterwards.
            _imageFotoBackgrond.gameObject.SetActive(config.isShadowEnable);
                
            _logoRoot.gameObject.SetActive(config.isShowLogo);
            // The exporter receives the session's current sofa through the config.
            config.currentSofa = Session.SessionInfo.CurrentSofa;
            
            await ScreenCapExporter.CreateScreenCapWithDelay(config);

            _logoRoot.gameObject.Hide();
            _sofaColorAndLightController.SetBackgroundImageIfSet();
            // Ground shadows are set back to true whatever their value was before the capture.
            _groundPlane.receiveShadows = true;

            _imageFotoBackgrond.gameObject.SetActive(isActive);

            _transparentBackgrond.Hide();
            // The clear flags saved before the capture are restored before completion is reported.
            _cameraScreenShot.clearFlags = cameraClearFlags;
            onComplete?.Invoke();
        }
    }
}
