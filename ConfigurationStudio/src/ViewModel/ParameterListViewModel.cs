/*
 * Holds the state behind a parameter list window used to back up, restore, update, view or monitor
 * a device's parameters, and keeps selection, scan priority and their counts consistent at three
 * levels: each parameter, each group and the whole list. Parameters enter through AddParameter,
 * which subscribes this view model to their change events, seeds the per-group dictionaries and
 * bumps the counters. A change on one parameter flows through ParameterPropertyChanging and
 * ParameterPropertyChanged into the counters and the UpdateAllAndGroup methods. A change on a
 * group entry or on an All value fans out through the Modify methods to SetParameterSelection and
 * SetParameterPriority, which unhook a parameter's handlers while writing to it so each change is
 * counted once. Validate finally checks the selected cyclic counts against the limit given at
 * construction.
 */
using static ConfigurationStudio.Model.DatabaseModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;

namespace ConfigurationStudio.ViewModel
{
    /// <summary>
    /// The nested classes below are the items held in ParameterList; only those derived from
    /// SelectedDriveParameter take part in selection tracking, and only PriorityDriveParameter
    /// instances take part in priority tracking and the priority counters.
    /// </summary>
    public class ParameterListViewModel : ViewModelBase
    {
        #region Enums

        /// <summary>
        /// The constructor starts at DISCONNECTED; after that the value changes only through the
        /// public MonitorOnlineStatus setter, which raises a notification on each real change.
        /// </summary>
        public enum MonitorOnlineStatuses
        {
            DISCONNECTED, 
            CONNECTING, 
            CONNECTED, 
            ERROR, 
            IDLE
        }

        /// <summary>
        /// This class only sets Result to NONE in the constructor; any other value arrives through
        /// the public Result setter.
        /// </summary>
        public enum ParameterActions
        {
            NONE,
            OK,
            LOAD,
            SAVE
        }

        /// <summary>
        /// The operation picks WindowTitle, OkButtonText and ShowFileButtons, and gives the default
        /// for ShowOkCancelButtons; it is fixed once the constructor has run.
        /// </summary>
        public enum ParameterOperations
        {
            BACKUP,     // Backup parameters from the device
            RESTORE,    // Restore parameters to the device
            UPDATE,     // Manage the parameter data stored in memory
            VIEW,       // Only view the parameter data stored in memory
            MONITOR     // Same as VIEW but for monitoring purposes
        }

        /// <summary>
        /// CurrentRadix is stored as a plain int, so the constructor's 0 lines up with Decimal and
        /// 1 with Hex only through these explicit values.
        /// </summary>
        public enum DisplayRadix
        {
            Decimal = 0,
            Hex = 1
        }

        #endregion Enums

        #region Classes

        #region DriveParameterBase

        /// <summary>
        /// Holds the fields every list item shares. None of these properties raises change events,
        /// so editing them after AddParameter does not move the item between groups or update any
        /// counter.
        /// </summary>
        public class DriveParameterBase : ExtendedViewModelBase
        {
            #region Enums

            /// <summary>
            /// The default READ | WRITE gives 3; test single rights with a bitwise AND or HasFlag
            /// rather than equality.
            /// </summary>
            [Flags]
            public enum AccessPermissionTypes
            {
                NONE    = 0,
                READ    = 1,
                WRITE   = 2
            }

            #endregion Enums

            #region Properties

            public string ParamNumString { get; set; }
            public UInt32 ComNum { get; set; }
            public int DriveType { get; set; }
            public string GroupName { get; set; }
            public string Description { get; set; }
            public AccessPermissionTypes AccessPermissions { get; set; }

            #endregion Properties

            #region Constructors

            public DriveParameterBase()
            {
                ParamNumString = null;
                ComNum = 0;
                DriveType = 0;
                GroupName = null;
                Description = null;
                AccessPermissions = AccessPermissionTypes.READ | AccessPermissionTypes.WRITE;
            }

            #endregion Constructors

            #region Methods

            /// <summary>
            /// Copies the six shared fields. Each override calls this first and then copies its own
            /// field only when the source is of its type or derived from it, so copying from a bare
            /// DriveParameterBase leaves Selected, Value or Priority as they were.
            /// </summary>
            public virtual void CopyFrom(DriveParameterBase param)
            {
                ParamNumString = param.ParamNumString;
                ComNum = param.ComNum;
                DriveType = param.DriveType;
                GroupName = param.GroupName;
                Description = param.Description;
                AccessPermissions = param.AccessPermissions;
            }

            #endregion Methods
        }

        #endregion DriveParameterBase

        #region SelectedDriveParameter

        /// <summary>
        /// Selected raises only PropertyChanged, never PropertyChanging; ParameterPropertyChanged
        /// relies on the value already being new when it adjusts the selected counters.
        /// </summary>
        public class SelectedDriveParameter : DriveParameterBase
        {
            #region Fields

            private bool _selected;

            #endregion Fields

            #region Properties

            public bool Selected
            {
                get { return _selected; }
                set
                {
                    // The equality check matters: ParameterPropertyChanged moves the counters by
                    // exactly one for each event, so an event without a real change would skew
                    // them.
                    if (value != _selected)
                    {
                        _selected = value;
                        RaisePropertyChanged("Selected");
                    }
                }
            }

            #endregion Properties

            #region Constructors

            public SelectedDriveParameter()
            {
                // New items start selected. Because _selected starts false, this raises
                // PropertyChanged, but no handler is subscribed yet, so nothing is counted until
                // AddParameter counts it.
                Selected = true;
            }

            #endregion Constructors

            #region Methods

            /// <summary>
            /// Selected is copied through its setter, so if this instance is already in a list its
            /// handlers see the change and the counters follow.
            /// </summary>
            public override void CopyFrom(DriveParameterBase param)
            {
                SelectedDriveParameter paramObj = param as SelectedDriveParameter;

                base.CopyFrom(param);

                if (paramObj != null)
                {
                    Selected = paramObj.Selected;
                }
            }

            #endregion Methods
        }

        #endregion SelectedDriveParameter

        #region ValueDriveParameter

        /// <summary>
        /// Value is a plain auto property with no notification, so bound views are not told when it
        /// is reassigned.
        /// </summary>
        public class ValueDriveParameter : SelectedDriveParameter
        {
            #region Properties

            public UInt32 Value { get; set; }

            #endregion Properties

            #region Constructors

            public ValueDriveParameter()
            {
                Value = 0;
            }

            #endregion Constructors

            #region Methods

            public override void CopyFrom(DriveParameterBase param)
            {
                ValueDriveParameter paramObj = param as ValueDriveParameter;

                base.CopyFrom(param);

                if (paramObj != null)
                {
                    Value = paramObj.Value;
                }
            }

            #endregion Methods
        }

        #endregion ValueDriveParameter

        #region PriorityDriveParameter

        /// <summary>
        /// Adds a scan priority limited to the values in PriorityOptions. Its Priority setter
        /// raises PropertyChanging before and PropertyChanged after a change, which the list view
        /// model uses to move counts from the old priority to the new one.
        /// </summary>
        public class PriorityDriveParameter : SelectedDriveParameter
        {
            #region Enums

            /// <summary>
            /// CYCLIC_READ_WRITE is 2 | 4 = 6, and every counter here counts it once as cyclic read
            /// and once as cyclic write. Enum.GetValues returns the values ordered 0, 1, 2, 4, 6.
            /// </summary>
            public enum ScanPriority
            {
                LOW = 0,
                HIGH = 1,
                CYCLIC_READ = 2,
                CYCLIC_WRITE = 4,
                CYCLIC_READ_WRITE = (CYCLIC_READ | CYCLIC_WRITE)
            }

            #endregion Enums

            #region Fields

            private ScanPriority _priority;

            #endregion Fields

            #region Properties

