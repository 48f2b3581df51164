/*
 * Builds project-tree view models for device ports, packing each port into one 32-bit id whose
 * upper 16 bits hold the port type and lower 16 bits the port number. The shorter constructors
 * fill in defaults and chain to the full constructor. That constructor computes the id with
 * CalculatePortId, passes it to the base, and sets compatibility data from the port type.
 * GetPortString turns a port id back into a display label by masking off the number.
 */
namespace ConfigurationStudio.Model
{
   /// <summary>
   /// This object model is used as the view model for all port elements in the project tree.
   /// 
   /// NOTE: Methods / member variables should NOT be added to or removed from this object.  All 
   /// port-specific changes should be made in a derived class!!
   /// </summary>
   public class PortModel : ProjectTreeItemModel
   {
      /// <summary>
      /// Type values use only the upper 16 bits so they can be ORed with a port number;
      /// UNKNOWN_PORT_TYPE sets every bit and is what the single-argument constructor uses.
      /// </summary>
      public enum PortTypeIds : uint
      {
         UNKNOWN_PORT_TYPE = 0xFFFFFFFF,
         INTERNAL = 0x00000000,
         RS485 = 0x00010000,
         ETHERNET = 0x00020000,
         FIELDBUS = 0x00030000,
         IO = 0x00040000,
         USB = 0x00050000,
         PROCESS_DATA = 0x00060000,
      }

      /// <summary>
      /// The two masks split a port id into its type half and its port-number half.
      /// </summary>
      public const uint PORT_TYPE_MASK = 0xFFFF0000;
      public const uint PORT_NUM_MASK = 0x0000FFFF;

      public PortModel(DeviceModel parentDevice) :
         this(parentDevice, PortTypeIds.UNKNOWN_PORT_TYPE, 0, true, null, null, false)
      {
      }
      public PortModel(DeviceModel parentDevice, PortTypeIds id, uint portNum, string name, bool supportsMultipleProtocols) :
         this(parentDevice, id, portNum, true, name, null, supportsMultipleProtocols)
      {
      }
      public PortModel(DeviceModel parentDevice, PortTypeIds id, uint portNum, string name, bool supportsMultipleProtocols, bool isConsumable, bool isRemovable) :
         this(parentDevice, id, portNum, true, name, null, supportsMultipleProtocols, isConsumable, isRemovable)
      {
      }
      public PortModel(DeviceModel parentDevice, PortTypeIds id, uint portNum, string name, string imageUri, bool supportsMultipleProtocols) :
         this(parentDevice, id, portNum, true, name, imageUri, supportsMultipleProtocols)
      {
      }
      public PortModel(DeviceModel parentDevice, PortTypeIds id, uint portNum, bool enabled, string name,
         string imageUri, bool supportsMultipleProtocols) :
         this(parentDevice, id, portNum, enabled, name, imageUri, supportsMultipleProtocols, true, true)
      {
      }
      public PortModel(DeviceModel parentDevice, PortTypeIds id, uint portNum, bool enabled, string name, 
         string imageUri, bool supportsMultipleProtocols, bool isConsumable, bool isRemovable) :
      base(parentDevice, CalculatePortId(id, portNum), enabled, name, imageUri, supportsMultipleProtocols, isConsumable, isRemovable, false)
      {
         CompatibilityType = CompatiblityTypes.PORT;

         // Only Ethernet, fieldbus, RS-485 and I/O ports reuse their type value as
         // CompatibilityId; internal, USB, process-data and unknown ports keep whatever the base
         // set.
         switch(id)
         {
            case PortTypeIds.ETHERNET:
            case PortTypeIds.FIELDBUS:
            case PortTypeIds.RS485:
            case PortTypeIds.IO:
               CompatibilityId = (CompatibilityIds)id;
               break;
         }

         HierarchyMatchScope = MatchScopes.Siblings;
      }

      public PortModel(PortModel port) :
         base(port)
      {
      }

      public static uint CalculatePortId(PortTypeIds portTypeId, uint portNum)
      {
         // Example: ETHERNET with port 3 gives 0x00020003; bits of the port number above 0xFFFF
         // are dropped, so port 0x10005 is stored as number 5.
         return ((uint)portTypeId) | (portNum & PORT_NUM_MASK);
      }

      public static string GetPortString(uint portId, uint devId = 0)
      {
         // The number bits are cleared first, so id 0x00020007 matches ETHERNET; PROCESS_DATA has
         // no case and, like UNKNOWN_PORT_TYPE (0xFFFF0000 after masking), yields Unknown.
         uint genericPortId = portId & PORT_TYPE_MASK;
         switch (genericPortId)
         {
            case (uint)PortTypeIds.INTERNAL:
               return "Internal";
            case (uint)PortTypeIds.RS485:
               // The RS485 type is labelled Serial only when devId is 0x2101 or 0x2102; the
               // default devId of 0 gives RS-485.
               if (devId == 0x2101 || devId == 0x2102)
               {
                  return "Serial";
               }
               else
               {
                  return "RS-485";
               }
            case (uint)PortTypeIds.ETHERNET:
               return "Ethernet";
            case (uint)PortTypeIds.FIELDBUS:
               return "Fieldbus";
            case (uint)PortTypeIds.IO:
               return "I/O";
            case (uint)PortTypeIds.USB:
               return "USB";
            default:
               return "Unknown";
         }
      }
   }
}
