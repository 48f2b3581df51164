using static ConfigurationStudio.Model.DatabaseModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

/// Namespace containing all classes that model application data
namespace ConfigurationStudio.Model
{
    /// <summary>
    /// Abstract class serving as the framework for the model of a tree item in the project explorer, features built in functions to 
    /// be overridden, public fields such as parent node, children nodes and xml entries, and public properties such as 
    /// rights and flags control how new items can be added as a child
    /// </summary>
    public abstract class ProjectTreeItemModel : Customizable
    {
        public ProjectTreeItemModel Parent
        {
            get;
            private set;
        }
        public List<ProjectTreeItemModel> Children
        {
            get;
            private set;
        }

        // Implicit children allow us to return an item in InsertItem, whose children will be able to be found in 
        // order to set the parent of the children returned in the GeneratePreviewItems/LoadItem functions so the scope is not lost.
        public List<ProjectTreeItemModel> ImplicitChildren
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets a list of child nodes which have been parsed.  
        /// Due to this being a shallow copy, children of the child node are the same instance as the item in the Children/ImplicitChildren lists.
        /// </summary>
        public List<ProjectTreeItemModel> ParsedChildren
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets an index representing where this child is pointing to in the configuration file 
        /// </summary>
        public int ParsedOrder
        {
            get;
            private set;
        }
        /// <summary>
        /// Read on the parent while loading: false ends the search after the first parsed child.
        /// </summary>
        public bool SupportsMultipleChildren
        {
            get;
            private set;
        }
        /// <summary>
        /// While loading, a consumable child keeps at most one parsed instance per call.
        /// </summary>
        public bool IsConsumable
        {
            get;
            private set;
        }
        public bool IsRemovable
        {
            get;
            private set;
        }

