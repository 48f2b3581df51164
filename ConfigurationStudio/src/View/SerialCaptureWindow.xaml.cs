using ConfigurationStudio.Notification;
using ConfigurationStudio.ViewModel;

using GalaSoft.MvvmLight.Messaging;

using System;
using System.Windows;

namespace ConfigurationStudio.View
{
    /// <summary>
    /// The serial capture window, bound to Locator.SerialCapture. While it is open it shows the
    /// dialogs the capture view model sends with its token.
    /// </summary>
    public partial class SerialCaptureWindow : Window
    {
        private readonly DialogMessageReceiver _dialogMessageReceiver;

        public SerialCaptureWindow()
        {
            InitializeComponent();

            _dialogMessageReceiver = new DialogMessageReceiver(this, typeof(SerialCaptureViewModel));
        }

        /// <summary>
        /// The capture document is let go, as a document can sit in only one viewer and the next
        /// capture window shows it again.
        /// </summary>
        private void OnClosed(object sender, EventArgs e)
        {
            Messenger.Default.Unregister(_dialogMessageReceiver);

            captureViewer.Document = null;
        }
    }
}
