/*
 * Backs one node of the configuration project tree in a WPF MVVM Light view: it wraps a
 * ProjectTreeItemModel, builds a SettingViewModel for each of the model's settings, offers the
 * model's children as AvailableModules, and holds the nodes actually added as Children. Adding and
 * removing go through PerformAddToChildren and PerformRemoveFromChildren, which between them clone
 * modules, wire child events, register database mappings, recount object usage up the ancestors
 * and keep the module list and CHILD_INDEX settings in step. Errors flow upward: a setting or
 * child raises ErrorsChanged, HandleErrorsChanged calls ReportErrors to rebuild this node's error
 * summaries, and that raises ErrorsChanged for the parent; a child's PropertyChanged with a null
 * name likewise makes each ancestor run Validate. Bulk builds fill _tempChildren, assign it to
 * Children once and then set it to null, so bindings and the collection handler see one swap
 * instead of many adds.
 */
#region Using Directives

using ConfigurationStudio.Helper_Classes;
using ConfigurationStudio.Messaging;
using ConfigurationStudio.Model;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;

#endregion // Using Directives

namespace ConfigurationStudio.ViewModel
{
    /// <summary />
    public class ProjectTreeItemViewModel : ViewModelBase, INotifyDataErrorInfo
    {
        #region Fields
        /// <summary />
        public const string SETTINGS_ERRORS_KEY = "HasSettingsErrors";
        /// <summary />
        public const string CHILDREN_ERRORS_KEY = "HasChildrenErrors";
        /// <summary />
        public const string ITEM_ERRORS_KEY = "HasItemErrors";
        /// <summary />
        public const string ALL_ERRORS_KEY = "Error";
        /// <summary />
        protected readonly Dictionary<string, ObservableCollection<ProjectTreeItemError>> _currentErrors;
        /// <summary />
        protected readonly Dictionary<uint, ObservableCollection<ProjectTreeItemError>> _currentItemErrors;
        /// <summary />
        protected ObservableCollection<ProjectTreeItemViewModel> _children;
        /// <summary />
        protected ObservableCollection<ProjectTreeItemViewModel> _tempChildren;
        /// <summary />
        protected ProjectTreeItemModel _itemModel;
        /// <summary />
        protected bool _isSelected;
        /// <summary />
        protected bool _isModuleSelected;
        /// <summary />
        protected bool _isExpanded;
        /// <summary />
        protected ObservableCollection<ProjectTreeItemViewModel> _availableModules;
        /// <summary />
        protected ObservableCollection<SettingViewModel> _settings;

        #endregion // Fields

        #region Events
        #region ErrorsChanged Event

        /// <summary />
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        #endregion // ErrorsChanged Event
        #region SettingChanged Event

        /// <summary />
        public event EventHandler<SettingChangedEventArgs> SettingChanged;

        #endregion // SettingChanged Event
        #endregion // Events

        #region Properties
        #region HasSettingsErrors Property

        /// <summary />
        public bool HasSettingsErrors { get; private set; }

        #endregion // HasSettingsErrors Property
        #region HasChildrenErrors Property

        /// <summary />
        public bool HasChildrenErrors { get; private set; }

        #endregion // HasChildrenErrors Property
        #region HasItemErrors Property

        /// <summary />
        public bool HasItemErrors { get; private set; }

        #endregion // HasItemErrors Property
        #region HasErrors Property

        /// <summary />
        public bool HasErrors => _currentItemErrors.Count(c => c.Value.Count > 0) > 0 || _currentErrors.Count(c => c.Value.Count > 0) > 0;

        #endregion // HasErrors Property
        #region Error Property

        /// <summary />
        public string Error
        {
            // Returns only the header of the combined error tree, such as "Errors (3 Total)", or
            // null when the item has no errors. GetErrors(null) gathers item and property errors
            // under one root element and drops that root when nothing was gathered, so the
            // collection is either empty or holds exactly that root.
            get
            {
                if (GetErrors(null) is ObservableCollection<ProjectTreeItemError> errorCollection && errorCollection.Count > 0)
                {
                    return errorCollection[0].ErrorMessage;
                }

                return null;
            }
        }

        #endregion // Error Property
        #region this[string propertyName] Property

        /// <summary />
        public string this[string propertyName]
        {
            // Renders the error tree for one key as indented text, for bindings that ask by
            // property name. Each returned entry writes its own message and then its children on
            // further lines, four spaces deeper per level, and entries after the first are
            // separated by a line break. A key with no errors gives null.
            get
            {
                if (GetErrors(propertyName) is ObservableCollection<ProjectTreeItemError> errorCollection && errorCollection.Count > 0)
                {
                    StringBuilder str = new StringBuilder();

                    for (int i = 0; i < errorCollection.Count; ++i)
                    {
                        if (i != 0)
                        {
                            str.AppendLine();
                        }

                        errorCollection[i].BuildErrorTreeString(str);
                    }

                    return str.ToString();
                }

                return null;
            }
        }

        #endregion // this Index Property
        #region Name Property

        /// <summary />
        public virtual string Name
        {
            // Appends the value of a display-name setting to the model name: model name "Port"
            // with value "COM1" gives "Port - COM1", while a null or empty value leaves just
            // "Port". Because && binds tighter than ||, a node with a Parent takes the first
            // setting flagged UseAsItemDisplayName, and a node without one, such as an entry in
            // AvailableModules, takes the first flagged UseAsModuleDisplayName.
            get
            {
                SettingViewModel nameSetting = null;

                if (Settings != null)
                {
                    nameSetting = Settings.FirstOrDefault(curSetting => Parent != null && curSetting.UseAsItemDisplayName || Parent == null && curSetting.UseAsModuleDisplayName);
                }

                if (nameSetting != null && nameSetting.SettingValue != null && !string.IsNullOrEmpty(nameSetting.SettingValue.ToString()))
                {
                    return _itemModel.Name + " - " + nameSetting.SettingValue;
                }

                return _itemModel.Name;
            }
        }

        #endregion // Name Property
        #region Description Property

        /// <summary />
        public virtual string Description => _itemModel.Description;

        #endregion // Description Property
        #region Id Property

        /// <summary />
        public uint Id => _itemModel.Id;

        #endregion // Id Property
        #region ImageUri Property

        /// <summary />
        public string ImageUri => _itemModel.ImageUri;

        #endregion // ImageUri Property
        #region ItemDetails Property

        /// <summary />
        public DetailsGroup ItemDetails
        {
            // Yields a new DetailsGroup on every read, or null when name, description and image
            // are all null or empty.
            get
            {
                if (!string.IsNullOrEmpty(Name) || !string.IsNullOrEmpty(Description) || !string.IsNullOrEmpty(ImageUri))
                {
                    return new DetailsGroup(Name, Description, ImageUri);
                }

                return null;
            }
        }

        #endregion // ItemDetails Property
        #region GroupName Property

        /// <summary />
        public virtual string GroupName => _itemModel.GroupName;

        #endregion // GroupName Property
        #region GroupDescription Property

        /// <summary />
        public virtual string GroupDescription => _itemModel.GroupDescription;

        #endregion // GroupDescription Property
        #region GroupImageUri Property

        /// <summary />
        public virtual string GroupImageUri => _itemModel.GroupImageUri;

        #endregion // GroupImageUri Property
        #region GroupDetails Property

        /// <summary />
        public DetailsGroup GroupDetails
        {
            // Same rule as ItemDetails, built from the three group properties, which subclasses
            // can override.
            get
            {
                if (!string.IsNullOrEmpty(GroupName) || !string.IsNullOrEmpty(GroupDescription) || !string.IsNullOrEmpty(GroupImageUri))
                {
                    return new DetailsGroup(GroupName, GroupDescription, GroupImageUri);
                }

                return null;
            }
        }

        #endregion // GroupDetails Property
        #region Parent Property

        /// <summary />
        public ProjectTreeItemViewModel Parent { get; private set; }

        #endregion // Parent Property
        #region Children Property

        /// <summary />
        public virtual ObservableCollection<ProjectTreeItemViewModel> Children
        {
            get => _children;

            // Moves the CollectionChanged subscription from the old collection to the new one, so
            // HandleChildrenCollectionChanged always watches the collection currently exposed.
            // Batch operations rely on this: items added to _tempChildren raise nothing here, and
            // the handler is attached only when _tempChildren is assigned.
            protected set
            {
                if (!ReferenceEquals(value, _children))
                {
                    if (_children != null)
                    {
                        _children.CollectionChanged -= HandleChildrenCollectionChanged;
                    }

                    _children = value;

                    if (_children != null)
                    {
                        _children.CollectionChanged += HandleChildrenCollectionChanged;
                    }

                    // Assigning the same instance again raises no notification.
                    RaisePropertyChanged(nameof(Children));
                }
            }
        }

        #endregion // Children Property
        #region IsSelected Property

        /// <summary />
        public bool IsSelected
        {
            get => _isSelected;

            // Uses the MVVM Light overload with broadcast set to true, which besides
            // PropertyChanged also sends a PropertyChangedMessage of bool through the view model's
            // messenger, so listeners outside the tree learn of selection changes.
            set
            {
                if (value != _isSelected)
                {
                    bool oldValue = _isSelected;
                    _isSelected = value;
                    RaisePropertyChanged(nameof(IsSelected), oldValue, value, true);
                }
            }
        }

        #endregion // IsSelected Property
        #region IsModuleSelected Property

        /// <summary />
        public bool IsModuleSelected
        {
            get => _isModuleSelected;

            // The owning node listens for this property name in HandleModuleSelectionChanged to
            // keep a single SelectedModule among its AvailableModules.
            set
            {
                if (value != _isModuleSelected)
                {
                    _isModuleSelected = value;
                    RaisePropertyChanged(nameof(IsModuleSelected));
                }
            }
        }

        #endregion // IsModuleSelected Property
        #region IsExpanded Property

        /// <summary />
        public bool IsExpanded
        {
            get => _isExpanded;

            // Unlike IsSelected, no message is broadcast; the expand and collapse commands set
            // this on whole subtrees.
            set
            {
                if (value != _isExpanded)
                {
                    _isExpanded = value;
                    RaisePropertyChanged(nameof(IsExpanded));
                }
            }
        }

        #endregion // IsExpanded Property
        #region IsConsumable Property

        /// <summary />
        public bool IsConsumable => _itemModel.IsConsumable;

        #endregion // IsConsumable Property
        #region IsRemovable Property

        /// <summary />
        public virtual bool IsRemovable => _itemModel.IsRemovable;

        #endregion // IsRemovable Property
        #region IsCopyable Property

        /// <summary />
        public virtual bool IsCopyable => _itemModel.IsCopyable;

        #endregion // IsCopyable Property
        #region IsHidden Property

        /// <summary />
        public bool IsHidden => _itemModel.IsHidden;

        #endregion // IsHidden Property
        #region ReplacesPlaceholder Property

        /// <summary />
        public bool ReplacesPlaceholder => _itemModel.ReplacesPlaceholder;

        #endregion // ReplacesPlaceholder Property
        #region PlaceholderId Property

        /// <summary />
        public uint PlaceholderId => _itemModel.PlaceholderId;

        #endregion // PlaceholderId Property
        #region IsReadOnly Property

        /// <summary />
        public virtual bool IsReadOnly => DeviceReference != null && DeviceReference.OnlineDevice != null;

        #endregion // IsReadOnly Property
        #region IsMovable Property

        /// <summary />
        public virtual bool IsMovable => IsRemovable && !IsReadOnly && !ReplacesPlaceholder;

        #endregion // IsMovable Property
        #region IsVisible Property

        /// <summary />
        public virtual bool IsVisible => !IsHidden;

        #endregion // IsVisible Property
        #region DisplayOrder Property

        /// <summary />
        public virtual int DisplayOrder
        {
            // Returns the index of this item's model within its model parent's child list, or -1
            // when there is no model parent or no match. The match is by runtime type and Id, not
            // by reference. ModuleComparer uses this as its first sort key, so AvailableModules
            // follow the model's child order. Example: model parent children [A with Id 1, B with
            // Id 2] and this model of B's type with Id 2 gives 1.
            get
            {
                if (_itemModel != null && _itemModel.Parent != null && _itemModel.Parent.Children != null)
                {
                    ProjectTreeItemModel child = _itemModel.Parent.Children.Find(match => match.GetType() == _itemModel.GetType() && match.Id == _itemModel.Id);

                    if (child != null)
                    {
                        return _itemModel.Parent.Children.IndexOf(child);
                    }
                }

                return -1;
            }
        }
        #endregion // DisplayOrder Property
        #region ShowInObjectDetails Property

        /// <summary />
        public bool ShowInObjectDetails => !IsHidden && _itemModel.ShowInObjectDetails;

        #endregion // ShowInObjectDetails Property
        #region DatabaseReference Property

        /// <summary />
        public DatabaseViewModel DatabaseReference
        {
            // Database of the nearest DeviceViewModel found by walking Parent links upward,
            // starting with this item itself; null when there is none. Database mappings are
            // registered and removed against it, so it only resolves once Parent is set.
            get
            {
                DeviceViewModel deviceReference = this.GetParentItem<DeviceViewModel>();

                if (deviceReference != null)
                {
                    return deviceReference.Database;
                }

                return null;
            }
        }

        #endregion // DatabaseReference Property
        #region DeviceReference Property

        /// <summary />
        public DeviceViewModel DeviceReference
        {
            // Nearest device at or above this item; a DeviceViewModel returns itself. IsReadOnly
            // and the OnlineDevice subscription in UpdateDeviceReferenceHandlerTree both read it,
            // and each read walks the Parent chain again.
            get
            {
                return this.GetParentItem<DeviceViewModel>();
            }
        }

        #endregion // DeviceReference Property
        #region ObjectListReference Property

        /// <summary />
        public virtual ProjectTreeItemViewModel ObjectListReference
        {
            // Climbs past object containers that are details-generator roots: from such a
            // container the search restarts at its parent, until a container that is not such a
            // root is found or the chain ends; with none found, the item itself is returned.
            // Example: an item under root container C1, which sits under ordinary container C2,
            // returns C2.
            get
            {
                ProjectTreeItemViewModel objectList;
                ProtocolObjectContainerViewModel objectContainer = this.GetParentItem<ProtocolObjectContainerViewModel>();

                while (objectContainer != null && objectContainer.IsDetailsGeneratorRoot)
                {
                    if (objectContainer.Parent != null)
                    {
                        objectContainer = objectContainer.Parent.GetParentItem<ProtocolObjectContainerViewModel>();
                    }
                    else
                    {
                        objectContainer = null;
                    }
                }

                if (objectContainer == null)
                {
                    objectList = this;
                }
                else
                {
                    objectList = objectContainer;
                }

                return objectList;
            }
        }

        #endregion // ObjectListReference Property
        #region ModuleTypeString Property

        /// <summary />
        public virtual string ModuleTypeString => "Item";

        #endregion // ModuleTypeString Property
        #region ModuleSelectionHeading Property

        /// <summary />
        public virtual string ModuleSelectionHeading
        {
            // Builds a plural heading from ModuleTypeString: a trailing y becomes ies and anything
            // else gets an s. Example: "Entry" gives "Available Entries" and the base "Item" gives
            // "Available Items".
            get
            {
                if (ModuleTypeString != null && ModuleTypeString.EndsWith("y"))
                {
                    return string.Format("Available {0}ies", ModuleTypeString.Substring(0, ModuleTypeString.Length - 1));
                }

                return string.Format("Available {0}s", ModuleTypeString);
            }
        }

        #endregion // ModuleSelectionHeading Property
        #region SummaryHeading Property

