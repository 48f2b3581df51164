using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ConfigurationStudio.Model;
using ConfigurationStudio.ViewModel;
using Xunit;

namespace ConfigurationStudio.Tests
{
    /// <summary>
    /// The project view tree as the program builds it from the catalog. Items with settings, and
    /// every add, remove or paste, run methods that name WPF types and so cannot run under Mono:
    /// the catalog's settings are taken out first.
    /// </summary>
    public class ProjectTreeTests
    {
        /// <summary>
        /// The catalog without settings, and without the devices' ports: a device adds its ports
        /// when it is built, which runs the add.
        /// </summary>
        private static ProjectModel CreateCatalog(out List<ProjectTreeItemModel> ports)
        {
            ProjectModel catalog = DeviceCatalog.CreateProject();
            ProjectWindowTests.StripSettings(catalog);
            ports = catalog.Children[3].ImplicitChildren.ToList();
            catalog.Children.ForEach(device => device.ImplicitChildren.Clear());
            return catalog;
        }

        [Fact]
        public void NewProjectOffersTheCatalogAsTypedModules()
        {
            ProjectViewModel project = new ProjectViewModel(CreateCatalog(out List<ProjectTreeItemModel> ports));

            Assert.Empty(project.Children);
            Assert.Equal("Available Devices", project.ModuleSelectionHeading);
            // Modules keep the catalog's order before their names'.
            Assert.Equal(new[] { "XLTR-1000", "PBDP-1000", "DNET-1000", "ETH-1000", "ECAT-1000", "PicoPort", "Mirius" }, project.AvailableModules.Select(module => module.Name));
            // The list sort places equal entries as any others.
            ObservableCollection<int> order = new ObservableCollection<int> { 3, 1, 2, 1 };
            order.Sort(Comparer<int>.Default);
            Assert.Equal(new[] { 1, 1, 2, 3 }, order);

            // Adding a module adds a clone of it, made through each type's own-type constructor.
            DeviceViewModel device = Assert.IsType<DeviceViewModel>(project.AvailableModules[3].Clone(null));
            Assert.Null(device.Database);
            Assert.False(device.IsReadOnly);

            PortViewModel port = Assert.IsType<PortViewModel>(ProjectTreeItemViewModel.CreateViewModelFromModel(ports[1]).Clone(null));
            ProtocolViewModel protocol = Assert.IsType<ProtocolViewModel>(Assert.Single(port.AvailableModules));
            NodeViewModel node = Assert.IsType<NodeViewModel>(protocol.AvailableModules[0]);
            Assert.IsType<ServiceObjectViewModel>(protocol.AvailableModules.Last());
            ProjectTreeItemViewModel readData = Assert.IsType<SubNodeViewModel>(node.AvailableModules[0]);
            Assert.IsType<SubProtocolObjectViewModel>(Assert.Single(Assert.IsType<ProtocolObjectViewModel>(readData.AvailableModules[0]).AvailableModules));
        }

        [Fact]
        public void ModuleFitsOnlyWithinObjectMemory()
        {
            DeviceModel device = (DeviceModel)CreateCatalog(out List<ProjectTreeItemModel> ports).Children[3];
            ProjectTreeItemModel rs485 = ports[0], ethernet = ports[1];
            device.Children.AddRange(ports);
            device.ObjectUsageCapacity[ProjectTreeItemModel.ObjectUsageLevels.DeviceLevel] = new ProjectTreeItemModel.UsageCapacityDetails("Objects", 10);
            rs485.ObjectUsage[ProjectTreeItemModel.ObjectUsageLevels.DeviceLevel] = 10;
            ethernet.ObjectUsage[ProjectTreeItemModel.ObjectUsageLevels.DeviceLevel] = 11;
            DeviceViewModel deviceViewModel = new DeviceViewModel(device);

            Assert.True(deviceViewModel.AddToChildren.CanExecute(deviceViewModel.AvailableModules[0]));
            Assert.False(deviceViewModel.AddToChildren.CanExecute(deviceViewModel.AvailableModules[1]));

            // A node that counts its largest child counts the module as a child of its own.
            device.UseMaxChildObjectUsage = true;
            Assert.False(new DeviceViewModel(device).AddToChildren.CanExecute(deviceViewModel.AvailableModules[1]));

            // A level no item on the way up limits does not block the add.
            device.ObjectUsageCapacity.Clear();
            Assert.True(new DeviceViewModel(device).AddToChildren.CanExecute(deviceViewModel.AvailableModules[1]));
        }
    }
}