            /// <summary>
            /// The priorities this item accepts. SetParameterPriority refuses any value outside it,
            /// and AddParameter narrows the group and All option lists to values every item offers.
            /// Instances start with LOW and HIGH only.
            /// </summary>
            public ObservableCollection<ScanPriority> PriorityOptions { get; private set; }
            public ScanPriority Priority
            {
                get { return _priority; }
                set
                {
                    // PropertyChanging is raised while _priority still holds the old value so
                    // ParameterPropertyChanging can subtract it from the counters; PropertyChanged
                    // then lets the handler add the new value. Swapping these steps would subtract
                    // the wrong priority.
                    if (value != _priority)
                    {
                        RaisePropertyChanging("Priority");
                        _priority = value;
                        RaisePropertyChanged("Priority");
                    }
                }
            }

            #endregion Properties

            #region Constructors

            public PriorityDriveParameter()
            {
                PriorityOptions = new ObservableCollection<ScanPriority>();
                PriorityOptions.Add(ScanPriority.LOW);
                PriorityOptions.Add(ScanPriority.HIGH);
                // LOW is 0, the field's default, so this assignment changes nothing and raises no
                // events.
                Priority = ScanPriority.LOW;
            }

            #endregion Constructors

            #region Methods

            /// <summary>
            /// Priority is copied through its setter, so a listening view model moves the counts
            /// from the old priority to the copied one.
            /// </summary>
            public override void CopyFrom(DriveParameterBase param)
            {
                PriorityDriveParameter paramObj = param as PriorityDriveParameter;

                base.CopyFrom(param);

                if (paramObj != null)
                {
                    Priority = paramObj.Priority;
                }
            }

            #endregion Methods
        }

        #endregion PriorityDriveParameter

        #region MonitorDriveParameter

        /// <summary>
        /// Derives straight from DriveParameterBase, not SelectedDriveParameter, so
        /// ParameterPropertyChanged ignores its events and it never counts toward selection or
        /// priority totals. IEditableObject lets a data grid mark when a row edit is in progress.
        /// </summary>
        public class MonitorDriveParameter : DriveParameterBase, IEditableObject
        {
            #region Fields

            private UInt32 _value;
            protected bool _isEditing;

            #endregion Fields

            #region Properties

            /// <summary>
            /// A write through this setter is treated as a local edit: it marks IsValueDirty and
            /// raises no notification, unlike UpdateValue.
            /// </summary>
            public UInt32 Value
            {
                get { return _value; }
                set
                {
                    if (value != _value)
                    {
                        _value = value;
                        IsValueDirty = true;
                    }
                }
            }
            /// <summary>
            /// Set by the Value setter and never cleared in this class; while it is true
            /// UpdateValue discards every incoming value, so a pending local edit is not
            /// overwritten.
            /// </summary>
            public bool IsValueDirty { get; set; }

            #endregion Properties

            #region Constructors

            public MonitorDriveParameter()
            {
                // _value is already 0, so the setter's body does not run and IsValueDirty stays
                // false.
                Value = 0;
            }

            #endregion Constructors

            #region Methods

            /// <summary>
            /// The three edit methods only toggle _isEditing; CancelEdit does not restore a
            /// previous value.
            /// </summary>
            public void BeginEdit()
            {
                _isEditing = true;
            }

            public void CancelEdit()
            {
                _isEditing = false;
            }

            public void EndEdit()
            {
                _isEditing = false;
            }

            /// <summary>
            /// Applies a value read from outside. Example: not dirty, _value 10, UpdateValue(12)
            /// stores 12 and raises PropertyChanged("Value") unless a row edit is open; during an
            /// edit 12 is stored silently. A repeated 12, or any value while dirty, is ignored.
            /// </summary>
            public void UpdateValue(UInt32 value)
            {
                if (!IsValueDirty && (value != _value))
                {
                    _value = value;

                    if (!_isEditing)
                    {
                        RaisePropertyChanged("Value");
                    }
                }
            }

            /// <summary>
            /// Reads Value from a ValueDriveParameter source, not from another
            /// MonitorDriveParameter. The copy goes through the Value setter, so it sets
            /// IsValueDirty whenever the copied value differs.
            /// </summary>
            public override void CopyFrom(DriveParameterBase param)
            {
                ValueDriveParameter paramObj = param as ValueDriveParameter;

                base.CopyFrom(param);

                if (paramObj != null)
                {
                    Value = paramObj.Value;
                }
            }

            #endregion Methods
        }

        #endregion MonitorDriveParameter

        #endregion Classes

        #region Variables

        /// <summary>
        /// Static, so all instances share one dictionary; AvailableDataTypes returns this same
        /// instance. Keys are the selectable data types and values their display labels.
        /// </summary>
        public static readonly Dictionary<DataTypes, string> AVAILABLE_DATA_TYPES = new Dictionary<DataTypes, string>()
        {
            { DataTypes.UInt16, "16-Bit Unsigned" },
            { DataTypes.Int16, "16-Bit Signed" }
        };

        private int _currentRadix;
        private DataTypes _currentDataType;
        /// <summary>
        /// A null here and in _allParamsPriority means the items do not all share one value.
        /// </summary>
        private bool? _allParamsSelected;
        private bool _allGroupsExpanded;
        private PriorityDriveParameter.ScanPriority? _allParamsPriority;
        /// <summary>
        /// The count fields are written directly by SetParameterSelection and SetParameterPriority
        /// so a bulk change raises one notification per counter instead of one per item; everywhere
        /// else they change through their properties.
        /// </summary>
        private int _numSelectedParams;
        private int _numHighPriorityParams;
        private int _numLowPriorityParams;
        private int _numCyclicReadParams;
        private int _numCyclicWriteParams;
        private int _numSelectedHighPriorityParams;
        private int _numSelectedLowPriorityParams;
        private int _numSelectedCyclicReadParams;
        private int _numSelectedCyclicWriteParams;
        /// <summary>
        /// The cap on selected cyclic read and on selected cyclic write items checked by Validate;
        /// it stays 0 unless a constructor overload supplies it.
        /// </summary>
        private int _maxCyclicPriorityParams;
        private MonitorOnlineStatuses _monitorOnlineStatus;
        private List<MonitorDriveParameter> _monitorSyncParams;
        #endregion Variables

        #region Properties

        // Parameter related
        public string WindowTitle
        {
            // Built on each read. Example: BACKUP with DriveTypeString giving a label yields the
            // backup text, then " - ", then that label; when DriveTypeString is null or empty only
            // the operation text is returned.
            get
            {
                String title = null;

                switch (Operation)
                {
                    case ParameterOperations.BACKUP:
                        title = "Backup Parameters from Device";
                        break;
                    case ParameterOperations.RESTORE:
                        title = "Restore Parameters to Device";
                        break;
                    case ParameterOperations.UPDATE:
                    case ParameterOperations.VIEW:
                        title = "Manage Device Parameters";
                        break;
                    case ParameterOperations.MONITOR:
                        title = "Monitor Device Parameters";
                        break;
                    default:
                        title = null;
                        break;
                }

                if (!string.IsNullOrEmpty(title) && !string.IsNullOrEmpty(DriveTypeString))
                {
                    title += " - " + DriveTypeString;
                }

                return title;
            }
        }
        public int CurrentRadix
        {
            get { return _currentRadix; }
            set
            {
                if (value != _currentRadix)
                {
                    _currentRadix = value;
                    RaisePropertyChanged("CurrentRadix");
                }
            }
        }
        public Dictionary<DataTypes, string> AvailableDataTypes
        {
            get { return AVAILABLE_DATA_TYPES; }
        }
        public DataTypes CurrentDataType
        {
            get { return _currentDataType; }
            set
            {
                if (value != _currentDataType)
                {
                    _currentDataType = value;
                    RaisePropertyChanged("CurrentDataType");
                }
            }
        }
        public string OkButtonText
        {
            get 
            {
                // VIEW and MONITOR fall through to "OK".
                switch (Operation)
                {
                    case ParameterOperations.BACKUP:
                        return "Backup";
                    case ParameterOperations.RESTORE:
                        return "Restore";
                    case ParameterOperations.UPDATE:
                        return "Update";
                    default:
                        return "OK";
                }
            }
        }

