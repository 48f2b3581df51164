using ConfigurationStudio.Messaging;
using ConfigurationStudio.View;
using ConfigurationStudio.ViewModel;

using GalaSoft.MvvmLight.Messaging;

using Microsoft.Win32;

using System.Windows;

namespace ConfigurationStudio.Notification
{
    /// <summary>
    /// Shows, owned by one window, the message boxes, file dialogs and selection dialogs that view
    /// models ask for with DialogMessage, FileDialogMessage and
    /// GenericDialogMessage&lt;SelectionBoxViewModel&gt;, and hands the answers to the messages' callbacks. The
    /// Messenger holds it weakly, so the window keeps it; Messenger.Default.Unregister(receiver)
    /// ends it.
    /// </summary>
    public class DialogMessageReceiver
    {
        private readonly Window _owner;

        /// <summary>
        /// Registers for the messages sent with the token, or for untokened ones when it is null.
        /// </summary>
        public DialogMessageReceiver(Window owner, object token = null)
        {
            _owner = owner;

            Messenger.Default.Register<DialogMessage>(this, token, ReceiveDialogMessage);
            Messenger.Default.Register<FileDialogMessage>(this, token, ReceiveFileDialogMessage);
            Messenger.Default.Register<GenericDialogMessage<SelectionBoxViewModel>>(this, token, ReceiveSelectionBoxMessage);
        }

        private void ReceiveDialogMessage(DialogMessage msg)
        {
            msg.ProcessCallback(MessageBox.Show(_owner, msg.Content, msg.Caption, msg.Button, msg.Icon, msg.DefaultResult));
        }

        private void ReceiveSelectionBoxMessage(GenericDialogMessage<SelectionBoxViewModel> msg)
        {
            msg.ProcessCallback(new SelectionBoxView { Owner = _owner, DataContext = msg.Content }.ShowDialog());
        }

        private void ReceiveFileDialogMessage(FileDialogMessage msg)
        {
            bool multiple = (msg.Type == FileDialogMessage.FileDialogTypes.OpenMultipleFilesDialog);
            FileDialog dialog;

            if (msg.Type == FileDialogMessage.FileDialogTypes.SaveFileDialog)
                dialog = new SaveFileDialog();
            else
                dialog = new OpenFileDialog() { Multiselect = multiple };

            dialog.Filter = msg.Filter;
            dialog.FileName = msg.FileName;

            bool? result = dialog.ShowDialog(_owner);

            if (multiple)
                msg.ProcessMultiFileCallback(result, dialog.FileNames);
            else
                msg.ProcessCallback(result, dialog.FileName);
        }
    }
}
