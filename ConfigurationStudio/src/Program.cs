/*
 * Starts the application as a single instance. Main normalizes activation arguments, and a Visual
 * Basic application-model host then launches the WPF application and its main window. Later
 * launches open no second window: their arguments go to the running instance, which stores them in
 * application properties and announces them through the messenger. Any exception escaping the run
 * is appended to an error log before a fatal-error dialog message is sent.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Reflection;
using Microsoft.VisualBasic.ApplicationServices;
using GalaSoft.MvvmLight.Messaging;
using ConfigurationStudio.ViewModel;
using ConfigurationStudio.Notification;
using System.Net;

namespace ConfigurationStudio
{
    class Program
    {
        const string ERROR_LOG_PATH = "Errors.log";

        [STAThread()]
        public static void Main(string[] args)
        {
            string projectPath = null;
            List<string> commandLineOptions = new List<string>();

            WindowsFormsApp app = new WindowsFormsApp();

            if (AppDomain.CurrentDomain.SetupInformation.ActivationArguments != null &&
                AppDomain.CurrentDomain.SetupInformation.ActivationArguments.ActivationData != null &&
                AppDomain.CurrentDomain.SetupInformation.ActivationArguments.ActivationData.Length > 0)
            {
                try
                {
                    ParseArguments(AppDomain.CurrentDomain.SetupInformation.ActivationArguments.ActivationData, out projectPath, out commandLineOptions);

                    if (projectPath != null)
                    {
                        // Activation data gives the project path as a URI, so LocalPath turns it
                        // into a file system path. If it is not a valid URI, this throws and the
                        // empty catch leaves args as they were.
                        Uri uri = new Uri(projectPath);
                        projectPath = uri.LocalPath;

                        if (commandLineOptions.Count > 0)
                        {
                            // Rebuilds args with the path first and the options after it. For
                            // example, path C:\p.proj with option -x gives [C:\p.proj, -x].
                            args = new string[1 + commandLineOptions.Count];
                            args[0] = projectPath;
                            commandLineOptions.CopyTo(args, 1);
                        }
                        else
                        {
                            args = new string[1] { projectPath };
                        }
                    }
                    else if (commandLineOptions.Count > 0)
                    {
                        args = commandLineOptions.ToArray<string>();
                    }
                    else
                    {
                        args = null;
                    }
                }
                catch { }
            }

            try
            {
                // If an instance is already running, these arguments are passed to it and raise
                // its OnStartupNextInstance instead of starting a new window.
                app.Run(args);
            }
            catch (Exception ex)
            {
                try
                {
                    using (StreamWriter sw = new StreamWriter(Path.Combine(System.Windows.Forms.Application.LocalUserAppDataPath, ERROR_LOG_PATH), true))
                    {
                        sw.WriteLine(Assembly.GetExecutingAssembly().GetName());
                        sw.WriteLine(DateTime.Now.ToString("g"));
                        sw.WriteLine("--------------------------------------------------------------------------------");
                        sw.WriteLine(ex.ToString());
                        sw.WriteLine("--------------------------------------------------------------------------------");
                        sw.WriteLine();
                    }
                }
                finally
                {
                    // Sent in finally so the fatal-error message goes out even when writing the
                    // log fails.
                    Messenger.Default.Send(new DialogMessage("A Fatal Error Has Occurred!\n\nThe application must close.", null) { Caption = Utilities.GetApplicationTitle(), Icon = MessageBoxImage.Error });
                }
            }
        }

        /// <summary>
        /// Arguments starting with a dash are lowercased into options, and the first other
        /// non-empty argument becomes the file name; later plain arguments are dropped. For
        /// example, [-Debug, a.proj, b.proj] gives a.proj and [-debug]. Null or empty input gives
        /// null and an empty list.
        /// </summary>
        static void ParseArguments(string[] args, out string fileName, out List<string> options)
        {
            fileName = null;
            options = new List<string>();

            if (args != null && args.Count() > 0)
            {
                foreach (var item in args)
                {
                    if (!string.IsNullOrEmpty(item))
                    {
                        if (item.StartsWith("-"))
                            options.Add(item.ToLowerInvariant());
                        else if (fileName == null)
                            fileName = item;
                    }
                }
            }
        }

        /// <summary>
        /// Single-instance detection and argument forwarding come from WindowsFormsApplicationBase,
        /// while the window itself is a WPF application.
        /// </summary>
        private class WindowsFormsApp : WindowsFormsApplicationBase
        {
            /// <summary>
            /// Set in OnStartup and used by OnStartupNextInstance to reach the running WPF
            /// application.
            /// </summary>
            private Program.App _wpfApp;
            public WindowsFormsApp()
            {
                // Set Single instance restriction
                IsSingleInstance = true;
            }

            protected override bool OnStartup(Microsoft.VisualBasic.ApplicationServices.StartupEventArgs e)
            {
                _wpfApp = new Program.App();
                // Blocks until the WPF application exits. Returning false afterwards stops the
                // base class from carrying on with its own startup.
                _wpfApp.Run();
                return false;
            }

            protected override void OnStartupNextInstance(Microsoft.VisualBasic.ApplicationServices.StartupNextInstanceEventArgs e)
            {
                // Runs in the first instance when another launch occurs. Arguments are forwarded,
                // and a launch without arguments asks the running application to show itself.
                if (e.CommandLine.Count > 0)
                {
                    _wpfApp.ProcessArguments(e.CommandLine.ToArray<string>());
                }
                else
                {
                    Messenger.Default.Send(new NotificationMessage(this, "Show Application"));
                }
            }
        }

        private class App : Application
        {
            protected override void OnStartup(System.Windows.StartupEventArgs e)
            {
                string fileName = null;
                List<string> options = new List<string>();

                base.OnStartup(e);

                // Added for single instance app support
                if (AppDomain.CurrentDomain.SetupInformation.ActivationArguments != null &&
                    AppDomain.CurrentDomain.SetupInformation.ActivationArguments.ActivationData != null &&
                    AppDomain.CurrentDomain.SetupInformation.ActivationArguments.ActivationData.Length > 0)
                {
                    try
                    {
                        ParseArguments(AppDomain.CurrentDomain.SetupInformation.ActivationArguments.ActivationData, out fileName, out options);

                        // Activation data gives the path as a URI, as in Main.
                        if (fileName != null)
                            Application.Current.Properties["ProjectFilePath"] = new Uri(fileName).LocalPath;

                        if (options.Count > 0)
                            Application.Current.Properties["CommandLineOptions"] = options;
                    }
                    catch { }
                }
                else if (e.Args != null && e.Args.Count() > 0)
                {
                    ParseArguments(e.Args, out fileName, out options);

                    if (fileName != null)
                        Application.Current.Properties["ProjectFilePath"] = fileName;

                    if (options.Count > 0)
                        Application.Current.Properties["CommandLineOptions"] = options;
                }

                // The resources are replaced, merged from AppResources.xaml and given the Locator
                // entry, so they all exist when MainWindow is built.
                Application.Current.Resources = new ResourceDictionary();

                Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary()
                {
                    Source = new Uri("/ConfigurationStudio;component/AppResources.xaml", UriKind.RelativeOrAbsolute)
                });

                Application.Current.Resources.Add("Locator", new ViewModelLocator());

                // The OR adds TLS 1.1 and 1.2 to the enabled protocols without removing any
                // already set.
                ServicePointManager.SecurityProtocol |= (SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12);

                var mainWindow = new MainWindow();
                mainWindow.Show();
            }

            /// <summary>
            /// Each property is written before its message is sent, so receivers read the new
            /// value. A property is left unchanged when that part of the arguments is absent.
            /// </summary>
            public void ProcessArguments(string[] args)
            {
                string fileName;
                List<string> options;

                ParseArguments(args, out fileName, out options);

                if (fileName != null)
                {
                    Current.Properties["ProjectFilePath"] = fileName;
                    Messenger.Default.Send(new NotificationMessage(this, "Load Project"));
                }

                if (options.Count > 0)
                {
                    Current.Properties["CommandLineOptions"] = options;
                    Messenger.Default.Send(new NotificationMessage(this, "Command Line Options"));
                }

            }
        }
    }

}
