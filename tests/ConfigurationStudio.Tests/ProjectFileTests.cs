/*
 * Tests saving and opening projects and the XML entry model, and shares its lookup and copy
 * helpers with CompatibilityTests. The round trip builds a tree from copies of catalog items and
 * writes it with WriteConfiguration. It then loads the file into a fresh catalog project, whose
 * loaded items appear in ParsedChildren. Other tests load a config file by its root element, check
 * that an entry with a value parser skips a node without its tag, and check the XML written for an
 * Ethernet port with DHCP on.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using ConfigurationStudio.Model;
using Xunit;

namespace ConfigurationStudio.Tests
{
    public class ProjectFileTests
    {
        /// <summary>
        /// What BuildTempXmlTree does for one item: a copy through the item's own-type constructor,
        /// with its children's copies added to its XML tree.
        /// </summary>
        internal static T Copy<T>(T item, params ProjectTreeItemModel[] children) where T : ProjectTreeItemModel
        {
            // Needs a public constructor whose single parameter is the item's runtime type;
            // otherwise GetConstructor returns null and the call fails.
            T copy = (T)item.GetType().GetConstructor(new[] { item.GetType() }).Invoke(new object[] { item });
            foreach (ProjectTreeItemModel child in children)
            {
                copy.AddToXmlTree(child);
            }
            return copy;
        }

        /// <summary>
        /// First throws if no item has the name, and the cast throws if the item is of another
        /// type.
        /// </summary>
        internal static T Find<T>(IEnumerable<ProjectTreeItemModel> items, string name) where T : ProjectTreeItemModel
        {
            return (T)items.First(item => item.Name == name);
        }

        internal static object Value(ProjectTreeItemModel item, string setting)
        {
            // Takes the first setting with exactly this name; it throws if there is none.
            return item.Settings.First(s => s.SettingName == setting).CurrentValue;
        }

        internal static void Set(ProjectTreeItemModel item, string setting, object value)
        {
            item.Settings.First(s => s.SettingName == setting).CurrentValue = value;
        }

        private static ProjectModel Load(string xml)
        {
            // LoadConfiguration takes a path, so the XML goes to a temporary file that is deleted
            // after loading.
            string path = Path.GetTempFileName();
            File.WriteAllText(path, xml);
            ProjectModel project = DeviceCatalog.CreateProject();
            project.LoadConfiguration(path);
            File.Delete(path);
            return project;
        }

        [Fact]
        public void SavedProjectOpensWithItsSettings()
        {
            ProjectModel template = DeviceCatalog.CreateProject();
            DeviceModel device = Copy((DeviceModel)template.Children.First(d => d.Id == 1025u));
            PortModel ethernet = Copy((PortModel)device.ImplicitChildren.Last());
            ProtocolModel protocol = Copy((ProtocolModel)ethernet.Children[0]);
            NodeModel node = Copy(Find<NodeModel>(protocol.Children, "Data Expecting Reply"));
            SubNodeModel read = Copy((SubNodeModel)node.Children[0]);
            // first is the sub-node's second object and second is its first, so the saved order
            // swaps them.
            ProtocolObjectModel first = Copy((ProtocolObjectModel)read.Children[1]), second = Copy((ProtocolObjectModel)read.Children[0]);
            SubProtocolObjectModel diagnostics = Copy((SubProtocolObjectModel)second.Children[0]);
            ServiceObjectModel server = Copy(protocol.Children.OfType<ServiceObjectModel>().First());

            Set(device, "Device Name", "Plant A");
            Set(ethernet, "IP Address", IPAddress.Parse("10.0.0.5"));
            Set(first, "Database Address", 100L);
            Set(second, "Data Type", 196L);
            Set(diagnostics, "Diagnostics Address", 4112L);
            Set(server, "Enable Server Write", false);

            DeviceModel serial = Copy((DeviceModel)template.Children.Last());
            // The nesting of Copy calls builds the saved tree. The serial device holds its first
            // port. The device holds its first port and ethernet; ethernet holds protocol, which
            // holds node and server. Node holds read, which holds first and then second, and
            // second holds diagnostics.
            ProjectModel saved = Copy(template, Copy(serial, Copy((PortModel)serial.ImplicitChildren[0])), Copy(device, Copy((PortModel)device.ImplicitChildren[0]),
                Copy(ethernet, Copy(protocol, Copy(node, Copy(read, Copy(first), Copy(second, Copy(diagnostics)))), Copy(server)))));
            string path = Path.GetTempFileName();
            Assert.True(saved.WriteConfiguration(path));
            ProjectModel opened = DeviceCatalog.CreateProject();
            opened.LoadConfiguration(path);
            File.Delete(path);

            // Devices open in the order in which they were added to the saved tree.
            Assert.Equal(new[] { 8450u, 1025u }, opened.ParsedChildren.Select(d => d.Id));
            ProjectTreeItemModel openedDevice = opened.ParsedChildren[1];
            Assert.Equal("Plant A", Value(openedDevice, "Device Name"));
            Assert.Equal(new[] { "RS-485 1", "Ethernet 1" }, openedDevice.ParsedChildren.Select(p => p.Name));
            ProjectTreeItemModel openedEthernet = openedDevice.ParsedChildren[1];
            Assert.Equal(IPAddress.Parse("10.0.0.5"), Value(openedEthernet, "IP Address"));
            ProjectTreeItemModel openedProtocol = Assert.Single(openedEthernet.ParsedChildren);
            // Only the copied node and service object come back, not the protocol's other catalog
            // children.
            Assert.Equal(new[] { "Data Expecting Reply", "Analog Value Object" }, openedProtocol.ParsedChildren.Select(c => c.Name));
            Assert.Equal(false, Value(openedProtocol.ParsedChildren[1], "Enable Server Write"));
            ProjectTreeItemModel openedRead = Assert.Single(openedProtocol.ParsedChildren[0].ParsedChildren);
            Assert.Equal("Read Data", openedRead.Name);
            Assert.Equal(new[] { "Binary Value", "Analog Value" }, openedRead.ParsedChildren.Select(c => c.Name));
            Assert.Equal(100L, Value(openedRead.ParsedChildren[0], "Database Address"));
            Assert.Equal(196L, Value(openedRead.ParsedChildren[1], "Data Type"));
            Assert.Equal(4112L, Value(Assert.Single(openedRead.ParsedChildren[1].ParsedChildren), "Diagnostics Address"));

            // A sub-object's settings join its object's details row by their headings: an object's
            // own values are not overwritten by its Diagnostics'.
            Assert.Empty(second.Settings.Select(s => s.SettingName).Intersect(diagnostics.Settings.Select(s => s.SettingName)));
        }

        [Fact]
        public void ConfigFileLoadsIntoItsDeviceAndOtherRootsLoadNothing()
        {
            // The Device element selects the catalog device, here 1025, which takes the name and
            // the static Ethernet address.
            ProjectModel project = Load("<Config><Device>ETH-1000</Device><Name>Old</Name>" +
                "<ETHERNET_1><DHCP>0</DHCP><Static><IpAddress>10.1.2.3</IpAddress></Static></ETHERNET_1></Config>");

            DeviceModel device = (DeviceModel)Assert.Single(project.ParsedChildren);
            Assert.Equal(1025u, device.Id);
            Assert.Equal("Old", Value(device, "Device Name"));
            Assert.Equal(IPAddress.Parse("10.1.2.3"), Value(device.ParsedChildren.Single(p => p.Name == "Ethernet 1"), "IP Address"));

            // A Config element below another root loads nothing.
            Assert.Empty(Load("<Other><Gateway><Config><Device>ETH-1000</Device></Config></Gateway></Other>").ParsedChildren);
        }

        [Fact]
        public void AnEntryThatParsesItsValueTakesNothingFromANodeWithoutItsTag()
        {
            SettingModel rate = new SettingModel("Rate", 9600L, SettingModel.SettingValueTypes.Number);
            // The last argument parses the matched node's text into the first setting.
            XmlEntryModel template = new XmlEntryModel("Rate", new List<SettingModel> { rate }, null, (values, text) => values[0] = long.Parse(text));
            template.Attributes.Add(new XmlEntryModel("Unit"));
            XmlEntryModel port = new XmlEntryModel("Port");
            port.Contents.Add(new XmlEntryModel("Name") { RawValue = "COM1" });

            // Port has no Rate tag, so the parser never runs and the default 9600 stays.
            template.CopySettings(port);
            Assert.Equal(9600L, rate.CurrentValue);
        }

        [Fact]
        public void StaticAddressesAreLeftOutWhileDhcpIsOn()
        {
            PortModel ethernet = (PortModel)DeviceCatalog.CreateProject().Children.First(d => d.Id == 1025u).ImplicitChildren.Last();
            Set(ethernet, "DHCP", true);

            StringBuilder xml = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(xml, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                // Writes only the port's first XML entry.
                ethernet.XmlEntries[0].Value.WriteXml(writer);
            }

            // DHCP true is written as 1, and the static address block is left out.
            Assert.Equal("<ETHERNET_1><DHCP>1</DHCP></ETHERNET_1>", xml.ToString());
        }
    }
}
