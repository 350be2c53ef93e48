/*
 * Async helpers that load the message window scene through SceneLoader and show a message,
 * optionally with a single close button. The wait helpers poll once per frame until that button is
 * pressed. Pressing it also hides the window, because IsCloseWindowAfterPress defaults to true.
 */
using System;
using PelraTro.UiWindows.AuthorizationWindow;
using UniRx.Async;
using UnityEngine;

namespace PelraTro.UiWindows.MessageWindow
{
    public class MessageWindowSceneLoader : SceneLoader<MessageWindowScene>
    {
        public async UniTask ShowWindowErrorWaitCloseAsync(string message, bool waitClose = true)
        {
            // Passes a fixed close-button label.
            await ShowWindowWaitCloseAsync(message, "Закрыть", waitClose);
        }

        public async UniTask<MessageWindowScene> ShowOnlyMessages(string message)
        {
            var scene = await ShowWindowAsync();
            scene.ShowWindow(new MessageWindowContext
            {
                Message = message
            });
            return scene;
        }

        public async UniTask ShowWindowWaitCloseAsync(string message, string buttonCloseText, bool waitClose = true)
        {
            // The button callback captures and sets this flag, which the loop below polls.
            var isClose = false;
            var scene = await ShowWindowAsync();
            scene.ShowWindow(new MessageWindowContext
            {
                Message = message,
                ButtonContexts = new[]
                {
                    new MessageWindowButtonContext()
                    {
                        TextButton = buttonCloseText,
                        OnPressButton = (messageScene, component) =>
                        {
                            isClose = true;
                        }
                    }
                },
            });
            // With waitClose false, the method returns right after showing the window, without
            // waiting for a press.
            if (waitClose)
            {
                while (isClose == false)
                {
                    // Yields one frame per check, so the wait never blocks the main thread.
                    await Awaiters.NextFrame;
                }
            }
        }
    }
}
