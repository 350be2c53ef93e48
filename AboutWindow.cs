/*
 * Counts presses and, once the configured count is reached, loads a message window and shows the
 * about text in it with a single button that closes the window.
 */
using PelraTro.UiWindows.MessageWindow;
using static PelraTro.UiWindows.MessageWindow.MessageWindowScene;
using UnityEngine;

public class AboutWindow : MonoBehaviour
{
    [SerializeField]
    private TextAsset textAbout;

    [SerializeField]
    private MessageWindowSceneLoaderField messageWindowScene;
    [SerializeField]
    private int needCountToPressShow = 4;

    private int currentPress;

    public void OnCounterPressShow()
    {
        currentPress++;
        // With the default of 4, the fourth press opens the window and the counter restarts at
        // zero, so the next window needs four more presses.
        if (currentPress >= needCountToPressShow)
        {
            // Not awaited, so the counter is reset without waiting for the window to load.
            ShowMessageAsync();
            currentPress = 0;
        }
    }

    private async void ShowMessageAsync()
    {
        var sceneTask = messageWindowScene.ShowWindowAsync();
        var messageWindow = await sceneTask;
        // The context is built only after the window task completes.
        MessageWindowContext context = new MessageWindowContext();
        context.Message = textAbout.text;
        context.MinWindowWidth = 800;
        context.ButtonContexts = new[]
        {
            new MessageWindowButtonContext
            {
                TextButton = "Ок",
                IsCloseWindowAfterPress = true
            }
        };

        messageWindow.ShowWindow(context);
    }
}
