// Stands in for MvvmLight's GalaSoft.MvvmLight.Messaging.DialogMessage, which MvvmLightLibs 5.4.1.1
// ships only in its net35/net40 libraries, not in the net45 one this program builds against. Same
// shape as the original, with only the members the program and its receiver use.
using System;
using System.Windows;

namespace GalaSoft.MvvmLight.Messaging
{
    /// <summary>
    /// Asks the view for a message box showing Content; the user's answer goes to the callback.
    /// </summary>
    public class DialogMessage : GenericMessage<string>
    {
        private readonly Action<MessageBoxResult> _callback;

        public string Caption { get; set; }

        public MessageBoxButton Button { get; set; }

        public MessageBoxImage Icon { get; set; }

        public MessageBoxResult DefaultResult { get; set; }

        public DialogMessage(string content, Action<MessageBoxResult> callback) : base(content)
        {
            _callback = callback;
        }

        /// <summary>
        /// Does nothing when the message was sent without a callback.
        /// </summary>
        public void ProcessCallback(MessageBoxResult result)
        {
            if (_callback != null)
            {
                _callback(result);
            }
        }
    }
}