        /// <summary />
        public virtual string SummaryHeading => Name + " Summary";

        #endregion // SummaryHeading Property
        #region SettingsHeading Property

        /// <summary />
        public virtual string SettingsHeading => Name + " Settings";

        #endregion // SettingsHeading Property
        #region Summary Property

        /// <summary />
        public virtual string Summary
        {
            // Renders the summary of this item and its whole subtree into a new string on every
            // read; nothing is cached. IndentedTextWriter's default tab string is four spaces, so
            // each Indent step in WriteIndentedSummary adds four spaces.
            get
            {
                StringWriter output = new StringWriter();
                IndentedTextWriter indentWriter = new IndentedTextWriter(output);
                indentWriter.Indent = 0;

                WriteIndentedSummary(indentWriter);

                return output.ToString();
            }
        }

        #endregion // Summary Property
        #region AvailableModules Property

        /// <summary />
        public virtual ObservableCollection<ProjectTreeItemViewModel> AvailableModules => _availableModules;

        #endregion // AvailableModules Property
        #region SelectedModule Property

        /// <summary />
        public ProjectTreeItemViewModel SelectedModule { get; private set; }

        #endregion // SelectedModule Property
        #region SupportsMultipleModules Property

        /// <summary />
        public bool SupportsMultipleModules { get; private set; }

        #endregion // SupportsMultipleModules Property
        #region Settings Property

        /// <summary />
        public ObservableCollection<SettingViewModel> Settings => _settings;

        #endregion // Settings Property
        #region ObjectUsageCapacity Property

        /// <summary />
        public Dictionary<ProjectTreeItemModel.ObjectUsageLevels, ProjectTreeItemModel.UsageCapacityDetails> ObjectUsageCapacity
        {
            // Capacities come straight from the model; each key is a usage level tested by
            // CanDeductObjectUsage and UpdateObjectUsage.
            get
            {
                if (_itemModel != null)
                {
                    return _itemModel.ObjectUsageCapacity;
                }

                return null;
            }
        }
        #endregion // ObjectUsageCapacity Property
        #region ObjectUsage Property

        /// <summary />
        public Dictionary<ProjectTreeItemModel.ObjectUsageLevels, int> ObjectUsage { get; private set; }
        #endregion // ObjectUsage Property
        #region UseMaxChildObjectUsage Property

        /// <summary />
        public bool UseMaxChildObjectUsage => _itemModel != null && _itemModel.UseMaxChildObjectUsage;

        #endregion // UseMaxChildObjectUsage Property
        #region ObjectUsageReports Property

        /// <summary />
        public ObservableCollection<ObjectUsageReport> ObjectUsageReports
        {
            // Builds a fresh collection on each read: one report per capacity level whose details
            // carry a Name, paired with the current usage. A level missing from ObjectUsage counts
            // as 0, since UpdateObjectUsage deletes levels whose usage reaches zero. Example: a
            // capacity entry named "Objects" with capacity 100 and no usage entry gives a report
            // of 0 used out of 100.
            get
            {
                ObservableCollection<ObjectUsageReport> objectUsageReports = new ObservableCollection<ObjectUsageReport>();

                if (ObjectUsageCapacity != null && ObjectUsage != null)
                {
                    int usage;

                    foreach (ProjectTreeItemModel.ObjectUsageLevels usageLevel in ObjectUsageCapacity.Keys)
                    {
                        // Levels without a name are left out of the report but still limit adds
                        // and can raise the over-capacity error.
                        if (ObjectUsageCapacity[usageLevel].Name != null)
                        {
                            if (ObjectUsage.ContainsKey(usageLevel))
                            {
                                usage = ObjectUsage[usageLevel];
                            }
                            else
                            {
                                usage = 0;
                            }

                            objectUsageReports.Add(new ObjectUsageReport(
                                ObjectUsageCapacity[usageLevel].Name,
                                ObjectUsageCapacity[usageLevel].Type,
                                usage,
                                ObjectUsageCapacity[usageLevel].Capacity));
                        }
                    }
                }

                return objectUsageReports;
            }
        }
        #endregion // ObjectUsageReports Property
        #endregion // Properties
        #region Commands
        #region AddToChildren Command

        /// <summary />
        public ICommand AddToChildren { get; private set; }

        #endregion // AddToChildren Command
        #region RemoveFromChildren Command

        /// <summary />
        public ICommand RemoveFromChildren { get; private set; }

        #endregion // RemoveFromChildren Command
        #region PasteChild Command

        /// <summary />
        public ICommand PasteChild { get; private set; }

        #endregion // PasteChild Command
        #region ExportSummary Command

        /// <summary />
        public ICommand ExportSummary { get; private set; }

        #endregion // ExportSummary Command
        #region ToggleItemExpansion Command

        /// <summary />
        public ICommand ToggleItemExpansion { get; private set; }

        #endregion // ToggleItemExpansion Command
        #region ExpandAllItemsBelow Command

        /// <summary />
        public ICommand ExpandAllItemsBelow { get; private set; }

        #endregion // ExpandAllItemsBelow Command
        #region CollapseAllItemsBelow Command

        /// <summary />
        public ICommand CollapseAllItemsBelow { get; private set; }

        #endregion // CollapseAllItemsBelow Command
        #endregion // Commands

        #region Constructor
        /// <summary />
        /// <param name="itemModel"></param>
        public ProjectTreeItemViewModel(ProjectTreeItemModel itemModel)
        {
            // The error dictionaries must exist before the setting handlers are attached below,
            // since any ErrorsChanged from a setting goes through ReportErrors, which reads and
            // writes them.
            _currentErrors = new Dictionary<string, ObservableCollection<ProjectTreeItemError>>();
            _currentItemErrors = new Dictionary<uint, ObservableCollection<ProjectTreeItemError>>();
            _itemModel = itemModel;

            HasSettingsErrors = false;
            HasChildrenErrors = false;
            HasItemErrors = false;

            Parent = null;

            IsSelected = false;
            IsModuleSelected = false;
            // The initial expansion comes from the model; IsSelected and IsModuleSelected already
            // hold false, so those assignments raise nothing.
            IsExpanded = itemModel.IsExpandedByDefault;
            SelectedModule = null;

            // Each command pairs an Execute method with a CanExecute method; PerformAddToChildren,
            // PerformRemoveFromChildren and the change handlers refresh their enabled state.
            AddToChildren = new RelayCommand<ProjectTreeItemViewModel>(ExecuteAddToChildren, CanExecuteAddToChildren);
            RemoveFromChildren = new RelayCommand<ProjectTreeItemViewModel>(ExecuteRemoveFromChildren, CanExecuteRemoveFromChildren);
            PasteChild = new RelayCommand<ProjectTreeItemViewModel>(ExecutePasteChild, CanExecutePasteChild);
            ExportSummary = new RelayCommand(ExecuteExportSummary, CanExecuteExportSummary);
            ToggleItemExpansion = new RelayCommand(ExecuteToggleItemExpansion, CanExecuteToggleItemExpansion);
            ExpandAllItemsBelow = new RelayCommand(ExecuteExpandAllItemsBelow, CanExecuteExpandAllItemsBelow);
            CollapseAllItemsBelow = new RelayCommand(ExecuteCollapseAllItemsBelow, CanExecuteCollapseAllItemsBelow);

            // The dictionary copy starts ObjectUsage at the model's own counts; children's counts
            // are folded in by UpdateObjectUsage as they are added.
            ObjectUsage = new Dictionary<ProjectTreeItemModel.ObjectUsageLevels, int>(_itemModel.ObjectUsage);

            // One SettingViewModel per model setting, in model order.
            _settings = new ObservableCollection<SettingViewModel>(itemModel.Settings.Select(setting => new SettingViewModel(setting)).ToList());

            // Every setting registers the full sibling list, itself included, as dependency and
            // value-binding sources. Handlers are attached before each setting's Validate so any
            // change or error it raises reaches this item.
            foreach (SettingViewModel setting in Settings)
            {
                setting.RegisterDependencySources(Settings.ToList());
                setting.RegisterValueBindingSources(Settings.ToList());

                setting.PropertyChanged += HandlePropertyChanged;
                setting.ErrorsChanged += HandleErrorsChanged;
                setting.Validate();
            }

            // Each model child becomes a candidate module; its IsModuleSelected changes are
            // watched directly here because the CollectionChanged handler is attached only after
            // the initial fill and sort.
            _availableModules = new ObservableCollection<ProjectTreeItemViewModel>();

            ProjectTreeItemViewModel availableModule;
            foreach (ProjectTreeItemModel model in itemModel.Children)
            {
                availableModule = CreateViewModelFromModel(model);
                availableModule.PropertyChanged += HandleModuleSelectionChanged;
                _availableModules.Add(availableModule);
            }

            // Sorted by ModuleComparer: display order, then name, with device tie-breaks.
            _availableModules.Sort(new ModuleComparer());
            _availableModules.CollectionChanged += HandleAvailableModulesCollectionChanged;
            SupportsMultipleModules = itemModel.SupportsMultipleChildren;
            // Implicit children are built into _tempChildren without cloning and with
            // useTempChildren set, so no unsaved-change message or selection change happens;
            // Children is assigned once afterwards and the temporary collection released.
            _tempChildren = new ObservableCollection<ProjectTreeItemViewModel>();

            foreach (ProjectTreeItemModel implicitChild in itemModel.ImplicitChildren)
            {
                availableModule = CreateViewModelFromModel(implicitChild);

                PerformAddToChildren(availableModule, true, false);
            }

            Children = _tempChildren;
            _tempChildren = null;

            // Validation runs once more over the finished subtree so validation groups spanning
            // several children see all implicit children.
            Validate();
        }

        /// <summary />
        /// <param name="item"></param>
        public ProjectTreeItemViewModel(ProjectTreeItemViewModel item)
        {
            // Copies the model through the public constructor of its runtime type that takes that
            // same type. When no such constructor exists GetConstructor returns null and the call
            // throws; Clone turns any exception into a null result.
            Type type = item._itemModel.GetType();
            ConstructorInfo ctor = type.GetConstructor(new Type[] { type });

            _itemModel = (ProjectTreeItemModel)(ctor.Invoke(new object[] { item._itemModel }));

            _currentErrors = new Dictionary<string, ObservableCollection<ProjectTreeItemError>>();
            _currentItemErrors = new Dictionary<uint, ObservableCollection<ProjectTreeItemError>>();

            // The error flags are copied while the error dictionaries start empty; ReportErrors
            // resets the flags when it next rebuilds the summaries.
            HasSettingsErrors = item.HasSettingsErrors;
            HasChildrenErrors = item.HasChildrenErrors;
            HasItemErrors = item.HasItemErrors;

            Parent = null;
            // Children start empty and are not copied here; Clone adds copies of the source's
            // children afterwards, and implicit children are not recreated.
            Children = new ObservableCollection<ProjectTreeItemViewModel>();

            IsSelected = false;
            IsModuleSelected = false;
            IsExpanded = item.IsExpanded;
            SelectedModule = null;

            // Usage starts from the copied model's own counts, not the source's totals;
            // UpdateObjectUsage adds the children back as Clone re-adds them.
            ObjectUsage = new Dictionary<ProjectTreeItemModel.ObjectUsageLevels, int>(_itemModel.ObjectUsage);

            AddToChildren = new RelayCommand<ProjectTreeItemViewModel>(ExecuteAddToChildren, CanExecuteAddToChildren);
            RemoveFromChildren = new RelayCommand<ProjectTreeItemViewModel>(ExecuteRemoveFromChildren, CanExecuteRemoveFromChildren);
            PasteChild = new RelayCommand<ProjectTreeItemViewModel>(ExecutePasteChild, CanExecutePasteChild);
            ExportSummary = new RelayCommand(ExecuteExportSummary, CanExecuteExportSummary);
            ToggleItemExpansion = new RelayCommand(ExecuteToggleItemExpansion, CanExecuteToggleItemExpansion);
            ExpandAllItemsBelow = new RelayCommand(ExecuteExpandAllItemsBelow, CanExecuteExpandAllItemsBelow);
            CollapseAllItemsBelow = new RelayCommand(ExecuteCollapseAllItemsBelow, CanExecuteCollapseAllItemsBelow);

            // Settings are rebuilt from the copied model rather than taken from the source's view
            // models, then get the same cross-registration, handlers and validation as in the
            // other constructor.
            if (_itemModel != null && _itemModel.Settings != null)
            {
                _settings = new ObservableCollection<SettingViewModel>(_itemModel.Settings.Select(setting => new SettingViewModel(setting)).ToList());
            }

            foreach (SettingViewModel setting in Settings)
            {
                setting.RegisterDependencySources(Settings.ToList());
                setting.RegisterValueBindingSources(Settings.ToList());

                setting.PropertyChanged += HandlePropertyChanged;
                setting.ErrorsChanged += HandleErrorsChanged;
                setting.Validate();
            }

            // Each available module is cloned with no parent, and a module that fails to clone is
            // left out. The source list is already sorted, so the copies keep its order without
            // sorting again.
            _availableModules = new ObservableCollection<ProjectTreeItemViewModel>();

            ProjectTreeItemViewModel availableModuleCopy;
            foreach (ProjectTreeItemViewModel availableModule in item._availableModules)
            {
                availableModuleCopy = availableModule.Clone(null);

                if (availableModuleCopy != null)
                {
                    availableModuleCopy.PropertyChanged += HandleModuleSelectionChanged;
                    _availableModules.Add(availableModuleCopy);
                }
            }

            _availableModules.CollectionChanged += HandleAvailableModulesCollectionChanged;
            SupportsMultipleModules = item.SupportsMultipleModules;
            // This validation only sees an empty Children; Clone runs Validate again after the
            // children are added.
            Validate();
        }
        #endregion // Constructor

        #region Methods
        #region CreateViewModelFromModel

        /// <summary />
        /// <param name="model"></param>
        /// <returns></returns>
        public static ProjectTreeItemViewModel CreateViewModelFromModel(ProjectTreeItemModel model)
        {
            // Maps a model to the view model class for its runtime type. The first successful
            // is-test wins, so a model class derived from one listed here gets the view model of
            // the earliest listed base; any other model gets a plain ProjectTreeItemViewModel.
            ProjectTreeItemViewModel projectItem;

            if (model is DeviceModel)
            {
                projectItem = new DeviceViewModel((DeviceModel)model);
            }
            else if (model is PortModel)
            {
                projectItem = new PortViewModel((PortModel)model);
            }
            else if (model is ProtocolModel)
            {
                projectItem = new ProtocolViewModel((ProtocolModel)model);
            }
            else if (model is NodeModel)
            {
                projectItem = new NodeViewModel((NodeModel)model);
            }
            else if (model is SubNodeModel)
            {
                projectItem = new SubNodeViewModel((SubNodeModel)model);
            }
            else if (model is ServiceObjectModel)
            {
                projectItem = new ServiceObjectViewModel((ServiceObjectModel)model);
            }
            else if (model is ProtocolObjectModel)
            {
                projectItem = new ProtocolObjectViewModel((ProtocolObjectModel)model);
            }
            else if (model is SubProtocolObjectModel)
            {
                projectItem = new SubProtocolObjectViewModel((SubProtocolObjectModel)model);
            }
            else
            {
                projectItem = new ProjectTreeItemViewModel(model);
            }

            return projectItem;
        }
        #endregion // CreateViewModelFromModel
        #region GetParentItem

