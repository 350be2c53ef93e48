/*
 * Settings for one message-window button: label, press callback, close-on-press (default true) and
 * width (default 230).
 */
using System;

namespace PelraTro.UiWindows.MessageWindow
{
    public class MessageWindowButtonContext
    {
        public string TextButton { get; set; }
        public Action<MessageWindowScene, ButtonContextComponent> OnPressButton { get; set; }

        public bool IsCloseWindowAfterPress { get; set; } = true;

        public float MinSize { get; set; } = 230;
    }
}