        public ParameterOperations Operation { get; private set; }
        public UInt32 DeviceId { get; private set; }
        public UInt32 DriveType { get; set; }
        /// <summary>
        /// Maps DeviceId, and for two sets of ids also DriveType, to a display label; any id or
        /// drive type without a match returns null. DriveType is set after construction, so the
        /// result depends on when it is read.
        /// </summary>
        public String DriveTypeString
        {
            get
            {
                switch (DeviceId)
                {
                    case 8451:
                    case 12295:
                    case 12299:
                        return "800 Series";
                    case 12289:
                    case 12298:
                        return "700 Series";
                    case 12290:
                    case 12291:
                    case 12301:
                        switch (DriveType)
                        {
                            case 8:
                                return "FRENIC-Ace";
                            case 64:
                                return "FRENIC-Ace E3";
                            case 1:
                                return "FRENIC-MEGA";
                            case 16:
                                return "FRENIC-MEGA GX";
                            case 32:
                                return "FRENIC-MEGA G2";
                            case 2:
                                return "FRENIC-HVAC";
                            case 4:
                                return "FRENIC-HVAC-P";
                            default:
                                return null;
                        }
                    case 12296:
                        return "iMaster Standard A1";
                    case 12294:
                        return "N700E";
                    case 8453:
                    case 12300:
                        return "G500 Series";
                    case 12303:
                        switch (DriveType)
                        {
                            case 1:
                                return "A510";
                            case 2:
                                return "F510";
                            default:
                                return null;
                        }
                    case 8452:
                    case 12292:
                    case 12293:
                    case 12297:
                    case 12302:
                    default:
                        return null;                        // No drive type within the device
                }                
            }
        }

        public ParameterActions Result { get; set; }
        public bool ShowOkCancelButtons { get; private set; }
        public bool ShowFileButtons
        {
            // File buttons appear only for UPDATE.
            get { return (Operation == ParameterOperations.UPDATE); }
        }