        /// <summary>
        /// A copyable item can also return a list of items in the InsertItem function.
        /// Used for items such as groups that are not directly added to the configuration tree
        /// </summary>
        public virtual bool IsCopyable
        {
            // Overridable. The lookup uses concrete type and Id, the same key
            // LoadConfigurationNode uses when it prefers an implicit child.
            get
            {
                /// If the item does not have a parent 
                /// OR The item's parent does not have any implicit children 
                /// OR The item's parent does not have any implicit children of the same type and id as this item
                /// The hierarchy match is not checked since the implicit children are the "metadata" only (configuration structure) and not the parsed items
                if (Parent == null || Parent.ImplicitChildren == null || Parent.ImplicitChildren.Find(match => match.GetType() == GetType() && match.Id == Id) == null) 
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Gets or sets a flag indicating whether or an object should be shown as a 
        /// child node for its parent in the tree in the designer
        /// </summary>
        public bool IsHidden
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a flag indicating whether or not an object should be expanded
        /// when the configuration tree is generated for the first time
        /// </summary>
        public bool IsExpandedByDefault
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a flag indicating whether or not the item is a placeholder element for 
        /// a protocol or device. 
        /// </summary>
        public bool ReplacesPlaceholder
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the id of the placeholder replaced by this item
        /// </summary>
        public uint PlaceholderId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets thefalg to show the item in the object details page
        /// </summary>
        public bool ShowInObjectDetails
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets a list of mapping groups which group object database mappings into 
        /// a group with the same name and allow based on the overlap level and the overlap type
        /// to search down to their child nodes for protocol mappings and sub node mappings
        /// </summary>
        public List<DatabaseMappingGroup> DatabaseMappings
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the list of setting models for this item
        /// </summary>
        public List<SettingModel> Settings
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the list of XmlEntryModels that represent the xml content for this project tree item
        /// </summary>
        public List<KeyValuePair<int, XmlEntryModel>> XmlEntries
        {
            // The int key names the root entry in the parent's RootXmlEntries that this entry is
            // attached to; several entries may share a key.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Dictionary of Xml entries that represent the root nodes for the configuration xml
        /// </summary>
        public Dictionary<int, XmlEntryModel> RootXmlEntries
        {
            // The keys here decide which child entries AddToXmlTree and PopulateWithChildren
            // attach; entries with any other key are dropped.
            get;
            set;
        }

        /// <summary>
        /// Gets the list of validation ids that can be used to check for validation between this object and other objects in its validation scope
        /// </summary>
        public List<Tuple<uint,uint>> ValidationMembershipIds
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the list of validation functions that can be used to check for validation between this object and other objects in its validation scope 
        /// </summary>
        public Dictionary<uint, Func<List<object>, List<object>, string>> ValidationFunctions
        {
            // The static validators below fit this signature: they return null when the values
            // pass and a message otherwise.
            get;
            private set;
        }

        /// <summary>
        /// Gets the dictionary of object usage capacity information
        /// </summary>
        public Dictionary<ObjectUsageLevels, UsageCapacityDetails> ObjectUsageCapacity
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the dictionary of object usage
        /// </summary>
        public Dictionary<ObjectUsageLevels, int> ObjectUsage
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets whether or not the item should take on the max child usage of its children
        /// </summary>
        public bool UseMaxChildObjectUsage
        {
            get;
            set; 
        }

        /// <summary>
        /// Gets or sets the hierarchy matching scope. This can be used in non unique tag name hierarchy's to determine 
        /// how far up in the tree a match should be done in order to determine if it is a true match (e.g. in some cases an item could have a parent with the same tag but a different id which means this is a different object)
        /// </summary>
        public uint HierarchyMatchScope
        {
            // 0 limits IsHierarchyMatch to comparing the items' own Ids.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a flag indicating whether or not the details generator should sim as a root item
        /// preventing item from having its contents appended to its parent(s)
        /// </summary>
        public bool? IsDetailsGeneratorRootOverride
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a flag overriding whether or not the details generator appends the item's contents
        /// to its parent(s)
        /// </summary>
        public bool? AppendsToParentDetailsOverride
        {
            get;
            set;
        }

        /// <summary>
        /// Constructor to initialize a new Project Tree Item Model
        /// </summary>
        public ProjectTreeItemModel() : this(null, NO_ID, true, null, null) {}

        /// <summary>
        /// Constructor to initialize a new Project Tree Item Model
        /// </summary>
        /// <param name="name">The name of the configuration item</param>
        public ProjectTreeItemModel(string name) : this(name, null) {}

        /// <summary>
        /// Constructor to initialize a new Project Tree Item Model
        /// </summary>
        /// <param name="name">The name of the configuration item</param>
        /// <param name="imageUri">The path to an icon in the UI to show for the item in the designer</param>
        public ProjectTreeItemModel(string name, string imageUri) : this(null, NO_ID, name, imageUri) {}

        /// <summary>
        /// Constructor to initialize a new Project Tree Item Model
        /// </summary>
        /// <param name="name">The name of the configuration item</param>
        /// <param name="supportsMultipleChildren">A flag indicating whether more items matching this item's type and id can be created as children for its parent</param>
        public ProjectTreeItemModel(string name, bool supportsMultipleChildren) : this(name, null, supportsMultipleChildren) {}

        /// <summary>
        /// Constructor to initialize a new Project Tree Item Model
        /// </summary>
        /// <param name="name">The name of the configuration item</param>
        /// <param name="imageUri">The path to an icon in the UI to show for the item in the designer</param> 
        /// <param name="supportsMultipleChildren">A flag indicating whether more items matching this item's type and id can be created as children for its parent</param>
        public ProjectTreeItemModel(string name, string imageUri, bool supportsMultipleChildren) : this(null, NO_ID, name, imageUri, supportsMultipleChildren) {}

        /// <summary>
        /// Constructor to initialize a new Project Tree Item Model
        /// </summary>
        /// <param name="name">The name of the configuration item</param>
        /// <param name="imageUri">The path to an icon in the UI to show for the item in the designer</param>
        /// <param name="supportsMultipleChildren">A flag indicating whether more items matching this item's type and id can be created as children for its parent</param>
        /// <param name="isRemovable">A flag indicating whether or not the item can be removed from its parent</param>
        /// <param name="showInObjectDetails">A flag to show this item in the object details page</param>
        public ProjectTreeItemModel(string name, string imageUri, bool supportsMultipleChildren, bool isRemovable, bool showInObjectDetails) : this(null, NO_ID, true, name, imageUri, supportsMultipleChildren, false, isRemovable, showInObjectDetails) { }

        /// <summary>
        /// Constructor to initialize a new Project Tree Item Model
        /// </summary>
        /// <param name="parent">The project tree item's parent</param>
        /// <param name="name">The name of the configuration item</param>
        /// <param name="imageUri">The path to an icon in the UI to show for the item in the designer</param>
        public ProjectTreeItemModel(ProjectTreeItemModel parent, string name, string imageUri) : this(parent, NO_ID, name, imageUri) {}

        /// <summary>
        /// Constructor to initialize a new Project Tree Item Model
        /// </summary>
        /// <param name="parent">The project tree item's parent</param>
        /// <param name="name">The name of the configuration item</param>
        /// <param name="imageUri">The path to an icon in the UI to show for the item in the designer</param>
        /// <param name="supportsMultipleChildren">A flag indicating whether more items matching this item's type and id can be created as children for its parent</param>
        public ProjectTreeItemModel(ProjectTreeItemModel parent, string name, string imageUri, bool supportsMultipleChildren) : this(parent, NO_ID, name, imageUri, supportsMultipleChildren) {}

        /// <summary>
        /// Constructor to initialize a new Project Tree Item Model
        /// </summary>
        /// <param name="parent">The project tree item's parent</param>
        /// <param name="name">The name of the configuration item</param>
        /// <param name="imageUri">The path to an icon in the UI to show for the item in the designer</param>
        /// <param name="supportsMultipleChildren">A flag indicating whether more items matching this item's type and id can be created as children for its parent</param>
        /// <param name="isConsumable">A flag indicating whether or not this item can be consumed by another item when being added (e.g. when setting all children of a node such as MCP registry)</param>
        public ProjectTreeItemModel(ProjectTreeItemModel parent, string name, string imageUri, bool supportsMultipleChildren, bool isConsumable) : this(parent, NO_ID, true, name, imageUri, supportsMultipleChildren, isConsumable) {}

        /// <summary>
        /// Constructor to initialize a new Project Tree Item Model
        /// </summary>
        /// <param name="parent">The project tree item's parent</param>
        /// <param name="name">The name of the configuration item</param>
        /// <param name="imageUri">The path to an icon in the UI to show for the item in the designer</param>
        /// <param name="supportsMultipleChildren">A flag indicating whether more items matching this item's type and id can be created as children for its parent</param>
        /// <param name="isConsumable">A flag indicating whether or not this item can be consumed by another item when being added (e.g. when setting all children of a node such as MCP registry)</param>   
        /// <param name="isRemovable">A flag indicating whether or not the item can be removed from its parent</param>
        /// <param name="showInObjectDetails">A flag to show this item in the object details page</param>
        public ProjectTreeItemModel(ProjectTreeItemModel parent, string name, string imageUri, bool supportsMultipleChildren, bool isConsumable, bool isRemovable, bool showInObjectDetails) 
            : this(parent, NO_ID, true, name, imageUri, supportsMultipleChildren, isConsumable, isRemovable, showInObjectDetails) { }

        /// <summary>
        /// Constructor to initialize a new Project Tree Item Model
        /// </summary>
        /// <param name="parent">The project tree item's parent</param>
        /// <param name="id">The id for the item (e.g. device ID)</param>
        /// <param name="name">The name of the configuration item</param>
        public ProjectTreeItemModel(ProjectTreeItemModel parent, uint id, string name) : this(parent, id, true, name, null) {}

        /// <summary>
        /// Constructor to initialize a new Project Tree Item Model
        /// </summary>
        /// <param name="parent">The project tree item's parent</param>
        /// <param name="id">The id for the item (e.g. device ID)</param>
        /// <param name="name">The name of the configuration item</param>
        /// <param name="supportsMultipleChildren">A flag indicating whether more items matching this item's type and id can be created as children for its parent</param>
        public ProjectTreeItemModel(ProjectTreeItemModel parent, uint id, string name, bool supportsMultipleChildren) : this(parent, id, true, name, null, supportsMultipleChildren) {}

        /// <summary>
        /// Constructor to initialize a new Project Tree Item Model
        /// </summary>
        /// <param name="parent">The project tree item's parent</param>
        /// <param name="id">The id for the item (e.g. device ID)</param>
        /// <param name="name">The name of the configuration item</param>
        /// <param name="imageUri">The path to an icon in the UI to show for the item in the designer</param> 
        public ProjectTreeItemModel(ProjectTreeItemModel parent, uint id, string name, string imageUri) : this(parent, id, true, name, imageUri) {}

        /// <summary>
        /// Constructor to initialize a new Project Tree Item Model
        /// </summary>
        /// <param name="parent">The project tree item's parent</param>
        /// <param name="id">The id for the item (e.g. device ID)</param>
        /// <param name="name">The name of the configuration item</param>
        /// <param name="imageUri">The path to an icon in the UI to show for the item in the designer</param> 
        /// <param name="supportsMultipleChildren">A flag indicating whether more items matching this item's type and id can be created as children for its parent</param>
        public ProjectTreeItemModel(ProjectTreeItemModel parent, uint id, string name, string imageUri, bool supportsMultipleChildren) : this(parent, id, true, name, imageUri, supportsMultipleChildren) {}

        /// <summary>
        /// Constructor to initialize a new Project Tree Item Model
        /// </summary>
        /// <param name="parent">The project tree item's parent</param>
        /// <param name="id">The id for the item (e.g. device ID)</param>
        /// <param name="enabled">A flag indicating whether this item is enabled in the configuration or not</param>
        /// <param name="name">The name of the configuration item</param>
        /// <param name="imageUri">The path to an icon in the UI to show for the item in the designer</param> 
        public ProjectTreeItemModel(ProjectTreeItemModel parent, uint id, bool enabled, string name, string imageUri) : this(parent, id, enabled, name, imageUri, false) {}

        /// <summary>
        /// Constructor to initialize a new Project Tree Item Model
        /// </summary>
        /// <param name="parent">The project tree item's parent</param>
        /// <param name="id">The id for the item (e.g. device ID)</param>
        /// <param name="enabled">A flag indicating whether this item is enabled in the configuration or not</param>
        /// <param name="name">The name of the configuration item</param>
        /// <param name="imageUri">The path to an icon in the UI to show for the item in the designer</param>
        /// <param name="supportsMultipleChildren">A flag indicating whether more items matching this item's type and id can be created as children for its parent</param>
        public ProjectTreeItemModel(ProjectTreeItemModel parent, uint id, bool enabled, string name, string imageUri, bool supportsMultipleChildren) : this(parent, id, enabled, name, imageUri, supportsMultipleChildren, false) {}

        /// <summary>
        /// Constructor to initialize a new Project Tree Item Model
        /// </summary>
        /// <param name="parent">The project tree item's parent</param>
        /// <param name="id">The id for the item (e.g. device ID)</param>
        /// <param name="enabled">A flag indicating whether this item is enabled in the configuration or not</param>
        /// <param name="name">The name of the configuration item</param>
        /// <param name="imageUri">The path to an icon in the UI to show for the item in the designer</param>
        /// <param name="supportsMultipleChildren">A flag indicating whether more items matching this item's type and id can be created as children for its parent</param>
        /// <param name="isConsumable">A flag indicating whether or not this item can be consumed by another item when being added (e.g. when setting all children of a node such as MCP registry)</param>
        public ProjectTreeItemModel(ProjectTreeItemModel parent, uint id, bool enabled, string name, string imageUri, bool supportsMultipleChildren, bool isConsumable) : this(parent, id, enabled, name, imageUri, supportsMultipleChildren, isConsumable, true, true) {}

        /// <summary>
        /// Constructor to initialize a new Project Tree Item Model
        /// </summary>
        /// <param name="parent">The project tree item's parent</param>
        /// <param name="id">The id for the item (e.g. device ID)</param>
        /// <param name="enabled">A flag indicating whether this item is enabled in the configuration or not</param>
        /// <param name="name">The name of the configuration item</param>
        /// <param name="imageUri">The path to an icon in the UI to show for the item in the designer</param>
        /// <param name="supportsMultipleChildren">A flag indicating whether more items matching this item's type and id can be created as children for its parent</param>
        /// <param name="isConsumable">A flag indicating whether or not this item can be consumed by another item when being added (e.g. when setting all children of a node such as MCP registry)</param>
        /// <param name="isRemovable">A flag indicating whether or not the item can be removed from its parent</param>
        /// <param name="showInObjectDetails">A flag to show this item in the object details page</param>
        public ProjectTreeItemModel(ProjectTreeItemModel parent, uint id, bool enabled, string name, string imageUri, bool supportsMultipleChildren, bool isConsumable, bool isRemovable, bool showInObjectDetails) : this(parent, id, enabled, name, imageUri, null, null, supportsMultipleChildren, isConsumable, isRemovable, showInObjectDetails) { }

        /// <summary>
        /// Constructor to initialize a new Project Tree Item Model
        /// </summary>
        /// <param name="parent">The project tree item's parent</param>
        /// <param name="id">The id for the item (e.g. device ID)</param>
        /// <param name="enabled">A flag indicating whether this item is enabled in the configuration or not</param>
        /// <param name="name">The name of the configuration item</param>
        /// <param name="imageUri">The path to an icon in the UI to show for the item in the designer</param>
        /// <param name="groupName">The name of a group that this item can be put into in the add items lightbox</param>
        /// <param name="groupImageUri">The path to an icon to show in the add items lightbox</param>
        /// <param name="supportsMultipleChildren">A flag indicating whether more items matching this item's type and id can be created as children for its parent</param>
        /// <param name="isConsumable">A flag indicating whether or not this item can be consumed by another item when being added (e.g. when setting all children of a node such as MCP registry)</param>
        /// <param name="isRemovable">A flag indicating whether or not the item can be removed from its parent</param>
        /// <param name="showInObjectDetails">A flag to show this item in the object details page</param>
        public ProjectTreeItemModel(ProjectTreeItemModel parent, uint id, bool enabled, string name, string imageUri, string groupName, string groupImageUri, bool supportsMultipleChildren, bool isConsumable, bool isRemovable, bool showInObjectDetails) : base(id, enabled, name, imageUri, groupName, groupImageUri)
        {
            // Every collection is created here, so collections without a public setter are never
            // null for an item built by these constructors. Unless a constructor passes explicit
            // values, items are enabled, removable, shown in object details and not consumable.
            Parent = parent;
            Children = new List<ProjectTreeItemModel>();
            ImplicitChildren = new List<ProjectTreeItemModel>();
            ParsedChildren = new List<ProjectTreeItemModel>();
            // -1 marks an item not yet placed by LoadConfigurationNode; parsed clones get the
            // index of their match.
            ParsedOrder = -1;
            SupportsMultipleChildren = supportsMultipleChildren;
            IsConsumable = isConsumable;
            IsRemovable = isRemovable;
            IsHidden = false;
            IsExpandedByDefault = true;
            ReplacesPlaceholder = false;
            PlaceholderId = 0;
            ShowInObjectDetails = showInObjectDetails;
            DatabaseMappings = new List<DatabaseMappingGroup>();
            Settings = new List<SettingModel>();
            XmlEntries = new List<KeyValuePair<int, XmlEntryModel>>();
            RootXmlEntries = new Dictionary<int, XmlEntryModel>();
            ValidationMembershipIds = new List<Tuple<uint, uint>>();
            ValidationFunctions = new Dictionary<uint, Func<List<object>, List<object>, string>>();
            ObjectUsageCapacity = new Dictionary<ObjectUsageLevels, UsageCapacityDetails>();
            ObjectUsage = new Dictionary<ObjectUsageLevels, int>();
            UseMaxChildObjectUsage = false;
            HierarchyMatchScope = 0;
            IsDetailsGeneratorRootOverride = null;
            AppendsToParentDetailsOverride = null;
            // The parent's current compatibility classes are copied once; classes added to the
            // parent later do not reach this item.
            if (Parent != null)
            {
                CompatibilityClassList.AddRange(Parent.CompatibilityClassList);
            }
        }

        /// <summary>
        /// Copy Constructor to copy the project tree item
        /// </summary>
        /// <param name="item">The project tree item to copy</param>
        public ProjectTreeItemModel(ProjectTreeItemModel item)
            : base(item)
        {
            // The copy shares Parent and the child item instances. The three child lists are new
            // lists holding the same items, so adding or removing children on the copy leaves the
            // source's lists alone, while changes made inside a child show in both.
            Parent = item.Parent;
            Children = new List<ProjectTreeItemModel>(item.Children);
            ImplicitChildren = new List<ProjectTreeItemModel>(item.ImplicitChildren);
            ParsedChildren = new List<ProjectTreeItemModel>(item.ParsedChildren);
            ParsedOrder = item.ParsedOrder;
            SupportsMultipleChildren = item.SupportsMultipleChildren;
            IsConsumable = item.IsConsumable;
            IsRemovable = item.IsRemovable;
            IsHidden = item.IsHidden;
            IsExpandedByDefault = item.IsExpandedByDefault;
            ReplacesPlaceholder = item.ReplacesPlaceholder;
            PlaceholderId = item.PlaceholderId;
            ShowInObjectDetails = item.ShowInObjectDetails;
            // A new dictionary, but the validation delegates themselves are the same ones the
            // source holds.
            ValidationFunctions = new Dictionary<uint, Func<List<object>, List<object>, string>>(item.ValidationFunctions);
            ValidationMembershipIds = new List<Tuple<uint, uint>>(item.ValidationMembershipIds);
            ObjectUsageCapacity = new Dictionary<ObjectUsageLevels, UsageCapacityDetails>(item.ObjectUsageCapacity);
            ObjectUsage = new Dictionary<ObjectUsageLevels, int>(item.ObjectUsage);
            UseMaxChildObjectUsage = item.UseMaxChildObjectUsage; 
            HierarchyMatchScope = item.HierarchyMatchScope;
            IsDetailsGeneratorRootOverride = item.IsDetailsGeneratorRootOverride; 
            AppendsToParentDetailsOverride = item.AppendsToParentDetailsOverride;

            // Settings are copied first because the database mappings and XML entries below are
            // bound to these new instances.
            Settings = new List<SettingModel>();
            if (item.Settings != null)
            {
                // Create new setting models for each of the settings
                foreach (SettingModel setting in item.Settings)
                {
                    Settings.Add(new SettingModel(setting));
                }
            }

            DatabaseMappings = new List<DatabaseMappingGroup>();
            if (item.DatabaseMappings != null)
            {
                // Create new database object models for each of the database mappings
                // These database mapping models depend on setting instances with the same reference, this is why the settings 
                // are created prior to the database models
                foreach (DatabaseMappingGroup mappingGroup in item.DatabaseMappings)
                {
                    Dictionary<DatabaseMapping.DatabaseMappingTypes, DatabaseMapping> typeMappings = new Dictionary<DatabaseMapping.DatabaseMappingTypes, DatabaseMapping>();

                    foreach (KeyValuePair<DatabaseMapping.DatabaseMappingTypes, DatabaseMapping> typeMapping in mappingGroup.DatabaseMappings)
                    {
                        DatabaseMapping mapping = new DatabaseMapping(typeMapping.Value, Settings);
                        typeMappings.Add(typeMapping.Key, mapping);
                    }
                    
                    // Group properties are carried over unchanged; only the per-type mappings are
                    // rebuilt.
                    DatabaseMappings.Add(new DatabaseMappingGroup(mappingGroup.MappingName, mappingGroup.CanOverlap, mappingGroup.MaxOverlaplevel, mappingGroup.AllowsDirectionalOverlap, typeMappings));
                }
            }
            
            XmlEntries = new List<KeyValuePair<int, XmlEntryModel>>();
            XmlEntryModel copyModel;
            
            foreach (KeyValuePair<int, XmlEntryModel> xmlEntryKeyPair in item.XmlEntries)
            {
                copyModel = new XmlEntryModel(xmlEntryKeyPair.Value);
                XmlEntries.Add(new KeyValuePair<int, XmlEntryModel>(xmlEntryKeyPair.Key, copyModel));

                // Update the xml entry setting reference references to this item's settings so updates are in sync
                copyModel.UpdateSettingReferences(Settings);
            }

            RootXmlEntries = new Dictionary<int, XmlEntryModel>();
            foreach (KeyValuePair<int, XmlEntryModel> entryKeyPair in item.RootXmlEntries)
            {
                // Point to the shallow structures in the Xml Entries list
                copyModel = null;
                // A root entry is reused from the copied XmlEntries when SearchForMatch finds it
                // there, so roots and XML entries that shared an instance in the source share one
                // in the copy. This depends on XmlEntries being filled before this loop.
                foreach (KeyValuePair<int, XmlEntryModel> entryPair in XmlEntries)
                {
                    copyModel = entryPair.Value.SearchForMatch(entryKeyPair.Value);
                    if (copyModel != null)
                    {
                        break;
                    }
                }

                // With no counterpart among the XML entries, the root gets its own copy, still
                // bound to the new settings.
                if (copyModel == null)
                {
                    copyModel = new XmlEntryModel(entryKeyPair.Value);
                    copyModel.UpdateSettingReferences(Settings);
                }

                RootXmlEntries.Add(entryKeyPair.Key, copyModel);
            }
        }

        /// <summary>
        /// Match function to determine if this item is considered a match for another item in the tree.  This will be used to determine if the item
        /// should be shown when doing a depth search in the add items dialogs.
        /// </summary>
        /// <param name="item">A candidate item for which to check against this item for a match</param>
        /// <returns>True if the candidate is considered to be a match, false otherwise</returns>
        public bool IsHierarchyMatch(ProjectTreeItemModel item)
        {
            // Two items match when their scopes and Ids are equal and their ancestors have equal
            // Ids for that many levels up; scope 0 compares only the items' own Ids. For example,
            // with scope 2 both parents and both grandparents must share an Id. A missing ancestor
            // within the scope means no match, and a null item never matches.
            bool isMatch = false;
            ProjectTreeItemModel currItem, itemParent;

            // The hierarchy match scope and the configuration id are the
            // criteria used for determining if an item is matching.
            if (item != null && 
                (HierarchyMatchScope == item.HierarchyMatchScope) && 
                (Id == item.Id)) 
            {
                isMatch = true;
                currItem = Parent;
                itemParent = item.Parent;

                // Check the parents within the matching scope of the item
                for (int i = 0; i < Math.Min(HierarchyMatchScope, item.HierarchyMatchScope) && isMatch != false; i++)
                {
                    if (currItem == null || itemParent == null || currItem.Id != itemParent.Id)
                    {
                        isMatch = false;
                        break;
                    }

                    currItem = currItem.Parent;
                    itemParent = itemParent.Parent;
                }
            }

            return isMatch;
        }

        /// <summary>
        /// Function to traverse the configuration tree and determine which children are actually present in a configuration file
        /// based on a specific set of xml elements
        /// </summary>
        /// <param name="xmlEntries">The xml elements in which the children of this item are searched</param>
        public void LoadConfigurationNode(List<XmlEntryModel> xmlEntries)
        {
            // Rebuilds ParsedChildren from xmlEntries. Each child is taken in
            // Children-then-ImplicitChildren order and cloned once for every set of entries it
            // matches. Each clone takes the values of the entries it matched and then loads its
            // own children from them. Only clones go into ParsedChildren; the items in Children
            // and ImplicitChildren are never added themselves.
            ConstructorInfo itemConstructor;
            int itemXmlOrderFound;
            ProjectTreeItemModel tmpChild;
            // Union keeps Children ahead of ImplicitChildren and drops items that compare equal,
            // so an item in both lists is searched once. Only the last entry of this combined list
            // can take the node branch below, so list order decides which NodeModel receives the
            // leftover entries.
            List<ProjectTreeItemModel> combinedChildren = Children.Union(ImplicitChildren).ToList();
            // Once set, the last NodeModel child no longer enters the loop on the node condition,
            // so the leftover entries are handed over only once per call.
            bool endOfXmlEntries = false;

            // Clear out the parsed children for this item
            ParsedChildren.Clear();

            foreach (ProjectTreeItemModel child in combinedChildren)
            {
                // Reset the flags and the next entries on each loop
                List<XmlEntryModel> nextItemEntries = null;
                bool stopSearch = false;
                bool lastItemMatch = false;
                bool isBlankWrapper = false;

                // Check if this is a blank wrapper
                if (child != null && child.XmlEntries != null)
                {
                    // Check if the xml entries are blank
                    foreach (KeyValuePair<int, XmlEntryModel> entryPair in child.XmlEntries)
                    {
                        if (entryPair.Value.IsBlankEntry)
                        {
                            if (child.Settings == null || child.Settings.Count == 0)
                            {
                                isBlankWrapper = true;
                                continue;
                            }
                        }

                        // Only one element of setttings or non blank entry is needed
                        // to make this not a blank wrapper
                        isBlankWrapper = false;
                        break;
                    }

                    // Run the tree search for the child while its xml entries match, while it is the last node of the
                    // children whose xml elements are not consumed yet, or while it is a blank wrapper.
                    // In the case of a blank wrapper we need to make sure we get the next parent entry for each of
                    // the children within this wrapper
                    while ((lastItemMatch = IsItemXmlMatch(child.XmlEntries, xmlEntries, ref nextItemEntries, out itemXmlOrderFound)) ||
                        (child is NodeModel && !endOfXmlEntries && combinedChildren.IndexOf(child) == combinedChildren.Count - 1) ||
                        isBlankWrapper)
                    {
                        if (isBlankWrapper)
                        {
                            // A blank wrapper consumes nothing itself, so its clone is handed the
                            // same entries this item received. Its own children then search them
                            // in the same scope.
                            nextItemEntries = xmlEntries;
                        }
                        else if (child is NodeModel)
                        {
                            // The endOfXmlEntries flag is set to true when the node is processed.  This means all the xml elements of the node
                            // are consumed, there's no need to check the same tree for matches because the rest of the tree are settings for the node. 
                            // The !endOfXmlEntries check done above prevents normal items from running this block of code if the nodes xml elements
                            // are already consumed
                            endOfXmlEntries = true; 

                            // If the last node item was a match there's no need to consume the same xml entries again since the next
                            // parent entries were set by the match
                            if (!lastItemMatch)
                            {
                                // Copy each of the child's xml entries to search for their next parent
                                nextItemEntries = new List<XmlEntryModel>();
                                List<XmlEntryModel> localParentEntries = null;
                                int dummy;
                                foreach (KeyValuePair<int, XmlEntryModel> entryPair in child.XmlEntries)
                                {
                                    nextItemEntries.Add(new XmlEntryModel(entryPair.Value));

                                    // Clear the content of this copy, we'll append the matching contents below
                                    nextItemEntries[nextItemEntries.Count - 1].Contents.Clear();

                                    // Keep all the nest parent entries for all parent xml entries, these will be used to make sure we don't 
                                    // add xml entry contents to this structure that don't belong here
                                    localParentEntries = new List<XmlEntryModel>();

                                    // Look up the configuration tree first so that we generate the command updates in the order expected
                                    // by each module, no "depth" searches allowed, but need to keep the xml selected/ "placeholder" element in tact for the children of this node
                                    // to parse correctly, so the XML entries that were selected are restored to the command
                                    if (Parent != null)
                                    {
                                        // Structures of the parent's entries found among the
                                        // received entries belong to the parent. They are
                                        // collected so they can be kept out of the node's copy.
                                        foreach (KeyValuePair<int, XmlEntryModel> parentPair in Parent.XmlEntries)
                                        {
                                            List<XmlEntryModel> nextParentEntries = FindNextParentEntries(parentPair.Value.Contents.Select(content =>
                                            { return new KeyValuePair<int, XmlEntryModel>(parentPair.Key, content); }).ToList(),
                                            xmlEntries, null, out dummy);

                                            if (nextParentEntries != null)
                                            {
                                                // Our nextParentEntries generated from the xmlEntries should be our upper bounds to the parent entries
                                                // that are allowed to have content appended to them
                                                localParentEntries.AddRange(nextParentEntries);
                                            }
                                        }
                                    }

                                    // Now set the next parent entries to look up within the same context
                                    foreach (KeyValuePair<int, XmlEntryModel> parentPair in XmlEntries)
                                    {
                                        List<XmlEntryModel> nextParentEntries = FindNextParentEntries(parentPair.Value.Contents.Select(content =>
                                        { return new KeyValuePair<int, XmlEntryModel>(parentPair.Key, content); }).ToList(),
                                        xmlEntries, null, out dummy);

                                        if (nextParentEntries != null)
                                        {
                                            // Our nextParentEntries generated from the xmlEntries should be our upper bounds to the parent entries
                                            // that are allowed to have content appended to them
                                            localParentEntries.AddRange(nextParentEntries);
                                        }
                                    }

                                    // The next parent entries should now be set to the next entries within the current itterative hierarchy, and the copy
                                    // gets the content within these current parents, which the next child entry of the node will search for matching contents
                                    foreach (XmlEntryModel nextParentEntry in xmlEntries)
                                    {
                                        foreach (XmlEntryModel content in nextParentEntry.Contents)
                                        {
                                            if (localParentEntries != null && !localParentEntries.Contains(content))
                                            {
                                                nextItemEntries[nextItemEntries.Count - 1].Contents.Add(content);
                                            }
                                        }
                                    }
                                }
                                
                                // Reset the itemXMLOrderFound variable since this variable is only used for items not nodes,
                                // we need this for the Lexium where the XML order was not the same type as the hierarchy order
                                itemXmlOrderFound = 0;
                            }
                        }
                        
                        // Consume each of the xml elements for this child node
                        if (nextItemEntries != null)
                        {
                            // If this is an implicit child we'll take the implicit child
                            // as the next child to work with since these items should be the same hierarchy
                            tmpChild = ImplicitChildren.Find(item => item.GetType() == child.GetType() && item.Id == child.Id);
                            if (tmpChild == null)
                            {
                                tmpChild = child;
                            }

                            // Clone each of the children to be sure we have a new instance of model
                            // so we can track the proper non depth search parent
                            itemConstructor = tmpChild.GetType().GetConstructor(new Type[] { tmpChild.GetType() });
                            // Each clone is built through a public constructor whose single
                            // parameter is the item's own concrete type, so every concrete
                            // subclass must declare one. Without it GetConstructor returns null
                            // and the Invoke call fails. The clone gets its own Settings and
                            // XmlEntries, which lets several parsed instances of the same child
                            // hold different values.
                            tmpChild = (ProjectTreeItemModel)itemConstructor.Invoke(new object[] { tmpChild });
                            // The index of the matched entry within the list it was found in, or
                            // -1 when no index was set. The final sort of ParsedChildren relies on
                            // it.
                            tmpChild.ParsedOrder = itemXmlOrderFound;
                            // Added before the recursive load so that the checks below can take it
                            // out again.
                            ParsedChildren.Add(tmpChild);

                            // Update the setting for the tmp child to make sure the node matches the binding is used for
                            // node setting bindings
                            foreach (SettingModel setting in tmpChild.Settings)
                            {
                                // Set the bindings to the equivalent setting since these binds do not have actual setting references, they're being used 
                                // as placeholders until the binding is resolved to the actual setting.  When resolving the bindings we'll need the fully
                                // parsed settings, so use the nodes equivalent settings as our first pass at this resolve phase
                                if (setting.ValueBinding != null && setting.ValueBinding.BindingSources != null)
                                {
                                    // Each binding source is replaced by the clone's own setting
                                    // that matches it, when one exists, so the binding points at a
                                    // setting of this clone. Unmatched sources stay as they were.
                                    for (int i = 0; i < setting.ValueBinding.BindingSources.Count; i++)
                                    {
                                        // The binding source may have been set to point to an actual setting for a node
                                        SettingModel resolvedSetting = tmpChild.Settings.Find(match => match.IsMatch(setting.ValueBinding.BindingSources[i]));
                                        if (resolvedSetting != null)
                                        {
                                            setting.ValueBinding.BindingSources[i] = resolvedSetting;
                                        }
                                    }
                                }
                            }

                            // If this item's XML entries match all of the input XML Entries
                            // then we put the source settings in these XML entries and then traverse
                            // the rest of the tree.  Only do this if the XML entry is not blank, i.e. 
                            // it has no settings due to the link getting deleted
                            if (!isBlankWrapper)
                            {
                                foreach (KeyValuePair<int, XmlEntryModel> entryPair in tmpChild.XmlEntries)
                                {
                                    // Initialize this stuff to null to keep the compiler happy
                                    List<XmlEntryModel> xmlMatches = null;
                                    if (entryPair.Value != null)
                                    {
                                        // A blank entry has no tag to compare, so it takes the
                                        // first received entry. Every other entry takes all
                                        // received entries with the same Tag, and each of them is
                                        // copied in list order.
                                        if (entryPair.Value.IsBlankEntry && nextItemEntries.Count > 0)
                                        {
                                            xmlMatches = new List<XmlEntryModel>();
                                            xmlMatches.Add(nextItemEntries[0]);
                                        }
                                        else
                                        {
                                            xmlMatches = nextItemEntries.FindAll(lastItemEntry => lastItemEntry.Tag == entryPair.Value.Tag);
                                        }
                                        

                                        if (xmlMatches != null)
                                        {
                                            foreach (XmlEntryModel match in xmlMatches)
                                            {
                                                entryPair.Value.CopySettings(match);
                                            }
                                        }
                                    }
                                }
                            }

                            // Search the tree for the next item and repeat the process
                            tmpChild.LoadConfigurationNode(nextItemEntries);

                            // Check if the higher level xml entries were parsed (contets not parsed by the child)
                            // If this is the case we have to remove this child from the parsed children
                            // We then need to complete the search without this child in the children list
                            if(tmpChild.XmlEntries.Find(kvPair => !kvPair.Value.IsBlankEntry || kvPair.Value.HasContents).Equals(new KeyValuePair<int, XmlEntryModel>()) || 
                                (isBlankWrapper && !lastItemMatch))
                            {
                                // If there are no parsed children, we're going to throw this child away since it's not present
                                if (tmpChild.ParsedChildren == null || tmpChild.ParsedChildren.Count == 0)
                                {
                                    ParsedChildren.Remove(tmpChild);
                                    isBlankWrapper = false;
                                    continue;
                                }
                            }

                            // This item has no non-blank entry of its own, so it takes the highest
                            // ParsedOrder among its kept clones. A wrapper then sorts at its
                            // child's position within its own parent's ParsedChildren.
                            if(XmlEntries.Find(kvPair => !kvPair.Value.IsBlankEntry).Equals(new KeyValuePair<int, XmlEntryModel>()) && tmpChild.ParsedOrder > ParsedOrder)
                            {
                                // This is a case where the child has xml entries consumed (non blank), but this parent doesn't have any content of its own
                                // so update the parent's order to the child's order (i.e. wrapper for child's entries)
                                ParsedOrder = tmpChild.ParsedOrder;
                            }

                            // A parent that does not support multiple children accepts exactly one
                            // parsed child in total. The flag ends both this while loop and the
                            // loop over the remaining children.
                            if (!SupportsMultipleChildren)
                            {
                                stopSearch = true;
                                break;
                            }

                            // A consumable child keeps at most one parsed instance per call; the
                            // search moves on to the next child instead of looking for further
                            // matches.
                            if (tmpChild.IsConsumable)
                            {
                                break;
                            }
                        }

                        // Reset the isBlankWrapper flag so that if this node's contents match we don't
                        // go through this loop again
                        isBlankWrapper = false;
                    }
                }

                if (stopSearch)
                {
                    break;
                }
            }

            // Run this to sort the list in the order defined by what was last parsed
            ParsedChildren.Sort((child1, child2) =>
            {
                return (child1.ParsedOrder.CompareTo(child2.ParsedOrder));
            });
        }

        /// <summary>
        /// Function to populate the XmlTree with the xml elements from the project tree item
        /// </summary>
        /// <param name="projectTreeItemModel">The project tree item model which will be used to populate the tree</param>
        public void AddToXmlTree(ProjectTreeItemModel projectTreeItemModel)
        {
            // Go through each of the root nodes in the xml entries that represent the command group
        
            // This looks "flat" but actually represents a deep nested structure because each content can 
            // potentially have multiple children which we need to take into account
            if (projectTreeItemModel != null && projectTreeItemModel.XmlEntries != null)
            {
                // Each entry goes into the root entry with the same key: elements into Contents
                // and attributes into Attributes. Keys missing from RootXmlEntries and other entry
                // types are ignored. The entry instances themselves are added, with no check for
                // entries already present, so adding the same item twice adds its entries twice.
                foreach (KeyValuePair<int, XmlEntryModel> entryPair in projectTreeItemModel.XmlEntries)
                {
                    if (RootXmlEntries.ContainsKey(entryPair.Key))
                    {
                        if (entryPair.Value.EntryType == XmlEntryModel.XmlEntryTypes.Content)
                        {
                            RootXmlEntries[entryPair.Key].Contents.Add(entryPair.Value);
                        }
                        else if (entryPair.Value.EntryType == XmlEntryModel.XmlEntryTypes.Attribute)
                        {
                            RootXmlEntries[entryPair.Key].Attributes.Add(entryPair.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Function to remove the xml elements of the project tree item from the XmlTree
        /// </summary>
        /// <param name="projectTreeItemModel">The project tree item model whose xml elements will be removed from the tree</param>
        public void RemoveFromXmlTree(ProjectTreeItemModel projectTreeItemModel)
        {
            // Go through each of the root nodes in the xml entries that represent the command group
        
            // This looks "flat" but actually represents a deep nested structure because each content can 
            // potentially have multiple children which we need to take into account
            if (projectTreeItemModel != null && projectTreeItemModel.XmlEntries != null)
            {
                List<XmlEntryModel> matches;
                foreach (KeyValuePair<int, XmlEntryModel> entry in projectTreeItemModel.XmlEntries)
                {
                    if (RootXmlEntries.ContainsKey(entry.Key))
                    {
                        if (entry.Value.EntryType == XmlEntryModel.XmlEntryTypes.Content)
                        {
                            // Matches are collected first because removing from Contents while
                            // enumerating it would throw. Every entry for which IsMatch holds is
                            // removed, not only the instance AddToXmlTree added.
                            matches = RootXmlEntries[entry.Key].Contents.FindAll(match => match.IsMatch(entry.Value));
                            if (matches != null)
                            {
                                foreach (XmlEntryModel match in matches)
                                {
                                    RootXmlEntries[entry.Key].Contents.Remove(match);
                                }
                            }
                        }
                        else if (entry.Value.EntryType == XmlEntryModel.XmlEntryTypes.Attribute)
                        {
                            matches = RootXmlEntries[entry.Key].Attributes.FindAll(match => match.IsMatch(entry.Value));
                            if (matches != null)
                            {
                                foreach (XmlEntryModel match in matches)
                                {
                                    RootXmlEntries[entry.Key].Attributes.Remove(match);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Default validation for push buttons so the values don't equal each other
        /// </summary>
        public static string NotEqualValidation(List<object> valueList1, List<object> valueList2)
        {
            // Returns the message only when every position holds two non-null values that are
            // equal by EqualsIgnoreType. The first differing or null pair clears it and stops the
            // loop. Lists of different length, a null list or two empty lists give null. For
            // example, [1, 2] against [1, 2] is a duplicate, but [1, 2] against [1, 3] is not.
            string result = null;

            if (valueList1 != null && valueList2 != null && valueList1.Count == valueList2.Count)
            {
                for (int i = 0; i < valueList1.Count; i++)
                {
                    if (valueList1[i] != null && valueList2[i] != null && valueList1[i].EqualsIgnoreType(valueList2[i]))
                    {
                        result = "Duplicate value detected.";
                    }
                    else
                    {
                        result = null;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Default validation for equal values between two arguments, e.g. instance and group if they should be the same
        /// </summary>
        public static string EqualValidation(List<object> valueList1, List<object> valueList2)
        {
            // The message is returned only when every position holds two non-null values that
            // differ; the first equal or null pair clears it and stops the loop. Lists of
            // different length, a null list or two empty lists give null. For example, [1, 2]
            // against [3, 4] returns the message, while [1, 2] against [3, 2] returns null.
            string result = null;

            if (valueList1 != null && valueList2 != null && valueList1.Count == valueList2.Count)
            {
                for (int i = 0; i < valueList1.Count; i++)
                {
                    if (valueList1[i] != null && valueList2[i] != null && !valueList1[i].EqualsIgnoreType(valueList2[i]))
                    {
                        result = "Values must be the same.";
                    }
                    else
                    {
                        result = null;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Default validation to check a ranged value of valueList1 specifyihg a 
        /// data type (byte, ushort, uint, long, ulong, etc.) and valueList2 specifying
        /// the value to check for being inside of the range
        /// </summary>
        public static string DataTypeRangeValidation(List<object> valueList1, List<object> valueList2)
        {
            // Each position pairs a data type code in valueList1 with the value in valueList2.
            // Codes 0 to 4 select the ranges labelled below, and any other code uses the INT32
            // range. Checking stops at the first value out of range. For example, code 0 with 300
            // returns the range (0 - 255), and code 3 with -40000 returns (-32768 - 32767).
            string result = null;

            if (valueList1 != null && valueList2 != null && valueList1.Count == valueList2.Count)
            {
                long value;
                long lowValue;
                long highValue;

                for (int i = 0; i < valueList1.Count; i++)
                {
                    // Get the data type from the value of the first consequential setting
                    switch (SafeConvert.ToInt32(valueList1[i]))
                    {
                        case 0: // BYTE
                            lowValue = byte.MinValue;
                            highValue = byte.MaxValue;
                            break;
                        case 1: // INT8
                            lowValue = sbyte.MinValue;
                            highValue = sbyte.MaxValue;
                            break;
                        case 2: // UINT16
                            lowValue = ushort.MinValue;
                            highValue = ushort.MaxValue;
                            break;
                        case 3: // INT16
                            lowValue = short.MinValue;
                            highValue = short.MaxValue;
                            break;
                        case 4: // UINT32
                            lowValue = uint.MinValue;
                            highValue = uint.MaxValue;
                            break;
                        default: // INT32
                            lowValue = int.MinValue;
                            highValue = int.MaxValue;
                            break;
                    }

                    // Values are compared as long, which holds every bound used here, including
                    // the UINT32 maximum 4294967295.
                    value = SafeConvert.ToInt64(valueList2[i]);

                    if (value < lowValue || value > highValue)
                    {
                        result = String.Format("The value entered must be in the range ({0} - {1}) for the selected data type.", lowValue, highValue);
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Default validation to check a ranged value of valueList1 specifyihg a 
        /// data type (byte, ushort, uint, long, ulong, float) and valueList2 specifying
        /// the value to check for being inside of the range.  This also does a check to 
        /// ensure the value is a whole number since bits fields need to be whole numbers.
        /// </summary>
        public static string SignedBitDataTypeRangeValidation(List<object> valueList1, List<object> valueList2)
        {
            // Codes are read as one byte; 0x03, 0x83 and any code not listed use the BYTE range.
            // Every type except FLOAT must be a whole number, and that is checked before the
            // range. For example, code 0x81 with 2.5 returns the integer message, and with 200 it
            // returns the range message (-128 - 127).
            string result = null;

            if (valueList1 != null && valueList2 != null && valueList1.Count == valueList2.Count)
            {
                byte dataTypeByte;
                double value;
                double lowValue;
                double highValue;

                for (int i = 0; i < valueList1.Count; i++)
                {
                    // Get the data type from the value of the first consequential setting
                    dataTypeByte = SafeConvert.ToByte(valueList1[i]);
                    value = SafeConvert.ToDouble(valueList2[i]);
                    
                    switch (dataTypeByte)
                    {
                        case 0x81: // INT8
                            lowValue = sbyte.MinValue;
                            highValue = sbyte.MaxValue;
                            break;
                        case 0x02: // UINT16
                            lowValue = ushort.MinValue;
                            highValue = ushort.MaxValue;
                            break;
                        case 0x82: // INT16
                            lowValue = short.MinValue;
                            highValue = short.MaxValue;
                            break;
                        case 0x04: // UINT32
                            lowValue = uint.MinValue;
                            highValue = uint.MaxValue;
                            break;
                        case 0x84: // INT32
                            lowValue = int.MinValue;
                            highValue = int.MaxValue;
                            break;
                        case 0xC4: // FLOAT
                            lowValue = float.MinValue;
                            highValue = float.MaxValue;
                            break;
                        case 0x03:
                        case 0x83:
                        default: // BYTE
                            lowValue = byte.MinValue;
                            highValue = byte.MaxValue;
                            break;
                    }

                    // value % 1 keeps the fractional part, so 3.0 passes and 3.5 fails.
                    if (dataTypeByte != 0xC4 && (value % 1) != 0)
                    {
                        result = "The value entered must be an integer.";
                        break;
                    }

                    if (value < lowValue || value > highValue)
                    {
                        // For FLOAT, positive and negative infinity lie outside the float range
                        // but do not produce a message.
                        if (dataTypeByte != 0xC4 || (value != Double.PositiveInfinity && value != Double.NegativeInfinity))
                        {
                            result = String.Format("The value entered must be in the range ({0} - {1}) for the selected data type.", lowValue, highValue);
                            break;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Default validation to check a ranged value of valueList1 specifyihg a 
        /// data type (byte, ushort, uint, long, ulong, etc.) and valueList2 specifying
        /// the value to check for being inside of the range
        /// </summary>
        public static string DataTypeMaskRangeValidation(List<object> valueList1, List<object> valueList2)
        {
            // Codes with bit 0x20 set skip the check. Otherwise the low four bits pick the mask
            // size: 2 and 4 select the labelled types, and anything else uses BYTE. A mask of zero
            // is always rejected because each range starts at 1. Messages are never cleared and
            // the loop does not stop, so the message for the last failing position is returned.
            // For example, code 0x02 with 0 gives (0x0001 - 0xFFFF), while code 0x22 with 0 gives
            // null.
            string result = null;

            if (valueList1 != null && valueList2 != null && valueList1.Count == valueList2.Count)
            {
                byte dataType;
                long value;

                for (int i = 0; i < valueList1.Count; i++)
                {
                    // Get the data type from the value of the first consequential setting
                    dataType = SafeConvert.ToByte(valueList1[i]);
                    value = SafeConvert.ToInt64(valueList2[i]);

                    if ((dataType & 0x20) == 0)
                    {
                        switch (dataType & 0x0F)
                        {
                            case 2: // UINT16
                                if (value < ushort.MinValue + 1 || value > ushort.MaxValue)
                                {
                                    result = String.Format("The bitmask entered must be in the range (0x{0:X4} - 0x{1:X4}) for the selected data type.", ushort.MinValue + 1, ushort.MaxValue);
                                }
                                break;
                            case 4: // UINT32
                                if (value < uint.MinValue + 1 || value > uint.MaxValue)
                                {
                                    result = String.Format("The bitmask entered must be in the range (0x{0:X8} - 0x{1:X8}) for the selected data type.", uint.MinValue + 1, uint.MaxValue);
                                }
                                break;
                            default: // BYTE
                                if (value < byte.MinValue + 1 || value > byte.MaxValue)
                                {
                                    result = String.Format("The bitmask entered must be in the range (0x{0:X2} - 0x{1:X2}) for the selected data type.", byte.MinValue + 1, byte.MaxValue);
                                }
                                break;
                        }
                    }   
                }
            }

            return result;
        }

        /// <summary>
        /// Function that checks if two sets of coordinates (start and length) are in overlapping ranges, if so throw a validation message
        /// </summary>
        public static string InstanceOverlapValidation(List<object> valueList1, List<object> valueList2)
        {
            string result = null;

            // Both lists must hold (start, length) pairs: an even, non-zero count of equal size;
            // anything else returns null. Ranges are half-open, from start up to start + length.
            // For example, 10 with length 5 covers 10 to 14, so it overlaps 14 with length 2 but
            // not 15 with length 2. Any overlapping pair sets the message, and later pairs do not
            // clear it.
            if (valueList1 != null && valueList2 != null && valueList1.Count == valueList2.Count && valueList1.Count > 0 && valueList1.Count % 2 == 0)
            {
                uint thisStart;
                uint thisEnd;
                uint thatStart;
                uint thatEnd;

                for (int i = 0; i < valueList1.Count; i+=2)
                {
                    thisStart = SafeConvert.ToUInt32(valueList1[i]);
                    thisEnd = thisStart + SafeConvert.ToUInt32(valueList1[i + 1]);

                    thatStart = SafeConvert.ToUInt32(valueList2[i]);
                    thatEnd = thatStart + SafeConvert.ToUInt32(valueList2[i + 1]);

                    if (thisStart < thatEnd && thatStart < thisEnd)
                    {
                        result = "Overlapping values detected.";
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Default content validation to check is a start and end range in valueList1 is inverted (has the mininum as higher index in second range)
        /// </summary>
        public static string LowHighRangeValidation(List<object> valueList1, List<object> valueList2)
        {
            // Compares position by position: a low value above its high value sets the message,
            // while equal values pass. Once set, the message is not cleared by a later valid pair.
            // For example, 10 to 5 is rejected and 5 to 5 is accepted.
            string result = null;

            if (valueList1 != null && valueList2 != null && valueList1.Count == valueList2.Count)
            {
                long lowValue;
                long highValue;

                for (int i = 0; i < valueList1.Count; i++)
                {
                    lowValue = SafeConvert.ToInt64(valueList1[i]);
                    highValue = SafeConvert.ToInt64(valueList2[i]);

                    if (lowValue > highValue)
                    {
                        result = "This is an invalid range.";
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Function to recursively traverse up the tree and return the model
        /// represented by a specific type
        /// </summary>
        public T GetParentItem<T>() where T : ProjectTreeItemModel
        {
            // The walk starts at this item, so an item of type T returns itself; null comes back
            // when no ancestor is a T.
            ProjectTreeItemModel currModel = this;
            while (currModel != null && !(currModel is T))
            {
                currModel = currModel.Parent;
            }

            return currModel as T;
        }

        /// <summary>
        /// Function to update only the setting values in the settings contained in an item
        /// </summary>
        /// <param name="settings">The settings whose values are taken over</param>
        public void UpdateSettingValues(List<SettingModel> settings)
        {
            if (Settings != null && settings != null)
            {
                SettingModel setting;

                for (int i = 0; i < settings.Count; i++)
                {
                    // Each incoming setting's IsMatch selects the first own setting it accepts.
                    // Only CurrentValue is taken over, and incoming settings without a match are
                    // ignored.
                    setting = Settings.Find(new Predicate<SettingModel>(settings[i].IsMatch));

                    if (setting != null)
                    {
                        setting.CurrentValue = settings[i].CurrentValue;
                    }
                }
            }
         }

        /// <summary>
        /// Function to populate the children of the project tree item along with their xml entries
        /// </summary>
        public void PopulateWithChildren()
        {
            if (Children != null)
            {
                // Uses the same attach rules as AddToXmlTree for every direct and implicit child,
                // then recurses so each child fills its own RootXmlEntries from its children.
                // Entries are appended without a duplicate check, so a second call repeats them.
                foreach (ProjectTreeItemModel child in Children.Union(ImplicitChildren))
                {
                    foreach (KeyValuePair<int, XmlEntryModel> entryPair in child.XmlEntries)
                    {
                        if (RootXmlEntries.ContainsKey(entryPair.Key))
                        {
                            if (entryPair.Value.EntryType == XmlEntryModel.XmlEntryTypes.Content)
                            {
                                RootXmlEntries[entryPair.Key].Contents.Add(entryPair.Value);
                            }
                            else if (entryPair.Value.EntryType == XmlEntryModel.XmlEntryTypes.Attribute)
                            {
                                RootXmlEntries[entryPair.Key].Attributes.Add(entryPair.Value);
                            }
                        }
                    }

                    child.PopulateWithChildren();
                }
            }
        }

        /// <summary>
        /// Checks whether the pattern in xmlEntries occurs in a set of itemEntries that comes after
        /// lastItemEntries. Candidate sets come from FindNextParentEntries and are tried one after
        /// another. lastItemEntries is replaced only when a set matches, so a failed call leaves
        /// the caller's position unchanged. itemXmlOrder ends as the order reported for the last
        /// set tried.
        /// </summary>
        private bool IsItemXmlMatch(List<KeyValuePair<int, XmlEntryModel>> xmlEntries, List<XmlEntryModel> itemEntries, ref List<XmlEntryModel> lastItemEntries, out int itemXmlOrder)
        {
            bool isMatch = false;
            bool isComplete = false;
            itemXmlOrder = -1;
            // A null pattern or null candidates return false with itemXmlOrder -1.
            if (xmlEntries != null && itemEntries != null)
            {
                // lastItemEntries is a shallow copy (same references), itemEntries will be a reference structure with new instances
                List<XmlEntryModel> lastEntries = lastItemEntries;
                // The first candidate set is the one after lastItemEntries, or the first one in
                // itemEntries when lastItemEntries is null.
                List<XmlEntryModel> nextEntries = FindNextParentEntries(xmlEntries, itemEntries, lastEntries, out itemXmlOrder);
                List<XmlEntryModel> tempLastEntries = null;
                int childXmlOrder;

                while (!isMatch && !isComplete && nextEntries != null && nextEntries.Count > 0)
                {
                    // Entries whose IsIdMatch against themselves reports a part start switch to
                    // the partial-id comparison below. When there are none, the flat tag,
                    // attribute and content comparison in the else branch is used.
                    List<KeyValuePair<int, XmlEntryModel>> entryPairList = xmlEntries.FindAll(entry =>
                    {
                        bool partStart, partEnd, partId;
                        entry.Value.IsIdMatch(entry.Value, out partStart, out partEnd, out partId);
                        return partStart;
                    });
                    if (entryPairList != null && entryPairList.Count > 0)
                    {
                        Dictionary<int, bool> isMatchMap = new Dictionary<int, bool>();
                        Dictionary<int, bool> isMetMap = new Dictionary<int, bool>();
                        // Sorting by key makes equal keys adjacent, which the next loop relies on
                        // to add each key once. Dictionary.Add would throw on a second add of the
                        // same key.
                        entryPairList.Sort((entry1, entry2) =>
                            {
                                return entry1.Key.CompareTo(entry2.Key);
                            });

                        for (int i = 0; i < entryPairList.Count; i++)
                        {
                            if (i == 0 || entryPairList[i].Key != entryPairList[i - 1].Key)
                            {
                                isMatchMap.Add(entryPairList[i].Key, false);
                                isMetMap.Add(entryPairList[i].Key, false);
                            }
                        }

                        // Loop through the subsets, as soon as none of the entries matches
                        // kick out and move to the next subset
                        foreach (var entryPair in entryPairList)
                        {
                            bool wasMetWithMatch;
                            // A key already met is not compared again, so the first entry that
                            // meets a key decides it.
                            if (!isMetMap[entryPair.Key])
                            {
                                bool isParentStart, isParentEnd = false, isParentId;
                                bool? wasMaxParentIdMet = null;
                                foreach (var nextParentEntry in nextEntries)
                                {
                                    wasMetWithMatch = entryPair.Value.IsIdMatch(nextParentEntry, out isParentStart, out isParentEnd, out isParentId);
                                    // Among starting entries, the first one that matches or closes
                                    // the part decides the key. Until then, wasMaxParentIdMet
                                    // stays true only while every start seen reported a parent id;
                                    // once false it no longer changes.
                                    if (isParentStart)
                                    {
                                        if (wasMetWithMatch || isParentEnd)
                                        {
                                            isMatchMap[entryPair.Key] = wasMetWithMatch;
                                            break;
                                        }

                                        if (!wasMaxParentIdMet.HasValue || wasMaxParentIdMet.Value)
                                        {
                                            wasMaxParentIdMet = isParentId;
                                        }
                                    }
                                }

                                // Every part start seen carried a parent id without deciding the
                                // key, and that counts as a match.
                                if(wasMaxParentIdMet.HasValue && wasMaxParentIdMet.Value)
                                {
                                    isMatchMap[entryPair.Key] = true;
                                }

                                // A key is met when a full-id entry matched, when a partial-id
                                // entry did not match, or when an end was seen.
                                if ((!entryPair.Value.IsPartialIdTag && isMatchMap[entryPair.Key]) || 
                                    (entryPair.Value.IsPartialIdTag && !isMatchMap[entryPair.Key]) || 
                                    isParentEnd)
                                {
                                    isMetMap[entryPair.Key] = true;
                                }
                            }
                        }

                        // In this mode a single unmatched key ends the whole search through
                        // isComplete, so later candidate sets are never tried.
                        isMatch = true;
                        foreach (int isMatchKey in isMatchMap.Keys)
                        {
                            if (!isMatchMap[isMatchKey])
                            {
                                isMatch = false;
                                isComplete = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Setup the match map dictionaries and initialize the contents of them
                        Dictionary<int, bool> isMatchMap = new Dictionary<int, bool>();
                        Dictionary<int, bool> isMetMap = new Dictionary<int, bool>();
                        // Flat mode lets every pattern entry take part, grouped by key. Sorting
                        // again keeps equal keys adjacent so each key is added once.
                        entryPairList = new List<KeyValuePair<int, XmlEntryModel>>(xmlEntries);
                        entryPairList.Sort((entry1, entry2) =>
                        {
                            return entry1.Key.CompareTo(entry2.Key);
                        });

                        for (int i = 0; i < entryPairList.Count; i++)
                        {
                            if (i == 0 || entryPairList[i].Key != entryPairList[i - 1].Key)
                            {
                                isMatchMap.Add(entryPairList[i].Key, false);
                                isMetMap.Add(entryPairList[i].Key, false);
                            }
                        }

                        for (int i = 0; i < xmlEntries.Count; i++)
                        {
                            // A key matched by an earlier entry is skipped, so one matching entry
                            // settles its whole key.
                            if (!isMatchMap[xmlEntries[i].Key])
                            {
                                // A tagged entry clears any met flag set by an earlier untagged
                                // entry of the same key, so that key then passes only if a tagged
                                // entry matches.
                                if (xmlEntries[i].Value.Tag != null)
                                {
                                    isMetMap[xmlEntries[i].Key] = false;
                                }

                                // NOTE: All the next entries will be searched for
                                // a match...therefore we need to search for
                                // the first match
                                for (int j = 0; j < nextEntries.Count; j++)
                                {
                                    if (nextEntries[j] != null)
                                    {
                                        // Check the tag for all non placeholder nodes
                                        // If they don't match we move on to the next entry
                                        if (xmlEntries[i].Value.Tag != null && xmlEntries[i].Value.Tag != nextEntries[j].Tag)
                                        {
                                            continue;
                                        }

                                        // Entries with a tag or a value whose tag doesn't match are only
                                        // checked through their attributes and contents
                                        bool isTagMismatch = (xmlEntries[i].Value.Tag != nextEntries[j].Tag || nextEntries[j].Tag == null)
                                            && (xmlEntries[i].Value.Tag != null || xmlEntries[i].Value.HasValue);

                                        // Check if this is an entry without attributes and contents, a placeholder node has no tag
                                        if (!isTagMismatch &&
                                            !xmlEntries[i].Value.HasAttributes && 
                                            !xmlEntries[i].Value.HasContents)
                                        {
                                            if (xmlEntries[i].Value.Tag == null)
                                            {
                                                isMetMap[xmlEntries[i].Key] = true;
                                            }
                                            else
                                            {
                                                isMatchMap[xmlEntries[i].Key] = true;
                                            }
                                            break;
                                        }

                                        // Attributes are matched recursively against the received
                                        // entry's attributes, with the pattern key carried into
                                        // each sub entry. Contents are compared only when the
                                        // attributes did not match.
                                        if (xmlEntries[i].Value.HasAttributes)
                                        {
                                            if (tempLastEntries != null)
                                            {
                                                tempLastEntries = lastEntries;
                                            }

                                            isMatchMap[xmlEntries[i].Key] = IsItemXmlMatch(
                                                new List<KeyValuePair<int, XmlEntryModel>>(
                                                    xmlEntries[i].Value.Attributes.Select(attribute =>
                                                { return new KeyValuePair<int, XmlEntryModel>(xmlEntries[i].Key, attribute); }).ToList()),
                                                nextEntries[j].Attributes, ref tempLastEntries, out childXmlOrder);

                                            tempLastEntries = lastEntries;
                                        }

                                        if (!isMatchMap[xmlEntries[i].Key])
                                        {
                                            if (xmlEntries[i].Value.HasContents)
                                            {
                                                if (tempLastEntries != null)
                                                {
                                                    tempLastEntries = lastEntries;
                                                }

                                                isMatchMap[xmlEntries[i].Key] = IsItemXmlMatch(
                                                    new List<KeyValuePair<int, XmlEntryModel>>(
                                                        xmlEntries[i].Value.Contents.Select(content =>
                                                { return new KeyValuePair<int, XmlEntryModel>(xmlEntries[i].Key, content); }).ToList()),
                                                    nextEntries[j].Contents, ref tempLastEntries, out childXmlOrder);

                                                tempLastEntries = lastEntries;
                                            }
                                        }

                                        if (isMatchMap[xmlEntries[i].Key])
                                        {
                                            // Break out of the next entry loop
                                            // since the entry was considered a match
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        // Set the final match flag for the entire set, this is a "flat" comparison
                        // No subsets are created where completing the details element completes the
                        // item
                        isMatch = true;
                        // A key passes when it matched or was met, so an untagged placeholder that
                        // was only met does not block the match.
                        foreach (int isMatchKey in isMatchMap.Keys)
                        {
                            if (!isMatchMap[isMatchKey] && !isMetMap[isMatchKey])
                            {
                                isMatch = false;
                                break;
                            }
                        }
                    }

                    // On a match, the caller's position moves to this set. Otherwise the search
                    // continues after this set, so each candidate is tried once. The loop ends
                    // when FindNextParentEntries returns null or an empty list.
                    if (isMatch)
                    {
                        lastItemEntries = nextEntries;
                    }
                    else
                    {
                        lastEntries = nextEntries;
                        nextEntries = FindNextParentEntries(xmlEntries, itemEntries, lastEntries, out itemXmlOrder);
                    }
                }
            }

            return isMatch;
        }

        /// <summary>
        /// Function to search down the tree from the set of next entries
        /// until matches are found which match the lastItemEntries matching
        /// element for element, tag for tag of the consumed structure
        /// </summary>
        private List<XmlEntryModel> FindNextParentEntries(List<KeyValuePair<int, XmlEntryModel>> xmlEntries,
            List<XmlEntryModel> itemEntries, List<XmlEntryModel> lastParentEntries, out int itemXmlOrder)
        {
            // Returns, for each pattern entry, the received entry that follows lastParentEntries
            // at the same position; with lastParentEntries null, the first acceptable entry is
            // taken. Pattern entries without a candidate are left out, so the result can be
            // shorter than the pattern, and it is null when nothing was found at all. itemXmlOrder
            // is the index of the chosen entry within the list it was searched in.
            List<XmlEntryModel> nextItemEntries = null;
            itemXmlOrder = -1;

            if (xmlEntries != null)
            {
                List<KeyValuePair<int, XmlEntryModel>> childEntries;
                for (int i = 0; i < xmlEntries.Count; i++)
                {
                    bool isMatch = false;
                    XmlEntryModel matchEntry = null;
                    List<XmlEntryModel> childEntry = null;
                    bool findImmediate = false;

                    // Find all the xml entries matching the tag hierarchy, this will restrict the
                    // one element at a time depth search
                    List<XmlEntryModel> tagMatches = itemEntries.FindAll(xmlEntries[i].Value.IsTagHierarchyMatch);

                    if (lastParentEntries == null)
                    {
                        // Without a previous position, every candidate is acceptable at once.
                        // Otherwise candidates are skipped up to the one equal to
                        // lastParentEntries[i], and the search resumes after it.
                        findImmediate = true;
                    }

                    if (tagMatches != null && tagMatches.Count > 0)
                    {
                        for (int j = 0; j < tagMatches.Count; j++)
                        {
                            if (findImmediate)
                            {
                                // New node check to use the new algorithm
                                bool isTempParentStart, isTempParentEnd, isTempParentId;
                                bool isXmlIdMatch = xmlEntries[i].Value.IsIdMatch(tagMatches[j], out isTempParentStart, out isTempParentEnd, out isTempParentId);
                                // A candidate is passed over in three cases: its id does not match
                                // at a part start without a parent id while more than one
                                // candidate exists; it closes a part; or it is the previous
                                // position itself.
                                if ((!isXmlIdMatch
                                        && isTempParentStart
                                        && !isTempParentId
                                        && tagMatches.Count != 1
                                     )
                                        || isTempParentEnd
                                            || (lastParentEntries != null && lastParentEntries.Count > i
                                                && tagMatches[j] == lastParentEntries[i]
                                               )
                                    )
                                {
                                    continue;
                                }

                                matchEntry = tagMatches[j];
                                isMatch = true;
                                // The index is taken in itemEntries, the list actually searched,
                                // not in tagMatches.
                                itemXmlOrder = itemEntries.IndexOf(matchEntry);
                                break;
                            }
                            else
                            {
                                if (lastParentEntries != null && lastParentEntries.Count > i &&
                                    tagMatches[j] == lastParentEntries[i])
                                {
                                    // If the setting node for the last item matched, flip the flag
                                    findImmediate = true;
                                }
                            }
                        }

                        if (isMatch)
                        {
                            // If the search has started for our entries
                            if (findImmediate)
                            {
                                if (nextItemEntries == null)
                                {
                                    nextItemEntries = new List<XmlEntryModel>();
                                }

                                nextItemEntries.Add(matchEntry);
                            }
                        }
                    }
                    else
                    {
                        // No tag matched at this level, so the search descends into each received
                        // entry, contents first and attributes second. It stops at the first entry
                        // under which something was found.
                        for(int j = 0; j < itemEntries.Count && !isMatch; j++)
                        {
                            // A check is performed for content under the itemEntry first, then child attributes
                            childEntries = new List<KeyValuePair<int, XmlEntryModel>>();
                            childEntries.Add(xmlEntries[i]);

                            // Null out the next parent entry prior to searching for matches
                            childEntry = null;

                            // If this item has contents we need to search down the tree
                            if (itemEntries[j].Contents != null && itemEntries[j].Contents.Count > 0)
                            {
                                childEntry = FindNextParentEntries(childEntries, itemEntries[j].Contents, findImmediate ? null : lastParentEntries, out itemXmlOrder);
                            }

                            // If this item has attributes and children were not found above
                            // we search attributes for matching xml entries
                            if (childEntry == null && itemEntries[j].Attributes != null && itemEntries[j].Attributes.Count > 0)
                            {
                                childEntry = FindNextParentEntries(childEntries, itemEntries[j].Attributes, findImmediate ? null : lastParentEntries, out itemXmlOrder);
                            }

                            if (childEntry != null)
                            {
                                isMatch = true;

                                // Combine all the attributes and contents in an effecient manner
                                if (nextItemEntries == null)
                                {
                                    nextItemEntries = new List<XmlEntryModel>(childEntry);
                                }
                                else
                                {
                                    foreach (XmlEntryModel childEntryValue in childEntry)
                                    {
                                        nextItemEntries.Add(childEntryValue);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return nextItemEntries;
        }

        /// <summary>
        /// Object Capacity Details Model
        /// </summary>
        public class UsageCapacityDetails
        {
            /// <summary>
            /// Gets or sets the name of the object type
            /// </summary>
            public string Name
            {
                get;
                private set;
            }

            /// <summary>
            /// Gets or sets the type of capacity (e.g. number of objects)
            /// </summary>
            /// <note>The type determines the how the usage and capacity interact in the UI
            /// e.g. number of objects (5/12), percentage (20%)</note>
            public CapacityTypes Type
            {
                get;
                private set;
            }

            /// <summary>
            /// Gets the capacity for an object type (e.g. 12 nodes max)
            /// </summary>
            public int Capacity
            {
                get;
                private set;
            }

            /// <summary>
            /// Creates an instance of this mode with the default type set to NUM_OBJECTS
            /// </summary>
            /// <param name="name">The usage level name</param>
            /// <param name="capacity">THe capacity at the usage level</param>
            public UsageCapacityDetails(string name, int capacity) : this(name, CapacityTypes.NUM_OBJECTS, capacity) {}

            /// <summary>
            /// Creates an instance of the usage capacity details model
            /// </summary>
            /// <param name="name">The usage level name</param>
            /// <param name="type">The capacity type</param>
            /// <param name="capacity">The capacity at the usage level</param>
            public UsageCapacityDetails(string name, CapacityTypes type, int capacity)
            {
                Name = name;
                Type = type;
                Capacity = capacity;
            }

            /// <summary>
            /// Enum of the different capacity types
            /// </summary>
            public enum CapacityTypes
            {
                /// <summary>
                /// The number of objects
                /// </summary>
                NUM_OBJECTS,

                /// <summary>
                /// The percentage in replacing the platform
                /// </summary>
                PERCENTAGE
            }
        }

        /// <summary>
        /// Levels of usage
        /// </summary>
        public enum ObjectUsageLevels
        {
            /// <summary>
            /// Project level
            /// </summary>
            ProjectLevel,
            
            /// <summary>
            /// Device level
            /// </summary>
            DeviceLevel,
            
            /// <summary>
            /// Port level
            /// </summary>
            PortLevel,

            /// <summary>
            /// Protocol level
            /// </summary>
            ProtocolLevel,

            /// <summary>
            /// Node level
            /// </summary>
            NodeLevel,

            /// <summary>
            /// Sub node level
            /// </summary>
            SubNodeLevel,

            /// <summary>
            /// Protocol object level
            /// </summary>
            ProtocolObjectLevel,

            /// <summary>
            /// Sub protocol object level
            /// </summary>
            SubProtocolObjectLevel
        }
    }
}
