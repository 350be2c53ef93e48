/*
 * Drives the order-sending step for the current sofa. RefreshUi must run first: it stores the
 * sofa, passes it and the project to every tab, and hooks configurator changes so the order's full
 * price stays current. Sending hides the button and resets the camera. It then captures a picture,
 * restores the camera, gives both textures to the order component, and opens the send window.
 * Update shows or hides a debug HTML button on Ctrl+Shift+O.
 */
using System.Threading.Tasks;
using PelraTro.SelteVelCore.Api2;
using PelraTro.SelteVelCore.Common.Lib.Extensions;
using PelraTro.SelteVelCore.Data.Entry;
using PelraTro.SelteVelCore.Sdk;
using PelraTro.SelteVelCore.UI.DescriptionWindow;
using PelraTro.UiWindows.ConfigViewSofa;
using PelraTro.UiWindows.SendOrder;
using Ru.Seltevel.Data.V2;
using UniRx;
using UniRx.Async;
using UnityEngine;

namespace Windows.DescriptionWindow
{
    public class SofaProjectWindowContent : MonoBehaviour
    {
        [SerializeField]
        UnityEngine.Transform _buttonSend;

        [SerializeField]
        SofaHtmlOrderMaker orderComponent;

        [SerializeField]
        SendOrderToEmailLoader sendOrderToEmailLoader;

        [SerializeField]
        DescriptionTopInfo _descriptionTopInfo;

        [SerializeField]
        TabUpdateBase[] tabs;

        [SerializeField]
        ConfiguratorTab configuratorTab;

        SofaEntry _currentSofa;

        ProjectDto _projectDto;

        [Header("Debug")]
        [SerializeField]
        private Transform _buttonSaveToHtml;

        /// <summary>
        /// Passes true through to StartSend as isOnlySaveHtml.
        /// </summary>
        public void DebugOnPressSendOrder()
        {
            OnPressSendOrderAsync(true);
        }

        public void OnPressSendOrder()
        {
            OnPressSendOrderAsync();
        }

        /// <summary>
        /// This gives edge detection, so holding the shortcut toggles the debug button once per
        /// press, not every frame.
        /// </summary>
        bool isPress = false;

        private void Update()
        {
            if (Input.GetKey(KeyCode.O) && Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.LeftControl))
            {
                if (!isPress) _buttonSaveToHtml.gameObject.SetActive(!_buttonSaveToHtml.gameObject.activeSelf);
                isPress = true;
            }
            else isPress = false;
        }

        private void OnEnable()
        {
            // The debug button starts visible only in the editor; in builds only the shortcut
            // reveals it.
            _buttonSaveToHtml.gameObject.SetActive(Application.isEditor);
        }

        private async void OnPressSendOrderAsync(bool isOnlySaveHtml = false)
        {
            _buttonSend.Hide();

            var sofaMoveController = SofaMoveController.instance;
            
            // The camera position is saved before the reset so ReturnCameraPosition can restore it
            // once the capture is taken.
            sofaMoveController.SaveCameraPosition();
            sofaMoveController.ResetPosition();
                    
            // Waiting one Update frame makes the capture happen on a later frame than the reset.
            await UniTask.Yield(PlayerLoopTiming.Update);
            
            var texture = await CreateScreenShot(_currentSofa);
            
            sofaMoveController.ReturnCameraPosition();

            orderComponent.SofaScreenCupTexture = texture;
            orderComponent.ProjectTexture = await ProjectUtils.GetTextureSofaProject(_currentSofa);
            
            var window = await sendOrderToEmailLoader.ShowWindowAsync();
            window.SetUserInfo(orderComponent.CustomerOrderInfo);
            window.SetOrderComponent(orderComponent);
            window.StartSend(isOnlySaveHtml);
            _buttonSend.Show();
        }

        async Task<Texture2D> CreateScreenShot(SofaEntry currentSofa)
        {
            // A 1x1 placeholder; it is returned as is if the Load callback never assigns a
            // texture.
            var texture = new Texture2D(1, 1);
            if(MenuManager.Instance.IsWindowShown(UIWindow.ConfigureSofa))
            {
                // When the configure window is shown, the sofa's own full-size image is loaded
                // through a coroutine instead of capturing the screen.
                await MenuManager.Instance.StartCoroutine(currentSofa.Load(t => { texture = t; }, ImageQuality.FullSize));
                texture = texture.ResizeTextureIfNeed();
            }
            else
            {
                // The wall takes the colour of a freshly constructed ConfigurationData during the
                // capture, and the saved colorWall is put back right after. Both calls do nothing
                // without a controller instance.
                await SetWallWhiteColor();
                texture = await ScreenCapExporter.CreateScreenCapToTexture();
                ReturnWallColor();
            }

            return texture;
        }

        private static void ReturnWallColor()
        {
            if (SofaColorAndLightController.instance)
                SofaColorAndLightController.instance.SetWallColor(ConfigurationSave.ConfigurationData.colorWall, true);
        }

        private async UniTask SetWallWhiteColor()
        {
            ConfigurationData cd = new ConfigurationData();
            if (SofaColorAndLightController.instance)
                SofaColorAndLightController.instance.SetWallColor(cd.colorWall,false);

            // The yield puts the capture on a later frame than the colour change.
            await UniTask.Yield(PlayerLoopTiming.Update);
        }

        public void RefreshUi(SofaEntry sofaEntry, ProjectDto projectDto)
        {
            _currentSofa = sofaEntry;
            orderComponent.CurrentSofa = sofaEntry;
                // Null slots in the tabs array are skipped.
                foreach (var variableKey in tabs)
            {
                if (variableKey != null)
                {
                    variableKey.SetInfo(sofaEntry, projectDto);
                }
            }

                // Assigning with = replaces any earlier handler. The direct call sets FullPrice
                // now, without waiting for a configurator change.
                configuratorTab.onUpdate = OnUpdateConfigurationTab;
                OnUpdateConfigurationTab();
        }

        void OnUpdateConfigurationTab()
        {
            orderComponent.FullPrice = _descriptionTopInfo.UpdateChangePrice(_currentSofa, configuratorTab.GetSumChangePrice());
        }
    }
}
