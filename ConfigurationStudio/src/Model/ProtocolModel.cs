/*
 * Builds project-tree view models for protocols attached to a port, each identified by a
 * ProtocolIds value that is passed to the base as a uint id. Every convenience constructor chains
 * to the full constructor and fills defaults for what it omits: enabled, no group, multiple
 * protocol objects supported, consumable and removable. The full constructor registers a
 * compatibility class derived from the id and marks the item as a protocol. Constructors that take
 * a name without an id use UNKNOWN_PROTOCOL. The copy constructor hands the source to the base and
 * copies SupportsMultipleNodes itself.
 */
namespace ConfigurationStudio.Model
{
   /// <summary>
   /// This object model is used as the view model for all protocol elements in the project tree.
   /// 
   /// NOTE: Methods / member variables should NOT be added to or removed from this object.  All 
   /// protocol-specific changes should be made in a derived class!!
   /// </summary>
   public class ProtocolModel : ProjectTreeItemModel
   {
      /// <summary>
      /// Values fall into separate numeric blocks (0 to 34, 128 to 161, 241 to 243, 253 to 255);
      /// each value becomes the id handed to the base and, offset by 100, a compatibility class.
      /// </summary>
      public enum ProtocolIds : uint
      {
         /// <summary>
         /// Sentinel with all bits set, used by the constructors that take no id.
         /// </summary>
         UNKNOWN_PROTOCOL = 0xFFFFFFFF,
         DISABLED = 0,
         MODBUS_MASTER = 1,
         MODBUS_SLAVE = 2,
         BACNET_SERVER = 3,
         BACNET_CLIENT = 4,
         PROFIBUS = 5,
         DEVICENET = 6,
         ICC_MODBUS_MASTER = 7,
         ICC_MODBUS_SLAVE = 8,
         ETHERNET_MULTIPLE = 9,
         ETHERNET_MULTIPLE_2 = 10,
         ETHERCAT = 11,
         METASYS_SLAVE = 12,
         TOSHIBA_MASTER = 13,
         SULLAIR_MASTER = 14,
         MODBUS_SNIFFER = 15,
         CHILLGARD = 16,
         METASYS_MASTER = 17,
         FLN_SLAVE = 18,
         BASYS_MASTER = 19,
         DMX512_MASTER = 20,
         DMX512_SLAVE = 21,
         MBUS_MASTER = 22,
         AIN_SLAVE = 23,
         PDNP_MASTER = 24,
         KELE_POWERTRAK = 25,
         KELE_ENGENIUS = 26,
         FLN_MASTER = 27,
         TC_LINK_MASTER = 28,
         GENERIC_SERIAL_MASTER = 29,
         GENERIC_SERIAL_SLAVE = 30,
         MACURCO_MODBUS = 31,
         MODBUS_FIREWALL_ROUTER = 32,
         BACNET_CLIENT_SERVER = 33,
         MIN_SLAVE = 34,

         ETHERNET_IP_CLIENT = 128,
         ETHERNET_IP_SERVER = 129,
         GFH_CLIENT = 130,
         MELSEC_CLIENT = 131,
         MELSEC_SERVER = 132,
         PROFINET_IO = 133,
         IO_GPIO1 = 134,
         IO_GPIO2 = 135,
         IO_GPIO3 = 136,
         IO_GPIO4 = 137,
         IO_GPIO5 = 138,
         IO_GPIO6 = 139,
         IO_GPIO7 = 140,
         IO_GPIO8 = 141,
         IO_GPIO9 = 142,
         INTERNAL_PERSISTENT_INIT = 143,
         INTERNAL_FAILSAFE = 144,
         INTERNAL_ALARMS = 145,
         INTERNAL_DATABASE_LOGIC = 146,
         MACURCO_6_DETECTOR_PARAMS = 147,
         G500_COMMAND_PARAMS = 148,
         G500_STATUS_PARAMS = 149,
         G500_GENERAL_PURPOSE_PARAMS = 150,
         NETWORK_CONFIG_PARAMS = 151,
         PERSISTENT_USER_PARAMS = 152,
         COMMAND_PD_CONFIG = 153,
         STATUS_PD_CONFIG = 154,
         BACNET_BBMD = 155,
         VERISENS_CLIENT = 156,
         GENERIC_SOCKET_CLIENT = 157,
         GENERIC_SOCKET_SERVER = 158,
         SLMP_CLIENT = 159,
         IEC_61850_SERVER = 160,
         CC_LINK_IE_FIELD_BASIC_SERVER = 161,

