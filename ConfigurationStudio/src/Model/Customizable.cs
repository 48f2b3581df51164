using System.Collections.Generic;
using System.Linq;

namespace ConfigurationStudio.Model
{
    /// <summary>
    /// Kinds of configuration items; only items of the same kind can take each other's place.
    /// </summary>
    public enum CompatiblityTypes
    {
        NONE = 0,
        PROJECT,
        DEVICE,
        PORT,
        PROTOCOL,
        NODE,
        SUB_NODE,
        PROTOCOL_OBJECT,
        SERVICE_OBJECT,
        SUBPROTOCOL_OBJECT,
    }

    /// <summary>
    /// Compatibility ids shared by items whose own ids differ; the port values equal the port type
    /// ids, so ports of one type are compatible whatever their number.
    /// </summary>
    public enum CompatibilityIds : uint
    {
        NONE = 0,
        RS485 = 0x00010000,
        ETHERNET = 0x00020000,
        FIELDBUS = 0x00030000,
        IO = 0x00040000,
    }

    /// <summary>
    /// Compatibility classes an item inherits from its parents; a protocol adds 100 + its protocol
    /// id, so its objects are compatible only below the same protocol.
    /// </summary>
    public enum CompatiblityClasses : uint
    {
        NONE = 0,
    }

    /// <summary>
    /// Number of ancestor levels compared when matching items of the same id.
    /// </summary>
    public enum CompatibilityScopes : uint
    {
        /// <summary>
        /// The parent (a protocol) is compared.
        /// </summary>
        NODE = 1,

        /// <summary>
        /// The parent and the grandparent (a node and its protocol) are compared.
        /// </summary>
        PROTOCOL = 2,
    }

    /// <summary>
    /// Hierarchy match scopes that are not tied to a level of the tree.
    /// </summary>
    public static class MatchScopes
    {
        /// <summary>
        /// Items match their siblings of the same id: only the parent is compared.
        /// </summary>
        public const uint Siblings = 1;
    }

    /// <summary>
    /// Values of settings that switch a function off or on.
    /// </summary>
    public enum DisableEnableValueTypes
    {
        DISABLED = 0,
        ENABLED = 1,
    }

    /// <summary>
    /// Identity, display and compatibility data of a configuration item.
    /// </summary>
    public abstract class Customizable
    {
        /// <summary>
        /// Id of an item that has none.
        /// </summary>
        public const uint NO_ID = 0xFFFFFFFF;

        public uint Id { get; private set; }

        public string Name { get; private set; }

        public string Description { get; set; }

        public string ImageUri { get; private set; }

        public string GroupName { get; private set; }

        public string GroupDescription { get; set; }

        public string GroupImageUri { get; private set; }

        public CompatiblityTypes CompatibilityType { get; protected set; }

        public CompatibilityIds CompatibilityId { get; protected set; }

        public List<CompatiblityClasses> CompatibilityClassList { get; private set; }

        protected Customizable(uint id, bool enabled, string name, string imageUri, string groupName, string groupImageUri)
        {
            Id = id;
            Name = name;
            ImageUri = imageUri;
            GroupName = groupName;
            GroupImageUri = groupImageUri;
            CompatibilityType = CompatiblityTypes.NONE;
            CompatibilityId = CompatibilityIds.NONE;
            CompatibilityClassList = new List<CompatiblityClasses>();
        }

        protected Customizable(Customizable item)
        {
            Id = item.Id;
            Name = item.Name;
            Description = item.Description;
            ImageUri = item.ImageUri;
            GroupName = item.GroupName;
            GroupDescription = item.GroupDescription;
            GroupImageUri = item.GroupImageUri;
            CompatibilityType = item.CompatibilityType;
            CompatibilityId = item.CompatibilityId;
            CompatibilityClassList = new List<CompatiblityClasses>(item.CompatibilityClassList);
        }

        /// <summary>
        /// An item can take the other's place (paste, module swap) when both are of the same kind,
        /// share the compatibility id (or, without one, the id), and have a compatibility class in
        /// common (or neither has one).
        /// </summary>
        /// <param name="item">The item to compare with</param>
        /// <returns>True if the items are compatible, false otherwise</returns>
        public bool IsCompatible(Customizable item)
        {
            return item != null &&
                CompatibilityType == item.CompatibilityType &&
                (CompatibilityId != CompatibilityIds.NONE ? CompatibilityId == item.CompatibilityId : Id == item.Id) &&
                (CompatibilityClassList.Count == 0 && item.CompatibilityClassList.Count == 0 || CompatibilityClassList.Intersect(item.CompatibilityClassList).Any());
        }
    }
}
