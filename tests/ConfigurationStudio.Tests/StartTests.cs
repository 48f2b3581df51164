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
            main.ApplyArguments((string)start[1], (List<string>)start[2]);
            Assert.Equal("a.prj", main.ProjectFilePath);
            Assert.Equal(new[] { "-debug" }, main.CommandLineOptions);

            // "Command Line Options" alone must not open the stored project again, nor "Load Project" drop the options.
            main.ApplyArguments(null, (List<string>)Parse("-X")[2]);
            main.ApplyArguments((string)Parse("c.prj")[1], null);
            Assert.Equal("c.prj", main.ProjectFilePath);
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
