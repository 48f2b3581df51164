// Stands in for MvvmLight's DialogMessage, absent from the net45 build of MvvmLightLibs 5.4.1.1.
using System;
using System.Windows;

namespace GalaSoft.MvvmLight.Messaging
{
    /// <summary>
    /// Asks the view to show a message box with Content as its text; the view passes the user's
    /// answer to ProcessCallback.
    /// </summary>
    public class DialogMessage : GenericMessage<string>
    {
        public string Caption { get; set; }

        public MessageBoxImage Icon { get; set; }

        public MessageBoxButton Button { get; set; }

        public MessageBoxResult DefaultResult { get; set; }

        public Action<MessageBoxResult> Callback { get; private set; }

        public DialogMessage(string content, Action<MessageBoxResult> callback)
            : base(content)
        {
            Callback = callback;
        }

        public void ProcessCallback(MessageBoxResult result)
        {
            if (Callback != null)
            {
                Callback(result);
            }
        }
    }
}
