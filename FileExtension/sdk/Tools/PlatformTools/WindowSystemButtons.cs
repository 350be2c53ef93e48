/*
 * Wires the window's close, minimize and maximize buttons in Awake. Close either asks for
 * confirmation in a message window or ends the application at once, depending on
 * _showWindowConfirmBeforeClose. Minimize delegates to WindowTools.MinimizedWindow, and maximize
 * flips Screen.fullScreen and then sets a matching resolution and mode.
 */
using PelraTro.UiWindows.MessageWindow;
using UnityEngine;
using UnityEngine.UI;

namespace FileExtension.sdk.Tools.PlatformTools
{
    public class WindowSystemButtons : MonoBehaviour
    {
        [Header("Window control")] [SerializeField]
        private Button _closeButton;

        [SerializeField] private Button _maximizeButton;
        [SerializeField] private Button _minimazeButton;

        /// <summary>
        /// Defaults to true, so the confirmation is shown unless it is turned off in the inspector.
        /// </summary>
        [SerializeField] private bool _showWindowConfirmBeforeClose = true;

        [SerializeField]
        private MessageWindowScene.MessageWindowSceneLoaderField _messageWindowSceneLoader;
        
        /// <summary>
        /// Called without being awaited from the click handler, so the click returns before the
        /// message window has loaded. The context is built only after the window task completes.
        /// The close option ends the application through MenuManager. The cancel option has no
        /// handler and relies on IsCloseWindowAfterPress to dismiss the window.
        /// </summary>
        private async void ShowModalIsCloseAsync()
        {
            var windowAsync = _messageWindowSceneLoader.ShowWindowAsync(null);

            var messageWindowScene = await windowAsync;

            var messageWindowContext = new MessageWindowContext();
            messageWindowContext.Message = "Вы действительно хотите закрыть программу?";
            messageWindowContext.ButtonContexts = new[]
            {
                new MessageWindowButtonContext()
                {
                    TextButton = "ЗАКРЫТЬ",
                    OnPressButton = (scene, component) => { MenuManager.ActionCloseApplication(); }
                },
                new MessageWindowButtonContext()
                {
                    TextButton = "ОТМЕНА",
                    IsCloseWindowAfterPress = true
                },
            };
            messageWindowScene.ShowWindow(messageWindowContext);
        }

        private void Awake()
        {
            _closeButton.onClick.AddListener(() =>
            {
                if (_showWindowConfirmBeforeClose)
                {
                    ShowModalIsCloseAsync();
                }
                else
                {
                    MenuManager.ActionCloseApplication();
                }
            }
            );

            _minimazeButton.onClick.AddListener(() => { WindowTools.MinimizedWindow(); });

            _maximizeButton.onClick.AddListener(() =>
            {
                Screen.fullScreen = !Screen.fullScreen;

                if (Screen.fullScreen)
                {
                    Screen.SetResolution(Screen.width, Screen.height, FullScreenMode.Windowed);
                }
                else
                {
                    // Uses the display's native system resolution for the full-screen-window mode,
                    // not the current window size.
                    Screen.SetResolution(Display.main.systemWidth, Display.main.systemHeight,
                        FullScreenMode.FullScreenWindow);
                }
            });
        }
    }
}
