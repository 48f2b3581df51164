using System.Linq;
using ConfigurationStudio.Model;
using ConfigurationStudio.ViewModel;
using Xunit;

namespace ConfigurationStudio.Tests
{
    /// <summary>
    /// The project view tree as the program builds it from a catalog. Items with settings, and every
    /// add, remove or paste, run methods that name WPF types and so cannot run under Mono.
    /// </summary>
    public class ProjectTreeTests
    {
        private static T Add<T>(ProjectTreeItemModel parent, T child) where T : ProjectTreeItemModel
        {
            parent.Children.Add(child);
            return child;
        }

        /// <summary>
        /// Two devices (listed Zeta before Alpha); Zeta has RS485 port 1 with a Modbus master and
        /// an Ethernet port with a BACnet server, Alpha RS485 port 2 with a Modbus master. Each
        /// protocol has a node holding object 7.
        /// </summary>
        private static ProjectModel CreateCatalog()
        {
            ProjectModel project = new ProjectModel("Project");
            DeviceModel zeta = Add(project, new DeviceModel(project, 1025u, "Zeta", null));
            DeviceModel alpha = Add(project, new DeviceModel(project, 257u, "Alpha", null));

            foreach (PortModel port in new[]
            {
                Add(zeta, new PortModel(zeta, PortModel.PortTypeIds.RS485, 1, "RS485 1", true)),
                Add(zeta, new PortModel(zeta, PortModel.PortTypeIds.ETHERNET, 1, "Ethernet", true)),
                Add(alpha, new PortModel(alpha, PortModel.PortTypeIds.RS485, 2, "RS485 2", true)),
            })
            {
                ProtocolModel.ProtocolIds id = port.Name == "Ethernet" ? ProtocolModel.ProtocolIds.BACNET_SERVER : ProtocolModel.ProtocolIds.MODBUS_MASTER;
                ProtocolModel protocol = Add(port, new ProtocolModel(port, id, id.ToString()));
                NodeModel node = Add(protocol, new NodeModel(protocol, 1, "Node"));
                SubNodeModel subNode = Add(node, new SubNodeModel(node, 1, "Read Data"));
                Add(node, new ServiceObjectModel(node, 8, "Service"));
                ProtocolObjectModel protocolObject = Add(node, new ProtocolObjectModel(node, 7, "Object"));
                Add(protocolObject, new SubProtocolObjectModel(protocolObject, 5, "Sub-object"));
            }

            return project;
        }

        [Fact]
        public void NewProjectOffersTheCatalogAsTypedModules()
        {
            ProjectViewModel project = new ProjectViewModel(CreateCatalog());

            Assert.Empty(project.Children);
            Assert.Equal("Available Devices", project.ModuleSelectionHeading);
            // Modules keep the catalog's order before their names'.
            Assert.Equal(new[] { "Zeta", "Alpha" }, project.AvailableModules.Select(module => module.Name));

            // Adding a module adds a clone of it, made through each type's own-type constructor.
            DeviceViewModel device = Assert.IsType<DeviceViewModel>(project.AvailableModules[0].Clone(null));
            PortViewModel port = Assert.IsType<PortViewModel>(device.AvailableModules[0]);
            ProtocolViewModel protocol = Assert.IsType<ProtocolViewModel>(Assert.Single(port.AvailableModules));
            NodeViewModel node = Assert.IsType<NodeViewModel>(Assert.Single(protocol.AvailableModules));
            Assert.Equal(new[] { typeof(SubNodeViewModel), typeof(ServiceObjectViewModel), typeof(ProtocolObjectViewModel) }, node.AvailableModules.Select(module => module.GetType()));
            Assert.IsType<SubProtocolObjectViewModel>(Assert.Single(node.AvailableModules[2].AvailableModules));
            Assert.Null(device.Database);
            Assert.False(device.IsReadOnly);
        }

        [Fact]
        public void ModuleFitsOnlyWithinObjectMemory()
        {
            ProjectModel catalog = CreateCatalog();
            DeviceModel zeta = (DeviceModel)catalog.Children[0];
            zeta.ObjectUsageCapacity.Add(ProjectTreeItemModel.ObjectUsageLevels.DeviceLevel, new ProjectTreeItemModel.UsageCapacityDetails("Objects", 10));
            zeta.Children[0].ObjectUsage.Add(ProjectTreeItemModel.ObjectUsageLevels.DeviceLevel, 10);
            zeta.Children[1].ObjectUsage.Add(ProjectTreeItemModel.ObjectUsageLevels.DeviceLevel, 11);
            DeviceViewModel device = new DeviceViewModel(zeta);

            Assert.True(device.AddToChildren.CanExecute(device.AvailableModules[0]));
            Assert.False(device.AddToChildren.CanExecute(device.AvailableModules[1]));

            // A level no item on the way up limits does not block the add.
            zeta.ObjectUsageCapacity.Clear();
            Assert.True(new DeviceViewModel(zeta).AddToChildren.CanExecute(device.AvailableModules[1]));
        }

        [Fact]
        public void CopiedItemPastesOnlyWhereACompatibleModuleIsOffered()
        {
            ProjectViewModel project = new ProjectViewModel(CreateCatalog());
            DeviceViewModel zeta = (DeviceViewModel)project.AvailableModules[0], alpha = (DeviceViewModel)project.AvailableModules[1];
            ProjectTreeItemViewModel zetaRs485 = zeta.AvailableModules[0], zetaEthernet = zeta.AvailableModules[1];

            // Ports of one type fit each other whatever their number.
            Assert.True(alpha.PasteChild.CanExecute(zetaRs485));
            Assert.False(alpha.PasteChild.CanExecute(zetaEthernet));

            // An object fits only below a protocol of the same id.
            ProjectTreeItemViewModel modbusNode = alpha.AvailableModules[0].AvailableModules[0].AvailableModules[0];
            ProjectTreeItemViewModel modbusObject = zetaRs485.AvailableModules[0].AvailableModules[0].AvailableModules[2];
            ProjectTreeItemViewModel bacnetObject = zetaEthernet.AvailableModules[0].AvailableModules[0].AvailableModules[2];
            Assert.True(modbusNode.PasteChild.CanExecute(modbusObject));
            Assert.False(modbusNode.PasteChild.CanExecute(bacnetObject));
        }
    }
}
