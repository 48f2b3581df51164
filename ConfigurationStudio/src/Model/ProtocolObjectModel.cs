/*
 * Defines project-tree models for protocol objects and service objects. Each constructor hands its
 * arguments to ProjectTreeItemModel and then sets CompatibilityType and HierarchyMatchScope.
 * Shorter constructors fill defaults by chaining to longer ones: no image, not consumable,
 * removable and shown in object details. The match scope depends on the parent kind: node and
 * sub-node parents get PROTOCOL, protocol parents get NODE. ServiceObjectModel reuses the protocol
 * constructors and then overwrites the compatibility type. It also holds static checks that turn
 * two per-item value lists into a validation message or null.
 */
#region Using Directives

using System.Collections.Generic;

#endregion

namespace ConfigurationStudio.Model
{
    /// <summary>
    /// The NodeModel, SubNodeModel and ProtocolModel overload groups mirror each other, so a change
    /// to defaults or scope in one group usually needs the same change in the other two.
    /// </summary>
    public class ProtocolObjectModel
        : ProjectTreeItemModel
    {
        #region Constructor

        /// <summary>
        /// With only an id, name and imageUri are null and the chain ends at the seven-argument
        /// NodeModel constructor, so the object is non-consumable, removable and shown in object
        /// details.
        /// </summary>
        public ProtocolObjectModel(NodeModel parentNode, uint id)
            : this(parentNode, id, null, null)
        { }

        public ProtocolObjectModel(NodeModel parentNode, uint id, string name)
            : this(parentNode, id, name, null)
        { }

        public ProtocolObjectModel(NodeModel parentNode, uint id, string name, bool isConsumable)
            : this(parentNode, id, name, null, isConsumable)
        { }

        public ProtocolObjectModel(NodeModel parentNode, uint id, string name, bool isConsumable, bool isRemovable)
            : this(parentNode, id, name, null, isConsumable, isRemovable)
        { }

        public ProtocolObjectModel(NodeModel parentNode, uint id, string name, bool isConsumable, bool isRemovable, bool showInObjectDetails)
            : this(parentNode, id, name, null, isConsumable, isRemovable, showInObjectDetails)
        { }

        /// <summary>
        /// Supplies isConsumable false; the next two overloads then add isRemovable true and
        /// showInObjectDetails true before the base call.
        /// </summary>
        public ProtocolObjectModel(NodeModel parentNode, uint id, string name, string imageUri)
            : this(parentNode, id, name, imageUri, false)
        { }

        public ProtocolObjectModel(NodeModel parentNode, uint id, string name, string imageUri, bool isConsumable)
            : this(parentNode, id, name, imageUri, isConsumable, true)
        { }

        public ProtocolObjectModel(NodeModel parentNode, uint id, string name, string imageUri, bool isConsumable, bool isRemovable)
            : this(parentNode, id, name, imageUri, isConsumable, isRemovable, true)
        { }

        /// <summary>
        /// Terminal NodeModel overload. The compatibility fields are assigned after the base
        /// constructor, so a subclass constructor body still runs later and can overwrite them, as
        /// ServiceObjectModel does.
        /// </summary>
        public ProtocolObjectModel(NodeModel parentNode, uint id, string name, string imageUri, bool isConsumable, bool isRemovable, bool showInObjectDetails)
            : base(parentNode, id, true, name, imageUri, true, isConsumable, isRemovable, showInObjectDetails)
        {
            CompatibilityType = CompatiblityTypes.PROTOCOL_OBJECT;
            // A node-parented protocol object matches within PROTOCOL scope, unlike the NODE scope
            // used for protocol parents.
            HierarchyMatchScope = (uint)CompatibilityScopes.PROTOCOL;
        }

        /// <summary>
        /// This group overload passes isConsumable as false.
        /// </summary>
        public ProtocolObjectModel(NodeModel parentNode, uint id, string name, string imageUri, string groupName, string groupImageUri)
            :base(parentNode, id, true, name, imageUri, groupName, groupImageUri, true, false, true, true)
        {
            CompatibilityType = CompatiblityTypes.PROTOCOL_OBJECT;
            HierarchyMatchScope = (uint)CompatibilityScopes.PROTOCOL;
        }

        /// <summary>
        /// Group overloads skip the chain and call the base directly, fixing the last two flags
        /// (the positions that take isRemovable and showInObjectDetails in the non-group call) to
        /// true, so only consumability can be chosen.
        /// </summary>
        public ProtocolObjectModel(NodeModel parentNode, uint id, string name, string imageUri, string groupName, string groupImageUri, bool isConsumable)
            : base(parentNode, id, true, name, imageUri, groupName, groupImageUri, true, isConsumable, true, true)
        {
            CompatibilityType = CompatiblityTypes.PROTOCOL_OBJECT;
            HierarchyMatchScope = (uint)CompatibilityScopes.PROTOCOL;
        }

        /// <summary>
        /// SubNodeModel overloads repeat the NodeModel defaults and PROTOCOL scope exactly; only
        /// the parent type differs.
        /// </summary>
        public ProtocolObjectModel(SubNodeModel parentSubNode, uint id)
            : this(parentSubNode, id, null, null)
        { }

        public ProtocolObjectModel(SubNodeModel parentSubNode, uint id, string name)
            : this(parentSubNode, id, name, null)
        { }

        public ProtocolObjectModel(SubNodeModel parentSubNode, uint id, string name, bool isConsumable)
            : this(parentSubNode, id, name, null, isConsumable)
        { }

        public ProtocolObjectModel(SubNodeModel parentSubNode, uint id, string name, bool isConsumable, bool isRemovable)
            : this(parentSubNode, id, name, null, isConsumable, isRemovable)
        { }

        public ProtocolObjectModel(SubNodeModel parentSubNode, uint id, string name, bool isConsumable, bool isRemovable, bool showInObjectDetails)
            : this(parentSubNode, id, name, null, isConsumable, isRemovable, showInObjectDetails)
        { }

        public ProtocolObjectModel(SubNodeModel parentSubNode, uint id, string name, string imageUri)
            : this(parentSubNode, id, name, imageUri, false)
        { }

        public ProtocolObjectModel(SubNodeModel parentSubNode, uint id, string name, string imageUri, bool isConsumable)
            : this(parentSubNode, id, name, imageUri, isConsumable, true)
        { }

        public ProtocolObjectModel(SubNodeModel parentSubNode, uint id, string name, string imageUri, bool isConsumable, bool isRemovable)
            : this(parentSubNode, id, name, imageUri, isConsumable, isRemovable, true)
        { }

        public ProtocolObjectModel(SubNodeModel parentSubNode, uint id, string name, string imageUri, bool isConsumable, bool isRemovable, bool showInObjectDetails)
            : base(parentSubNode, id, true, name, imageUri, true, isConsumable, isRemovable, showInObjectDetails)
        {
            CompatibilityType = CompatiblityTypes.PROTOCOL_OBJECT;
            HierarchyMatchScope = (uint)CompatibilityScopes.PROTOCOL;
        }

        public ProtocolObjectModel(SubNodeModel parentSubNode, uint id, string name, string imageUri, string groupName, string groupImageUri, bool isConsumable)
            : base(parentSubNode, id, true, name, imageUri, groupName, groupImageUri, true, isConsumable, true, true)
        {
            CompatibilityType = CompatiblityTypes.PROTOCOL_OBJECT;
            HierarchyMatchScope = (uint)CompatibilityScopes.PROTOCOL;
        }

        public ProtocolObjectModel(ProtocolModel parentProtocol, uint id)
            : this(parentProtocol, id, null, null)
        { }

        public ProtocolObjectModel(ProtocolModel parentProtocol, uint id, string name)
            : this(parentProtocol, id, name, null)
        { }

        public ProtocolObjectModel(ProtocolModel parentProtocol, uint id, string name, bool isConsumable)
            : this(parentProtocol, id, name, null, isConsumable)
        { }

        public ProtocolObjectModel(ProtocolModel parentProtocol, uint id, string name, bool isConsumable, bool isRemovable)
            : this(parentProtocol, id, name, null, isConsumable, isRemovable)
        { }

        public ProtocolObjectModel(ProtocolModel parentProtocol, uint id, string name, bool isConsumable, bool isRemovable, bool showInObjectDetails)
            : this(parentProtocol, id, name, null, isConsumable, isRemovable, showInObjectDetails)
        { }

        public ProtocolObjectModel(ProtocolModel parentProtocol, uint id, string name, string imageUri)
            : this(parentProtocol, id, name, imageUri, false)
        { }

        public ProtocolObjectModel(ProtocolModel parentProtocol, uint id, string name, string imageUri, bool isConsumable)
            : this(parentProtocol, id, name, imageUri, isConsumable, true)
        { }

        /// <summary>
        /// Unlike the Node and SubNode chains, this overload calls the base directly with
        /// showInObjectDetails true instead of forwarding to the seven-argument version; the
        /// resulting object is the same.
        /// </summary>
        public ProtocolObjectModel(ProtocolModel parentProtocol, uint id, string name, string imageUri, bool isConsumable, bool isRemovable)
            : base(parentProtocol, id, true, name, imageUri, true, isConsumable, isRemovable, true)
        {
            CompatibilityType = CompatiblityTypes.PROTOCOL_OBJECT;
            // Objects parented by a protocol get NODE scope instead of PROTOCOL.
            HierarchyMatchScope = (uint)CompatibilityScopes.NODE;
        }

        public ProtocolObjectModel(ProtocolModel parentProtocol, uint id, string name, string imageUri, bool isConsumable, bool isRemovable, bool showInObjectDetails)
            : base(parentProtocol, id, true, name, imageUri, true, isConsumable, isRemovable, showInObjectDetails)
        {
            CompatibilityType = CompatiblityTypes.PROTOCOL_OBJECT;
            HierarchyMatchScope = (uint)CompatibilityScopes.NODE;
        }

        public ProtocolObjectModel(ProtocolModel parentProtocol, uint id, string name, string imageUri, string groupName, string groupImageUri, bool isConsumable)
            : base(parentProtocol, id, true, name, imageUri, groupName, groupImageUri, true, isConsumable, true, true)
        {
            CompatibilityType = CompatiblityTypes.PROTOCOL_OBJECT;
            HierarchyMatchScope = (uint)CompatibilityScopes.NODE;
        }
        /// <summary>
        /// Constructor for the protocol object model
        /// </summary>
        /// <param name="protocolObject"></param>
        public ProtocolObjectModel(ProtocolObjectModel protocolObject)
            : base(protocolObject)
        { }

        #endregion
    }

