using System.Collections.Generic;
using System.Reflection;
using ConfigurationStudio.Messaging;
using ConfigurationStudio.ViewModel;
using GalaSoft.MvvmLight.Messaging;
using Xunit;

namespace ConfigurationStudio.Tests
{
    public class StartTests
    {
        /// <summary>Program.ParseArguments, as App.OnStartup and ProcessArguments call it.</summary>
        private static object[] Parse(params string[] args)
        {
            object[] parameters = { args, null, null };
            typeof(MainViewModel).Assembly.GetType("ConfigurationStudio.Program")
                .GetMethod("ParseArguments", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, parameters);
            return parameters;
        }

        [Fact]
        public void StartArgumentsReachTheMainViewModelAndLaterLaunchesReplaceOnlyTheirPart()
        {
            var main = new MainViewModel();
            object[] start = Parse("-Debug", "", "a.prj", "b.prj");
            // The path goes to OpenProject, which opens the file (a missing one is reported by a
            // message box): not under Mono.
            Assert.Equal("a.prj", start[1]);
            main.ApplyArguments(null, (List<string>)start[2]);
            Assert.Equal(new[] { "-debug" }, main.CommandLineOptions);

            // "Command Line Options" alone must not open a project.
            main.ApplyArguments(null, (List<string>)Parse("-X")[2]);
            Assert.Null(main.Project);
            Assert.Equal(new[] { "-x" }, main.CommandLineOptions);
        }

        [Fact]
        public void StatusTextShowsOnlyWhileBusy()
        {
            var main = new MainViewModel();
            Messenger.Default.Send(new AppStatusMessage(true, "Exporting Summary..."));
            Assert.True(main.IsBusy);
            Assert.Equal("Exporting Summary...", main.StatusText);
            Messenger.Default.Send(new AppStatusMessage(false, "Exporting Summary..."));
            Assert.False(main.IsBusy);
            Assert.Equal(string.Empty, main.StatusText);
        }
    }
}
