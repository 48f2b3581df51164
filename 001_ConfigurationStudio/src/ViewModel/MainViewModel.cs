using ConfigurationStudio.Messaging;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;

using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace ConfigurationStudio.ViewModel
{
    /// <summary>
    /// View model of the main window: the project path and options the program was started with,
    /// the status bar, and the menu's commands.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        private string _statusText;
        private bool _isBusy;
        private ProjectTreeItemViewModel _selectedItem;

        public string StatusText
        {
            get
            {
                return _statusText;
            }

            private set
            {
                if (value != _statusText)
                {
                    _statusText = value;

                    RaisePropertyChanged("StatusText");
                }
            }
        }

        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }

            private set
            {
                if (value != _isBusy)
                {
                    _isBusy = value;

                    RaisePropertyChanged("IsBusy");
                }
            }
        }

        /// <summary>
        /// The "-" options of the command line, lowercased; none of them has a meaning yet.
        /// </summary>
        public List<string> CommandLineOptions { get; private set; }

        public string ProjectFilePath { get; private set; }

        /// <summary>
        /// The item selected in the project tree; the Device menu acts on its device.
        /// </summary>
        public ProjectTreeItemViewModel SelectedItem
        {
            get { return _selectedItem; }
            set { Set(ref _selectedItem, value); }
        }

        public ICommand Exit { get; private set; }

        public MainViewModel()
        {
            CommandLineOptions = new List<string>();

            Exit = new RelayCommand(ExecuteExit);

            Messenger.Default.Register<AppStatusMessage>(this, ReceiveAppStatusMessage);
        }

        /// <summary>
        /// Takes the project path and options that Program stored at start or on a later launch;
        /// a null argument leaves its value as it is.
        /// </summary>
        public void ApplyArguments(string projectFilePath, List<string> commandLineOptions)
        {
            if (commandLineOptions != null)
                CommandLineOptions = commandLineOptions;

            if (projectFilePath != null)
                OpenProject(projectFilePath);
        }

        public void OpenProject(string path)
        {
            ProjectFilePath = path;
        }

        /// <summary>
        /// The text shows only while the work runs; the end of it clears the text.
        /// </summary>
        private void ReceiveAppStatusMessage(AppStatusMessage msg)
        {
            IsBusy = msg.IsBusy;
            StatusText = msg.IsBusy ? msg.StatusText : string.Empty;
        }

        private void ExecuteExit()
        {
            Application.Current.MainWindow.Close();
        }
    }
}