    /// <summary>
    /// Most constructors reuse the protocol chain for their parent type and then replace
    /// CompatibilityType with SERVICE_OBJECT, keeping the same scope rule per parent kind.
    /// </summary>
    public class ServiceObjectModel
        : ProtocolObjectModel
    {
        #region Constructor

        /// <summary>
        /// Overloads without isConsumable pass false, and all the short NodeModel forms funnel into
        /// the five-argument NodeModel constructor below.
        /// </summary>
        public ServiceObjectModel(NodeModel parentNode, uint id)
            : this(parentNode, id, null, null, false)
        { }

        public ServiceObjectModel(NodeModel parentNode, uint id, bool isConsumable)
            : this(parentNode, id, null, null, isConsumable)
        { }

        public ServiceObjectModel(NodeModel parentNode, uint id, string name)
            : this(parentNode, id, name, null, false)
        { }

        public ServiceObjectModel(NodeModel parentNode, uint id, string name, bool isConsumable)
            : this(parentNode, id, name, null, isConsumable)
        { }

        public ServiceObjectModel(NodeModel parentNode, uint id, string name, string imageUri, string groupName, string groupImageUri)
            :base(parentNode, id, name, imageUri, groupName, groupImageUri)
        {}

        /// <summary>
        /// The base chain has already set PROTOCOL_OBJECT with PROTOCOL scope. These assignments
        /// run after it, so they overwrite the type, while the scope is set again to the same
        /// value.
        /// </summary>
        public ServiceObjectModel(NodeModel parentNode, uint id, string name, string imageUri, bool isConsumable)
            : base(parentNode, id, name, imageUri, isConsumable)
        {
            CompatibilityType = CompatiblityTypes.SERVICE_OBJECT;
            HierarchyMatchScope = (uint)CompatibilityScopes.PROTOCOL;
        }

        public ServiceObjectModel(ProtocolModel parentProtocol, uint id)
            : this(parentProtocol, id, null, null, false)
        { }

        public ServiceObjectModel(ProtocolModel parentProtocol, uint id, bool isConsumable)
            : this(parentProtocol, id, null, null, isConsumable)
        { }

        public ServiceObjectModel(ProtocolModel parentProtocol, uint id, string name)
            : this(parentProtocol, id, name, null, false)
        { }

        public ServiceObjectModel(ProtocolModel parentProtocol, uint id, string name, bool isConsumable)
            : this(parentProtocol, id, name, null, isConsumable)
        { }

        /// <summary>
        /// The base chain ends at the protocol-parented ProtocolObjectModel constructor, which
        /// already chose NODE scope; this body keeps that scope and switches the type to
        /// SERVICE_OBJECT.
        /// </summary>
        public ServiceObjectModel(ProtocolModel parentProtocol, uint id, string name, string imageUri, bool isConsumable)
            : base(parentProtocol, id, name, imageUri, isConsumable)
        {
            CompatibilityType = CompatiblityTypes.SERVICE_OBJECT;
            HierarchyMatchScope = (uint)CompatibilityScopes.NODE;
        }

        /// <summary>
        /// Constructor for the service object model
        /// </summary>
        public ServiceObjectModel(ServiceObjectModel serviceObject)
            : base(serviceObject)
        { }

        #endregion

        #region Public Helper Methods

        /// <summary>
        /// Returns an error message when some index has both entries disabled, otherwise null. An
        /// entry counts as disabled only if SafeConvert.ToInt32 gives DISABLED and
        /// SafeConvert.ToBoolean gives false. Null lists or lists of different lengths skip the
        /// check and yield null. Example: if index 0 of both lists passes both tests, the message
        /// is set there.
        /// </summary>
        public static string CheckReadWriteFunctions(List<object> valueList1, List<object> valueList2)
        {
            string returnString = null;

            if (valueList1 != null && valueList2 != null && valueList1.Count == valueList2.Count)
            {
                for (int i = 0; i < valueList1.Count; i++)
                {
                    if (SafeConvert.ToInt32(valueList1[i]) == (int)DisableEnableValueTypes.DISABLED
                        && SafeConvert.ToInt32(valueList2[i]) == (int)DisableEnableValueTypes.DISABLED
                        && !SafeConvert.ToBoolean(valueList1[i])
                        && !SafeConvert.ToBoolean(valueList2[i]))
                    {
                        // Later matching indices overwrite this with identical text, so the result
                        // shows neither how many items failed nor which ones.
                        returnString = "Both read and write functions cannot be disabled.";
                    }
                }
            }

            return returnString;
        }

        /// <summary>
        /// Only valueList1 is inspected per index, and valueList2 matters just for the null and
        /// equal-length guard. A length mismatch therefore returns null even when valueList1 holds
        /// a disabled write entry.
        /// </summary>
        public static string CheckRelinquishWriteEn(List<object> valueList1, List<object> valueList2)
        {
            string returnString = null;

            if (valueList1 != null && valueList2 != null && valueList1.Count == valueList2.Count)
            {
                for (int i = 0; i < valueList1.Count; i++)
                {
                    if (SafeConvert.ToInt32(valueList1[i]) == (int)DisableEnableValueTypes.DISABLED
                        && !SafeConvert.ToBoolean(valueList1[i]))
                    {
                        returnString = "The write function must be enabled when using a relinquish priority trigger.";
                    }
                }
            }

            return returnString;
        }

        /// <summary>
        /// Follows the relinquish check's rule with a different message: any valueList1 entry that
        /// is disabled by both conversions yields the message, and null or mismatched lists yield
        /// null.
        /// </summary>
        public static string CheckReleaseWriteEn(List<object> valueList1, List<object> valueList2)
        {
            string returnString = null;

            if (valueList1 != null && valueList2 != null && valueList1.Count == valueList2.Count)
            {
                for (int i = 0; i < valueList1.Count; i++)
                {
                    if (SafeConvert.ToInt32(valueList1[i]) == (int)DisableEnableValueTypes.DISABLED
                        && !SafeConvert.ToBoolean(valueList1[i]))
                    {
                        returnString = "The write function must be enabled when using an override release trigger.";
                    }
                }
            }

            return returnString;
        }

        #endregion
    }
}