        /// <summary />
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T GetParentItem<T>() where T : ProjectTreeItemViewModel
        {
            // Walks Parent links starting with this item and returns the first node of type T, or
            // null when the top is reached without a match.
            ProjectTreeItemViewModel curParent = this;

            while (curParent != null && !(curParent is T))
            {
                curParent = curParent.Parent;
            }

            return curParent as T;
        }
        #endregion // GetParentItem
        #region GetChildItems Method

        /// <summary />
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public List<T> GetChildItems<T>()where T : ProjectTreeItemViewModel
        {
            // Collects descendants of type T depth first, in child order. The search does not
            // descend into a matching child, so a T nested under another T is not returned.
            // Example: asked for PortViewModel from a device, a port under the device is found,
            // but a port below that port is not.
            List<T> childItems = new List<T>();

            if (Children != null)
            {
                foreach (ProjectTreeItemViewModel child in Children)
                {
                    if (child is T)
                    {
                        childItems.Add((T)child);
                    }
                    else
                    {
                        childItems.AddRange(child.GetChildItems<T>());
                    }
                }
            }

            return childItems;
        }
        #endregion // GetChildItems Method
        #region NotifyHeadersChanged Method

        /// <summary />
        public void NotifyHeadersChanged()
        {
            // Re-raises the heading properties so bindings read them again; subclasses override
            // ModuleTypeString and the headings, whose values can change without a PropertyChanged
            // of their own.
            RaisePropertyChanged(nameof(SummaryHeading));
            RaisePropertyChanged(nameof(ModuleTypeString));
            RaisePropertyChanged(nameof(ModuleSelectionHeading));
            RaisePropertyChanged(nameof(SettingsHeading));
        }
        #endregion // NotifyHeadersChanged Method
        #region ClearItemErrors Method

        /// <summary />
        public void ClearItemErrors(uint errorId)
        {
            // Removes the whole error list for one validation id and notifies only when the id was
            // present. Validate clears each id before running its function, so errors do not pile
            // up across runs.
            if (_currentItemErrors.ContainsKey(errorId))
            {
                _currentItemErrors.Remove(errorId);

                if (ErrorsChanged != null)
                {
                    try
                    {
                        ErrorsChanged(this, new DataErrorsChangedEventArgs(ITEM_ERRORS_KEY));
                    }
                    catch (NullReferenceException)
                    {
                    }
                }

                // Raises the combined Error property and the item-errors key.
                RaisePropertyChanged(ALL_ERRORS_KEY);
                RaisePropertyChanged(ITEM_ERRORS_KEY);
            }
        }
        #endregion // ClearItemErrors Method
        #region AddItemError Method

        /// <summary />
        /// <param name="error"></param>
        public void AddItemError(string error, uint errorId)
        {
            // Appends under the id, creating its list on first use; the same message added twice
            // appears twice. ErrorsChanged carries this item as sender, which the parent's
            // HandleErrorsChanged maps to its children summary, so the error climbs through every
            // ancestor whose summary changes.
            if (!_currentItemErrors.ContainsKey(errorId))
            {
                _currentItemErrors.Add(errorId, new ObservableCollection<ProjectTreeItemError>());
            }

            _currentItemErrors[errorId].Add(new ProjectTreeItemError(error));

            if (ErrorsChanged != null)
            {
                try
                {
                    ErrorsChanged(this, new DataErrorsChangedEventArgs(ITEM_ERRORS_KEY));
                }
                catch (NullReferenceException)
                {
                }
            }

            RaisePropertyChanged(ALL_ERRORS_KEY);
            RaisePropertyChanged(ITEM_ERRORS_KEY);
        }
        #endregion // AddItemError Method
        #region FindItemError Method

        /// <summary />
        /// <param name="errorId"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool FindItemError(uint errorId, out ProjectTreeItemViewModel item)
        {
            // Searches depth first, this item before its children in order, and returns the first
            // item holding any error under the id; with none, the result is false and item is
            // null.
            bool error = false;
            item = null;

            if (_currentItemErrors.ContainsKey(errorId))
            {
                error = true;
                item = this;
            }
            else if (Children != null && Children.Count > 0)
            {
                foreach (ProjectTreeItemViewModel child in Children)
                {
                    error = child.FindItemError(errorId, out item);

                    if (error)
                    {
                        break;
                    }
                }
            }

            return error;
        }
        #endregion // FindItemError Method
        #region GetErrors Method

        /// <summary />
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public IEnumerable GetErrors(string propertyName)
        {
            // Returns an empty collection or a single root entry whose children are the matched
            // errors. A null, empty or "Error" key gathers item errors and both summaries; a key
            // stored in _currentErrors, HasSettingsErrors or HasChildrenErrors, gathers that
            // summary; HasItemErrors gathers only item errors; any other key gathers nothing.
            ObservableCollection<ProjectTreeItemError> errorCollection = new ObservableCollection<ProjectTreeItemError>();
            ProjectTreeItemError rootErrorMessage = new ProjectTreeItemError { IsRootErrorMessage = true };

            errorCollection.Add(rootErrorMessage);

            string errorLabelStr;
            if (string.IsNullOrEmpty(propertyName) || propertyName == ALL_ERRORS_KEY)
            {
                foreach (ObservableCollection<ProjectTreeItemError> value in _currentItemErrors.Values)
                {
                    rootErrorMessage.AddChildErrorRange(value);
                }

                foreach (ObservableCollection<ProjectTreeItemError> value in _currentErrors.Values)
                {
                    rootErrorMessage.AddChildErrorRange(value);
                }
            }
            else if (_currentErrors.ContainsKey(propertyName))
            {
                rootErrorMessage.AddChildErrorRange(_currentErrors[propertyName]);
            }
            else if (propertyName == ITEM_ERRORS_KEY)
            {
                foreach (ObservableCollection<ProjectTreeItemError> value in _currentItemErrors.Values)
                {
                    rootErrorMessage.AddChildErrorRange(value);
                }
            }

            // An empty root is removed so callers can test Count to see whether there are errors.
            if (rootErrorMessage.ChildErrors == null || rootErrorMessage.ChildErrors.Count == 0)
            {
                errorCollection.Remove(rootErrorMessage);
            }
            else
            {
                // The label follows the key: two leaf messages under HasSettingsErrors give
                // "Settings Errors (2 Total)", and HasChildrenErrors on the base type gives "Item
                // Errors (n Total)".
                if (string.IsNullOrEmpty(propertyName) || propertyName.Equals(ALL_ERRORS_KEY) || propertyName.Equals(ITEM_ERRORS_KEY))
                {
                    errorLabelStr = "Errors";
                }
                else if (propertyName.Equals(CHILDREN_ERRORS_KEY))
                {
                    errorLabelStr = ModuleTypeString + " Errors";
                }
                else if (propertyName.Equals(SETTINGS_ERRORS_KEY))
                {
                    errorLabelStr = "Settings Errors";
                }
                else
                {
                    errorLabelStr = propertyName + " Errors";
                }

                // TotalErrorCount counts leaf messages across all levels, not only direct
                // children.
                rootErrorMessage.ErrorMessage = string.Format("{0} ({1:D} Total)", errorLabelStr, rootErrorMessage.TotalErrorCount);
            }

            return errorCollection;
        }
        #endregion // GetErrors Method
        #region WriteIndentedSummary Method

        /// <summary />
        /// <param name="indentWriter"></param>
        public void WriteIndentedSummary(IndentedTextWriter indentWriter)
        {
            // Writes this item's heading, its visible settings two steps deeper, a blank line,
            // then each child's summary one step deeper than this heading. Example with a group:
            // "Port Summary" at the current indent, the group name at eight more spaces and
            // "Enabled: Yes" at twelve.
            string curGroupName = null;

            indentWriter.WriteLine(SummaryHeading);

            indentWriter.Indent += 2;

            if (Settings != null && Settings.Count > 0)
            {
                foreach (SettingViewModel setting in Settings)
                {
                    // Hidden settings write nothing and leave the group tracker unchanged.
                    if (!setting.IsSettingHidden)
                    {
                        // A group header is written only when the group differs from that of the
                        // last visible setting; an ungrouped setting resets the tracker, so a
                        // later setting of the same group repeats the header.
                        if (setting.GroupName != null)
                        {
                            if (setting.GroupName != curGroupName)
                            {
                                curGroupName = setting.GroupName;
                                indentWriter.WriteLine(curGroupName);
                            }

                            // The extra step for a grouped setting is undone after its line;
                            // curGroupName is non-null exactly when this step was added, so the
                            // two stay paired.
                            indentWriter.Indent += 1;
                        }
                        else
                        {
                            curGroupName = null;
                        }

                        // Settings whose name is not enabled write no value line but can still
                        // have written a group header.
                        if (setting.IsSettingNameEnabled)
                        {
                            switch (setting.SettingType)
                            {
                                case SettingModel.SettingValueTypes.Boolean:
                                    {
                                        // A null or false value prints No.
                                        indentWriter.WriteLine(setting.SettingName + ": " + ((setting.SettingValue != null && (bool)setting.SettingValue) ? "Yes" : "No"));

                                        break;
                                    }
                                case SettingModel.SettingValueTypes.Selection:
                                    {
                                        // Prints the Key of the option whose Value matches the
                                        // stored value under EqualsIgnoreType.
                                        indentWriter.WriteLine(setting.SettingName + ": " + setting.SelectionOptions.Find(selection => selection.Value.EqualsIgnoreType(setting.SettingValue)).Key);

                                        break;
                                    }
                                case SettingModel.SettingValueTypes.GroupSelection:
                                    {
                                        // Prints the second tuple item of the matching option;
                                        // with no match nothing follows the colon.
                                        Tuple<string, string, object> selectedValue = setting.GroupSelectionOptions.Find(selection => selection.Item3.EqualsIgnoreType(setting.SettingValue));
                                        indentWriter.WriteLine(setting.SettingName + ": " + ((selectedValue != null) ? selectedValue.Item2 : null));

                                        break;
                                    }
                                case SettingModel.SettingValueTypes.FloatingPoint:
                                case SettingModel.SettingValueTypes.Double:
                                    {
                                        // Formatted with the current culture's default number
                                        // format.
                                        indentWriter.WriteLine(setting.SettingName + ": " + string.Format("{0}", setting.SettingValue));

                                        break;
                                    }
                                case SettingModel.SettingValueTypes.HexNumber:
                                    {
                                        // Upper-case hexadecimal with a 0x prefix and no padding,
                                        // so 255 prints 0xFF; HexOnlyNumber below prints FF.
                                        indentWriter.WriteLine(setting.SettingName + ": " + string.Format("0x{0:X}", setting.SettingValue));

                                        break;
                                    }
                                case SettingModel.SettingValueTypes.HexOnlyNumber:
                                    {
                                        indentWriter.WriteLine(setting.SettingName + ": " + string.Format("{0:X}", setting.SettingValue));

                                        break;
                                    }
                                case SettingModel.SettingValueTypes.Bitmask:
                                    {
                                        // Padded to two digits, so 10 prints 0x0A; Bitmask16 below
                                        // pads to four, printing 0x000A.
                                        indentWriter.WriteLine(setting.SettingName + ": " + string.Format("0x{0:X2}", setting.SettingValue));

                                        break;
                                    }
                                case SettingModel.SettingValueTypes.Bitmask16:
                                    {
                                        indentWriter.WriteLine(setting.SettingName + ": " + string.Format("0x{0:X4}", setting.SettingValue));

                                        break;
                                    }
                                case SettingModel.SettingValueTypes.HexByteArray:
                                    {
                                        // BitConverter gives dash-separated byte pairs that are
                                        // turned into spaces, so bytes 01 and AB print "01 AB".
                                        indentWriter.WriteLine(setting.SettingName + ": " + (setting.SettingValue != null ? BitConverter.ToString(setting.SettingValue as byte[]).Replace("-", " ") : null));

                                        break;
                                    }
                                case SettingModel.SettingValueTypes.Text:
                                    {
                                        // Removes the ASCII control characters U+0000 to U+001F
                                        // and U+007F, such as newlines and tabs, so a value stays
                                        // on one summary line.
                                        indentWriter.WriteLine(setting.SettingName + ": " + (setting.SettingValue != null ? Regex.Replace(setting.SettingValue as string, @"[\u0000-\u001F]|\u007F", string.Empty) : null));

                                        break;
                                    }
                                case SettingModel.SettingValueTypes.Image:
                                    {
                                        // Image data is not written, only whether one is set.
                                        indentWriter.WriteLine(setting.SettingName + ": " + (setting.SettingValue != null ? "Custom Image" : "No Image"));

                                        break;
                                    }
                                default:
                                    {
                                        // Other types print the value's ToString; null prints
                                        // nothing after the colon.
                                        indentWriter.WriteLine(setting.SettingName + ": " + setting.SettingValue);

                                        break;
                                    }
                            }
                        }

                        if (curGroupName != null)
                        {
                            indentWriter.Indent -= 1;
                        }
                    }
                }
            }

            // The settings indent is removed before the blank line, leaving Indent as it was on
            // entry while the children are written.
            indentWriter.Indent -= 2;
            indentWriter.WriteLine();

            if (Children != null && Children.Count > 0)
            {
                // Each tree level indents its heading four spaces more than its parent's.
                indentWriter.Indent += 1;

                foreach (ProjectTreeItemViewModel child in Children)
                {
                    child.WriteIndentedSummary(indentWriter);
                }

                indentWriter.Indent -= 1;
            }
        }
        #endregion // WriteIndentedSummary Method
        #region GetSettingsForValidation Method

        /// <summary />
        /// <param name="validationId"></param>
        /// <param name="useUniqueChildKeys"></param>
        /// <returns></returns>
        private Dictionary<uint, List<SettingViewModel>> GetSettingsForValidation(uint validationId, bool useUniqueChildKeys)
        {
            // Groups the settings of this item and all descendants by validation group id for one
            // validation function id. Each setting joins at most one group: the first membership
            // tuple whose second item equals the validation id, keyed by its first item.
            Dictionary<uint, List<SettingViewModel>> settings = new Dictionary<uint, List<SettingViewModel>>();
            uint uniqueChildKey = 1, keyToUse;
            Tuple<uint, uint> validationGroupId;

            if (Settings != null)
            {
                foreach (SettingViewModel setting in Settings)
                {
                    if (setting.ValidationMembershipIds != null && setting.ValidationMembershipIds.Count > 0)
                    {
                        validationGroupId = setting.ValidationMembershipIds.Find(id => id.Item2 == validationId);

                        if (validationGroupId != null)
                        {
                            if (!settings.ContainsKey(validationGroupId.Item1))
                            {
                                settings.Add(validationGroupId.Item1, new List<SettingViewModel>());
                            }

                            settings[validationGroupId.Item1].Add(setting);
                        }
                    }
                }
            }

            // Child groups are merged in after this item's own groups, which keep their raw keys.
            if (Children != null)
            {
                Dictionary<uint, List<SettingViewModel>> childSettings;
                foreach (ProjectTreeItemViewModel child in Children)
                {
                    childSettings = child.GetSettingsForValidation(validationId, useUniqueChildKeys);

                    foreach (KeyValuePair<uint, List<SettingViewModel>> childSetting in childSettings)
                    {
                        if (useUniqueChildKeys)
                        {
                            // With unique keys, each child group entry gets a running counter in
                            // the upper 16 bits and the group id's low 16 bits, so equal group ids
                            // from different children stay apart. The counter advances per group,
                            // not per child. Example: own group 3 stays 3; child A's groups 3 and
                            // 4 become 65539 and 131076; child B's group 3 becomes 196611. Keys
                            // already made unique below lose their upper bits and get a new
                            // counter here.
                            keyToUse = uniqueChildKey++ << 16 | (childSetting.Key & 0x0000FFFF);
                        }
                        else
                        {
                            // Without unique keys, equal group ids from any depth merge into one
                            // list.
                            keyToUse = childSetting.Key;
                        }

                        if (!settings.ContainsKey(keyToUse))
                        {
                            settings.Add(keyToUse, new List<SettingViewModel>());
                        }

                        foreach (SettingViewModel setting in childSetting.Value)
                        {
                            settings[keyToUse].Add(setting);
                        }
                    }
                }
            }

            return settings;
        }
        #endregion // GetSettingsForValidation Method
        #region GetItemsForValidation Method

