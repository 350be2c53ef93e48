/*
 * Fluent builder for a message window's text, optional width override and buttons; each setter
 * returns the same instance so calls can be chained.
 */
using System.Collections.Generic;

namespace PelraTro.UiWindows.MessageWindow
{
    public class MessageWindowContext
    {
        public string Message { get; set; }
        
        public float? MinWindowWidth { get; set; }
        
        public MessageWindowButtonContext[] ButtonContexts { get; set; }

        public MessageWindowContext SetMessage(string message)
        {
            Message = message;
            
            return this;
        }

        public MessageWindowContext SetButtonContext(MessageWindowButtonContext context)
        {
            // The array is copied into a list and extended, so each call appends one button; a
            // null array becomes a one-element array.
            var list = new List<MessageWindowButtonContext>();
            if (ButtonContexts != null)
            {
                list.AddRange(ButtonContexts);
            }
            list.Add(context);
            ButtonContexts = list.ToArray();
            
            return this;
        }
    }
}