        // Priority related
        public bool UsesCyclicPriorities
        {
            // True only when a positive limit was given, which is also the limit Validate
            // enforces.
            get { return _maxCyclicPriorityParams > 0; }
        }
        /// <summary>
        /// Null means mixed. Setting true or false pushes that value onto every item and group
        /// through ModifyAllSelections before the notification is raised; setting null changes
        /// nothing below.
        /// </summary>
        public bool? AllParamsSelected
        {
            get { return _allParamsSelected; }
            set
            {
                if ((value != _allParamsSelected) || (value.HasValue != _allParamsSelected.HasValue))
                {
                    _allParamsSelected = value;

                    ModifyAllSelections(value);

                    RaisePropertyChanged("AllParamsSelected");
                }
            }
        }
        /// <summary>
        /// Writing a new value rewrites every group's entry in IsGroupExpanded; groups added later
        /// by AddParameter always start expanded, whatever this value is.
        /// </summary>
        public bool AllGroupsExpanded
        {
            get { return _allGroupsExpanded; }
            set
            {
                if (value != _allGroupsExpanded)
                {
                    _allGroupsExpanded = value;

                    ModifyAllExpansions(value);

                    RaisePropertyChanged("AllGroupsExpanded");
                }
            }
        }
        /// <summary>
        /// Starts with all five priorities and is narrowed by AddParameter to those every
        /// PriorityDriveParameter added so far offers.
        /// </summary>
        public ObservableCollection<PriorityDriveParameter.ScanPriority> AllParamsPriorityOptions { get; private set; }
        /// <summary>
        /// Null means mixed; a non-null value is pushed to every item that accepts it and to every
        /// group entry through ModifyAllPriorities.
        /// </summary>
        public PriorityDriveParameter.ScanPriority? AllParamsPriority
        {
            get { return _allParamsPriority; }
            set
            {
                if ((value != _allParamsPriority) || (value.HasValue != _allParamsPriority.HasValue))
                {
                    _allParamsPriority = value;

                    ModifyAllPriorities(value);

                    RaisePropertyChanged("AllParamsPriority");
                }
            }
        }
        /// <summary>
        /// Group dictionaries are keyed by GroupName with a null name mapped to an empty string. A
        /// null group value in GroupParamsSelected or GroupParamsPriority means the group's items
        /// differ.
        /// </summary>
        public ObservableDictionary<String, bool?> GroupParamsSelected { get; private set; }
        public ObservableDictionary<String, bool> IsGroupExpanded { get; private set; }
        public ObservableDictionary<String, ObservableCollection<PriorityDriveParameter.ScanPriority>> GroupParamsPriorityOptions { get; private set; }
        public ObservableDictionary<String, PriorityDriveParameter.ScanPriority?> GroupParamsPriority { get; private set; }
        /// <summary>
        /// Items reach this list only through AddParameter, and this class never removes them; the
        /// counters assume both.
        /// </summary>
        public ObservableCollection<DriveParameterBase> ParameterList { get; private set; }
        public int NumParams
        {
            get
            {
                if (ParameterList != null)
                {
                    return ParameterList.Count;
                }
                else
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// Each counter property raises its notification only on a real change; AddParameter and
        /// the event handlers move them one step at a time.
        /// </summary>
        public int NumSelectedParams
        {
            get { return _numSelectedParams; }
            private set
            {
                if (value != _numSelectedParams)
                {
                    _numSelectedParams = value;
                    RaisePropertyChanged("NumSelectedParams");
                }
            }
        }
        public int NumHighPriorityParams
        {
            get { return _numHighPriorityParams; }
            private set
            {
                if (value != _numHighPriorityParams)
                {
                    _numHighPriorityParams = value;
                    RaisePropertyChanged("NumHighPriorityParams");
                }
            }
        }
        public int NumLowPriorityParams
        {
            get { return _numLowPriorityParams; }
            private set
            {
                if (value != _numLowPriorityParams)
                {
                    _numLowPriorityParams = value;
                    RaisePropertyChanged("NumLowPriorityParams");
                }
            }
        }
        /// <summary>
        /// Includes CYCLIC_READ_WRITE items, as NumCyclicWriteParams does too. Example: one
        /// READ_WRITE item and one READ item give NumCyclicReadParams 2 and NumCyclicWriteParams 1.
        /// </summary>
        public int NumCyclicReadParams
        {
            get { return _numCyclicReadParams; }
            private set
            {
                if (value != _numCyclicReadParams)
                {
                    _numCyclicReadParams = value;
                    RaisePropertyChanged("NumCyclicReadParams");
                }
            }
        }
        public int NumCyclicWriteParams
        {
            get { return _numCyclicWriteParams; }
            private set
            {
                if (value != _numCyclicWriteParams)
                {
                    _numCyclicWriteParams = value;
                    RaisePropertyChanged("NumCyclicWriteParams");
                }
            }
        }
        public int NumSelectedHighPriorityParams
        {
            get { return _numSelectedHighPriorityParams; }
            private set
            {
                if (value != _numSelectedHighPriorityParams)
                {
                    _numSelectedHighPriorityParams = value;
                    RaisePropertyChanged("NumSelectedHighPriorityParams");
                }
            }
        }
        public int NumSelectedLowPriorityParams
        {
            get { return _numSelectedLowPriorityParams; }
            private set
            {
                if (value != _numSelectedLowPriorityParams)
                {
                    _numSelectedLowPriorityParams = value;
                    RaisePropertyChanged("NumSelectedLowPriorityParams");
                }
            }
        }
        public int NumSelectedCyclicReadParams
        {
            get { return _numSelectedCyclicReadParams; }
            private set
            {
                if (value != _numSelectedCyclicReadParams)
                {
                    _numSelectedCyclicReadParams = value;
                    RaisePropertyChanged("NumSelectedCyclicReadParams");
                }
            }
        }
        public int NumSelectedCyclicWriteParams
        {
            get { return _numSelectedCyclicWriteParams; }
            private set
            {
                if (value != _numSelectedCyclicWriteParams)
                {
                    _numSelectedCyclicWriteParams = value;
                    RaisePropertyChanged("NumSelectedCyclicWriteParams");
                }
            }
        }

        // Monitoring related
        private object _monitorSyncLock = new Object();
        /// <summary>
        /// The lock guards only the swap and read of the list reference, so a reader gets a
        /// consistent reference; the list's contents are not covered by it.
        /// </summary>
        public List<MonitorDriveParameter> MonitorSyncParams
        {
            get
            {
                List<MonitorDriveParameter> monitorList;

                lock (_monitorSyncLock)
                {
                    monitorList = _monitorSyncParams;
                }

                return monitorList;
            }
            set
            {
                lock (_monitorSyncLock)
                {
                    _monitorSyncParams = value;
                }
            }
        }
        /// <summary>
        /// Raises a notification only when the status actually changes.
        /// </summary>
        public MonitorOnlineStatuses MonitorOnlineStatus
        {
            get { return _monitorOnlineStatus; }
            set
            {
                if (value != _monitorOnlineStatus)
                {
                    _monitorOnlineStatus = value;
                    RaisePropertyChanged("MonitorOnlineStatus");
                }
            }
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// The counters are set through their properties while already 0, so no events fire, and
        /// the group handlers are subscribed last so that none of this setup triggers the cascade
        /// between groups and items.
        /// </summary>
        public ParameterListViewModel(ParameterOperations operation, UInt32 deviceId)
        {
            // Initialize
            _allParamsSelected = null;
            _allGroupsExpanded = true;          // Default groups to expanded.
            _allParamsPriority = null;
            _maxCyclicPriorityParams = 0;
            _monitorOnlineStatus = MonitorOnlineStatuses.DISCONNECTED;
            _monitorSyncParams = null;

            CurrentRadix = 0;
            CurrentDataType = DataTypes.UInt16;
            // The All options start with every ScanPriority value; AddParameter then removes those
            // any priority item does not offer.
            AllParamsPriorityOptions = new ObservableCollection<PriorityDriveParameter.ScanPriority>(Enum.GetValues(typeof(PriorityDriveParameter.ScanPriority)).Cast<PriorityDriveParameter.ScanPriority>());
            GroupParamsPriorityOptions = new ObservableDictionary<String, ObservableCollection<PriorityDriveParameter.ScanPriority>>();
            Operation = operation;
            DeviceId = deviceId;
            DriveType = 0;
            Result = ParameterActions.NONE;
            // VIEW and MONITOR hide the OK and Cancel buttons unless an overload below overrides
            // this.
            ShowOkCancelButtons = ((operation != ParameterOperations.VIEW) && (operation != ParameterOperations.MONITOR));
            ParameterList = new ObservableCollection<DriveParameterBase>();
            GroupParamsSelected = new ObservableDictionary<String, bool?>();
            IsGroupExpanded = new ObservableDictionary<String, bool>();
            GroupParamsPriority = new ObservableDictionary<String, PriorityDriveParameter.ScanPriority?>();

            NumSelectedParams = 0;
            NumHighPriorityParams = 0;
            NumLowPriorityParams = 0;
            NumCyclicReadParams = 0;
            NumCyclicWriteParams = 0;
            NumSelectedHighPriorityParams = 0;
            NumSelectedLowPriorityParams = 0;
            NumSelectedCyclicReadParams = 0;
            NumSelectedCyclicWriteParams = 0;

            // From here on, an Add or Replace on these two dictionaries pushes the group value
            // onto its items.
            GroupParamsSelected.CollectionChanged += HandleGroupSelectionCollectionChanged;
            GroupParamsPriority.CollectionChanged += HandleGroupPriorityCollectionChanged;
        }

        // Same as above, but specify maximum cyclic priority parameters
        public ParameterListViewModel(ParameterOperations operation, UInt32 deviceId, int maxCyclicPriorityParams)
            : this(operation, deviceId)
        {
            // With the default 0, Validate fails as soon as any cyclic item is selected; a
            // positive value allows up to that many.
            _maxCyclicPriorityParams = maxCyclicPriorityParams;
        }

        // Same as above, but set whether or not the Ok/Cancel buttons are shown (regardless of the operation type)
        public ParameterListViewModel(ParameterOperations operation, UInt32 deviceId, bool showOkButton)
            : this(operation, deviceId)
        {
            // Runs after the chained constructor, so it overrides the operation-based default
            // either way.
            ShowOkCancelButtons = showOkButton;
        }

        // Combine the two above
        public ParameterListViewModel(ParameterOperations operation, UInt32 deviceId, int maxCyclicPriorityParams, bool showOkButton)
            : this(operation, deviceId)
        {
            // Same order as the overloads above: the chained constructor sets defaults, then both
            // values are overwritten.
            _maxCyclicPriorityParams = maxCyclicPriorityParams;
            ShowOkCancelButtons = showOkButton;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Adds one item and folds it into the group entries, the option lists, the counters and
        /// the All values. Priority bookkeeping runs before selection bookkeeping. A null argument
        /// is ignored.
        /// </summary>
        public void AddParameter(DriveParameterBase parameter)
        {
            SelectedDriveParameter selParam = parameter as SelectedDriveParameter;
            PriorityDriveParameter priParam = parameter as PriorityDriveParameter;
            string groupName;

            if (parameter != null)
            {
                // Subscribing before the item joins ParameterList means later changes reach the
                // handlers; nothing is counted by the events here, only by the explicit increments
                // below.
                parameter.PropertyChanged += ParameterPropertyChanged;
                parameter.PropertyChanging += ParameterPropertyChanging;

                ParameterList.Add(parameter);

                groupName = parameter.GroupName;
                // A null group name is stored under the empty string so it can be a dictionary
                // key.
                if (groupName == null)
                {
                    groupName = string.Empty;
                }

                if (!IsGroupExpanded.ContainsKey(groupName))
                {
                    // New groups start expanded regardless of AllGroupsExpanded.
                    IsGroupExpanded.Add(groupName, true);
                }

                if (selParam != null)
                {
                    if (!GroupParamsSelected.ContainsKey(groupName))
                    {
                        // The first selectable item of a group seeds the group's value. This Add
                        // raises HandleGroupSelectionCollectionChanged, which runs
                        // ModifyGroupSelections for the group and recomputes AllParamsSelected
                        // from the group entries.
                        GroupParamsSelected.Add(groupName, selParam.Selected);
                    }
                }

                if (priParam != null)
                {
                    if (!GroupParamsPriorityOptions.ContainsKey(groupName))
                    {
                        // The first priority item of a group gives the group a copy of its
                        // options, so later narrowing does not touch the item's own
                        // PriorityOptions.
                        GroupParamsPriorityOptions.Add(groupName, new ObservableCollection<PriorityDriveParameter.ScanPriority>(priParam.PriorityOptions));
                    }
                    else
                    {
                        // Later items of the group remove any option they do not offer. Example:
                        // the group holds LOW and HIGH and a new item offers only LOW, so HIGH is
                        // removed.
                        foreach (PriorityDriveParameter.ScanPriority priority in Enum.GetValues(typeof(PriorityDriveParameter.ScanPriority)))
                        {
                            if (GroupParamsPriorityOptions[groupName].Contains(priority) &&
                                !priParam.PriorityOptions.Contains(priority))
                            {
                                GroupParamsPriorityOptions[groupName].Remove(priority);
                            }
                        }
                    }

                    // Every parameter, the first of its group too, narrows the global options.
                    foreach (PriorityDriveParameter.ScanPriority priority in Enum.GetValues(typeof(PriorityDriveParameter.ScanPriority)))
                    {
                        // Same narrowing for the All list; for the very first priority item it
                        // removes the three cyclic values when that item offers only LOW and HIGH.
                        if (AllParamsPriorityOptions.Contains(priority) &&
                            !priParam.PriorityOptions.Contains(priority))
                        {
                            AllParamsPriorityOptions.Remove(priority);
                        }
                    }

                    if (!GroupParamsPriority.ContainsKey(groupName))
                    {
                        // Like the selection entry, this Add runs ModifyGroupPriorities through
                        // HandleGroupPriorityCollectionChanged.
                        GroupParamsPriority.Add(groupName, priParam.Priority);
                    }

                    // Counts the item under its current priority, and under the selected counter
                    // too when it is selected; CYCLIC_READ_WRITE counts in both cyclic counters.
                    switch (priParam.Priority)
                    {
                        case PriorityDriveParameter.ScanPriority.LOW:
                            NumLowPriorityParams++;
                            if (priParam.Selected)
                            {
                                NumSelectedLowPriorityParams++;
                            }
                            break;
                        case PriorityDriveParameter.ScanPriority.HIGH:
                            NumHighPriorityParams++;
                            if (priParam.Selected)
                            {
                                NumSelectedHighPriorityParams++;
                            }
                            break;
                        case PriorityDriveParameter.ScanPriority.CYCLIC_READ:
                            NumCyclicReadParams++;
                            if (priParam.Selected)
                            {
                                NumSelectedCyclicReadParams++;
                            }
                            break;
                        case PriorityDriveParameter.ScanPriority.CYCLIC_WRITE:
                            NumCyclicWriteParams++;
                            if (priParam.Selected)
                            {
                                NumSelectedCyclicWriteParams++;
                            }
                            break;
                        case PriorityDriveParameter.ScanPriority.CYCLIC_READ_WRITE:
                            NumCyclicReadParams++;
                            NumCyclicWriteParams++;
                            if (priParam.Selected)
                            {
                                NumSelectedCyclicReadParams++;
                                NumSelectedCyclicWriteParams++;
                            }
                            break;
                    }

                    // check if all or group priorities need to be updated
                    UpdateAllAndGroupPriorities(priParam);
                }

                // The total selected count covers every selectable item, whether it has a priority
                // or not.
                if (selParam != null)
                {
                    if (selParam.Selected)
                    {
                        NumSelectedParams++;
                    }

                    // check if all or group selections need to be updated
                    UpdateAllAndGroupSelections(selParam);
                }
            }
        }

        /// <summary>
        /// Checks the cyclic read cap before the write cap and reports only the first failure.
        /// Example: cap 4 and five selected cyclic read items give a result saying the count cannot
        /// exceed 4; with both within the cap the valid result is returned.
        /// </summary>
        public ValidationResult Validate()
        {
            ValidationResult result = ValidationResult.ValidResult;

            if (NumSelectedCyclicReadParams > _maxCyclicPriorityParams)
            {
                result = new ValidationResult(false, string.Format("The number of selected Cyclic Read parameters cannot exceed {0}.", _maxCyclicPriorityParams));
            }
            else if (NumSelectedCyclicWriteParams > _maxCyclicPriorityParams)
            {
                result = new ValidationResult(false, string.Format("The number of selected Cyclic Write parameters cannot exceed {0}.", _maxCyclicPriorityParams));
            }

            return result;
        }

        #endregion Methods

        #region Event Handlers

        /// <summary>
        /// A single-item Add (AddParameter creates a group's entry) or Replace (a group value is
        /// written through the indexer) pushes the group's value onto its parameters.
        /// </summary>
        private void HandleGroupSelectionCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if ((e != null) && 
                (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add || e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace) && 
                (e.NewItems != null) &&
                (e.NewItems.Count == 1))
            {
                KeyValuePair<string, bool?> newItem = (KeyValuePair<string, bool?>)e.NewItems[0];
                ModifyGroupSelections(newItem.Key, newItem.Value);
            }
        }

        /// <summary>
        /// Same rule as the selection handler: a single-item Add from AddParameter or a Replace
        /// through the indexer pushes that group's priority onto its items; a null value is passed
        /// on and ignored there.
        /// </summary>
        private void HandleGroupPriorityCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if ((e != null) &&
                (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add || e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace) &&
                (e.NewItems != null) &&
                (e.NewItems.Count == 1))
            {
                KeyValuePair<string, PriorityDriveParameter.ScanPriority?> newItem = (KeyValuePair<string, PriorityDriveParameter.ScanPriority?>)e.NewItems[0];
                ModifyGroupPriorities(newItem.Key, newItem.Value);
            }
        }

        /// <summary>
        /// Runs while Priority still holds the old value and subtracts the item from the counters
        /// for that value, and from the selected counters when it is selected.
        /// ParameterPropertyChanged adds it back under the new value, so a HIGH selected item moved
        /// to CYCLIC_READ ends with high counts one lower and cyclic read counts one higher.
        /// </summary>
        private void ParameterPropertyChanging(object sender, PropertyChangingEventArgs e)
        {
            PriorityDriveParameter param = sender as PriorityDriveParameter;

            // Check if priority
            if ((param != null) && (e != null) && (e.PropertyName == "Priority"))
            {
                switch (param.Priority)
                {
                    case PriorityDriveParameter.ScanPriority.LOW:
                        NumLowPriorityParams--;

                        if (param.Selected)
                        {
                            NumSelectedLowPriorityParams--;
                        }

                        break;
                    case PriorityDriveParameter.ScanPriority.HIGH:
                        NumHighPriorityParams--;

                        if (param.Selected)
                        {
                            NumSelectedHighPriorityParams--;
                        }

                        break;
                    case PriorityDriveParameter.ScanPriority.CYCLIC_READ:
                        NumCyclicReadParams--;

                        if (param.Selected)
                        {
                            NumSelectedCyclicReadParams--;
                        }

                        break;
                    case PriorityDriveParameter.ScanPriority.CYCLIC_WRITE:
                        NumCyclicWriteParams--;

                        if (param.Selected)
                        {
                            NumSelectedCyclicWriteParams--;
                        }

                        break;
                    case PriorityDriveParameter.ScanPriority.CYCLIC_READ_WRITE:
                        NumCyclicReadParams--;
                        NumCyclicWriteParams--;

                        if (param.Selected)
                        {
                            NumSelectedCyclicReadParams--;
                            NumSelectedCyclicWriteParams--;
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Handles item events outside the bulk paths, since SetParameterSelection and
        /// SetParameterPriority unhook it while they write. Senders that are not
        /// SelectedDriveParameter, such as MonitorDriveParameter, are ignored.
        /// </summary>
        private void ParameterPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SelectedDriveParameter param = sender as SelectedDriveParameter;
            PriorityDriveParameter priParam = param as PriorityDriveParameter;

            if ((param != null) && (e != null))
            {
                switch (e.PropertyName)
                {
                    case "Selected":
                        // Recomputes the group and All values first; the counter steps below
                        // depend only on the item's new Selected value and current priority.
                        UpdateAllAndGroupSelections(param);

                        if (param.Selected)
                        {
                            NumSelectedParams++;
                        }
                        else
                        {
                            NumSelectedParams--;
                        }

                        if (priParam != null)
                        {
                            // Selected has already changed, so the selected counter for the
                            // current priority moves by one in the same direction as
                            // NumSelectedParams.
                            switch (priParam.Priority)
                            {
                                case PriorityDriveParameter.ScanPriority.LOW:
                                    if (priParam.Selected)
                                    {
                                        NumSelectedLowPriorityParams++;
                                    }
                                    else
                                    {
                                        NumSelectedLowPriorityParams--;
                                    }

                                    break;
                                case PriorityDriveParameter.ScanPriority.HIGH:
                                    if (priParam.Selected)
                                    {
                                        NumSelectedHighPriorityParams++;
                                    }
                                    else
                                    {
                                        NumSelectedHighPriorityParams--;
                                    }

                                    break;
                                case PriorityDriveParameter.ScanPriority.CYCLIC_READ:
                                    if (priParam.Selected)
                                    {
                                        NumSelectedCyclicReadParams++;
                                    }
                                    else
                                    {
                                        NumSelectedCyclicReadParams--;
                                    }

                                    break;
                                case PriorityDriveParameter.ScanPriority.CYCLIC_WRITE:
                                    if (priParam.Selected)
                                    {
                                        NumSelectedCyclicWriteParams++;
                                    }
                                    else
                                    {
                                        NumSelectedCyclicWriteParams--;
                                    }

                                    break;
                                case PriorityDriveParameter.ScanPriority.CYCLIC_READ_WRITE:
                                    if (priParam.Selected)
                                    {
                                        NumSelectedCyclicReadParams++;
                                        NumSelectedCyclicWriteParams++;
                                    }
                                    else
                                    {
                                        NumSelectedCyclicReadParams--;
                                        NumSelectedCyclicWriteParams--;
                                    }

                                    break;
                            }
                        }

                        break;
                    case "Priority":
                        // Group and All priority values are recomputed before the item is added
                        // under its new priority; ParameterPropertyChanging has already removed it
                        // from the old one.
                        UpdateAllAndGroupPriorities(priParam);

                        // Check if priority (should be)
                        if (priParam != null)
                        {
                            switch (priParam.Priority)
                            {
                                case PriorityDriveParameter.ScanPriority.LOW:
                                    NumLowPriorityParams++;

                                    if (priParam.Selected)
                                    {
                                        NumSelectedLowPriorityParams++;
                                    }

                                    break;
                                case PriorityDriveParameter.ScanPriority.HIGH:
                                    NumHighPriorityParams++;

                                    if (priParam.Selected)
                                    {
                                        NumSelectedHighPriorityParams++;
                                    }

                                    break;
                                case PriorityDriveParameter.ScanPriority.CYCLIC_READ:
                                    NumCyclicReadParams++;

                                    if (priParam.Selected)
                                    {
                                        NumSelectedCyclicReadParams++;
                                    }

                                    break;
                                case PriorityDriveParameter.ScanPriority.CYCLIC_WRITE:
                                    NumCyclicWriteParams++;

                                    if (priParam.Selected)
                                    {
                                        NumSelectedCyclicWriteParams++;
                                    }

                                    break;
                                case PriorityDriveParameter.ScanPriority.CYCLIC_READ_WRITE:
                                    NumCyclicReadParams++;
                                    NumCyclicWriteParams++;

                                    if (priParam.Selected)
                                    {
                                        NumSelectedCyclicReadParams++;
                                        NumSelectedCyclicWriteParams++;
                                    }

                                    break;
                            }
                        }

                        break;
                }                
            }
        }

        #endregion Event Handlers

        #region Support Methods

        /// <summary>
        /// Decides whether all items, and all items in the changed item's group, share its Selected
        /// value. Example: A and B in G1 selected, C in G2 not; unselecting A finds B different in
        /// the same group, so AllParamsSelected and G1 both become null.
        /// </summary>
        private void UpdateAllAndGroupSelections(SelectedDriveParameter parameter)
        {
            bool? allVal = true;
            bool? groupVal = true;
            string groupName;

            if (parameter != null)
            {
                // Stops as soon as a differing item in the same group is found, since both results
                // are then false; a differing item in another group only clears the All result.
                foreach (DriveParameterBase param in ParameterList)
                {
                    SelectedDriveParameter selParam = param as SelectedDriveParameter;

                    if ((selParam != null) &&
                        (selParam.Selected != parameter.Selected))
                    {
                        allVal = false;

                        if (selParam.GroupName == parameter.GroupName)
                        {
                            groupVal = false;

                            // Nothing left to check since "All" and "Group" values are false now
                            break;
                        }
                    }
                }

                if (allVal.Value)
                {
                    // Setting a non-null value runs ModifyAllSelections, which finds every item
                    // already holding it, so only the group entries are rewritten.
                    AllParamsSelected = parameter.Selected;
                }
                else
                {
                    AllParamsSelected = null;
                }

                groupName = parameter.GroupName;
                if (groupName == null)
                {
                    groupName = string.Empty;
                }

                // Only groups seeded by AddParameter are updated; the write goes through the
                // indexer, so HandleGroupSelectionCollectionChanged runs for it.
                if (GroupParamsSelected.ContainsKey(groupName))
                {
                    if (groupVal.Value)
                    {
                        // HandleGroupSelectionCollectionChanged pushes this value back onto the
                        // group's parameters, which already hold it.
                        GroupParamsSelected[groupName] = parameter.Selected;
                    }
                    else
                    {
                        GroupParamsSelected[groupName] = null;
                    }

                    RaisePropertyChanged("GroupParamsSelected");
                }
            }
        }

        /// <summary>
        /// Priority counterpart of UpdateAllAndGroupSelections: a shared priority across all items
        /// sets AllParamsPriority, one across the item's group sets its group entry, and any
        /// difference sets null.
        /// </summary>
        private void UpdateAllAndGroupPriorities(PriorityDriveParameter priorityParam)
        {
            PriorityDriveParameter param;
            bool? allVal = true;
            bool? groupVal = true;
            string groupName;

            if (priorityParam != null)
            {
                foreach (DriveParameterBase item in ParameterList)
                {
                    param = item as PriorityDriveParameter;

                    if ((param != null) &&
                        (param.Priority != priorityParam.Priority))
                    {
                        allVal = false;

                        if (param.GroupName == priorityParam.GroupName)
                        {
                            groupVal = false;

                            // Nothing left to check since "All" and "Group" values are false now
                            break;
                        }
                    }
                }

                if (allVal.Value)
                {
                    // Setting a shared value runs ModifyAllPriorities, which finds every item
                    // already at that priority and changes no counters.
                    AllParamsPriority = priorityParam.Priority;
                }
                else
                {
                    AllParamsPriority = null;
                }

                groupName = priorityParam.GroupName;
                if (groupName == null)
                {
                    groupName = string.Empty;
                }

                if (GroupParamsPriority.ContainsKey(groupName))
                {
                    if (groupVal.Value)
                    {
                        // Writing through the indexer runs ModifyGroupPriorities, which re-applies
                        // the same value to the group and recomputes AllParamsPriority from the
                        // group entries.
                        GroupParamsPriority[groupName] = priorityParam.Priority;
                    }
                    else
                    {
                        GroupParamsPriority[groupName] = null;
                    }

                    RaisePropertyChanged("GroupParamsPriority");
                }
            }
        }

        /// <summary>
        /// Applies a non-null selection to every item with its handlers unhooked, raises one
        /// notification per counter that moved, then sets every group entry. Null does nothing, so
        /// a mixed state never overwrites items.
        /// </summary>
        private void ModifyAllSelections(bool? isSelected)
        {
            bool numSelectedChanged = false;
            bool numSelectedLPChanged = false;
            bool numSelectedHPChanged = false;
            bool numSelectedCRChanged = false;
            bool numSelectedCWChanged = false;

            if (isSelected != null)
            {
                // Change the selections of each param
                foreach (DriveParameterBase param in ParameterList)
                {
                    SetParameterSelection(param as SelectedDriveParameter, isSelected.Value, ref numSelectedChanged, 
                        ref numSelectedLPChanged, ref numSelectedHPChanged, ref numSelectedCRChanged, ref numSelectedCWChanged);
                }

                if (numSelectedChanged)
                {
                    RaisePropertyChanged("NumSelectedParams");
                }
                if (numSelectedHPChanged)
                {
                    RaisePropertyChanged("NumSelectedHighPriorityParams");
                }
                if (numSelectedLPChanged)
                {
                    RaisePropertyChanged("NumSelectedLowPriorityParams");
                }
                if (numSelectedCRChanged)
                {
                    RaisePropertyChanged("NumSelectedCyclicReadParams");
                }
                if (numSelectedCWChanged)
                {
                    RaisePropertyChanged("NumSelectedCyclicWriteParams");
                }

                // Change the group bindings
                GroupParamsSelected.CollectionChanged -= HandleGroupSelectionCollectionChanged;      // Temporarily unhook the collection changed events

                // The group handler is unhooked while each group entry is rewritten, so
                // ModifyGroupSelections does not run per group and reset AllParamsSelected from
                // partly updated entries.
                foreach (String key in GroupParamsSelected.Keys)
                {
                    GroupParamsSelected[key] = isSelected.Value;
                }

                GroupParamsSelected.CollectionChanged += HandleGroupSelectionCollectionChanged;      // Hook back up
                RaisePropertyChanged("GroupParamsSelected");
            }
        }

        /// <summary>
        /// Only rewrites IsGroupExpanded; no handler is attached to it, so nothing cascades.
        /// </summary>
        private void ModifyAllExpansions(bool isExpanded)
        {
            // Change the group bindings
            foreach (String key in IsGroupExpanded.Keys)
            {
                IsGroupExpanded[key] = isExpanded;
            }

            RaisePropertyChanged("IsGroupExpanded");
        }

        /// <summary>
        /// Applies a non-null priority to every item that accepts it. Items whose PriorityOptions
        /// lack it keep their priority, so AllParamsPriority can then show a value that not every
        /// item holds.
        /// </summary>
        private void ModifyAllPriorities(PriorityDriveParameter.ScanPriority? priority)
        {
            bool numChanged = false;
            bool numSelectedChanged = false;

            if (priority != null)
            {
                // Change the priorities of each param
                foreach (DriveParameterBase param in ParameterList)
                {
                    SetParameterPriority(param as PriorityDriveParameter, priority.Value, ref numChanged, ref numSelectedChanged);
                }

                // Priority counts are tracked only as changed or not, so all four totals and all
                // four selected totals are announced together.
                if (numChanged)
                {
                    RaisePropertyChanged("NumHighPriorityParams");
                    RaisePropertyChanged("NumLowPriorityParams");
                    RaisePropertyChanged("NumCyclicReadParams");
                    RaisePropertyChanged("NumCyclicWriteParams");
                }

                if (numSelectedChanged)
                {
                    RaisePropertyChanged("NumSelectedHighPriorityParams");
                    RaisePropertyChanged("NumSelectedLowPriorityParams");
                    RaisePropertyChanged("NumSelectedCyclicReadParams");
                    RaisePropertyChanged("NumSelectedCyclicWriteParams");
                }

                // Change the group bindings
                GroupParamsPriority.CollectionChanged -= HandleGroupPriorityCollectionChanged;      // Temporarily unhook the collection changed events

                // The group handler is unhooked while entries are rewritten so
                // ModifyGroupPriorities does not run per group and reset AllParamsPriority.
                foreach (String key in GroupParamsPriority.Keys)
                {
                    GroupParamsPriority[key] = priority.Value;
                }

                GroupParamsPriority.CollectionChanged += HandleGroupPriorityCollectionChanged;      // Hook back up
                RaisePropertyChanged("GroupParamsPriority");
            }
        }

        /// <summary>
        /// Applies a group's non-null selection to the items whose GroupName equals the key, then
        /// sets AllParamsSelected to that value when every group entry matches it, or to null
        /// otherwise.
        /// </summary>
        private void ModifyGroupSelections(String groupName, bool? isSelected)
        {
            bool allParamsSelectedChanged = true;
            bool numSelectedChanged = false;
            bool numSelectedLPChanged = false;
            bool numSelectedHPChanged = false;
            bool numSelectedCRChanged = false;
            bool numSelectedCWChanged = false;

            if (isSelected != null)
            {
                // Change the selections of each param within the group
                foreach (DriveParameterBase param in ParameterList)
                {
                    if (param.GroupName == groupName)
                    {
                        SetParameterSelection(param as SelectedDriveParameter, isSelected.Value, ref numSelectedChanged,
                            ref numSelectedLPChanged, ref numSelectedHPChanged, ref numSelectedCRChanged, ref numSelectedCWChanged);
                    }
                }

                if (numSelectedChanged)
                {
                    RaisePropertyChanged("NumSelectedParams");
                }
                if (numSelectedHPChanged)
                {
                    RaisePropertyChanged("NumSelectedHighPriorityParams");
                }
                if (numSelectedLPChanged)
                {
                    RaisePropertyChanged("NumSelectedLowPriorityParams");
                }
                if (numSelectedCRChanged)
                {
                    RaisePropertyChanged("NumSelectedCyclicReadParams");
                }
                if (numSelectedCWChanged)
                {
                    RaisePropertyChanged("NumSelectedCyclicWriteParams");
                }

                // Check if "All" can still be selected
                foreach (bool? val in GroupParamsSelected.Values)
                {
                    // Comparing nullable values, a null group entry never equals a non-null
                    // isSelected, so any mixed group keeps All null. Example: G1 true, G2 set
                    // true, gives All true.
                    if (val != isSelected)
                    {
                        allParamsSelectedChanged = false;
                        break;
                    }
                }

                // All other groups were same value so All can be update to same value as well
                if (allParamsSelectedChanged)
                {
                    // A non-null value here runs ModifyAllSelections, which rewrites all items and
                    // group entries with that same value.
                    AllParamsSelected = isSelected;
                }
                else
                {
                    AllParamsSelected = null;
                }
            }
        }

        /// <summary>
        /// Priority counterpart of ModifyGroupSelections: applies a non-null priority to the
        /// group's items that accept it, then sets AllParamsPriority to it when every group entry
        /// matches, or null otherwise.
        /// </summary>
        private void ModifyGroupPriorities(String groupName, PriorityDriveParameter.ScanPriority? priority)
        {
            bool allParamsPriorityChanged = true;
            bool numChanged = false;
            bool numSelectedChanged = false;

            if (priority != null)
            {
                // Change the priorities of each param within the group
                foreach (DriveParameterBase param in ParameterList)
                {
                    if (param.GroupName == groupName)
                    {
                        SetParameterPriority(param as PriorityDriveParameter, priority.Value, ref numChanged, ref numSelectedChanged);
                    }
                }

                if (numChanged)
                {
                    RaisePropertyChanged("NumHighPriorityParams");
                    RaisePropertyChanged("NumLowPriorityParams");
                    RaisePropertyChanged("NumCyclicReadParams");
                    RaisePropertyChanged("NumCyclicWriteParams");
                }

                if (numSelectedChanged)
                {
                    RaisePropertyChanged("NumSelectedHighPriorityParams");
                    RaisePropertyChanged("NumSelectedLowPriorityParams");
                    RaisePropertyChanged("NumSelectedCyclicReadParams");
                    RaisePropertyChanged("NumSelectedCyclicWriteParams");
                }

                // Check if "All" can still be selected
                foreach (PriorityDriveParameter.ScanPriority? val in GroupParamsPriority.Values)
                {
                    if (val != priority)
                    {
                        allParamsPriorityChanged = false;
                        break;
                    }
                }

                // All other groups were same value so All can be update to same value as well
                if (allParamsPriorityChanged)
                {
                    AllParamsPriority = priority;
                }
                else
                {
                    AllParamsPriority = null;
                }
            }
        }

        /// <summary>
        /// Sets one item's selection with its handlers unhooked, so ParameterPropertyChanged
        /// neither double counts nor recomputes group and All values per item. Counters change
        /// through backing fields and the ref flags tell the caller which notifications to raise; a
        /// null item or an unchanged value does nothing.
        /// </summary>
        private void SetParameterSelection(SelectedDriveParameter param, bool isSelected, 
            ref bool numSelectedChanged, ref bool numSelectedLPChanged, ref bool numSelectedHPChanged, ref bool numSelectedCRChanged, ref bool numSelectedCWChanged)
        {
            if (param != null)
            {
                bool prevIsSelected;
                PriorityDriveParameter priParam = param as PriorityDriveParameter;

                param.PropertyChanged -= ParameterPropertyChanged;      // Temporarily unhook the events
                param.PropertyChanging -= ParameterPropertyChanging;

                prevIsSelected = param.Selected;
                param.Selected = isSelected;

                // Compares the value before and after the write, so an item already holding the
                // requested value moves no counter and sets no flag.
                if (!prevIsSelected && param.Selected)
                {
                    _numSelectedParams++;
                    numSelectedChanged = true;

                    if (priParam != null)
                    {
                        switch (priParam.Priority)
                        {
                            case PriorityDriveParameter.ScanPriority.LOW:
                                _numSelectedLowPriorityParams++;
                                numSelectedLPChanged = true;
                                break;
                            case PriorityDriveParameter.ScanPriority.HIGH:
                                _numSelectedHighPriorityParams++;
                                numSelectedHPChanged = true;
                                break;
                            case PriorityDriveParameter.ScanPriority.CYCLIC_READ:
                                _numSelectedCyclicReadParams++;
                                numSelectedCRChanged = true;
                                break;
                            case PriorityDriveParameter.ScanPriority.CYCLIC_WRITE:
                                _numSelectedCyclicWriteParams++;
                                numSelectedCWChanged = true;
                                break;
                            case PriorityDriveParameter.ScanPriority.CYCLIC_READ_WRITE:
                                _numSelectedCyclicReadParams++;
                                _numSelectedCyclicWriteParams++;
                                numSelectedCRChanged = true;
                                numSelectedCWChanged = true;
                                break;
                        }
                    }
                }
                else if (prevIsSelected && !param.Selected)
                {
                    _numSelectedParams--;
                    numSelectedChanged = true;

                    if (priParam != null)
                    {
                        switch (priParam.Priority)
                        {
                            case PriorityDriveParameter.ScanPriority.LOW:
                                _numSelectedLowPriorityParams--;
                                numSelectedLPChanged = true;
                                break;
                            case PriorityDriveParameter.ScanPriority.HIGH:
                                _numSelectedHighPriorityParams--;
                                numSelectedHPChanged = true;
                                break;
                            case PriorityDriveParameter.ScanPriority.CYCLIC_READ:
                                _numSelectedCyclicReadParams--;
                                numSelectedCRChanged = true;
                                break;
                            case PriorityDriveParameter.ScanPriority.CYCLIC_WRITE:
                                _numSelectedCyclicWriteParams--;
                                numSelectedCWChanged = true;
                                break;
                            case PriorityDriveParameter.ScanPriority.CYCLIC_READ_WRITE:
                                _numSelectedCyclicReadParams--;
                                _numSelectedCyclicWriteParams--;
                                numSelectedCRChanged = true;
                                numSelectedCWChanged = true;
                                break;
                        }
                    }
                }

                param.PropertyChanged += ParameterPropertyChanged;      // Hook back up
                param.PropertyChanging += ParameterPropertyChanging;
            }
        }

        /// <summary>
        /// Moves one item to a new priority if its PriorityOptions allow it, with its handlers
        /// unhooked, and updates the backing counters itself. Example: a selected item going from
        /// LOW to HIGH lowers both low counts and raises both high counts. Returns false and leaves
        /// the flags alone when the item is null or the priority is refused.
        /// </summary>
        private bool SetParameterPriority(PriorityDriveParameter priorityParam, PriorityDriveParameter.ScanPriority priority, 
            ref bool numHLPChanged, ref bool numSelectedHLPChanged)
        {
            bool success = false;

            if ((priorityParam != null) && priorityParam.PriorityOptions.Contains(priority))
            {
                priorityParam.PropertyChanged -= ParameterPropertyChanged;      // Temporarily unhook the events
                priorityParam.PropertyChanging -= ParameterPropertyChanging;

                PriorityDriveParameter.ScanPriority prevPrioirty = priorityParam.Priority;
                priorityParam.Priority = priority;

                // If the priority was changed, need to decrement the number for the previous setting
                if (prevPrioirty != priorityParam.Priority)
                {
                    // The selected flag is set only for selected items, since an unselected item's
                    // move leaves every selected counter unchanged.
                    numHLPChanged = true;

                    if (priorityParam.Selected)
                    {
                        numSelectedHLPChanged = true;
                    }

                    switch (prevPrioirty)
                    {
                        case PriorityDriveParameter.ScanPriority.LOW:
                            _numLowPriorityParams--;

                            if (priorityParam.Selected)
                            {
                                _numSelectedLowPriorityParams--;
                            }

                            break;
                        case PriorityDriveParameter.ScanPriority.HIGH:
                            _numHighPriorityParams--;

                            if (priorityParam.Selected)
                            {
                                _numSelectedHighPriorityParams--;
                            }

                            break;
                        case PriorityDriveParameter.ScanPriority.CYCLIC_READ:
                            _numCyclicReadParams--;

                            if (priorityParam.Selected)
                            {
                                _numSelectedCyclicReadParams--;
                            }

                            break;
                        case PriorityDriveParameter.ScanPriority.CYCLIC_WRITE:
                            _numCyclicWriteParams--;

                            if (priorityParam.Selected)
                            {
                                _numSelectedCyclicWriteParams--;
                            }

                            break;
                        case PriorityDriveParameter.ScanPriority.CYCLIC_READ_WRITE:
                            _numCyclicReadParams--;
                            _numCyclicWriteParams--;

                            if (priorityParam.Selected)
                            {
                                _numSelectedCyclicReadParams--;
                                _numSelectedCyclicWriteParams--;
                            }

                            break;
                    }

                    // Now increment the valiue associated with the new priority setting
                    switch (priorityParam.Priority)
                    {
                        case PriorityDriveParameter.ScanPriority.LOW:
                            _numLowPriorityParams++;

                            if (priorityParam.Selected)
                            {
                                _numSelectedLowPriorityParams++;
                            }

                            break;
                        case PriorityDriveParameter.ScanPriority.HIGH:
                            _numHighPriorityParams++;

                            if (priorityParam.Selected)
                            {
                                _numSelectedHighPriorityParams++;
                            }

                            break;
                        case PriorityDriveParameter.ScanPriority.CYCLIC_READ:
                            _numCyclicReadParams++;

                            if (priorityParam.Selected)
                            {
                                _numSelectedCyclicReadParams++;
                            }

                            break;
                        case PriorityDriveParameter.ScanPriority.CYCLIC_WRITE:
                            _numCyclicWriteParams++;

                            if (priorityParam.Selected)
                            {
                                _numSelectedCyclicWriteParams++;
                            }

                            break;
                        case PriorityDriveParameter.ScanPriority.CYCLIC_READ_WRITE:
                            _numCyclicReadParams++;
                            _numCyclicWriteParams++;

                            if (priorityParam.Selected)
                            {
                                _numSelectedCyclicReadParams++;
                                _numSelectedCyclicWriteParams++;
                            }

                            break;
                    }
                }

                // The handlers are re-attached even when the priority did not change, so the item
                // keeps exactly one subscription to each.
                priorityParam.PropertyChanged += ParameterPropertyChanged;      // Hook back up
                priorityParam.PropertyChanging += ParameterPropertyChanging;

                success = true;
            }

            return success;
        }

        #endregion
    }
}