        /// <summary />
        /// <param name="validationId"></param>
        /// <returns></returns>
        private Dictionary<uint, List<ProjectTreeItemViewModel>> GetItemsForValidation(uint validationId)
        {
            // Groups descendant items, not this item itself, by the first matching membership
            // tuple of their models. Direct children are grouped first, then each child's own
            // descendants are appended under the same raw keys, so equal group ids merge across
            // depths.
            Dictionary<uint, List<ProjectTreeItemViewModel>> items = new Dictionary<uint, List<ProjectTreeItemViewModel>>();
            Tuple<uint, uint> validationGroupId;

            if (Children != null)
            {
                foreach (ProjectTreeItemViewModel child in Children)
                {
                    if (child._itemModel != null && child._itemModel.ValidationMembershipIds != null)
                    {
                        validationGroupId = child._itemModel.ValidationMembershipIds.Find(id => id.Item2 == validationId);

                        if (validationGroupId != null)
                        {
                            if (!items.ContainsKey(validationGroupId.Item1))
                            {
                                items.Add(validationGroupId.Item1, new List<ProjectTreeItemViewModel>());
                            }

                            items[validationGroupId.Item1].Add(child);
                        }
                    }
                }

                Dictionary<uint, List<ProjectTreeItemViewModel>> childItems;
                foreach (ProjectTreeItemViewModel child in Children)
                {
                    childItems = child.GetItemsForValidation(validationId);

                    foreach (KeyValuePair<uint, List<ProjectTreeItemViewModel>> childItem in childItems)
                    {
                        if (!items.ContainsKey(childItem.Key))
                        {
                            items.Add(childItem.Key, new List<ProjectTreeItemViewModel>());
                        }

                        foreach (ProjectTreeItemViewModel item in childItem.Value)
                        {
                            items[childItem.Key].Add(item);
                        }
                    }
                }
            }

            return items;
        }

        #endregion // GetItemsForValidation Method
        #region Clone Method

        /// <summary />
        /// <returns></returns>
        public ProjectTreeItemViewModel Clone(ProjectTreeItemViewModel parent)
        {
            // Deep-copies this item through the public constructor of its runtime type that takes
            // that type, so each subclass needs one. Children are re-added as clones through
            // PerformAddToChildren into _tempChildren and committed in one assignment. The copy
            // has Parent null until it is added somewhere, and any exception yields null.
            ProjectTreeItemViewModel tempItem = null;
            try
            {
                Type type = GetType();
                ConstructorInfo ctor = type.GetConstructor(new Type[] { type });

                tempItem = (ProjectTreeItemViewModel)(ctor.Invoke(new object[] { this }));

                if (Children != null && Children.Count > 0)
                {
                    tempItem._tempChildren = new ObservableCollection<ProjectTreeItemViewModel>(tempItem.Children);

                    foreach (ProjectTreeItemViewModel child in Children)
                    {
                        // useItemCopy defaults to true, so each child is cloned recursively; a
                        // child whose own clone fails is not added, and with useTempChildren set
                        // no message is shown.
                        tempItem.PerformAddToChildren(child, true);
                    }

                    tempItem.Children = tempItem._tempChildren;
                    tempItem._tempChildren = null;
                }

                // Validation reruns now that the children are present.
                tempItem.Validate();
            }
            catch
            {
                tempItem = null;
            }

            return tempItem;
        }
        #endregion // Clone Method
        #region CopySettings Method

        /// <summary />
        /// <param name="item"></param>
        private void CopySettings(ProjectTreeItemViewModel item)
        {
            // Copies into every writable setting of this item the value of the first setting of
            // item that IsCompatible accepts; read-only settings, and settings with no compatible
            // counterpart, keep their values.
            if (Settings != null && item != null && item.Settings != null)
            {
                foreach (SettingViewModel setting in Settings)
                {
                    if (!setting.IsSettingReadOnly)
                    {
                        SettingViewModel oldSetting = item.Settings.FirstOrDefault(match => match.IsCompatible(setting));

                        if (oldSetting != null)
                        {
                            setting.SettingValue = oldSetting.SettingValue;
                        }
                    }
                }
            }
        }
        #endregion // CopySettings Method
        #region FindAndPopulateChild Method

        /// <summary />
        /// <param name="item"></param>
        /// <returns></returns>
        private ProjectTreeItemViewModel FindAndPopulateChild(ProjectTreeItemViewModel item)
        {
            // Builds the node a paste would add under this item from a copied item. It prefers a
            // clone of a compatible available module, choosing a hierarchy match when several are
            // compatible; without one it falls back to an existing child of the same view model
            // type and Id, which is reused rather than copied. The copied expansion state and
            // settings are applied, and the copied children are rebuilt the same way; null means
            // some level found no match.
            List<ProjectTreeItemViewModel> availableItems;
            ProjectTreeItemViewModel child = null, found;

            if (item != null && AvailableModules != null)
            {
                availableItems = AvailableModules.Where(match => match != null && match._itemModel != null && match._itemModel.IsCompatible(item._itemModel)).ToList();

                // IsHierarchyMatch only breaks ties; a single compatible module is used even
                // without a hierarchy match.
                if (availableItems.Count > 1)
                {
                    child = availableItems.FirstOrDefault(match => match._itemModel != null && match._itemModel.IsHierarchyMatch(item._itemModel));
                }

                if (child == null)
                {
                    child = availableItems.FirstOrDefault();
                }

                if (child != null)
                {
                    child = child.Clone(null);
                }
                else
                {
                    child = Children.FirstOrDefault(match => match.GetType() == item.GetType() && match.Id == item.Id);
                }

                if (child != null)
                {
                    child.IsExpanded = item.IsExpanded;
                    child.CopySettings(item);

                    if (child.Children != null && item.Children != null && item.Children.Count > 0)
                    {
                        // Grandchildren are rebuilt into the child's _tempChildren, starting from
                        // the children its clone already has.
                        child._tempChildren = new ObservableCollection<ProjectTreeItemViewModel>(child.Children);

                        foreach (ProjectTreeItemViewModel grandChild in item.Children)
                        {
                            found = child.FindAndPopulateChild(grandChild);

                            if (found == null)
                            {
                                // A single unmatched grandchild makes the whole paste fail; the
                                // partly built child is not returned.
                                return null;
                            }
                            else if (!child.Children.Contains(found))
                            {
                                child.PerformAddToChildren(found, true, false);
                            }
                        }

                        child.Children = child._tempChildren;
                        child._tempChildren = null;

                        // Validation and an explicit full ReportErrors refresh the child's error
                        // summaries before it is attached anywhere.
                        child.Validate();
                        child.ReportErrors();
                    }
                }
            }

            return child;
        }
        #endregion // FindAndPopulateChild Method
        #region PopulateWithParsedChildren Method

        /// <summary />
        /// <param name="parsedItem"></param>
        /// <returns></returns>
        public bool PopulateWithParsedChildren(ProjectTreeItemModel parsedItem)
        {
            // Rebuilds the children of a loaded item from the model's ParsedChildren the way
            // FindAndPopulateChild rebuilds a pasted item: each parsed child takes a copy of the
            // compatible module (a hierarchy match first), or else the existing child of its type
            // and Id, then the parsed setting values and, below it, its own parsed children.
            // Returns false when a parsed child has no match.
            List<ProjectTreeItemViewModel> availableItems;
            ProjectTreeItemViewModel child;

            // Starts from the current children so existing ones stay and can be matched by the
            // type-and-Id fallback.
            _tempChildren = new ObservableCollection<ProjectTreeItemViewModel>(Children);

            foreach (ProjectTreeItemModel parsedChild in parsedItem.ParsedChildren)
            {
                availableItems = AvailableModules.Where(match => match._itemModel.IsCompatible(parsedChild)).ToList();
                child = availableItems.Count > 1 ? availableItems.FirstOrDefault(match => match._itemModel.IsHierarchyMatch(parsedChild)) : null;
                // The fallback here compares model types, while the paste path compares view model
                // types.
                child = (child ?? availableItems.FirstOrDefault())?.Clone(null) ?? _tempChildren.FirstOrDefault(match => match._itemModel.GetType() == parsedChild.GetType() && match.Id == parsedChild.Id);

                // A child's own parsed children are populated before its settings are copied. A
                // failure returns false up the chain before Children is reassigned, so the exposed
                // collection is not modified.
                if (child == null || !child.PopulateWithParsedChildren(parsedChild))
                {
                    return false;
                }

                // Setting values are read from a temporary view model built from the parsed model
                // and matched by CopySettings' compatibility test.
                child.CopySettings(CreateViewModelFromModel(parsedChild));

                // A reused existing child is not added twice; clones are added without another
                // copy.
                if (!_tempChildren.Contains(child))
                {
                    PerformAddToChildren(child, true, false);
                }
            }

            Children = _tempChildren;
            _tempChildren = null;

            // Validation and a full error rebuild follow the single assignment.
            Validate();
            ReportErrors();

            return true;
        }
        #endregion // PopulateWithParsedChildren Method
        #region BuildTempXmlTree Method

        /// <summary />
        /// <returns></returns>
        public ProjectTreeItemModel BuildTempXmlTree()
        {
            // Produces a detached copy of the model tree: this model is copied through its runtime
            // type's copy constructor and each child's copy is attached with AddToXmlTree, in
            // child order. If this model cannot be copied the result is null and the children are
            // not visited.
            ProjectTreeItemModel root = null;

            if (_itemModel != null)
            {
                try
                {
                    Type type = _itemModel.GetType();
                    ConstructorInfo ctor = type.GetConstructor(new Type[] { type });

                    root = (ProjectTreeItemModel)(ctor.Invoke(new object[] { _itemModel }));
                }
                catch
                {
                    root = null;
                }
            }

            if (root != null)
            {
                foreach (ProjectTreeItemViewModel child in Children)
                {
                    root.AddToXmlTree(child.BuildTempXmlTree());
                }
            }

            return root;
        }
        #endregion // BuildTempXmlTree Method
        #region PopulateWithChildren Method

        /// <summary />
        public void PopulateWithChildren()
        {
            // Adds every available module as a child, then does the same in each child, in one
            // batch per level. The loop runs over a snapshot because each add can remove entries
            // from AvailableModules or clear it, and changing a collection inside its own foreach
            // throws.
            if (Children != null && AvailableModules != null)
            {
                ObservableCollection<ProjectTreeItemViewModel> availableModules = new ObservableCollection<ProjectTreeItemViewModel>(AvailableModules);
                _tempChildren = new ObservableCollection<ProjectTreeItemViewModel>(Children);

                foreach (ProjectTreeItemViewModel availableItem in availableModules)
                {
                    PerformAddToChildren(availableItem, true, true);
                }

                // The recursion covers both earlier children and the ones just added.
                foreach (ProjectTreeItemViewModel child in _tempChildren)
                {
                    child.PopulateWithChildren();
                }

                Children = _tempChildren;
                _tempChildren = null;

                Validate();
            }
        }
        #endregion // PopulateWithChildren Method
        #region PerformAddToChildren Method

        /// <summary />
        /// <param name="item"></param>
        public void PerformAddToChildren(ProjectTreeItemViewModel item, bool useTempChildren = false, bool useItemCopy = true)
        {
            // The caller's object is kept so a cloned device can copy database view settings from
            // it.
            ProjectTreeItemViewModel originalItem = item;

            // With useItemCopy the object added is a fresh clone with no parent or handlers, so
            // the module entry passed in stays in AvailableModules unchanged.
            if (item != null && useItemCopy)
            {
                item = item.Clone(null);

                // An add by the user whose clone fails is reported, as a failed paste is.
                if (item == null && !useTempChildren)
                {
                    Messenger.Default.Send(new DialogMessage("The add operation cannot be performed.\nThe item could not be copied.", null) { Caption = Utilities.GetApplicationTitle(), Icon = MessageBoxImage.Error });
                }
            }

            // A device without a database gets one; when the source device had one, its view
            // settings are copied to the new database.
            if (item is DeviceViewModel device && device.Database == null)
            {
                device.CreateDatabase();

                if (device.Database != null && originalItem is DeviceViewModel oldDevice && oldDevice.Database != null)
                {
                    device.Database.CopyViewSettings(oldDevice.Database);
                }
            }

            // With a null item, such as after a failed clone, or without a module list, nothing is
            // added.
            if (item != null && AvailableModules != null)
            {
                // Parent is set first because DeviceReference, DatabaseReference and the setting
                // registration below all walk up through it.
                item.Parent = this;
                // Subscribes the item and its subtree to OnlineDevice changes of their device,
                // which may be the item itself.
                item.UpdateDeviceReferenceHandlerTree(true);

                ObservableCollection<ProjectTreeItemViewModel> addedTo;
                if (useTempChildren)
                {
                    addedTo = _tempChildren;
                }
                else
                {
                    addedTo = Children;
                }

                // The item is appended at the end; the placeholder step below can move it.
                addedTo.Add(item);

                ProjectTreeItemViewModel child;
                // An item replacing a placeholder takes the index of the other child with the same
                // PlaceholderId, which is then removed and disposed. Example: [P, X] plus R gives
                // [P, X, R], Move(2, 0) gives [R, P, X], and removing P leaves [R, X].
                if (item.ReplacesPlaceholder)
                {
                    child = addedTo.FirstOrDefault(match => match.PlaceholderId == item.PlaceholderId && !match.Equals(item));

                    if (child != null)
                    {
                        int index = addedTo.IndexOf(child);
                        addedTo.Move(addedTo.Count - 1, index);
                        PerformRemoveFromChildren(child, useTempChildren, true);
                    }
                }

                // From here this item sees the child's error and property changes; a null property
                // name from the child makes this item revalidate.
                item.ErrorsChanged += HandleErrorsChanged;
                item.PropertyChanged += HandlePropertyChanged;

                // The first call makes the child rebuild its own children summary, because this
                // tree item is passed as sender; the second adds the child's errors to this item's
                // summary.
                item.HandleErrorsChanged(this, new DataErrorsChangedEventArgs(CHILDREN_ERRORS_KEY));
                HandleErrorsChanged(this, new DataErrorsChangedEventArgs(CHILDREN_ERRORS_KEY));

                // Registers mappings for the item and every descendant with the database of their
                // nearest device.
                AddDatabaseMappings(item);
                // Recounts usage here with the new child, then up through the ancestors.
                DeductObjectUsage(item, useTempChildren);
                // Cross-registers setting sources between the item's subtree and every ancestor.
                item.UpdateSettingReferencesTree();

                if (item.Settings != null)
                {
                    // The child's CHILD_INDEX setting, if it has one, receives its final position
                    // after any placeholder move; SingleOrDefault throws if an item carries two
                    // such settings.
                    SettingViewModel setting = item.Settings.SingleOrDefault(setting1 => setting1.SettingCategory == SettingModel.SettingCategories.CHILD_INDEX);
                    if (setting != null)
                    {
                        setting.SettingValue = addedTo.IndexOf(item);
                    }
                }

                // Finds the module entry of the same view model type and Id; only a matching entry
                // updates the module list and the command state.
                child = AvailableModules.FirstOrDefault(match => match.GetType() == item.GetType() && match.Id == item.Id);

                bool availableModulesChanged = false;
                if (child != null)
                {
                    // On a single-child node every entry is unsubscribed, disposed when
                    // disposable, and the list cleared, so nothing else can be added;
                    // PerformRemoveFromChildren rebuilds it. Clear raises a Reset without old
                    // items, so HandleAvailableModulesCollectionChanged would not unsubscribe them
                    // itself.
                    if (!SupportsMultipleModules)
                    {
                        foreach (ProjectTreeItemViewModel availableModule in AvailableModules)
                        {
                            availableModule.PropertyChanged -= HandleModuleSelectionChanged;

                            if (availableModule is IDisposable disposableModule)
                            {
                                disposableModule.Dispose();
                            }
                        }

                        AvailableModules.Clear();
                        availableModulesChanged = true;
                    }
                    else if (child.IsConsumable)
                    {
                        // A consumable module can be added once per node, so its entry leaves the
                        // list; Remove also runs HandleAvailableModulesCollectionChanged, which
                        // deselects and unsubscribes it.
                        AvailableModules.Remove(child);
                        availableModulesChanged = true;

                        child.PropertyChanged -= HandleModuleSelectionChanged;

                        if (child is IDisposable disposableModule)
                        {
                            disposableModule.Dispose();
                        }
                    }

                    if (availableModulesChanged)
                    {
                        // The selected entry may be gone, so the selection is cleared.
                        SelectedModule = null;
                        RaisePropertyChanged(nameof(AvailableModules));
                    }

                    // Command state is refreshed directly on the UI thread; from another thread
                    // the refresh is queued on the dispatcher.
                    if (Application.Current.Dispatcher.CheckAccess())
                    {
                        ((RelayCommand<ProjectTreeItemViewModel>)PasteChild).RaiseCanExecuteChanged();
                        ((RelayCommand)ExportSummary).RaiseCanExecuteChanged();
                    }
                    else
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(((RelayCommand<ProjectTreeItemViewModel>)PasteChild).RaiseCanExecuteChanged));
                        Application.Current.Dispatcher.BeginInvoke(new Action(((RelayCommand)ExportSummary).RaiseCanExecuteChanged));
                    }
                }

