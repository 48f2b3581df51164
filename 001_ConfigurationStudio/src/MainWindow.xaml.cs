using ConfigurationStudio.Notification;
using ConfigurationStudio.View;
using ConfigurationStudio.ViewModel;

using GalaSoft.MvvmLight.Messaging;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ConfigurationStudio
{
    /// <summary>
    /// The main window. It shows the dialogs the view models ask for and takes the project path
    /// and options that Program stores in Application.Current.Properties.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly DialogMessageReceiver _dialogMessageReceiver;

        private MainViewModel Main
        {
            get
            {
                return (MainViewModel)DataContext;
            }
        }

        public MainWindow()
        {
            InitializeComponent();

            Title = Utilities.GetApplicationTitle();

            _dialogMessageReceiver = new DialogMessageReceiver(this);

            Messenger.Default.Register<NotificationMessage>(this, ReceiveNotificationMessage);
        }

        /// <summary>
        /// The first instance gets no message, so the values Program stored before the window was
        /// made are taken here.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Main.ApplyArguments(Application.Current.Properties["ProjectFilePath"] as string, Application.Current.Properties["CommandLineOptions"] as List<string>);
        }

        private void OnClosed(object sender, EventArgs e)
        {
            ((ViewModelLocator)FindResource("Locator")).Cleanup();
        }

        /// <summary>
        /// Tools > Serial Capture: the one capture window, owned by this window.
        /// </summary>
        private void OnSerialCaptureClick(object sender, RoutedEventArgs e)
        {
            Window window = OwnedWindows.OfType<SerialCaptureWindow>().FirstOrDefault() ?? new SerialCaptureWindow() { Owner = this };

            window.Show();
            window.Activate();
        }

        /// <summary>
        /// Program sends these when the application is launched again.
        /// </summary>
        private void ReceiveNotificationMessage(NotificationMessage msg)
        {
            switch (msg.Notification)
            {
                case "Show Application":
                    if (WindowState == WindowState.Minimized)
                        WindowState = WindowState.Normal;

                    Activate();
                    break;

                case "Load Project":
                    Main.ApplyArguments(Application.Current.Properties["ProjectFilePath"] as string, null);
                    break;

                case "Command Line Options":
                    Main.ApplyArguments(null, Application.Current.Properties["CommandLineOptions"] as List<string>);
                    break;
            }
        }
    }
}