         USB_PASSTHROUGH = 241,
         USB_REDIRECT = 242,
         USB_SNIFFER = 243,

         SERIAL_PASSTHROUGH = 253,
         SERIAL_SNIFFER = 254,

         ICC_SPI_SLAVE = 255,
      }

      /// <summary>
      /// Starts false for every protocol built by the full constructor; the copy constructor
      /// carries the source's value over.
      /// </summary>
      public bool SupportsMultipleNodes { get; set; }

      /// <summary>
      /// Default protocol: unknown id, enabled, no name, image or group, and every flag true.
      /// </summary>
      public ProtocolModel(PortModel parentPort) :
         this(parentPort, ProtocolIds.UNKNOWN_PROTOCOL, true, null, null, null, null, true, true, true)
      {
      }
      public ProtocolModel(PortModel parentPort, ProtocolIds id, string name) :
         this(parentPort, id, true, name, null, null, null, true, true, true)
      {
      }
      public ProtocolModel(PortModel parentPort, ProtocolIds id, string name, bool supportsMultipleProtocolObjects) :
         this(parentPort, id, true, name, null, null, null, supportsMultipleProtocolObjects, true, true)
      {
      }
      public ProtocolModel(PortModel parentPort, ProtocolIds id, string name, bool isConsumable, bool isRemovable) :
         this(parentPort, id, true, name, null, null, null, true, isConsumable, isRemovable)
      {
      }
      public ProtocolModel(PortModel parentPort, ProtocolIds id, string name, string imageUri) :
         this(parentPort, id, true, name, imageUri, null, null, true, true, true)
      {
      }
      public ProtocolModel(PortModel parentPort, ProtocolIds id, string name, string imageUri, string groupName, string groupImageUri) :
         this(parentPort, id, true, name, imageUri, groupName, groupImageUri, true, true, true)
      {
      }
      /// <summary>
      /// Delegates through the next overload with no image, so the id is UNKNOWN_PROTOCOL and only
      /// removability is left to the caller.
      /// </summary>
      public ProtocolModel(PortModel parentPort, string name, bool isRemovable) :
         this(parentPort, name, null, isRemovable)
      {
      }
      public ProtocolModel(PortModel parentPort, string name, string imageUri, bool isRemovable) :
         this(parentPort, ProtocolIds.UNKNOWN_PROTOCOL, true, name, imageUri, null, null, true, true, isRemovable)
      {
      }

      public ProtocolModel(PortModel parentPort, ProtocolIds id, bool enabled, string name,
         string imageUri, string groupName, string groupImageUri, bool supportsMultipleProtocolObjects, bool isConsumable, bool isRemovable)
         : base(parentPort, (uint)id, enabled, name, imageUri, groupName, groupImageUri, supportsMultipleProtocolObjects, isConsumable, isRemovable, false)
      {
         SupportsMultipleNodes = false;
         // Adds the item's Id plus 100 as a compatibility class, so an Id of 2 (MODBUS_SLAVE)
         // gives class 102 and 128 (ETHERNET_IP_CLIENT) gives 228.
         CompatibilityClassList.Add((CompatiblityClasses)(100u + Id));
         CompatibilityType = CompatiblityTypes.PROTOCOL;
      }

      public ProtocolModel(ProtocolModel protocol) : 
         base(protocol)
      {
         // Copied here because the property is declared in this class; without this line a copy
         // would leave it at false.
         SupportsMultipleNodes = protocol.SupportsMultipleNodes;
      }
   }
}
