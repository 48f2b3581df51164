/*
 * Defines the tree item that sits under a NodeModel. Each convenience constructor fills in
 * defaults and chains toward the nine-argument constructor, which hands everything to the base
 * item and tags the item as a sub-node matched at protocol scope.
 */
using ConfigurationStudio.Model;

namespace ConfigurationStudio
{
    public class SubNodeModel : ProjectTreeItemModel
    {
        /// <summary>
        /// Values are explicit, so reordering members does not change any stored id; the uint base
        /// matches the id parameter type.
        /// </summary>
        public enum SubNodeIds : uint
        {
            GenericRequestPacket = 0,
            GenericResponsePacket = 1,
            DiagnosticsObject = 2,
            Module = 3,
            TxnManualTrigger = 4,
            TxnReceivedEvent = 5
        }

        /// <summary>
        /// Defaults chain via 22, 24, 25 and 26 to: no image, no group, not consumable, removable,
        /// shown in object details.
        /// </summary>
        public SubNodeModel(NodeModel parentNode, uint id, string name) : this(parentNode, id, name, null) { }
        public SubNodeModel(NodeModel parentNode, uint id, string name, bool isConsumable) : this(parentNode, id, name, null, isConsumable) { }
        public SubNodeModel(NodeModel parentNode, uint id, string name, bool isConsumable, bool isRemovable) : this(parentNode, id, name, null, isConsumable, isRemovable) { }
        public SubNodeModel(NodeModel parentNode, uint id, string name, bool isConsumable, bool isRemovable, bool showInObjectDetails) : this(parentNode, id, name, null, isConsumable, isRemovable, showInObjectDetails) { }
        public SubNodeModel(NodeModel parentNode, uint id, string name, string imageUri) : this(parentNode, id, name, imageUri, false) { }
        /// <summary>
        /// The grouped form defaults to not consumable, removable and shown in object details.
        /// </summary>
        public SubNodeModel(NodeModel parentNode, uint id, string name, string imageUri, string groupName, string groupImageUri) : this(parentNode, id, name, imageUri, groupName, groupImageUri, false, true, true) { }
        public SubNodeModel(NodeModel parentNode, uint id, string name, string imageUri, bool isConsumable) : this(parentNode, id, name, imageUri, isConsumable, true) { }
        public SubNodeModel(NodeModel parentNode, uint id, string name, string imageUri, bool isConsumable, bool isRemovable) : this(parentNode, id, name, imageUri, isConsumable, isRemovable, true) { }
        public SubNodeModel(NodeModel parentNode, uint id, string name, string imageUri, bool isConsumable, bool isRemovable, bool showInObjectDetails) : this(parentNode, id, name, imageUri, null, null, isConsumable, isRemovable, showInObjectDetails) { }

        /// <summary>
        /// Every overload ends here; the two literal true values passed to the base are the same
        /// for all sub-nodes.
        /// </summary>
        public SubNodeModel(
            NodeModel parentNode,
            uint id,
            string name,
            string imageUri,
            string groupName,
            string groupImageUri,
            bool isConsumable,
            bool isRemovable,
            bool showInObjectDetails) : base(parentNode, id, true, name, imageUri, groupName, groupImageUri, true, isConsumable, isRemovable, showInObjectDetails)
        {
            CompatibilityType = CompatiblityTypes.SUB_NODE;
            HierarchyMatchScope = (uint)CompatibilityScopes.PROTOCOL;
        }

        /// <summary>
        /// Only the base copy constructor runs here; the two compatibility properties are not
        /// reassigned.
        /// </summary>
        public SubNodeModel(SubNodeModel subNode) : base(subNode) { }
    }
}
