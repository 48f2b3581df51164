using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using ConfigurationStudio.Messaging;
using ConfigurationStudio.Model;
using ConfigurationStudio.ViewModel;
using GalaSoft.MvvmLight.Messaging;
using Xunit;

// The tests share Messenger.Default (status, selection and "Unsaved Change" messages).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ConfigurationStudio.Tests
{
    /// <summary>
    /// The main window's view model and the item commands it offers. Items with settings, and
    /// every add, remove or paste, run methods that name WPF types and cannot run under Mono: the
    /// trees here are catalog items without their settings, put together as PerformAddToChildren
    /// would.
    /// </summary>
    public class ProjectWindowTests
    {
        private readonly DeviceModel _device = (DeviceModel)DeviceCatalog.CreateProject().Children.First(device => device.Id == 1025u);

        private static T Attach<T>(ProjectTreeItemViewModel parent, T child) where T : ProjectTreeItemViewModel
        {
            typeof(ProjectTreeItemViewModel).GetProperty("Parent").SetValue(child, parent);
            parent.Children.Add(child);
            return child;
        }

        internal static void StripSettings(ProjectTreeItemModel item)
        {
            item.Settings.Clear();
            item.Children.Union(item.ImplicitChildren).ToList().ForEach(StripSettings);
        }

        /// <summary>
        /// ETH-1000, its Ethernet port, BACnet/IP, "Data Expecting Reply", "Read Data" and its
        /// objects as given; returns the protocol.
        /// </summary>
        private ProtocolViewModel CreateTree(params string[] objects)
        {
            StripSettings(_device);
            PortModel ethernet = (PortModel)_device.ImplicitChildren[1];
            _device.ImplicitChildren.Clear();

            PortViewModel port = Attach(new DeviceViewModel(_device), new PortViewModel(ethernet));
            ProtocolViewModel protocol = (ProtocolViewModel)Attach(port, port.AvailableModules[0].Clone(null));
            ProjectTreeItemViewModel node = Attach(protocol, protocol.AvailableModules[0].Clone(null));
            ProjectTreeItemViewModel read = Attach(node, node.AvailableModules[0].Clone(null));
            foreach (string name in objects)
            {
                Attach(read, read.AvailableModules.First(module => module.Name == name).Clone(null));
            }

            return protocol;
        }

        /// <summary>
        /// Drops what is posted to it: an export's completion can show a message box
        /// (DialogMessage), which does not load under Mono.
        /// </summary>
        private class NoCompletionContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
            }
        }

        /// <summary>
        /// Runs the command with a file dialog receiver that answers as given; returns the path it
        /// answered.
        /// </summary>
        private static string Export(ICommand command, bool? answer)
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            object receiver = new object();
            SynchronizationContext context = SynchronizationContext.Current;
            Messenger.Default.Register<FileDialogMessage>(receiver, msg => msg.ProcessCallback(answer, path));
            SynchronizationContext.SetSynchronizationContext(new NoCompletionContext());
            command.Execute(null);
            SynchronizationContext.SetSynchronizationContext(context);
            Messenger.Default.Unregister(receiver);
            return path;
        }

        /// <summary>
        /// The export writes on a worker thread.
        /// </summary>
        private static string Written(string path, string expected)
        {
            SpinWait.SpinUntil(() => File.Exists(path) && File.ReadAllText(path) == expected, 5000);
            string text = File.ReadAllText(path);
            File.Delete(path);
            return text;
        }

        [Fact]
        public void ExportsWriteTheSummaryAndTheObjectListToTheChosenFileAndNothingWhenCancelled()
        {
            ProtocolViewModel protocol = CreateTree("Binary Value", "Analog Value");
            string summary = string.Join(Environment.NewLine, "ETH-1000 Summary", "", "    Ethernet 1 Summary", "    ", "        BACnet/IP Summary", "        ",
                "            Data Expecting Reply Summary", "            ", "                Read Data Summary", "                ",
                "                    Binary Value Summary", "                    ", "                    Analog Value Summary", "                    ", "");
            string objectList = string.Join(Environment.NewLine, "Transaction Type,Object Type,Packet Type", "Data Expecting Reply,Binary Value,Read Data", "Data Expecting Reply,Analog Value,Read Data", "");

            Assert.Equal(summary, Written(Export(protocol.GetParentItem<DeviceViewModel>().ExportSummary, true), summary));
            Assert.Equal(objectList, Written(Export(protocol.ExportObjectList, true), objectList));
            Assert.False(File.Exists(Export(protocol.ExportSummary, false)));
            Assert.False(File.Exists(Export(protocol.ExportObjectList, null)));
        }

        [Fact]
        public void CopyKeepsTheSelectedItemAndPasteIsOfferedWhereItFits()
        {
            MainViewModel main = new MainViewModel();
            ProtocolViewModel protocol = CreateTree("Analog Value");
            ProjectTreeItemViewModel node = protocol.Children[0], read = node.Children[0];

            read.Children[0].IsSelected = true;
            main.Copy.Execute(null);
            read.IsSelected = true;
            Assert.Same(read, main.SelectedItem);
            Assert.True(main.Paste.CanExecute(null));

            node.IsSelected = true;
            Assert.False(main.Paste.CanExecute(null));
        }

        [Fact]
        public void DropAddsAModuleToItsItemAndMovesAnItemAmongItsSiblings()
        {
            MainViewModel main = new MainViewModel();
            ProtocolViewModel protocol = CreateTree("Binary Value", "Analog Value");
            ProjectTreeItemViewModel node = protocol.Children[0], read = node.Children[0], binary = read.Children[0], analog = read.Children[1];

            Assert.True(main.CanDrop(read.AvailableModules[0], read));
            Assert.False(main.CanDrop(read.AvailableModules[0], node));
            Assert.True(main.CanDrop(analog, binary));
            Assert.False(main.CanDrop(analog, node));

            // A device's own ports are neither removed nor moved.
            ProjectTreeItemViewModel port = protocol.Parent;
            Assert.False(port.Parent.RemoveFromChildren.CanExecute(port));
            Assert.False(port.IsMovable);

            // Dropped after itself it stays; before its sibling it moves, and so do the rows of
            // the object details above it. The move marks the project changed, as no change of
            // another project's items does.
            main.Drop(analog, binary, false);
            Messenger.Default.Send(new NotificationMessage(new ProjectViewModel(new ProjectModel("Other")), "Unsaved Change"));
            Assert.False(main.HasUnsavedChanges);
            main.Drop(analog, binary, true);
            Assert.Equal(new[] { analog, binary }, read.Children);
            Assert.Equal(new[] { "Analog Value", "Binary Value" }, protocol.ProjectTreeItemDetailsList.Select(row => row.Details.Find(detail => detail.Key == "Object Type").Value));
            Assert.EndsWith("New Project* - ConfigurationStudio", main.Title);
        }

        [Fact]
        public void OpenRefusesAMissingFileAndAFileOfAnotherKind()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "<Project />");
            Assert.True(DeviceCatalog.CreateProject().LoadConfiguration(path));

            File.WriteAllText(path, "<?xml version=\"1.0\"?><!-- no element -->");
            Assert.False(DeviceCatalog.CreateProject().LoadConfiguration(path));

            File.WriteAllText(path, "<Other><Gateway><Config><Device>ETH-1000</Device></Config></Gateway></Other>");
            Assert.False(DeviceCatalog.CreateProject().LoadConfiguration(path));

            File.Delete(path);
            Assert.Throws<FileNotFoundException>(() => DeviceCatalog.CreateProject().LoadConfiguration(path));
        }
    }
}
