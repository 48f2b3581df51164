/*
 * Models a protocol tree node that starts with no sub-node support, the NODE compatibility type
 * and sibling-scoped hierarchy matching. Every shorthand constructor chains to the six-argument
 * one and fills in defaults. The copy constructor carries SupportsSubNodes across from the source
 * node.
 */
using ConfigurationStudio.Model;

namespace ConfigurationStudio
{
    public class NodeModel : ProjectTreeItemModel
    {
        #region Constructors

        /// <summary>
        /// Passing null for both strings resolves to the (name, imageUri) overload. The chain then
        /// ends with id 0, no name or image, not consumable and removable.
        /// </summary>
        public NodeModel(ProtocolModel parentProtocol)
            : this(parentProtocol, null, null)
        {
        }

        public NodeModel(ProtocolModel parentProtocol, string name)
            : this(parentProtocol, name, null)
        {
        }

        /// <summary>
        /// The null picks the uint-plus-two-strings overload, so the node gets no image,
        /// isConsumable false and isRemovable true.
        /// </summary>
        public NodeModel(ProtocolModel parentProtocol, uint id, string name)
            : this(parentProtocol, id, name, null)
        {
        }

        public NodeModel(ProtocolModel parentProtocol, string name, bool isConsumable)
            : this(parentProtocol, name, null, isConsumable)
        {
        }

        public NodeModel(ProtocolModel parentProtocol, uint id, string name, bool isConsumable)
            : this(parentProtocol, id, name, null, isConsumable)
        {
        }

        /// <summary>
        /// Skips the image overloads and goes straight to the full constructor with id 0 and no
        /// image.
        /// </summary>
        public NodeModel(ProtocolModel parentProtocol, string name, bool isConsumable, bool isRemovable)
            : this(parentProtocol, 0, name, null, isConsumable, isRemovable)
        {
        }

        public NodeModel(ProtocolModel parentProtocol, uint id, string name, bool isConsumable, bool isRemovable)
            : this(parentProtocol, id, name, null, isConsumable, isRemovable)
        {
        }

        public NodeModel(ProtocolModel parentProtocol, string name, string imageUri)
            : this(parentProtocol, name, imageUri, false)
        {
        }

        public NodeModel(ProtocolModel parentProtocol, uint id, string name, string imageUri)
            : this(parentProtocol, id, name, imageUri, false)
        {
        }

        /// <summary>
        /// Overloads without an id end with 0 here, and every overload that omits isRemovable
        /// passes true.
        /// </summary>
        public NodeModel(ProtocolModel parentProtocol, string name, string imageUri, bool isConsumable)
            : this(parentProtocol, 0, name, imageUri, isConsumable, true)
        {
        }

        public NodeModel(ProtocolModel parentProtocol, uint id, string name, string imageUri, bool isConsumable)
            : this(parentProtocol, id, name, imageUri, isConsumable, true)
        {
        }

        /// <summary>
        /// All constructors except the copy constructor end here. The body runs after the base
        /// constructor, so these three settings are what a new node starts with.
        /// </summary>
        public NodeModel(ProtocolModel parentProtocol, uint id, string name, string imageUri, bool isConsumable, bool isRemovable)
            : base(parentProtocol, id, true, name, imageUri, true, isConsumable, isRemovable, true)
        {
            SupportsSubNodes = false;

            CompatibilityType = CompatiblityTypes.NODE;
            HierarchyMatchScope = MatchScopes.Siblings;
        }

        /// <summary>
        /// Only SupportsSubNodes is copied in this body; everything else comes from base(node), and
        /// the full constructor's body does not run.
        /// </summary>
        public NodeModel(NodeModel node)
            : base(node)
        {
            SupportsSubNodes = node.SupportsSubNodes;
        }

        #endregion Constructors

        public bool SupportsSubNodes { get; set; }

        /// <summary>
        /// Values run 0 to 11 in declared order, and Other is set apart at 4294967294, one below
        /// uint.MaxValue.
        /// </summary>
        public enum NodeIds : uint
        {
            Node                    = 00,
            ConnectionObject        = 01,
            ConnectionObject2       = 02,
            CyclicData              = 03,
            CyclicData2             = 04,
            ReplyTransaction        = 05,
            Transaction             = 06,
            RemoteDevice            = 07,
            Profile1                = 08,
            Profile2                = 09,
            AcceptPolicy            = 10,
            RejectPolicy            = 11,
            Other                   = 4294967294
        }
    }
}
