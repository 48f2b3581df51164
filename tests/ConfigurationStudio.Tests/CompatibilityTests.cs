/*
 * Checks how project tree items decide whether a copied item may be pasted onto them
 * (IsCompatible) and whether two items sit under matching ancestors (IsHierarchyMatch). The items
 * come from the catalog project that DeviceCatalog.CreateProject builds, and the copies come from
 * ProjectFileTests.Copy. xUnit builds a new instance of the class for each test, so each test gets
 * its own project in _project.
 */
using System.Collections.Generic;
using System.Linq;
using ConfigurationStudio.Model;
using ConfigurationStudio.ViewModel;
using Xunit;
using static ConfigurationStudio.Tests.ProjectFileTests;

namespace ConfigurationStudio.Tests
{
    public class CompatibilityTests
    {
        private readonly ProjectModel _project = DeviceCatalog.CreateProject();

        /// <summary>
        /// Finds the catalog device with this product id; First throws if the catalog has no such
        /// device.
        /// </summary>
        private ProjectTreeItemModel Device(uint id)
        {
            return _project.Children.First(device => device.Id == id);
        }

        /// <summary>
        /// Returns the children of the first child of the device's first implicit child; for device
        /// 1025 these include the nodes that the tests find by name.
        /// </summary>
        private List<ProjectTreeItemModel> Nodes(uint deviceId)
        {
            return Device(deviceId).ImplicitChildren[0].Children[0].Children;
        }

        [Fact]
        public void ItemsPasteOnlyWhereKindIdAndProtocolAgree()
        {
            ProjectTreeItemModel ethernetDevice = Device(1025u), serialPort = Device(8450u).ImplicitChildren[0];
            Assert.True(ethernetDevice.IsCompatible(Copy((DeviceModel)ethernetDevice)));
            // Devices with different product ids reject each other.
            Assert.False(ethernetDevice.IsCompatible(Device(8450u)));
            // A port of device 8450 accepts the first port of device 1025 but not its second, so
            // being a port is not enough.
            Assert.True(serialPort.IsCompatible(ethernetDevice.ImplicitChildren[0]));
            Assert.False(serialPort.IsCompatible(ethernetDevice.ImplicitChildren[1]));

            // An object copied from the transaction without reply pastes into "Write Data", and
            // only onto the same object kind.
            List<ProjectTreeItemModel> nodes = Nodes(1025u);
            // The copy is the "Analog Value" object taken from the "Data Not Expecting Reply"
            // node.
            ProtocolObjectModel copied = Copy(Find<ProtocolObjectModel>(Find<NodeModel>(nodes, "Data Not Expecting Reply").Children, "Analog Value"));
            // The second sub-node of "Data Expecting Reply"; its objects are the paste targets.
            List<ProjectTreeItemModel> writeData = Find<NodeModel>(nodes, "Data Expecting Reply").Children[1].Children;
            // Of all the objects there, only the one of the same kind accepts the copy.
            Assert.Equal(new[] { "Analog Value" }, writeData.Where(module => module.IsCompatible(copied)).Select(module => module.Name));
            Assert.False(nodes.Last().IsCompatible(copied));
            // Device 257's "Analog Value", in its second node, also accepts the copy, so
            // compatibility can cross devices.
            Assert.True(Find<ProtocolObjectModel>(Nodes(257u)[1].Children, "Analog Value").IsCompatible(copied));
        }

        [Fact]
        public void SelectionSettingsAreCompatibleWhateverTheOrderOfTheirOptions()
        {
            KeyValuePair<string, object> low = new KeyValuePair<string, object>("Low", 1L), high = new KeyValuePair<string, object>("High", 2L);
            SettingViewModel priority = Selection(low, high);

            Assert.True(priority.IsCompatible(Selection(high, low)));
            // Swapping "High" for "Cyclic" changes the set of options, so the settings no longer
            // agree.
            Assert.False(priority.IsCompatible(Selection(low, new KeyValuePair<string, object>("Cyclic", 3L))));
        }

        private static SettingViewModel Selection(params KeyValuePair<string, object>[] options)
        {
            // Builds a "Priority" Selection setting with everything fixed except its options, so
            // two results differ only in those options.
            return new SettingViewModel(new SettingModel("Priority", null, 1L, null, null, SettingModel.SettingValueTypes.Selection, options.ToList(), null, false));
        }

        [Fact]
        public void HierarchyMatchComparesAncestorsWithinScope()
        {
            ProjectTreeItemModel port = Device(1025u).ImplicitChildren[0];
            Assert.True(port.IsHierarchyMatch(Copy((PortModel)port)));
            // The first port of device 257 has different ancestors and does not match.
            Assert.False(port.IsHierarchyMatch(Device(257u).ImplicitChildren[0]));

            List<ProjectTreeItemModel> nodes = Nodes(1025u);
            ProjectTreeItemModel readValue = nodes[0].Children[0].Children[0];
            Assert.True(readValue.IsHierarchyMatch(Copy((ProtocolObjectModel)readValue)));
            // An object matches its own copy but not the first object of the sibling sub-node.
            Assert.False(readValue.IsHierarchyMatch(nodes[0].Children[1].Children[0]));
        }
    }
}