                // RaisePropertyChanged(null) tells bindings that every property changed; the
                // parent's HandlePropertyChanged treats that as a signal to revalidate and
                // re-raise, so the change travels up to the root.
                Validate();
                RaisePropertyChanged(nameof(Summary));
                RaisePropertyChanged(null);

                // Only interactive adds report an unsaved change and move selection to the new
                // item, when it is visible; batch builds stay silent.
                if (!useTempChildren)
                {
                    Messenger.Default.Send(new NotificationMessage(this, "Unsaved Change"));

                    if (item.IsVisible)
                    {
                        IsSelected = false;
                        item.IsSelected = true;
                    }
                }
            }
        }
        #endregion // PerformAddToChildren Method
        #region PerformRemoveFromChildren Method

        /// <summary />
        /// <param name="item"></param>
        public void PerformRemoveFromChildren(ProjectTreeItemViewModel item, bool useTempChildren = false, bool disposeItem = true)
        {
            // Reverses PerformAddToChildren. The item must be in the target collection; otherwise
            // IndexOf gives -1 and RemoveAt throws.
            bool availableModulesChanged = false;
            bool foundNewSelection = false;
            int curIndex = -1;

            if (item != null && AvailableModules != null)
            {
                // Device handlers come off while item.Parent still points here, since
                // DeviceReference is found through it.
                item.UpdateDeviceReferenceHandlerTree(false);

                ObservableCollection<ProjectTreeItemViewModel> removedFrom;
                if (useTempChildren)
                {
                    removedFrom = _tempChildren;
                }
                else
                {
                    removedFrom = Children;
                }

                curIndex = removedFrom.IndexOf(item);
                removedFrom.RemoveAt(curIndex);

                // disposeItem lets a caller keep using the removed object; every call in this
                // class passes true or takes the default.
                if (disposeItem && item is IDisposable disposableItem)
                {
                    disposableItem.Dispose();
                }

                item.ErrorsChanged -= HandleErrorsChanged;
                item.PropertyChanged -= HandlePropertyChanged;

                HandleErrorsChanged(this, new DataErrorsChangedEventArgs(CHILDREN_ERRORS_KEY));

                // Mappings are removed while item.Parent still points here, which
                // DatabaseReference needs to find the database.
                RemoveDatabaseMappings(item);
                // Passing no item recounts only the levels already present here, then the
                // ancestors.
                RestoreObjectUsage(useTempChildren);

                // This item and every ancestor drop the removed item's settings as dependency
                // sources.
                for (ProjectTreeItemViewModel parent = this; parent != null; parent = parent.Parent)
                {
                    if (parent.Settings != null)
                    {
                        foreach (SettingViewModel setting in parent.Settings)
                        {
                            setting.UnregisterDependencySources(item.Settings.ToList());
                        }
                    }
                }

                // Children after the freed index shift down by one, so their CHILD_INDEX settings
                // are renumbered. Example: removing index 1 from [A, B, C, D] sets C to 1 and D to
                // 2.
                for (int i = curIndex; i < removedFrom.Count; ++i)
                {
                    if (removedFrom[i].Settings != null)
                    {
                        SettingViewModel setting = removedFrom[i].Settings.SingleOrDefault(setting1 => setting1.SettingCategory == SettingModel.SettingCategories.CHILD_INDEX);
                        if (setting != null)
                        {
                            setting.SettingValue = i;
                        }
                    }
                }

                // On a node that holds only one child, the whole module list is rebuilt from the
                // model's children, each as the view model of its own type.
                if (!SupportsMultipleModules)
                {
                    foreach (ProjectTreeItemModel model in _itemModel.Children)
                    {
                        AvailableModules.Add(CreateViewModelFromModel(model));
                    }

                    availableModulesChanged = true;
                }
                else if (item.IsConsumable)
                {
                    // A consumable module returns: a fresh view model is made from the model child
                    // with the same Id, and the CollectionChanged handler subscribes it.
                    ProjectTreeItemModel model = _itemModel.Children.Find(match => match.Id == item._itemModel.Id);
                    if (model != null)
                    {
                        AvailableModules.Add(CreateViewModelFromModel(model));
                        availableModulesChanged = true;
                    }
                }

                // Removing a placeholder replacement brings back the implicit child with the same
                // PlaceholderId, added without copying and moved to the freed index. Example: [R,
                // X] without R is [X], adding P gives [X, P], and the move gives [P, X].
                if (item.ReplacesPlaceholder)
                {
                    ProjectTreeItemModel model = _itemModel.ImplicitChildren.Find(match => match.PlaceholderId == item.PlaceholderId);

                    if (model != null)
                    {
                        ProjectTreeItemViewModel newChild = CreateViewModelFromModel(model);
                        PerformAddToChildren(newChild, useTempChildren, false);

                        if (curIndex >= 0)
                        {
                            removedFrom.Move(removedFrom.IndexOf(newChild), curIndex);
                        }
                    }
                }

                // Re-added entries were appended, so the list is sorted again.
                if (availableModulesChanged)
                {
                    AvailableModules.Sort(new ModuleComparer());
                    RaisePropertyChanged(nameof(AvailableModules));
                }

                if (Application.Current.Dispatcher.CheckAccess())
                {
                    ((RelayCommand<ProjectTreeItemViewModel>)PasteChild).RaiseCanExecuteChanged();
                    ((RelayCommand)ExportSummary).RaiseCanExecuteChanged();
                }
                else
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(((RelayCommand<ProjectTreeItemViewModel>)PasteChild).RaiseCanExecuteChanged));
                    Application.Current.Dispatcher.BeginInvoke(new Action(((RelayCommand)ExportSummary).RaiseCanExecuteChanged));
                }

                Validate();
                RaisePropertyChanged(nameof(Summary));
                RaisePropertyChanged(null);

                // After an interactive remove, selection goes to the first visible child at or
                // after the freed index, else the nearest visible one before it, else this item.
                // Example: removing A from [A, B hidden, C] selects C.
                if (!useTempChildren)
                {
                    Messenger.Default.Send(new NotificationMessage(this, "Unsaved Change"));

                    if (Children.Count > 0 && curIndex >= 0)
                    {
                        for (int i = curIndex; i < Children.Count; ++i)
                        {
                            if (Children[i].IsVisible)
                            {
                                Children[i].IsSelected = true;
                                foundNewSelection = true;
                                break;
                            }
                        }

                        if (!foundNewSelection)
                        {
                            for (int i = curIndex - 1; i >= 0; --i)
                            {
                                if (Children[i].IsVisible)
                                {
                                    Children[i].IsSelected = true;
                                    foundNewSelection = true;
                                    break;
                                }
                            }
                        }

                        if (!foundNewSelection)
                        {
                            IsSelected = true;
                        }
                    }
                    else
                    {
                        IsSelected = true;
                    }
                }
            }
        }
        #endregion // PerformRemoveFromChildren Method
        #region HandleErrorsChanged Method

        /// <summary />
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void HandleErrorsChanged(object sender, DataErrorsChangedEventArgs e)
        {
            // Maps the sender to the summary to rebuild: a setting updates HasSettingsErrors, and
            // any tree item, including this item passing itself, updates HasChildrenErrors; other
            // senders are ignored. The event's property name is not used.
            string propertyName = null;

            if (sender is SettingViewModel)
            {
                propertyName = SETTINGS_ERRORS_KEY;
            }
            else if (sender is ProjectTreeItemViewModel)
            {
                propertyName = CHILDREN_ERRORS_KEY;
            }

            if (propertyName != null)
            {
                ReportErrors(propertyName);
            }
        }
        #endregion // HandleErrorsChanged Method
        #region FindChild Method

        /// <summary />
        /// <param name="childId"></param>
        /// <returns></returns>
        public ProjectTreeItemViewModel FindChild(Type childType, uint childId)
        {
            // Depth-first search for a descendant of exactly childType with childId. A child of
            // that exact type but another Id is skipped along with its subtree; children of other
            // types, subclasses included, are searched below. Returns null when nothing matches.
            ProjectTreeItemViewModel foundChild = null;

            if (Children != null)
            {
                foreach (ProjectTreeItemViewModel child in Children)
                {
                    if (child.GetType().Equals(childType))
                    {
                        if (child.Id != childId)
                        {
                            continue;
                        }

                        foundChild = child;
                        break;
                    }

                    foundChild = child.FindChild(childType, childId);

                    if (foundChild != null)
                    {
                        break;
                    }
                }
            }

            return foundChild;
        }
        #endregion // FindChild Method
        #endregion // Methods
        #region Privates/Internals
        #region UpdateSettingReferencesTree Method

        /// <summary />
        private void UpdateSettingReferencesTree()
        {
            // Links setting sources both ways between this item and every ancestor: ancestor
            // settings register this item's settings, and this item's settings register each
            // ancestor's. Recursion then repeats this for each descendant with its own full
            // ancestor chain.
            for (ProjectTreeItemViewModel parent = Parent; parent != null; parent = parent.Parent)
            {
                if (parent.Settings != null)
                {
                    foreach (SettingViewModel parentSetting in parent.Settings)
                    {
                        parentSetting.RegisterDependencySources(Settings.ToList());
                        parentSetting.RegisterValueBindingSources(Settings.ToList());
                    }
                }
            }

            foreach (SettingViewModel childSetting in Settings)
            {
                for (ProjectTreeItemViewModel parent = Parent; parent != null; parent = parent.Parent)
                {
                    childSetting.RegisterDependencySources(parent.Settings.ToList());
                    childSetting.RegisterValueBindingSources(parent.Settings.ToList());
                }
            }

            foreach (ProjectTreeItemViewModel child in Children)
            {
                child.UpdateSettingReferencesTree();
            }
        }
        #endregion // UpdateSettingReferencesTree Method
        #region UpdateDeviceReferenceHandlerTree Method

        /// <summary />
        /// <param name="addHandler"></param>
        private void UpdateDeviceReferenceHandlerTree(bool addHandler)
        {
            // Removing first means a repeated add does not subscribe twice, and removing a handler
            // that is not subscribed does nothing. The subtree is visited only while a device
            // reference exists.
            if (DeviceReference != null)
            {
                DeviceReference.PropertyChanged -= DeviceReference_PropertyChanged;

                if (addHandler)
                {
                    DeviceReference.PropertyChanged += DeviceReference_PropertyChanged;
                }

                if (Children != null)
                {
                    foreach (ProjectTreeItemViewModel child in Children)
                    {
                        child.UpdateDeviceReferenceHandlerTree(addHandler);
                    }
                }
            }
        }
        #endregion // UpdateDeviceReferenceHandlerTree Method
        #region Validate Method

        /// <summary />
        protected virtual void Validate()
        {
            // Runs each of the model's validation functions over this subtree. Settings are
            // grouped per function with unique child keys and their old errors for that id
            // cleared; the function then gets the enabled values of one group with null, or of
            // every pair of groups, and a returned message is added to the enabled settings
            // involved. Descendant items are then grouped and checked the same way through their
            // models.
            if (_itemModel != null && _itemModel.ValidationFunctions != null && _itemModel.ValidationFunctions.Count > 0)
            {
                Dictionary<uint, List<SettingViewModel>> settings;
                Dictionary<uint, List<ProjectTreeItemViewModel>> items;
                List<uint> sortedKeys;
                string errorMessage;
                bool keysMerged;

                foreach (KeyValuePair<uint, System.Func<List<object>, List<object>, string>> validationFunction in _itemModel.ValidationFunctions)
                {
                    if (validationFunction.Value != null)
                    {
                        settings = GetSettingsForValidation(validationFunction.Key, true);

                        if (settings != null && settings.Keys != null)
                        {
                            foreach (List<SettingViewModel> settingGroup in settings.Values)
                            {
                                foreach (SettingViewModel setting in settingGroup)
                                {
                                    // Errors are cleared once per function, before both the
                                    // separate and the merged pass, so messages from the two
                                    // passes accumulate.
                                    setting.ClearSettingValueErrors(validationFunction.Key);
                                }
                            }

                            sortedKeys = settings.Keys.ToList();
                            // Sorting puts this item's own groups, which have no upper bits,
                            // before child groups and fixes the pair order.
                            sortedKeys.Sort();

                            do
                            {
                                keysMerged = false;

                                if (sortedKeys.Count == 1)
                                {
                                    // Settings whose name is disabled are left out of the values
                                    // and receive no error.
                                    errorMessage = validationFunction.Value.Invoke(settings[sortedKeys[0]].Where(setting => setting.IsSettingNameEnabled).Select(setting => setting.SettingValue).ToList(), null);

                                    if (errorMessage != null)
                                    {
                                        foreach (SettingViewModel setting in settings[sortedKeys[0]])
                                        {
                                            if (setting.IsSettingNameEnabled)
                                            {
                                                setting.AddSettingValueError(errorMessage, validationFunction.Key);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Every pair i < j is passed once, in key order, so n groups
                                    // give n(n-1)/2 calls. Example: keys 3, 65539 and 131075 give
                                    // three calls.
                                    for (int i = 0; i < sortedKeys.Count; ++i)
                                    {
                                        for (int j = i + 1; j < sortedKeys.Count; ++j)
                                        {
                                            errorMessage = validationFunction.Value.Invoke(settings[sortedKeys[i]].Where(setting => setting.IsSettingNameEnabled).Select(setting => setting.SettingValue).ToList(), settings[sortedKeys[j]].Where(setting => setting.IsSettingNameEnabled).Select(setting => setting.SettingValue).ToList());

                                            if (errorMessage != null)
                                            {
                                                foreach (SettingViewModel setting in settings[sortedKeys[i]])
                                                {
                                                    if (setting.IsSettingNameEnabled)
                                                    {
                                                        setting.AddSettingValueError(errorMessage, validationFunction.Key);
                                                    }
                                                }

                                                foreach (SettingViewModel setting in settings[sortedKeys[j]])
                                                {
                                                    if (setting.IsSettingNameEnabled)
                                                    {
                                                        setting.AddSettingValueError(errorMessage, validationFunction.Key);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // If any key carries child counter bits, a second pass
                                    // regroups without unique keys so equal group ids from
                                    // different children are checked as one list. Example:
                                    // children A and B each holding group 2 first give keys 65538
                                    // and 131074, compared as a pair; the merged pass gives key 2
                                    // alone, passed with null.
                                    if (sortedKeys.Count > 1 && sortedKeys.Find(key => (key & 0xFFFF0000) != 0) != 0)
                                    {
                                        settings = GetSettingsForValidation(validationFunction.Key, false);

                                        if (settings != null && settings.Keys != null)
                                        {
                                            sortedKeys = settings.Keys.ToList();
                                            sortedKeys.Sort();

                                            keysMerged = true;
                                        }
                                    }
                                }
                            }
                            while (keysMerged);
                        }

                        // Item groups come from descendants only; their errors for this id are
                        // cleared before the check.
                        items = GetItemsForValidation(validationFunction.Key);
                        if (items != null && items.Keys != null && items.Keys.Count > 0)
                        {
                            foreach (List<ProjectTreeItemViewModel> itemGroup in items.Values)
                            {
                                foreach (ProjectTreeItemViewModel item in itemGroup)
                                {
                                    item.ClearItemErrors(validationFunction.Key);
                                }
                            }

                            sortedKeys = items.Keys.ToList();
                            sortedKeys.Sort();

                            // One group is passed with null; with more, only the two groups with
                            // the lowest keys are passed, and both receive any error.
                            if (sortedKeys.Count == 1)
                            {
                                errorMessage = validationFunction.Value.Invoke(items[sortedKeys[0]].Select(item => item._itemModel).Cast<object>().ToList(), null);

                                if (errorMessage != null)
                                {
                                    foreach (ProjectTreeItemViewModel item in items[sortedKeys[0]])
                                    {
                                        // AddItemError raises ErrorsChanged on each item, which
                                        // carries the message up through the ancestors' children
                                        // summaries.
                                        item.AddItemError(errorMessage, validationFunction.Key);
                                    }
                                }
                            }
                            else
                            {
                                errorMessage = validationFunction.Value.Invoke(items[sortedKeys[0]].Select(item => item._itemModel).Cast<object>().ToList(), items[sortedKeys[1]].Select(item => item._itemModel).Cast<object>().ToList());

                                if (errorMessage != null)
                                {
                                    foreach (ProjectTreeItemViewModel item in items[sortedKeys[0]])
                                    {
                                        item.AddItemError(errorMessage, validationFunction.Key);
                                    }

                                    foreach (ProjectTreeItemViewModel item in items[sortedKeys[1]])
                                    {
                                        item.AddItemError(errorMessage, validationFunction.Key);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion // Validate Method
        #region ReportErrors Method

        /// <summary />
        /// <param name="property"></param>
        private void ReportErrors(string property = null)
        {
            // Rebuilds this item's settings summary, children summary, or both when property is
            // null or empty. Each part drops its old summary, then adds one entry per setting or
            // child that has errors, named after it and holding its error tree. Events are raised
            // only when a summary existed before or exists now, so an item that stays clean raises
            // nothing.
            bool errorsChanged = false, childErrorsChanged = false;

            if (Settings != null)
            {
                if (string.IsNullOrEmpty(property) || property.Equals(SETTINGS_ERRORS_KEY))
                {
                    if (_currentErrors.ContainsKey(SETTINGS_ERRORS_KEY))
                    {
                        // Dropping an old summary counts as a change, so clearing the last error
                        // still notifies listeners and leaves HasSettingsErrors false.
                        _currentErrors[SETTINGS_ERRORS_KEY].Clear();
                        _currentErrors.Remove(SETTINGS_ERRORS_KEY);

                        HasSettingsErrors = false;
                        errorsChanged = true;
                    }

                    foreach (SettingViewModel setting in Settings)
                    {
                        if (setting.HasErrors)
                        {
                            if (!_currentErrors.ContainsKey(SETTINGS_ERRORS_KEY))
                            {
                                _currentErrors.Add(SETTINGS_ERRORS_KEY, new ObservableCollection<ProjectTreeItemError>());
                            }

                            // The setting's GetErrors result becomes the entry's children; a
                            // root-marked element in it is unwrapped by AddChildError.
                            _currentErrors[SETTINGS_ERRORS_KEY].Add(new ProjectTreeItemError(setting.SettingName, setting.GetErrors(null) as ObservableCollection<ProjectTreeItemError>));
                            HasSettingsErrors = true;
                            errorsChanged = true;
                        }
                    }

                    if (errorsChanged)
                    {
                        if (ErrorsChanged != null)
                        {
                            try
                            {
                                ErrorsChanged(this, new DataErrorsChangedEventArgs(SETTINGS_ERRORS_KEY));
                            }
                            catch (NullReferenceException)
                            {
                            }
                        }

                        RaisePropertyChanged(SETTINGS_ERRORS_KEY);
                    }
                }
            }

            if (Children != null)
            {
                if (string.IsNullOrEmpty(property) || property.Equals(CHILDREN_ERRORS_KEY))
                {
                    if (_currentErrors.ContainsKey(CHILDREN_ERRORS_KEY))
                    {
                        _currentErrors[CHILDREN_ERRORS_KEY].Clear();
                        _currentErrors.Remove(CHILDREN_ERRORS_KEY);

                        HasChildrenErrors = false;
                        childErrorsChanged = true;
                    }

                    foreach (ProjectTreeItemViewModel child in Children)
                    {
                        if (child.HasErrors)
                        {
                            if (!_currentErrors.ContainsKey(CHILDREN_ERRORS_KEY))
                            {
                                _currentErrors.Add(CHILDREN_ERRORS_KEY, new ObservableCollection<ProjectTreeItemError>());
                            }

                            // child.GetErrors(null) wraps all of the child's errors in one root,
                            // which AddChildError unwraps, so the entry named after the child
                            // directly holds the child's item errors and summaries.
                            _currentErrors[CHILDREN_ERRORS_KEY].Add(new ProjectTreeItemError(child.Name, child.GetErrors(null) as ObservableCollection<ProjectTreeItemError>));
                            HasChildrenErrors = true;
                            childErrorsChanged = true;
                        }
                    }

                    if (childErrorsChanged)
                    {
                        if (ErrorsChanged != null)
                        {
                            try
                            {
                                // This event reaches the parent's HandleErrorsChanged, which
                                // rebuilds its own children summary, and so on up the tree.
                                ErrorsChanged(this, new DataErrorsChangedEventArgs(CHILDREN_ERRORS_KEY));
                            }
                            catch (NullReferenceException)
                            {
                            }
                        }

                        RaisePropertyChanged(CHILDREN_ERRORS_KEY);
                    }
                }
            }

            // The combined Error property changes whenever either summary did.
            if (errorsChanged || childErrorsChanged)
            {
                RaisePropertyChanged(ALL_ERRORS_KEY);
            }
        }
        #endregion // ReportErrors Method
        #region HandleChildrenCollectionChanged Method

        /// <summary />
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void HandleChildrenCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Reacts only to moves within Children, including placeholder replacement. Every child
            // between the old and new index inclusive gets its position written to its CHILD_INDEX
            // setting. Example: Move(3, 1) renumbers the children at 1, 2 and 3. Adds and removes
            // are numbered by the perform methods, and _tempChildren has no handler attached.
            if (sender is IEnumerable<ProjectTreeItemViewModel> itemCollection && e != null && e.Action == NotifyCollectionChangedAction.Move)
            {
                int startIndex = Math.Min(e.OldStartingIndex, e.NewStartingIndex), endIndex = Math.Max(e.OldStartingIndex, e.NewStartingIndex);

                if (startIndex >= 0 && endIndex < itemCollection.Count())
                {
                    SettingViewModel setting;
                    for (int i = startIndex; i <= endIndex; ++i)
                    {
                        if (itemCollection.ElementAt(i).Settings != null)
                        {
                            setting = itemCollection.ElementAt(i).Settings.SingleOrDefault(setting1 => setting1.SettingCategory == SettingModel.SettingCategories.CHILD_INDEX);
                            if (setting != null)
                            {
                                setting.SettingValue = i;
                            }
                        }
                    }
                }

                // Any move marks the project as changed.
                Messenger.Default.Send(new NotificationMessage(this, "Unsaved Change"));
            }
        }
        #endregion // HandleChildrenCollectionChanged Method
        #region HandlePropertyChanged Method

        /// <summary />
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Handles two signals: a setting's SettingValue change, and a child raising a null or
            // empty property name after its own change. A display-name setting refreshes Summary,
            // Name and the export command; any setting change raises SettingChanged and reports an
            // unsaved change. Both signals revalidate and re-raise null, so the parent repeats
            // this and the change reaches every ancestor.
            SettingViewModel setting = sender as SettingViewModel;

            if (((sender is SettingViewModel) && (e.PropertyName == "SettingValue")) || ((sender is ProjectTreeItemViewModel) && string.IsNullOrEmpty(e.PropertyName)))
            {
                if (setting != null)
                {
                    if (setting.UseAsItemDisplayName)
                    {
                        RaisePropertyChanged(nameof(Summary));
                        RaisePropertyChanged(nameof(Name));

                        if (Application.Current.Dispatcher.CheckAccess())
                        {
                            ((RelayCommand)ExportSummary).RaiseCanExecuteChanged();
                        }
                        else
                        {
                            Application.Current.Dispatcher.BeginInvoke(new Action(((RelayCommand)ExportSummary).RaiseCanExecuteChanged));
                        }
                    }

                    if (SettingChanged != null)
                    {
                        SettingChanged(this, new SettingChangedEventArgs(setting));
                    }

                    Messenger.Default.Send(new NotificationMessage(this, "Unsaved Change"));
                }

                Validate();
                RaisePropertyChanged(null);
            }
        }
        #endregion // HandlePropertyChanged Method
        #region HandleAvailableModulesCollectionChanged Method

        /// <summary />
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleAvailableModulesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Keeps IsModuleSelected subscriptions matched to the list contents: new entries from
            // Add or Replace are subscribed, and old ones from Remove, Replace or Reset are
            // deselected and unsubscribed. Deselecting first lets HandleModuleSelectionChanged
            // clear SelectedModule while still subscribed. A Reset from Clear carries no OldItems,
            // which is why PerformAddToChildren unsubscribes before clearing.
            ProjectTreeItemViewModel availableModule;

            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
            {
                if (e.NewItems != null)
                {
                    foreach (object item in e.NewItems)
                    {
                        availableModule = item as ProjectTreeItemViewModel;

                        if (availableModule != null)
                        {
                            availableModule.PropertyChanged += HandleModuleSelectionChanged;
                        }
                    }
                }
            }

            if (e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Replace || e.Action == NotifyCollectionChangedAction.Reset)
            {
                if (e.OldItems != null)
                {
                    foreach (object item in e.OldItems)
                    {
                        availableModule = item as ProjectTreeItemViewModel;

                        if (availableModule != null)
                        {
                            availableModule.IsModuleSelected = false;
                            availableModule.PropertyChanged -= HandleModuleSelectionChanged;
                        }
                    }
                }
            }
        }
        #endregion // HandleAvailableModulesCollectionChanged Method
        #region HandleModuleSelectionChanged Method

        /// <summary />
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void HandleModuleSelectionChanged(object sender, PropertyChangedEventArgs e)
        {
            // Keeps at most one selected entry among AvailableModules. Selecting B while A is
            // selected sets A.IsModuleSelected to false, which re-enters this handler and clears
            // SelectedModule; the outer call then stores B. Deselecting the current entry only
            // clears it. Any change refreshes SelectedModule bindings and AddToChildren's enabled
            // state.
            ProjectTreeItemViewModel availableModule = sender as ProjectTreeItemViewModel;
            bool raisePropertyChanged = false;

            if (availableModule != null && e.PropertyName == "IsModuleSelected")
            {
                if (SelectedModule != null)
                {
                    if ((!availableModule.IsModuleSelected && SelectedModule.Equals(availableModule)) ||
                        (availableModule.IsModuleSelected && !SelectedModule.Equals(availableModule)))
                    {
                        SelectedModule.IsModuleSelected = false;
                        SelectedModule = null;

                        raisePropertyChanged = true;
                    }
                }
                if (availableModule.IsModuleSelected)
                {
                    SelectedModule = availableModule;
                    raisePropertyChanged = true;
                }

                if (raisePropertyChanged)
                {
                    RaisePropertyChanged(nameof(SelectedModule));

                    if (Application.Current.Dispatcher.CheckAccess())
                    {
                        ((RelayCommand<ProjectTreeItemViewModel>)AddToChildren).RaiseCanExecuteChanged();
                    }
                    else
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(((RelayCommand<ProjectTreeItemViewModel>)AddToChildren).RaiseCanExecuteChanged));
                    }
                }
            }
        }
        #endregion // HandleModuleSelectionChanged Method
        #region DeviceReference_PropertyChanged Method

        /// <summary />
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeviceReference_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // When the device's OnlineDevice changes, IsReadOnly may flip, so bindings are told
            // and the add, remove and paste commands re-evaluate, since each of their CanExecute
            // methods tests IsReadOnly.
            if (e != null)
            {
                if (e.PropertyName == "OnlineDevice")
                {
                    RaisePropertyChanged(nameof(IsReadOnly));

                    if (Application.Current.Dispatcher.CheckAccess())
                    {
                        ((RelayCommand<ProjectTreeItemViewModel>)AddToChildren).RaiseCanExecuteChanged();
                        ((RelayCommand<ProjectTreeItemViewModel>)RemoveFromChildren).RaiseCanExecuteChanged();
                        ((RelayCommand<ProjectTreeItemViewModel>)PasteChild).RaiseCanExecuteChanged();
                    }
                    else
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(((RelayCommand<ProjectTreeItemViewModel>)AddToChildren).RaiseCanExecuteChanged));
                        Application.Current.Dispatcher.BeginInvoke(new Action(((RelayCommand<ProjectTreeItemViewModel>)RemoveFromChildren).RaiseCanExecuteChanged));
                        Application.Current.Dispatcher.BeginInvoke(new Action(((RelayCommand<ProjectTreeItemViewModel>)PasteChild).RaiseCanExecuteChanged));
                    }
                }
            }
        }
        #endregion // DeviceReference_PropertyChanged Method
        #region CanExecuteAddToChildren Method

        /// <summary />
        /// <param name="item"></param>
        /// <returns></returns>
        protected virtual bool CanExecuteAddToChildren(ProjectTreeItemViewModel item)
        {
            // Adds are blocked entirely while IsReadOnly holds.
            return item != null && !IsReadOnly && CanAddToChildren(item);
        }

        /// <summary />
        /// <param name="item"></param>
        /// <returns></returns>
        private bool CanAddToChildren(ProjectTreeItemViewModel item)
        {
            // An add fits when there are no children yet, or the node takes several modules and
            // the module is either not consumable or has an Id not yet among the children;
            // capacity then decides. Example: a single-module node with one child refuses any
            // second add, and a multi-module node refuses a consumable module whose Id is already
            // present.
            if (item != null && Children != null)
            {
                if (Children.Count == 0 || (SupportsMultipleModules && (!item.IsConsumable || Children.FirstOrDefault(match => item.Id == match.Id) == null)))
                {
                    return CanDeductObjectUsage(item);
                }
            }

            return false;
        }
        #endregion // CanExecuteAddToChildren Method
        #region CanExecuteRemoveFromChildren Method

        /// <summary />
        /// <param name="item"></param>
        /// <returns></returns>
        protected virtual bool CanExecuteRemoveFromChildren(ProjectTreeItemViewModel item)
        {
            return item != null && !IsReadOnly && CanRemoveFromChildren(item);
        }

        /// <summary />
        /// <param name="item"></param>
        /// <returns></returns>
        private bool CanRemoveFromChildren(ProjectTreeItemViewModel item)
        {
            if (item != null)
            {
                // Only the item's own IsRemovable flag counts here; read-only state is tested by
                // the caller.
                return item.IsRemovable;
            }

            return false;
        }
        #endregion // CanExecuteRemoveFromChildren Method
        #region CanExecutePasteChild Method

        /// <summary />
        /// <param name="item"></param>
        /// <returns></returns>
        protected virtual bool CanExecutePasteChild(ProjectTreeItemViewModel item)
        {
            // Only the top-level copied item is tested against the modules; nested children
            // without a match surface when the paste runs.
            return item != null && AvailableModules != null && !IsReadOnly && AvailableModules.FirstOrDefault(match => match != null && match._itemModel != null && match._itemModel.IsCompatible(item._itemModel)) != null;
        }
        #endregion // CanExecutePasteChild Method
        #region CanExecuteExportSummary Method

        /// <summary />
        /// <returns></returns>
        protected virtual bool CanExecuteExportSummary()
        {
            // Builds the whole subtree summary on every query.
            return !string.IsNullOrEmpty(Summary);
        }
        #endregion // CanExecuteExportSummary Method
        #region CanExecuteToggleItemExpansion Method

        /// <summary />
        /// <returns></returns>
        protected virtual bool CanExecuteToggleItemExpansion()
        {
            // Toggling is offered only when there are children to show or hide.
            if (Children == null || Children.Count == 0)
            {
                return false;
            }

            return true;
        }
        #endregion // CanExecuteToggleItemExpansion Method
        #region CanExecuteExpandAllItemsBelow Method

        /// <summary />
        /// <returns></returns>
        protected virtual bool CanExecuteExpandAllItemsBelow()
        {
            // True when this item is expanded and some child with children is collapsed, or an
            // expanded child has such a case below it; only expanded branches are searched
            // further, since a collapsed child with children already counts.
            if (IsExpanded && Children != null && Children.Count > 0)
            {
                foreach (ProjectTreeItemViewModel child in Children)
                {
                    if (child.Children != null && child.Children.Count > 0)
                    {
                        if (!child.IsExpanded)
                        {
                            return true;
                        }
                        else
                        {
                            if (child.CanExecuteExpandAllItemsBelow())
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }
        #endregion // CanExecuteExpandAllItemsBelow Method
        #region CanExecuteCollapseAllItemsBelow Method

        /// <summary />
        /// <returns></returns>
        protected virtual bool CanExecuteCollapseAllItemsBelow()
        {
            // The recursive call begins with an IsExpanded test that a collapsed child fails, so
            // in effect this is true when this item is expanded and any child that has children is
            // expanded.
            if (IsExpanded && Children != null && Children.Count > 0)
            {
                foreach (ProjectTreeItemViewModel child in Children)
                {
                    if (child.Children != null && child.Children.Count > 0)
                    {
                        if (child.IsExpanded)
                        {
                            return true;
                        }
                        else
                        {
                            if (child.CanExecuteCollapseAllItemsBelow())
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }
        #endregion // CanExecuteCollapseAllItemsBelow Method
        #region ExecuteAddToChildren Method

        /// <summary />
        /// <param name="item"></param>
        protected virtual void ExecuteAddToChildren(ProjectTreeItemViewModel item)
        {
            // useItemCopy defaults to true, so a clone of the module is added rather than the
            // module entry itself.
            PerformAddToChildren(item);
        }
        #endregion // ExecuteAddToChildren Method
        #region ExecuteRemoveFromChildren Method

        /// <summary />
        /// <param name="item"></param>
        protected virtual void ExecuteRemoveFromChildren(ProjectTreeItemViewModel item)
        {
            // Removal waits for confirmation: the dialog message goes through the default
            // Messenger, and its callback runs PerformRemoveFromChildren only for Yes.
            DialogMessage msg = new DialogMessage("Are you sure you want to remove this item?\nThis action cannot be undone.", result =>
            {
                if (result == MessageBoxResult.Yes)
                {
                    PerformRemoveFromChildren(item);
                }
            });

            msg.Button = MessageBoxButton.YesNo;
            msg.DefaultResult = MessageBoxResult.Yes;
            msg.Caption = Utilities.GetApplicationTitle();
            msg.Icon = MessageBoxImage.Exclamation;

            Messenger.Default.Send(msg);
        }
        #endregion // ExecuteRemoveFromChildren Method
        #region ExecutePasteChild Method

        /// <summary />
        /// <param name="item"></param>
        protected virtual void ExecutePasteChild(ProjectTreeItemViewModel item)
        {
            // The node built for the paste is already a copy, so it is added with useItemCopy
            // false; the copied item is deselected and PerformAddToChildren selects the new node.
            // A null node means some copied level has no match here, while CanAddToChildren covers
            // slot and capacity limits.
            ProjectTreeItemViewModel child = FindAndPopulateChild(item);
            DialogMessage msg;

            if (child != null)
            {
                if (CanAddToChildren(child))
                {
                    item.IsSelected = false;
                    PerformAddToChildren(child, useItemCopy: false);
                }
                else
                {
                    msg = new DialogMessage("The paste operation cannot be performed.\nThere is not enough object memory available on the target.", null);
                    msg.Caption = Utilities.GetApplicationTitle();
                    msg.Icon = MessageBoxImage.Error;

                    Messenger.Default.Send(msg);
                }
            }
            else
            {
                msg = new DialogMessage("The paste operation cannot be performed.\nOne or more of the copied items are unavailable on the target.", null);
                msg.Caption = Utilities.GetApplicationTitle();
                msg.Icon = MessageBoxImage.Error;

                Messenger.Default.Send(msg);
            }
        }
        #endregion // ExecutePasteChild Method
        #region ExecuteExportSummary Method

        /// <summary />
        protected virtual void ExecuteExportSummary()
        {
            // The suggested file name is SummaryHeading with each invalid file-name character
            // replaced by an underscore, so "A/B Summary" becomes "A_B Summary"; the dialog result
            // comes back through ExportSummaryDialogMessageCallback.
            FileDialogMessage fileDialog = new FileDialogMessage(this, FileDialogMessage.FileDialogTypes.SaveFileDialog, ExportSummaryDialogMessageCallback);

            fileDialog.FileName = string.Join("_", SummaryHeading.Split(Path.GetInvalidFileNameChars()));
            fileDialog.Filter = "Text Documents (*.txt)|*.txt";

            Messenger.Default.Send(fileDialog);
        }
        #endregion // ExecuteExportSummary Method
        #region ExecuteToggleItemExpansion Method

        /// <summary />
        protected virtual void ExecuteToggleItemExpansion()
        {
            IsExpanded = !IsExpanded;
        }
        #endregion // ExecuteToggleItemExpansion Method
        #region ExecuteExpandAllItemsBelow Method

        /// <summary />
        protected virtual void ExecuteExpandAllItemsBelow()
        {
            // Sets every descendant expanded, leaves included; this item's own state is unchanged.
            if (Children != null)
            {
                foreach (ProjectTreeItemViewModel child in Children)
                {
                    child.IsExpanded = true;
                    child.ExecuteExpandAllItemsBelow();
                }
            }
        }
        #endregion // ExecuteExpandAllItemsBelow Method
        #region ExecuteCollapseAllItemsBelow Method

        /// <summary />
        protected virtual void ExecuteCollapseAllItemsBelow()
        {
            // Mirror of ExecuteExpandAllItemsBelow: every descendant is collapsed and this item is
            // left as it is.
            if (Children != null)
            {
                foreach (ProjectTreeItemViewModel child in Children)
                {
                    child.IsExpanded = false;
                    child.ExecuteCollapseAllItemsBelow();
                }
            }
        }
        #endregion // ExecuteCollapseAllItemsBelow Method
        #region ExportSummaryDialogMsgCallback Method

        /// <summary />
        /// <param name="result"></param>
        private void ExportSummaryDialogMessageCallback(bool? result, string filePath)
        {
            // Runs only for a confirmed dialog and a non-empty summary. The file is written on a
            // BackgroundWorker thread while an application status message is shown, and
            // RunWorkerCompleted reports any failure in a dialog and clears the status.
            if (result != null && (bool)result && !string.IsNullOrEmpty(Summary))
            {
                BackgroundWorker worker = new BackgroundWorker();
                // The summary text is built here, on the UI thread, which owns the tree.
                string summary = Summary;

                worker.DoWork +=
                    (obj, workArgs) =>
                    {
                        // A StreamWriter opened on a path overwrites any existing file.
                        using (StreamWriter writer = new StreamWriter(filePath))
                        {
                            writer.Write(summary);
                        }

                        // An exception thrown while writing is caught by BackgroundWorker and
                        // appears as Error in RunWorkerCompleted, with Result left unset.
                        workArgs.Result = true;
                    };

                worker.RunWorkerCompleted +=
                    (obj, workArgs) =>
                    {
                        DialogMessage dlgMsg;
                        bool exportSuccessful = false;

                        // Error is checked before Result because reading Result when Error is set
                        // throws.
                        if (workArgs != null && workArgs.Error == null && workArgs.Result != null)
                        {
                            exportSuccessful = (bool)workArgs.Result;
                        }

                        if (workArgs.Error != null)
                        {
                            dlgMsg = new DialogMessage("An error occurred while exporting the summary:\n\n" +
                                                workArgs.Error.Message, null);
                            dlgMsg.Caption = Utilities.GetApplicationTitle();
                            dlgMsg.Icon = MessageBoxImage.Error;

                            Messenger.Default.Send(dlgMsg);
                        }
                        else if (!exportSuccessful)
                        {
                            dlgMsg = new DialogMessage("An error occurred while exporting the summary.", null);
                            dlgMsg.Caption = Utilities.GetApplicationTitle();
                            dlgMsg.Icon = MessageBoxImage.Error;

                            Messenger.Default.Send(dlgMsg);
                        }

                        Messenger.Default.Send(new AppStatusMessage(false, "Exporting Summary..."));
                    };

                // The status is switched on before the worker starts and off in the completion
                // handler on every path.
                Messenger.Default.Send(new AppStatusMessage(true, "Exporting Summary..."));

                worker.RunWorkerAsync(filePath);
            }
        }
        #endregion // ExportSummaryDialogMsgCallback Method
        #region AddDatabaseMappings Method

        /// <summary />
        /// <param name="item"></param>
        protected void AddDatabaseMappings(ProjectTreeItemViewModel item)
        {
            // Registers one MappedItem per mapping group of the item's model with its device
            // database, carrying the item's current name and a snapshot list of its settings, then
            // recurses into every child. Items with no database above them or no mappings register
            // nothing.
            if (item != null)
            {
                if (item.DatabaseReference != null && (item._itemModel != null && item._itemModel.DatabaseMappings != null && item._itemModel.DatabaseMappings.Count > 0))
                {
                    DatabaseViewModel.MappedItem mappedItem;
                    foreach (DatabaseModel.DatabaseMappingGroup mapping in item._itemModel.DatabaseMappings)
                    {
                        mappedItem = new DatabaseViewModel.MappedItem(item.DatabaseReference, item.Name, item, mapping, item.Settings.ToList());
                        item.DatabaseReference.RegisterMappedItem(mappedItem);
                    }
                }

                if (item.Children != null)
                {
                    foreach (ProjectTreeItemViewModel child in item.Children)
                    {
                        AddDatabaseMappings(child);
                    }
                }
            }
        }
        #endregion // AddDatabaseMappings Method
        #region RemoveDatabaseMappings Method

        /// <summary />
        /// <param name="item"></param>
        private void RemoveDatabaseMappings(ProjectTreeItemViewModel item)
        {
            // Unregisters depth first, children before their parent; each mapping group is looked
            // up by its mappings and skipped when not found.
            if (item != null && item.Children != null)
            {
                foreach (ProjectTreeItemViewModel child in item.Children)
                {
                    RemoveDatabaseMappings(child);
                }
            }

            if (item.DatabaseReference != null && (item._itemModel != null && item._itemModel.DatabaseMappings != null && item._itemModel.DatabaseMappings.Count > 0))
            {
                DatabaseViewModel.MappedItem mappedItem;
                foreach (DatabaseModel.DatabaseMappingGroup mapping in item._itemModel.DatabaseMappings)
                {
                    mappedItem = item.DatabaseReference.FindMappedItem(mapping.DatabaseMappings);

                    if (mappedItem != null)
                    {
                        item.DatabaseReference.UnregisterMappedItem(mappedItem);
                    }
                }
            }
        }
        #endregion // RemoveDatabaseMappings Method
        #region CanDeductObjectUsage Method

        /// <summary />
        /// <param name="item"></param>
        /// <returns></returns>
        private bool CanDeductObjectUsage(ProjectTreeItemViewModel item)
        {
            // Checks, level by level, whether the item's usage fits under every capacity on the
            // path from this item up to the root, and stops at the first level that does not fit.
            // An item with no usage entries always fits.
            bool canAdd = true;

            if (item != null && item.ObjectUsage != null && item.ObjectUsage.Count > 0)
            {
                bool maxUsageIsCurChild, capacityFound;
                ProjectTreeItemViewModel curTopLevel, curChildLevel;
                foreach (KeyValuePair<ProjectTreeItemModel.ObjectUsageLevels, int> usage in item.ObjectUsage)
                {
                    canAdd = false;
                    maxUsageIsCurChild = false;
                    capacityFound = false;

                    curTopLevel = this;
                    curChildLevel = item;

                    // At each ancestor with a capacity for the level, a summing node checks its
                    // recorded total plus the item's usage, and a max node takes the largest child
                    // total with the item's usage added to the child on the path. Example for
                    // summing: total 90, item 15 and capacity 100 give 105, which fails.
                    while (curTopLevel != null)
                    {
                        if (curTopLevel.ObjectUsageCapacity != null && curTopLevel.ObjectUsageCapacity.ContainsKey(usage.Key))
                        {
                            capacityFound = true;

                            int curUsage = 0;
                            // Under a max node, if the path child is not the largest after the
                            // add, the node's own usage does not rise and higher levels cannot
                            // change, so the walk stops with the current result. Example: children
                            // at 40 and 30, item of 5 added below the 30 child, capacity 60: the
                            // maximum stays 40, fits, and the walk stops.
                            if (curTopLevel.UseMaxChildObjectUsage)
                            {
                                int tempUsage;
                                foreach (ProjectTreeItemViewModel child in curTopLevel.Children)
                                {
                                    tempUsage = 0;

                                    if (child.ObjectUsage != null && child.ObjectUsage.ContainsKey(usage.Key))
                                    {
                                        tempUsage += child.ObjectUsage[usage.Key];
                                    }

                                    if (child == curChildLevel)
                                    {
                                        tempUsage += usage.Value;
                                    }

                                    if (curUsage < tempUsage)
                                    {
                                        curUsage = tempUsage;
                                        maxUsageIsCurChild = child == curChildLevel;
                                    }
                                }

                                // The item is not a child yet, so at the first level it counts as
                                // a new child of its own usage.
                                if (curChildLevel == item && curUsage < usage.Value)
                                {
                                    curUsage = usage.Value;
                                    maxUsageIsCurChild = true;
                                }

                                canAdd = curTopLevel.ObjectUsageCapacity[usage.Key].Capacity >= curUsage;
                                if (!canAdd || !maxUsageIsCurChild)
                                {
                                    break;
                                }
                            }
                            else
                            {
                                if (curTopLevel.ObjectUsage != null && curTopLevel.ObjectUsage.ContainsKey(usage.Key))
                                {
                                    curUsage = curTopLevel.ObjectUsage[usage.Key];
                                }

                                curUsage += usage.Value;

                                canAdd = curTopLevel.ObjectUsageCapacity[usage.Key].Capacity >= curUsage;
                                if (!canAdd)
                                {
                                    break;
                                }
                            }
                        }

                        // Moving up, the node just checked becomes the path child for the next
                        // level.
                        curChildLevel = curTopLevel;
                        curTopLevel = curTopLevel.Parent;
                    }

                    // capacityFound stays false when no node on the path has a capacity for
                    // this level. That level then does not limit the add.
                    if (!canAdd && !capacityFound)
                    {
                        canAdd = true;
                    }

                    if (!canAdd)
                    {
                        break;
                    }
                }
            }

            return canAdd;
        }
        #endregion // CanDeductObjectUsage Method
        #region DeductObjectUsage Method

        /// <summary />
        /// <param name="item"></param>
        protected void DeductObjectUsage(ProjectTreeItemViewModel item, bool useTempChildren = false)
        {
            // Passing the item lets levels it brings, which this node does not track yet, be
            // added.
            UpdateObjectUsage(item, useTempChildren);
        }
        #endregion // DeductObjectUsage Method
        #region RestoreObjectUsage Method

        /// <summary />
        private void RestoreObjectUsage(bool useTempChildren = false)
        {
            UpdateObjectUsage(null, useTempChildren);
        }
        #endregion // RestoreObjectUsage Method
        #region UpdateObjectUsage Method

        /// <summary />
        private void UpdateObjectUsage(ProjectTreeItemViewModel item, bool useTempChildren = false)
        {
            // Recomputes this item's usage per level from its model's own counts and its children,
            // then repeats for the parent. Summing nodes add every child's count to the model
            // base, while max nodes replace it with the largest child count. Example: base 2 with
            // children at 5 and 3 sums to 10, while a max node holds 5. A level that reaches zero
            // is removed.
            if (ObjectUsage != null)
            {
                int curUsage;
                // The keys are copied to a list because the loop adds and removes dictionary
                // entries.
                IEnumerable<ProjectTreeItemModel.ObjectUsageLevels> usageLevels = ObjectUsage.Keys.ToList();
                ObservableCollection<ProjectTreeItemViewModel> addedTo;

                if (item != null && item.ObjectUsage != null)
                {
                    usageLevels = usageLevels.Union(item.ObjectUsage.Keys);
                }

                foreach (ProjectTreeItemModel.ObjectUsageLevels usageLevel in usageLevels)
                {
                    if (ObjectUsage.ContainsKey(usageLevel))
                    {
                        if (_itemModel != null && _itemModel.ObjectUsage != null && _itemModel.ObjectUsage.ContainsKey(usageLevel))
                        {
                            ObjectUsage[usageLevel] = _itemModel.ObjectUsage[usageLevel];
                        }
                        else
                        {
                            ObjectUsage[usageLevel] = 0;
                        }

                        curUsage = 0;
                        if(useTempChildren)
                        {
                            addedTo = _tempChildren;
                        }
                        else
                        {
                            addedTo = Children;
                        }

                        if(addedTo != null)
                        {
                            foreach (ProjectTreeItemViewModel child in addedTo)
                            {
                                if (child.ObjectUsage != null && child.ObjectUsage.ContainsKey(usageLevel))
                                {
                                    if (UseMaxChildObjectUsage)
                                    {
                                        if (curUsage < child.ObjectUsage[usageLevel])
                                        {
                                            curUsage = child.ObjectUsage[usageLevel];
                                        }
                                    }
                                    else
                                    {
                                        ObjectUsage[usageLevel] += child.ObjectUsage[usageLevel];
                                    }
                                }
                            }
                        }

                        if (UseMaxChildObjectUsage)
                        {
                            ObjectUsage[usageLevel] = curUsage;
                        }

                        if (ObjectUsage[usageLevel] == 0)
                        {
                            ObjectUsage.Remove(usageLevel);
                        }
                    }
                    else if (item != null && item.ObjectUsage != null && item.ObjectUsage.ContainsKey(usageLevel))
                    {
                        // A level new to this node starts at the item's count alone; the base and
                        // other children are folded in on the next recount, once the level exists
                        // here.
                        ObjectUsage.Add(usageLevel, item.ObjectUsage[usageLevel]);
                    }

                    // Exceeding a capacity adds one item error under the fixed id 88, once; coming
                    // back within capacity clears it. These errors climb the tree like validation
                    // errors.
                    if (ObjectUsage != null && ObjectUsage.ContainsKey(usageLevel) && ObjectUsageCapacity != null && ObjectUsageCapacity.ContainsKey(usageLevel))
                    {
                        if (ObjectUsage[usageLevel] > ObjectUsageCapacity[usageLevel].Capacity)
                        {
                            if (!_currentItemErrors.ContainsKey(88))
                            {
                                AddItemError("The number of objects added to this item has exceeded the available object memory.\nPlease remove some objects from this item's configuration.", 88);
                            }
                        }
                        else if (_currentItemErrors.ContainsKey(88))
                        {
                            ClearItemErrors(88);
                        }
                    }
                }

                // The recount climbs with this item as the argument and the same temp-children
                // flag, stopping below a ProjectViewModel parent.
                if (Parent != null && !(Parent is ProjectViewModel))
                {
                    Parent.UpdateObjectUsage(this, useTempChildren);
                }
            }
        }
        #endregion // UpdateObjectUsage Method
        #endregion // Privates/Internals
        #region Helper Structs
        /// <summary />
        public class ProjectTreeItemError
        {
            /// <summary />
            public string ErrorMessage { get; set; }
            /// <summary />
            public ObservableCollection<ProjectTreeItemError> ChildErrors { get; private set; }
            /// <summary />
            public bool IsRootErrorMessage { get; set; }
            /// <summary />
            public int TotalErrorCount { get; private set; }

            /// <summary />
            public ProjectTreeItemError() : this(null, null) { }
            /// <summary />
            /// <param name="errorMessage"></param>
            public ProjectTreeItemError(string errorMessage) : this(errorMessage, null) { }
            /// <summary />
            /// <param name="errorMessage"></param>
            /// <param name="childErrors"></param>
            public ProjectTreeItemError(string errorMessage, ObservableCollection<ProjectTreeItemError> childErrors)
            {
                // Builds one node of an error tree; given child errors are added through
                // AddChildErrorRange, so a root-marked element among them is replaced by its own
                // children and the total is counted.
                ChildErrors = null;

                ErrorMessage = errorMessage;
                IsRootErrorMessage = false;
                TotalErrorCount = 0;

                if (childErrors != null)
                {
                    AddChildErrorRange(childErrors);
                }
            }

            /// <summary />
            /// <returns></returns>
            public override string ToString()
            {
                // Bindings that display the object show its message.
                return ErrorMessage;
            }
            /// <summary />
            /// <param name="childError"></param>
            public void AddChildError(ProjectTreeItemError childError)
            {
                // A root-marked error with children contributes its children instead of itself, so
                // the wrappers returned by GetErrors never nest; anything else is appended and the
                // total recounted. A null argument throws ArgumentNullException.
                if (childError != null)
                {
                    if (ChildErrors == null)
                    {
                        ChildErrors = new ObservableCollection<ProjectTreeItemError>();
                    }

                    if (childError.IsRootErrorMessage && childError.ChildErrors != null && childError.ChildErrors.Count > 0)
                    {
                        AddChildErrorRange(childError.ChildErrors);
                    }
                    else
                    {
                        ChildErrors.Add(childError);
                        TotalErrorCount = CalculateTotalErrorCount();
                    }
                }
                else
                {
                    throw new ArgumentNullException();
                }
            }
            /// <summary />
            /// <param name="childErrors"></param>
            public void AddChildErrorRange(ObservableCollection<ProjectTreeItemError> childErrors)
            {
                // Adds each element through AddChildError; a null collection throws
                // ArgumentNullException, which the constructor avoids by checking first.
                if (childErrors != null)
                {
                    if (ChildErrors == null)
                    {
                        ChildErrors = new ObservableCollection<ProjectTreeItemError>();
                    }

                    foreach (ProjectTreeItemError childError in childErrors)
                    {
                        AddChildError(childError);
                    }
                }
                else
                {
                    throw new ArgumentNullException();
                }
            }
            /// <summary />
            public void ClearChildErrors()
            {
                // ChildErrors stays null until a child is added, so this can only run after one
                // has been.
                ChildErrors.Clear();
                TotalErrorCount = 0;
            }
            /// <summary />
            /// <param name="builder"></param>
            /// <param name="hierarchyLevel"></param>
            public void BuildErrorTreeString(StringBuilder builder, int hierarchyLevel = 0)
            {
                // Writes the message on the current line, then each child on its own line, four
                // spaces deeper per level. Example: "Errors (2 Total)" over "Baud" holding
                // messages m1 and m2 prints them at zero, four and eight spaces.
                if (builder == null)
                {
                    builder = new StringBuilder();
                }

                if (hierarchyLevel != 0)
                {
                    builder.AppendLine();
                }

                for (int i = 0; i < hierarchyLevel; ++i)
                {
                    builder.Append(@"    ");
                }

                builder.Append(ErrorMessage);

                if (ChildErrors != null)
                {
                    foreach (ProjectTreeItemError childError in ChildErrors)
                    {
                        childError.BuildErrorTreeString(builder, hierarchyLevel + 1);
                    }
                }
            }
            /// <summary />
            /// <returns></returns>
            private int CalculateTotalErrorCount()
            {
                // Counts leaf messages recursively, ignoring cached totals: a leaf counts 1 unless
                // it is a root marker, which counts 0. Example: a root holding "Baud" with two
                // leaves and a leaf "Parity" totals 3.
                int totalErrors = 0;

                if (ChildErrors == null || ChildErrors.Count == 0)
                {
                    if (!IsRootErrorMessage)
                    {
                        totalErrors = 1;
                    }
                }
                else
                {
                    foreach (ProjectTreeItemError error in ChildErrors)
                    {
                        totalErrors += error.CalculateTotalErrorCount();
                    }
                }

                return totalErrors;
            }
        }

        /// <summary />
        public class ObjectUsageReport
        {
            /// <summary />
            public string Name { get; private set; }
            /// <summary />
            public ProjectTreeItemModel.UsageCapacityDetails.CapacityTypes Type { get; private set; }
            /// <summary />
            public int Usage { get; private set; }
            /// <summary />
            public int UsageCapacity { get; private set; }
            /// <summary />
            public int Free
            {
                // Free space clamps at zero once usage passes capacity. Example with capacity 8
                // and usage 5: Free is 3, PercentFree rounds 37.5 up to 38, and PercentUsed is 62.
                get
                {
                    if (!UsageCapacityExceeded)
                    {
                        return UsageCapacity - Usage;
                    }

                    return 0;
                }
            }
            /// <summary />
            public int PercentFree => (int)Math.Ceiling((float)Free / (float)UsageCapacity * 100.0F);

            /// <summary />
            public int PercentUsed => 100 - PercentFree;

            /// <summary />
            public bool UsageCapacityExceeded => Usage > UsageCapacity;

            /// <summary />
            public int OverCapacity
            {
                // Amount past capacity, zero otherwise. Example: usage 10 with capacity 8 gives 2,
                // and PercentOverCapacity 25.
                get
                {
                    if (UsageCapacityExceeded)
                    {
                        return Usage - UsageCapacity;
                    }

                    return 0;
                }
            }
            /// <summary />
            public int PercentOverCapacity => (int)Math.Ceiling((float)OverCapacity / (float)UsageCapacity * 100.0F);

            /// <summary />
            public ObjectUsageReport(string name, ProjectTreeItemModel.UsageCapacityDetails.CapacityTypes type, int usage, int usageCapacity)
            {
                Name = name;
                Type = type;
                Usage = usage;
                UsageCapacity = usageCapacity;
            }
        }

        /// <summary />
        public class ModuleComparer : IComparer<ProjectTreeItemViewModel>
        {
            /// <summary />
            /// <param name="x"></param>
            /// <param name="y"></param>
            /// <returns></returns>
            public int Compare(ProjectTreeItemViewModel x, ProjectTreeItemViewModel y)
            {
                // Orders modules by DisplayOrder, then by Name with the culture-sensitive string
                // CompareTo. For two devices that both have an online device, a remaining tie is
                // broken by revision as a four-part Version, then by Address parsed as a Version:
                // parsable addresses precede unparsable ones and compare numerically part by part,
                // so 1.2.9 precedes 1.2.10.
                DeviceViewModel device1 = x as DeviceViewModel, device2 = y as DeviceViewModel;
                int comparison = x.DisplayOrder.CompareTo(y.DisplayOrder);

                if (comparison == 0)
                {
                    if (x.Name != null)
                    {
                        comparison = x.Name.CompareTo(y.Name);
                    }
                    else if (y.Name != null)
                    {
                        // A null first name sorts after a non-null second one.
                        comparison = 1;
                    }
                }

                if (device1 != null && device2 != null && device1.OnlineDevice != null && device2.OnlineDevice != null)
                {
                    Version firstVersion, secondVersion;
                    if (comparison == 0)
                    {
                        firstVersion = new Version(device1.OnlineDevice.MajorRevision, device1.OnlineDevice.MinorRevision, device1.OnlineDevice.BuildRevision, device1.OnlineDevice.CustomRevision);
                        secondVersion = new Version(device2.OnlineDevice.MajorRevision, device2.OnlineDevice.MinorRevision, device2.OnlineDevice.BuildRevision, device2.OnlineDevice.CustomRevision);

                        comparison = firstVersion.CompareTo(secondVersion);
                    }

                    if (comparison == 0)
                    {
                        if (Version.TryParse(device1.OnlineDevice.Address, out firstVersion))
                        {
                            if (Version.TryParse(device2.OnlineDevice.Address, out secondVersion))
                            {
                                comparison = firstVersion.CompareTo(secondVersion);
                            }
                            else
                            {
                                comparison = -1;
                            }
                        }
                        else if (Version.TryParse(device2.OnlineDevice.Address, out secondVersion))
                        {
                            comparison = 1;
                        }
                    }
                }

                return comparison;
            }
        }

        /// <summary />
        public class SettingChangedEventArgs : EventArgs
        {
            /// <summary />
            public List<SettingViewModel> Settings;

            /// <summary />
            /// <param name="setting"></param>
            public SettingChangedEventArgs(SettingViewModel setting)
            {
                // Wraps the single setting in a new list; the list constructor stores the caller's
                // list without copying it.
                Settings = new List<SettingViewModel>();
                Settings.Add(setting);
            }

            /// <summary />
            /// <param name="settings"></param>
            public SettingChangedEventArgs(List<SettingViewModel> settings)
            {
                Settings = settings;
            }
        }
        #endregion // Helper Structs
    }
}
