/*
 * Defines MVVM Light messages that ask a receiver to show a file dialog, a generic dialog or a
 * busy status. The dialog messages carry a callback that the receiver invokes with the dialog
 * result through the Process methods.
 */
using System;

namespace ConfigurationStudio.Messaging
{
    /// <summary>
    /// Each constructor sets exactly one callback. The string overloads fill Callback and the
    /// string[] overloads fill MultiFileCallback, so the other stays null. Filter and FileName are
    /// settable after construction.
    /// </summary>
    public class FileDialogMessage : GalaSoft.MvvmLight.Messaging.MessageBase
    {
        public enum FileDialogTypes
        {
            /// <summary>
            /// With the explicit zero, the later members follow as OpenMultipleFilesDialog = 1 and
            /// SaveFileDialog = 2.
            /// </summary>
            OpenFileDialog = 0,
            OpenMultipleFilesDialog,
            SaveFileDialog,
        }

        public FileDialogTypes Type { get; private set; }

        public string Filter { get; set; }

        public string FileName { get; set; }

        public string[] FileNames { get; private set; }

        public Action<bool?, string> Callback { get; private set; }

        public Action<bool?, string[]> MultiFileCallback { get; private set; }

        public FileDialogMessage(
            object sender,
            object target, 
            FileDialogTypes type,
            Action<bool?, string> callback) : base(sender, target)
        {
            this.Type = type;
            this.Callback = callback;
        }

        public FileDialogMessage(
            object sender,
            FileDialogTypes type,
            Action<bool?, string> callback) : base(sender)
        {
            this.Type = type;
            this.Callback = callback;
        }

        /// <summary>
        /// This overload and the one at 73 call the base constructor with no sender or target.
        /// </summary>
        public FileDialogMessage(
            FileDialogTypes type,
            Action<bool?, string> callback)
        {
            this.Type = type;
            this.Callback = callback;
        }

        public FileDialogMessage(
            object sender,
            object target,
            FileDialogTypes type,
            Action<bool?, string[]> callback) : base(sender, target)
        {
            this.Type = type;
            this.MultiFileCallback = callback;
        }

        public FileDialogMessage(
            object sender,
            FileDialogTypes type,
            Action<bool?, string[]> callback) : base(sender)
        {
            this.Type = type;
            this.MultiFileCallback = callback;
        }

        public FileDialogMessage(
            FileDialogTypes type,
            Action<bool?, string[]> callback)
        {
            this.Type = type;
            this.MultiFileCallback = callback;
        }

        /// <summary>
        /// The delegate is copied to a local before the null check, so the checked value is the one
        /// invoked. If the message was built with a string[] callback, Callback is null and this
        /// does nothing. For example, (OpenMultipleFilesDialog, files =&gt; ...) only responds to
        /// ProcessMultiFileCallback.
        /// </summary>
        public void ProcessCallback(bool? result, string fileName)
        {
            var handler = this.Callback;
            if (handler != null)
            {
                handler(result, fileName);
            }
        }

        /// <summary>
        /// This mirrors ProcessCallback for the multi-file delegate. It is a no-op when the message
        /// was built with a single-file callback.
        /// </summary>
        public void ProcessMultiFileCallback(bool? result, string[] fileNames)
        {
            var handler = this.MultiFileCallback;
            if (handler != null)
            {
                handler(result, fileNames);
            }
        }
    }

    /// <summary>
    /// Tells the main window that work has started (isBusy true) or ended (false); the status bar
    /// shows the text while the work runs.
    /// </summary>
    public class AppStatusMessage : GalaSoft.MvvmLight.Messaging.MessageBase
    {
        public bool IsBusy { get; private set; }

        public string StatusText { get; private set; }

        public AppStatusMessage(bool isBusy, string statusText)
        {
            this.IsBusy = isBusy;
            this.StatusText = statusText;
        }
    }

    /// <summary>
    /// The payload comes from the base GenericMessage's Content, and the callback receives that
    /// same Content together with the dialog result.
    /// </summary>
    internal class GenericDialogMessage<T> : GalaSoft.MvvmLight.Messaging.GenericMessage<T>
    {
        public Action<bool?, T> Callback { get; private set; }

        public GenericDialogMessage(
            T content,
            Action<bool?, T> callback) : base(content)
        {
            this.Callback = callback;
        }

        public GenericDialogMessage(
            object sender,
            T content,
            Action<bool?, T> callback) : base(sender, content)
        {
            this.Callback = callback;
        }

        public GenericDialogMessage(
            object sender,
            object target,
            T content, 
            Action<bool?, T> callback) : base(sender, target, content)
        {
            this.Callback = callback;
        }

        /// <summary>
        /// A null Callback is skipped silently. Otherwise the handler gets the result and the
        /// current Content.
        /// </summary>
        public void ProcessCallback(bool? result)
        {
            var handler = this.Callback;
            if (handler != null)
            {
                handler(result, this.Content);
            }
        }
    }
}
