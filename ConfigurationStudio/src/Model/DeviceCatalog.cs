/*
 * Builds the template project in memory. CreateProject walks the Devices table, and CreateDevice
 * gives each entry its Gateway/Config elements, a name setting, object capacity, a database and
 * one port per entry of its port list. CreatePort chooses settings and a protocol by port type.
 * CreateProtocol adds two transaction nodes, packet sub-nodes and a server object, and
 * AddClientObjects fills nodes and sub-nodes with client objects that each carry a diagnostics
 * child. Every setting goes through Add, which stores it in the item's Settings and as a child
 * element of the given element, so the two trees stay in step; the only shared state is the static
 * readonly tables.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using static ConfigurationStudio.Model.DatabaseModel;
using static ConfigurationStudio.Model.DatabaseModel.DatabaseMapping;
using static ConfigurationStudio.Model.ProjectTreeItemModel;

#endregion

namespace ConfigurationStudio.Model
{
    /// <summary>
    /// Builds the template project: the project's root entry and one device per product, with the
    /// ports each device has and the protocol, nodes and objects a port offers. The devices differ
    /// only by the table below; the project file stores each device as
    /// &lt;Gateway&gt;&lt;Config&gt;&lt;Device&gt;name&lt;/Device&gt;...&lt;/Config&gt;&lt;/Gateway&gt;, so an
    /// older "Config" file is one device's Config element.
    /// </summary>
    public static class DeviceCatalog
    {
        #region Constants

        /// <summary>
        /// Sub-node ids of the two packet types, the numbers of the read and write services.
        /// </summary>
        private const uint READ_DATA = 12;
        /// <summary>
        /// These are sub-node ids only; AddClientObjects compares a parent's Id with READ_DATA
        /// alone to choose the database direction.
        /// </summary>
        private const uint WRITE_DATA = 15;

        /// <summary>
        /// Keys of the ValidationFunctions dictionaries and second members of the
        /// ValidationMembershipIds tuples. READ_WRITE_VALIDATION is registered on the server
        /// object; INSTANCE_VALIDATION is registered on the protocol, although its member settings
        /// belong to the server object.
        /// </summary>
        private const uint READ_WRITE_VALIDATION = 1;
        private const uint INSTANCE_VALIDATION = 2;

        /// <summary>
        /// Upper bound of every instance setting: device, destination device, start and object
        /// instance.
        /// </summary>
        private const long MAX_INSTANCE = 4194302;

        /// <summary>
        /// Every device has a byte-addressed database of this size, followed by a diagnostics area
        /// of 16-byte blocks.
        /// </summary>
        private const int DATABASE_SIZE = 4096;
        /// <summary>
        /// Diagnostics addresses run from DATABASE_SIZE to DATABASE_SIZE + DIAGNOSTICS_SIZE - 16,
        /// so 4096 to 5104, and the last 16-byte block ends at byte 5119.
        /// </summary>
        private const int DIAGNOSTICS_SIZE = 1024;

        #endregion

        #region Tables

        /// <summary>
        /// Id becomes the device's id. Ports are numbered per type in list order: XLTR-1000 gets
        /// RS485 1 and RS485 2, ETH-1000 gets RS485 1 and ETHERNET 1.
        /// </summary>
        private static readonly (uint Id, string Name, PortModel.PortTypeIds[] Ports)[] Devices =
        {
            (257, "XLTR-1000", new[] { PortModel.PortTypeIds.RS485, PortModel.PortTypeIds.RS485 }),
            (513, "PBDP-1000", new[] { PortModel.PortTypeIds.RS485, PortModel.PortTypeIds.FIELDBUS }),
            (769, "DNET-1000", new[] { PortModel.PortTypeIds.RS485, PortModel.PortTypeIds.FIELDBUS }),
            (1025, "ETH-1000", new[] { PortModel.PortTypeIds.RS485, PortModel.PortTypeIds.ETHERNET }),
            (1537, "ECAT-1000", new[] { PortModel.PortTypeIds.RS485, PortModel.PortTypeIds.FIELDBUS }),
            (8449, "PicoPort", new[] { PortModel.PortTypeIds.RS485 }),
            (8450, "Mirius", new[] { PortModel.PortTypeIds.RS485 }),
        };

        /// <summary>
        /// Objects a transaction reads or writes, offered in one group each.
        /// </summary>
        private static readonly (uint Id, string Name, string Tag, string Group)[] ClientObjects =
        {
            (2, "Analog Value", "AnalogValue", "Analog"),
            (5, "Binary Value", "BinaryValue", "Binary"),
        };

        /// <summary>
        /// Values are longs, so the 38400L default given in CreatePort matches one option.
        /// </summary>
        private static readonly List<KeyValuePair<string, object>> BaudRates = new[] { 9600L, 19200L, 38400L, 76800L }
            .Select(rate => new KeyValuePair<string, object>(rate.ToString(), rate)).ToList();

        /// <summary>
        /// Keys are cast to long so they compare equal to the (long)DataTypes.UInt16 default of
        /// each client object's Data Type.
        /// </summary>
        private static readonly List<KeyValuePair<string, object>> DataTypeOptions = AVAILABLE_DATA_TYPES
            .Select(type => new KeyValuePair<string, object>(type.Value, (long)type.Key)).ToList();

        /// <summary>
        /// Add looks a parser up by setting type; a setting of a type missing here makes Add throw
        /// KeyNotFoundException. Selections are parsed as decimals because their option values are
        /// numbers.
        /// </summary>
        private static readonly Dictionary<SettingModel.SettingValueTypes, Action<List<object>, string>> Parsers = new Dictionary<SettingModel.SettingValueTypes, Action<List<object>, string>>
        {
            { SettingModel.SettingValueTypes.Text, XmlEntryModel.ParseTextStringValue },
            { SettingModel.SettingValueTypes.Number, XmlEntryModel.ParseDecimalStringValue },
            { SettingModel.SettingValueTypes.Selection, XmlEntryModel.ParseDecimalStringValue },
            { SettingModel.SettingValueTypes.Boolean, XmlEntryModel.ParseBoolStringValue },
            { SettingModel.SettingValueTypes.IpAddress, XmlEntryModel.ParseIpAddressStringValue },
        };

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns a new template project; its children are the device templates.
        /// </summary>
        public static ProjectModel CreateProject()
        {
            ProjectModel project = new ProjectModel("Project");
            // The project's own element sits at key 0, like every element AddElement creates.
            AddElement(project, "Project");

            foreach (var device in Devices)
            {
                // Devices become children in table order.
                project.Children.Add(CreateDevice(project, device.Id, device.Name, device.Ports));
            }

            return project;
        }

        #endregion

        #region Builders

        private static DeviceModel CreateDevice(ProjectModel project, uint id, string name, PortModel.PortTypeIds[] ports)
        {
            DeviceModel device = new DeviceModel(project, id, name, null);
            XmlEntryModel config = new XmlEntryModel("Config");

            // AddElement makes Gateway the root at key 0, and Config is nested inside it; the next
            // line then puts Config at key 0, so the device's root entry is Config while Gateway
            // stays in XmlEntries holding it.
            AddElement(device, "Gateway").Contents.Add(config);
            device.RootXmlEntries[0] = config;
            // The id tag always writes the device name, whatever the values, and has no parser.
            config.Contents.Add(new XmlEntryModel("Device", null, values => name, null) { IsIdTag = true });
            Add(device, config, "Name", new SettingModel("Device Name", (object)name, 1L, 32L, SettingModel.SettingValueTypes.Text));

            // Each object that passes through AddObject uses one of these 64 places. A protocol as
            // built here has seven: two per packet sub-node, two on the non-reply node and the
            // server object. XLTR-1000, with two protocol ports, starts at 14.
            device.ObjectUsageCapacity.Add(ObjectUsageLevels.DeviceLevel, new UsageCapacityDetails("Objects", 64));
            device.Database = new DatabaseModel(DATABASE_SIZE, 0, 1, 0, DIAGNOSTICS_SIZE, DATABASE_SIZE, DatabaseAccessTypes.BYTE_ADDRESSABLE, DatabaseReferenceTypes.REF_BY_DB_ADDR, DatabaseReferenceTypes.REF_BY_DB_ADDR, null);

            for (int i = 0; i < ports.Length; i++)
            {
                // The number counts ports of the same type up to and including index i. For
                // XLTR-1000, i = 0 gives 1 and i = 1 gives 2. Ports go to ImplicitChildren, not
                // Children.
                device.ImplicitChildren.Add(CreatePort(device, ports[i], (uint)ports.Take(i + 1).Count(type => type == ports[i])));
            }

            return device;
        }

        /// <summary>
        /// A device's ports are fixed: they cannot be removed or moved. An Ethernet port writes its
        /// static addresses only while DHCP is off.
        /// </summary>
        private static PortModel CreatePort(DeviceModel device, PortModel.PortTypeIds type, uint number)
        {
            PortModel port = new PortModel(device, type, number, PortModel.GetPortString((uint)type, device.Id) + " " + number, false, true, false);
            // The tag is the enum name plus the number, such as "RS485_2".
            XmlEntryModel element = AddElement(port, type + "_" + number);

            switch (type)
            {
                case PortModel.PortTypeIds.RS485:
                    Add(port, element, "BaudRate", new SettingModel("Baud Rate", 38400L, SettingModel.SettingValueTypes.Selection, BaudRates));
                    port.Children.Add(CreateProtocol(port, "BACnet MS/TP"));
                    break;
                case PortModel.PortTypeIds.ETHERNET:
                    // The returned DHCP setting is kept so each static address below can depend on
                    // it.
                    SettingModel dhcp = Add(port, element, "DHCP", new SettingModel("DHCP", false, SettingModel.SettingValueTypes.Boolean));
                    // Static stays in the element tree, flagged as conditional, and also lists its
                    // settings.
                    XmlEntryModel addresses = new XmlEntryModel("Static", new List<SettingModel>(), null, null) { IsConditionalEntry = true };
                    element.Contents.Add(addresses);

                    foreach (var address in new (string Tag, string Name, string Value, Func<SettingModel, string> Validation)[]
                    {
                        ("IpAddress", "IP Address", "192.168.0.100", SettingModel.ValidateIpAddress),
                        ("SubnetMask", "Subnet Mask", "255.255.255.0", SettingModel.ValidateSubnetMaskIpAddress),
                        ("DefaultGateway", "Default Gateway", "0.0.0.0", SettingModel.ValidateDefaultGatewayIpAddress),
                    })
                    {
                        SettingModel setting = Add(port, addresses, address.Tag, new SettingModel(address.Name, IPAddress.Parse(address.Value), SettingModel.SettingValueTypes.IpAddress) { ValidationFunctions = address.Validation });
                        // The predicate is true when the DHCP value is anything but boolean true,
                        // so the addresses apply only while DHCP is off.
                        setting.DependencySourceList.Add(new SettingModel.SettingDependency(dhcp, value => !(value is bool isOn && isOn)));
                        addresses.Settings.Add(setting);
                    }

                    port.Children.Add(CreateProtocol(port, "BACnet/IP"));
                    break;
                // Fieldbus, IO and any other type get only a node address (1, range 0 to 125) and
                // no protocol.
                default:
                    Number(port, element, "NodeAddress", "Node Address", 1, 0, 125);
                    break;
            }

            return port;
        }

        /// <summary>
        /// Client transactions (one reads and writes through packet sub-nodes, one writes directly)
        /// and the server's own objects. A node is never the last child: LoadConfigurationNode
        /// hands the last child, when it is a node, whatever entries are left.
        /// </summary>
        private static ProtocolModel CreateProtocol(PortModel port, string name)
        {
            ProtocolModel protocol = new ProtocolModel(port, ProtocolModel.ProtocolIds.BACNET_CLIENT_SERVER, name);
            Number(protocol, AddElement(protocol, "BACnet"), "DeviceInstance", "Device Instance", 1, 0, MAX_INSTANCE);
            // Registered on the protocol rather than on the server object that owns the start and
            // count settings joined to it below.
            protocol.ValidationFunctions.Add(INSTANCE_VALIDATION, InstanceOverlapValidation);

            NodeModel expectingReply = CreateNode(protocol, NodeModel.NodeIds.ReplyTransaction, "Data Expecting Reply", "DataExpectingReply");
            // Only this node accepts sub-nodes; its client objects sit below its two packet
            // sub-nodes.
            expectingReply.SupportsSubNodes = true;

            foreach (var packet in new[] { (Id: READ_DATA, Name: "Read Data", Tag: "ReadData"), (Id: WRITE_DATA, Name: "Write Data", Tag: "WriteData") })
            {
                SubNodeModel subNode = new SubNodeModel(expectingReply, packet.Id, packet.Name);
                AddElement(subNode, packet.Tag);
                AddClientObjects(subNode);
                expectingReply.Children.Add(subNode);
            }

            // CreateNode already added this node to the protocol, after the reply node; only its
            // client objects are added here.
            AddClientObjects(CreateNode(protocol, NodeModel.NodeIds.Transaction, "Data Not Expecting Reply", "DataNotExpectingReply"));

            // Id 2, the same number as the Analog Value client object.
            ServiceObjectModel server = new ServiceObjectModel(protocol, 2, "Analog Value Object");
            XmlEntryModel element = AddObject(server, "AnalogValueObject");
            SettingModel start = Number(server, element, "StartInstance", "Start Instance", 0, 0, MAX_INSTANCE);
            SettingModel count = Number(server, element, "NumInstances", "Number of Instances", 1, 1, 256);
            SettingModel read = Add(server, element, "ReadEnable", new SettingModel("Enable Server Read", true, SettingModel.SettingValueTypes.Boolean));
            SettingModel write = Add(server, element, "WriteEnable", new SettingModel("Enable Server Write", true, SettingModel.SettingValueTypes.Boolean));

            // Start and count both join INSTANCE_VALIDATION with 1; read and write join
            // READ_WRITE_VALIDATION with 1 and 2.
            start.ValidationMembershipIds.Add(Tuple.Create(1u, INSTANCE_VALIDATION));
            count.ValidationMembershipIds.Add(Tuple.Create(1u, INSTANCE_VALIDATION));
            read.ValidationMembershipIds.Add(Tuple.Create(1u, READ_WRITE_VALIDATION));
            write.ValidationMembershipIds.Add(Tuple.Create(2u, READ_WRITE_VALIDATION));
            server.ValidationFunctions.Add(READ_WRITE_VALIDATION, ServiceObjectModel.CheckReadWriteFunctions);
            // Number of objects, writes and reads follow the count and enable settings, so
            // changing them changes the mapping. The address ends at DATABASE_SIZE - 4, so 4092,
            // leaving four bytes up to the end of the database.
            server.DatabaseMappings.Add(new DatabaseMappingGroup(server.Name, false, 0, true,
                new DatabaseMapping(DatabaseMappingTypes.DatabaseAddress, Number(server, element, "DatabaseAddress", "Database Address", 0, 0, DATABASE_SIZE - 4)),
                new DatabaseMapping(DatabaseMappingTypes.DataType, (int)DataTypes.Float), new DatabaseMapping(DatabaseMappingTypes.NumObjects, count),
                new DatabaseMapping(DatabaseMappingTypes.WritesToDatabase, write), new DatabaseMapping(DatabaseMappingTypes.ReadsFromDatabase, read)));
            // The server object is added after both nodes, so the last child is never a node.
            protocol.Children.Add(server);

            return protocol;
        }

        /// <summary>
        /// Adds the node to the protocol itself, so callers must not add it again.
        /// </summary>
        private static NodeModel CreateNode(ProtocolModel protocol, NodeModel.NodeIds id, string name, string tag)
        {
            NodeModel node = new NodeModel(protocol, (uint)id, name);
            Number(node, AddElement(node, tag), "DestinationInstance", "Destination Device Instance", 0, 0, MAX_INSTANCE);
            protocol.Children.Add(node);

            return node;
        }

        /// <summary>
        /// Objects read into the database below "Read Data" and from it elsewhere; each can take a
        /// diagnostics object, whose block lies in the diagnostics area.
        /// </summary>
        private static void AddClientObjects(ProjectTreeItemModel parent)
        {
            foreach (var kind in ClientObjects)
            {
                // Sub-nodes and nodes need different constructors; the parent must be one or the
                // other, or the cast fails.
                ProtocolObjectModel clientObject = parent is SubNodeModel subNode
                    ? new ProtocolObjectModel(subNode, kind.Id, kind.Name, null, kind.Group, null, false)
                    : new ProtocolObjectModel((NodeModel)parent, kind.Id, kind.Name, null, kind.Group, null);
                XmlEntryModel element = AddObject(clientObject, kind.Tag);
                Number(clientObject, element, "Instance", "Object Instance", 0, 0, MAX_INSTANCE);

                // Below a parent whose Id is READ_DATA the object writes to the database and does
                // not read; below any other parent it reads and does not write. The address ends
                // at DATABASE_SIZE - 1, so 4095.
                clientObject.DatabaseMappings.Add(new DatabaseMappingGroup(kind.Name, false, 0, true,
                    new DatabaseMapping(DatabaseMappingTypes.DatabaseAddress, Number(clientObject, element, "DatabaseAddress", "Database Address", 0, 0, DATABASE_SIZE - 1)),
                    new DatabaseMapping(DatabaseMappingTypes.DataType, Add(clientObject, element, "DataType", new SettingModel("Data Type", (long)DataTypes.UInt16, SettingModel.SettingValueTypes.Selection, DataTypeOptions))),
                    new DatabaseMapping(DatabaseMappingTypes.NumObjects, 1),
                    new DatabaseMapping(DatabaseMappingTypes.WritesToDatabase, parent.Id == READ_DATA ? 1 : 0),
                    new DatabaseMapping(DatabaseMappingTypes.ReadsFromDatabase, parent.Id == READ_DATA ? 0 : 1)));

                SubProtocolObjectModel diagnostics = new SubProtocolObjectModel(clientObject, (uint)SubProtocolObjectModel.SubProtocolObjectIds.DiagnosticsObject, "Diagnostics");
                // The diagnostics address defaults to and starts at 4096 and ends at 4096 + 1024 -
                // 16 = 5104, so a whole 16-byte block always fits.
                diagnostics.DatabaseMappings.Add(new DatabaseMappingGroup(diagnostics.Name, false, 0,
                    new DatabaseMapping(DatabaseMappingTypes.DatabaseAddress, Number(diagnostics, AddElement(diagnostics, "Diagnostics"), "DatabaseAddress", "Diagnostics Address", DATABASE_SIZE, DATABASE_SIZE, DATABASE_SIZE + DIAGNOSTICS_SIZE - 16)),
                    new DatabaseMapping(DatabaseMappingTypes.DataType, (int)DataTypes.Diagnostics), new DatabaseMapping(DatabaseMappingTypes.NumObjects, 1)));
                clientObject.Children.Add(diagnostics);
                // The client object joins its parent only once its mappings and diagnostics child
                // are in place.
                parent.Children.Add(clientObject);
            }
        }

        /// <summary>
        /// Every object takes one place of its device's object memory and follows its position
        /// among its siblings.
        /// </summary>
        private static XmlEntryModel AddObject(ProtocolObjectModel protocolObject, string tag)
        {
            protocolObject.ObjectUsage.Add(ObjectUsageLevels.DeviceLevel, 1);
            // The hidden Index setting starts at 0 and is marked CHILD_INDEX.
            protocolObject.Settings.Add(new SettingModel("Index", 0L, SettingModel.SettingValueTypes.Number) { SettingCategory = SettingModel.SettingCategories.CHILD_INDEX, IsHidden = true });

            return AddElement(protocolObject, tag);
        }

        /// <summary>
        /// Gives the item one element, which also takes its children's elements.
        /// </summary>
        private static XmlEntryModel AddElement(ProjectTreeItemModel item, string tag)
        {
            XmlEntryModel element = new XmlEntryModel(tag);
            // The element goes into both XmlEntries and RootXmlEntries at key 0; CreateDevice
            // later replaces the root entry.
            item.XmlEntries.Add(new KeyValuePair<int, XmlEntryModel>(0, element));
            item.RootXmlEntries.Add(0, element);

            return element;
        }

        private static SettingModel Number(ProjectTreeItemModel item, XmlEntryModel element, string tag, string name, long value, long min, long max)
        {
            return Add(item, element, tag, new SettingModel(name, value, min, max, SettingModel.SettingValueTypes.Number));
        }

        /// <summary>
        /// Adds the setting to the item and its value, as an element, to the given element.
        /// </summary>
        private static SettingModel Add(ProjectTreeItemModel item, XmlEntryModel element, string tag, SettingModel setting)
        {
            item.Settings.Add(setting);
            // Booleans are written with GetBoolStringValue and every other type with
            // GetDefaultStringValue; the parser comes from Parsers.
            element.Contents.Add(new XmlEntryModel(tag, new List<SettingModel> { setting },
                setting.SettingType == SettingModel.SettingValueTypes.Boolean ? (Func<List<object>, string>)XmlEntryModel.GetBoolStringValue : XmlEntryModel.GetDefaultStringValue,
                Parsers[setting.SettingType]));

            // The setting is returned so callers can wire mappings, dependencies and validation
            // memberships to it.
            return setting;
        }

        #endregion
    }
}
