/*
 * Keeps a local byte image of a device's database, plus a separate diagnostics area. Callers read
 * and write it as raw bytes, ASCII text, or 8-, 16- and 32-bit integer and float elements. Setters
 * mark the changed bytes dirty and signal an event. A background thread, started through
 * OnlineDevice and DatabaseSyncEnabled, writes dirty runs to the device and reads the configured
 * range and each diagnostics address back through SetBytes with dirty tracking off, so pending
 * local edits survive. _databaseMutex guards the arrays and dirty list, while _thisLock guards the
 * sync settings. Nested DatabaseMapping and DatabaseMappingGroup types describe where a mapped
 * object's address, type and count come from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;
using SolbeVo;
using SolbeVo.Device_Discovery;
using Device_Interfaces = SolbeVo.Device_Interfaces;

namespace ConfigurationStudio.Model
{
    /// <summary>
    /// Derives from ObservableObject for RaisePropertyChanged, which only the sync status
    /// properties use. Byte data changes are reported through DatabaseDataChanged instead.
    /// </summary>
    public class DatabaseModel : GalaSoft.MvvmLight.ObservableObject
    {
        /// <summary>
        /// Handlers receive the changed span as a byte offset and a byte length, both computed by
        /// RaiseDatabaseDataChanged. The event runs on whichever thread called the setter. That
        /// includes the sync thread when device read-backs arrive through SetBytes.
        /// </summary>
        public delegate void DatabaseDataChangedHandler(DatabaseDataChangedEventArgs e);
        public event DatabaseDataChangedHandler          DatabaseDataChanged;

        public enum DatabaseReferenceTypes
        {
            REF_BY_DB_ADDR,
            REF_BY_INDEX,
            REF_BY_REGISTER,
            REF_BY_REG_ADDR
        }

        /// <summary>
        /// Chooses the unit in which the device counts addresses. ReadOnlineDatabaseBytes and
        /// WriteOnlineDatabaseBytes divide a byte address by 4 for DWORD, by 2 for WORD, and leave
        /// it unchanged for BYTE. So byte 12 becomes device address 3, 6 or 12.
        /// </summary>
        public enum DatabaseAccessTypes
        {
            BYTE_ADDRESSABLE,
            WORD_ADDRESSABLE,
            DWORD_ADDRESSABLE
        }

        /// <summary>
        /// Read by the sync loop on every pass. SYNC_VALUES reads SyncLength bytes starting at
        /// SyncStartAddress. SYNC_OBJECTS skips that range read, so the pass only writes dirty
        /// bytes and polls the diagnostics addresses.
        /// </summary>
        public enum DatabaseSyncMethods
        {
            SYNC_VALUES,
            SYNC_OBJECTS
        }

        public enum DataTypes
        {
            UInt8       = 1,
            Int8        = 129,
            UInt16      = 2,
            Int16       = 130,
            UInt32      = 4,
            Int32       = 132,
            Diagnostics = 16,
            String      = 20,
            AsciiChar   = 65,
            Float       = 196,
            Bit         = 33
        }

        /// <summary>
        /// Display names for nine of the eleven DataTypes values. Diagnostics and String have no
        /// entry, so indexing the dictionary with them throws KeyNotFoundException, while
        /// TryGetValue returns false.
        /// </summary>
        public static readonly Dictionary<DataTypes, String> AVAILABLE_DATA_TYPES = new Dictionary<DataTypes, String>()
        {
            { DataTypes.UInt8,     "8-Bit Unsigned" },
            { DataTypes.Int8,      "8-Bit Signed" },
            { DataTypes.UInt16,    "16-Bit Unsigned" },
            { DataTypes.Int16,     "16-Bit Signed" },
            { DataTypes.UInt32,    "32-Bit Unsigned" },
            { DataTypes.Int32,     "32-Bit Signed" },
            { DataTypes.AsciiChar, "ASCII Character" },
            { DataTypes.Float,     "32-Bit Floating Point" },
            { DataTypes.Bit,       "1 Bit" }
        };

        // Supported data type flags
        [Flags]
        public enum SupportedDataTypes
        {
            /// <summary>
            /// Each type owns one bit, so a set of supported types fits in a single int. A type is
            /// tested by ANDing the set with the value from AVAILABLE_TO_SUPPORTED_DATA_TYPE_MAP
            /// and comparing the result with zero.
            /// </summary>
            UInt8  = (1 << 0),
            Int8   = (1 << 1),
            UInt16 = (1 << 2),
            Int16  = (1 << 3),
            UInt32 = (1 << 4),
            Int32  = (1 << 5),
            Float  = (1 << 6),

            /// <summary>
            /// All sets the seven low bits, value 127. AsciiChar, Bit, Diagnostics and String have
            /// no flag and no entry in the map below, so a lookup for them needs TryGetValue.
            /// </summary>
            All = (UInt8 | Int8 | UInt16 | Int16 | UInt32 | Int32 | Float)
        }

        // Maps from Available Data Type values to Supported Data Type values for easier filtering
        public static readonly Dictionary<DataTypes, SupportedDataTypes> AVAILABLE_TO_SUPPORTED_DATA_TYPE_MAP = new Dictionary<DataTypes, SupportedDataTypes>()
        {
            { DataTypes.UInt8,  SupportedDataTypes.UInt8 },
            { DataTypes.Int8,   SupportedDataTypes.Int8 },
            { DataTypes.UInt16, SupportedDataTypes.UInt16 },
            { DataTypes.Int16,  SupportedDataTypes.Int16 },
            { DataTypes.UInt32, SupportedDataTypes.UInt32 },
            { DataTypes.Int32,  SupportedDataTypes.Int32 },
            { DataTypes.Float,  SupportedDataTypes.Float }
        };

        /// <summary>
        /// Describes where one property of a mapped object comes from: either a SettingModel, whose
        /// value ConvertValueFunction turns into an int, or a fixed int. MappingType names the
        /// property it feeds. DatabaseMappingGroup rejects a mapping passed in a slot whose type
        /// does not match.
        /// </summary>
        public class DatabaseMapping
        {
            public enum DatabaseMappingTypes
            {
                Index,
                DatabaseAddress,
                StartingBit,
                DataType,
                NumObjects,
                WritesToDatabase,
                ReadsFromDatabase
            }

            /// <summary>
            /// Shared by all instances. Every constructor, both clone constructors included, takes
            /// the current value for MappingId and then increments it. So even a clone gets an id
            /// different from its source's.
            /// </summary>
            private static uint _nextMappingId = 0;
            public DatabaseMappingTypes MappingType { get; private set; }

            /// <summary>
            /// Null for fixed-value mappings. For setting mappings, UpdateSettingReference can move
            /// it to the equivalent setting in another list.
            /// </summary>
            public SettingModel          ValueSetting { get; private set; }
            /// <summary>
            /// Stays 0 for setting mappings. Only meaningful when IsFixedValue is true.
            /// </summary>
            public int                      FixedValue { get; private set; }
            public bool                    IsFixedValue { get; private set; }

            /// <summary>
            /// Publicly settable, so a caller can swap in its own conversion. Both value
            /// constructors install the same default: try int, then bool, otherwise 0.
            /// </summary>
            public Func<object, int>  ConvertValueFunction { get; set; }

            public uint MappingId { get; private set; }

            // Setting Mapping Constructor
            public DatabaseMapping(DatabaseMappingTypes type, SettingModel setting)
            {
                // Setting mapping: FixedValue is left at 0 and IsFixedValue false, so
                // UpdateSettingReference will act on this mapping.
                MappingType = type;

                ValueSetting  = setting;
                FixedValue    = 0;
                IsFixedValue  = false;

                // Tries the value's text first as an int and then as a bool. So "42" gives 42,
                // "True" or "true" gives 1, and "False" gives 0. Null, "abc" or "3.5" all give 0,
                // since int.TryParse rejects the decimal point and bool.TryParse rejects the rest.
                ConvertValueFunction = delegate(object settingValue)
                {
                    if(settingValue != null)
                    {
                        int intOut;
                        if(int.TryParse(settingValue.ToString(), out intOut))
                        {
                            return intOut;
                        }
                        else
                        {
                            bool boolOut;
                            if(bool.TryParse(settingValue.ToString(), out boolOut))
                            {
                                if(boolOut)
                                {
                                    return 1;
                                }
                                else
                                {
                                    return 0;
                                }
                            }
                        }
                    }
                    return 0;
                };

                MappingId = _nextMappingId++;
            }

            // Fixed Value Mapping Constructor
            public DatabaseMapping(DatabaseMappingTypes type, int value)
            {
                // Fixed-value mapping: ValueSetting stays null. IsFixedValue true makes
                // UpdateSettingReference skip this mapping. The same default converter is
                // installed here as in the setting constructor.
                MappingType  = type;

                ValueSetting = null;
                FixedValue   = value;
                IsFixedValue = true;

                ConvertValueFunction = delegate(object settingValue)
                {
                    if(settingValue != null)
                    {
                        int intOut;
                        if(int.TryParse(settingValue.ToString(), out intOut))
                        {
                            return intOut;
                        }
                        else
                        {
                            bool boolOut;
                            if(bool.TryParse(settingValue.ToString(), out boolOut))
                            {
                                if(boolOut)
                                {
                                    return 1;
                                }
                                else
                                {
                                    return 0;
                                }
                            }
                        }
                    }
                    return 0;
                };

                MappingId = _nextMappingId++;
            }

            // Clone Constructor
            public DatabaseMapping(DatabaseMapping mapping)
            {
                // Copies each field as is. The clone therefore refers to the same SettingModel and
                // the same converter delegate as the source until UpdateSettingReference repoints
                // it.
                MappingType          = mapping.MappingType;
                ValueSetting         = mapping.ValueSetting;
                FixedValue           = mapping.FixedValue;
                IsFixedValue         = mapping.IsFixedValue;
                ConvertValueFunction = mapping.ConvertValueFunction;

                // A clone draws its own MappingId from the shared counter rather than reusing the
                // source's.
                MappingId = _nextMappingId++;
            }

            // Clone Constructor with settings list for updating setting references to new list
            public DatabaseMapping(DatabaseMapping mapping, List<SettingModel> settingsList) : this(mapping)
            {
                // Runs after the plain clone constructor has copied every field. It then moves
                // ValueSetting to the matching entry in settingsList.
                UpdateSettingReference(settingsList);
            }

            public void UpdateSettingReference(List<SettingModel> settingsList)
            {
                // Takes the first setting in settingsList for which IsMatch against the current
                // ValueSetting is true. When nothing matches, the old reference is kept unchanged.
                // Fixed-value mappings have no setting and are left alone.
                if(!IsFixedValue)
                {
                    SettingModel setting = settingsList.Find(match => match.IsMatch(ValueSetting));
                    if(setting != null)
                    {
                        ValueSetting = setting;
                    }
                }
            }
        }

        /// <summary>
        /// Groups the mappings for one kind of object, keyed by DatabaseMappingTypes. Each shorter
        /// constructor forwards to the master constructor with null for the slots it lacks. Those
        /// without an allowsDirectionalOverlap parameter pass canOverlap in its place, so the two
        /// flags start equal. DatabaseAddress, DataType and NumObjects are mandatory. Index,
        /// StartingBit, WritesToDatabase and ReadsFromDatabase are optional.
        /// </summary>
        public class DatabaseMappingGroup
        {
            public string             MappingName { get; private set; }
            public bool                 CanOverlap { get; private set; }
            public int              MaxOverlaplevel { get; private set; }
            public bool     AllowsDirectionalOverlap { get; set; }
            /// <summary>
            /// Contains only the slots that were supplied. A missing optional mapping has no key at
            /// all, so readers must use ContainsKey or TryGetValue rather than checking for null.
            /// </summary>
            public Dictionary<DatabaseMapping.DatabaseMappingTypes, DatabaseMapping> DatabaseMappings { get; private set; }


            // Constructor with no mapping name and no starting bit mapping
            public DatabaseMappingGroup(bool canOverlap, int maxOverlapLevel, DatabaseMapping databaseAddressMapping, DatabaseMapping dataTypeMapping, DatabaseMapping numObjectsMapping)
                : this(null, canOverlap, maxOverlapLevel, canOverlap, null, databaseAddressMapping, null, dataTypeMapping, numObjectsMapping, null, null)
            {
            }

            // Constructor with no starting bit mapping
            public DatabaseMappingGroup(string mappingName, bool canOverlap, int maxOverlapLevel, DatabaseMapping databaseAddressMapping, DatabaseMapping dataTypeMapping, DatabaseMapping numObjectsMapping)
                : this(mappingName, canOverlap, maxOverlapLevel, canOverlap, null, databaseAddressMapping, null, dataTypeMapping, numObjectsMapping, null, null)
            {
            }

            // Constructor with no mapping name, no index mapping and no starting bit mapping
            public DatabaseMappingGroup(bool canOverlap, int maxOverlapLevel, DatabaseMapping databaseAddressMapping, DatabaseMapping dataTypeMapping, DatabaseMapping numObjectsMapping, DatabaseMapping writesToDatabaseMapping, DatabaseMapping readsFromDatabaseMapping)
                : this(null, canOverlap, maxOverlapLevel, canOverlap, null, databaseAddressMapping, null, dataTypeMapping, numObjectsMapping, writesToDatabaseMapping, readsFromDatabaseMapping)
            {
            }

            // Constructor with no mapping name and no index mapping
            public DatabaseMappingGroup(bool canOverlap, int maxOverlapLevel, DatabaseMapping indexMapping, DatabaseMapping databaseAddressMapping, DatabaseMapping startingBitMapping, DatabaseMapping dataTypeMapping, DatabaseMapping numObjectsMapping, DatabaseMapping writesToDatabaseMapping, DatabaseMapping readsFromDatabaseMapping)
                : this(null, canOverlap, maxOverlapLevel, canOverlap, indexMapping, databaseAddressMapping, startingBitMapping, dataTypeMapping, numObjectsMapping, writesToDatabaseMapping, readsFromDatabaseMapping)
            {
            }

            // Constructor with no mapping name, no index mapping and no starting bit mapping
            public DatabaseMappingGroup(bool canOverlap, int maxOverlapLevel, bool allowsDirectionalOverlap, DatabaseMapping databaseAddressMapping, DatabaseMapping dataTypeMapping, DatabaseMapping numObjectsMapping, DatabaseMapping writesToDatabaseMapping, DatabaseMapping readsFromDatabaseMapping)
                : this(null, canOverlap, maxOverlapLevel, allowsDirectionalOverlap, null, databaseAddressMapping, null, dataTypeMapping, numObjectsMapping, writesToDatabaseMapping, readsFromDatabaseMapping)
            {
            }

            // Constructor with no mapping name or index mapping
            public DatabaseMappingGroup(bool canOverlap, int maxOverlapLevel, bool allowsDirectionalOverlap, DatabaseMapping indexMapping, DatabaseMapping databaseAddressMapping, DatabaseMapping startingBitMapping, DatabaseMapping dataTypeMapping, DatabaseMapping numObjectsMapping, DatabaseMapping writesToDatabaseMapping, DatabaseMapping readsFromDatabaseMapping)
                : this(null, canOverlap, maxOverlapLevel, allowsDirectionalOverlap, indexMapping, databaseAddressMapping, startingBitMapping, dataTypeMapping, numObjectsMapping, writesToDatabaseMapping, readsFromDatabaseMapping)
            {
            }

            // Constructor with no index mapping
            public DatabaseMappingGroup(string mappingName, bool canOverlap, int maxOverlapLevel, bool allowsDirectionalOverlap, DatabaseMapping databaseAddressMapping, DatabaseMapping dataTypeMapping, DatabaseMapping numObjectsMapping, DatabaseMapping writesToDatabaseMapping, DatabaseMapping readsFromDatabaseMapping) 
                : this(mappingName, canOverlap, maxOverlapLevel, allowsDirectionalOverlap, null, databaseAddressMapping, null, dataTypeMapping, numObjectsMapping, writesToDatabaseMapping, readsFromDatabaseMapping)
            {
            }

            // Master Constructor
            public DatabaseMappingGroup(string mappingName, bool canOverlap, int maxOverlapLevel, bool allowsDirectionalOverlap, DatabaseMapping indexMapping, DatabaseMapping databaseAddressMapping, DatabaseMapping startingBitMapping, DatabaseMapping dataTypeMapping, DatabaseMapping numObjectsMapping, DatabaseMapping writesToDatabaseMapping, DatabaseMapping readsFromDatabaseMapping)
            {
                // All three mandatory mappings must be non-null before any type check runs. If one
                // is null, the else branch throws ArgumentNullException with no parameter name.
                // Each supplied mapping is then matched against its slot. For example, a DataType
                // mapping passed as databaseAddressMapping throws ArgumentException before any
                // property is set.
                if(databaseAddressMapping     != null &&
                   dataTypeMapping            != null &&
                   numObjectsMapping          != null)
                {
                    // Make sure mappings are of proper type
                    if(indexMapping != null && indexMapping.MappingType != DatabaseMapping.DatabaseMappingTypes.Index)
                    {
                        throw new ArgumentException("indexMapping argument must have DatabaseMappingType of Index");
                    }
                    if(databaseAddressMapping.MappingType != DatabaseMapping.DatabaseMappingTypes.DatabaseAddress)
                    {
                        throw new ArgumentException("databaseAddressMapping argument must have DatabaseMappingType of DatabaseAddress");
                    }
                    if(startingBitMapping != null && startingBitMapping.MappingType != DatabaseMapping.DatabaseMappingTypes.StartingBit)
                    {
                        throw new ArgumentException("startingBitMapping argument must have DatabaseMappingType of StartingBit");
                    }
                    if(dataTypeMapping.MappingType != DatabaseMapping.DatabaseMappingTypes.DataType)
                    {
                        throw new ArgumentException("dataTypeMapping argument must have DatabaseMappingType of DataType");
                    }
                    if(numObjectsMapping.MappingType != DatabaseMapping.DatabaseMappingTypes.NumObjects)
                    {
                        throw new ArgumentException("numObjectsMapping argument must have DatabaseMappingType of NumObjects");
                    }
                    if(writesToDatabaseMapping != null && writesToDatabaseMapping.MappingType != DatabaseMapping.DatabaseMappingTypes.WritesToDatabase)
                    {
                        throw new ArgumentException("writesToDatabaseMapping argument must have DatabaseMappingType of WritesToDatabase");
                    }
                    if(readsFromDatabaseMapping != null && readsFromDatabaseMapping.MappingType != DatabaseMapping.DatabaseMappingTypes.ReadsFromDatabase)
                    {
                        throw new ArgumentException("readsFromDatabaseMapping argument must have DatabaseMappingType of ReadsFromDatabase");
                    }

                    // Setup fields
                    MappingName             = mappingName;
                    CanOverlap              = canOverlap;
                    MaxOverlaplevel         = maxOverlapLevel;
                    AllowsDirectionalOverlap = allowsDirectionalOverlap;
                    // A new dictionary for each group, filled only after every check has passed.
                    // Each Add below uses a different key, so none can collide.
                    DatabaseMappings        = new Dictionary<DatabaseMapping.DatabaseMappingTypes, DatabaseMapping>();

                    // Add mandatory mappings
                    if(indexMapping != null)
                    {
                        DatabaseMappings.Add(DatabaseMapping.DatabaseMappingTypes.Index, indexMapping);
                    }
                    DatabaseMappings.Add(DatabaseMapping.DatabaseMappingTypes.DatabaseAddress, databaseAddressMapping);
                    if(startingBitMapping != null)
                    {
                        DatabaseMappings.Add(DatabaseMapping.DatabaseMappingTypes.StartingBit, startingBitMapping);
                    }
                    DatabaseMappings.Add(DatabaseMapping.DatabaseMappingTypes.DataType, dataTypeMapping);
                    DatabaseMappings.Add(DatabaseMapping.DatabaseMappingTypes.NumObjects, numObjectsMapping);

                    // Add optional mappings
                    if(writesToDatabaseMapping != null)
                    {
                        DatabaseMappings.Add(DatabaseMapping.DatabaseMappingTypes.WritesToDatabase, writesToDatabaseMapping);
                    }
                    if(readsFromDatabaseMapping != null)
                    {
                        DatabaseMappings.Add(DatabaseMapping.DatabaseMappingTypes.ReadsFromDatabase, readsFromDatabaseMapping);
                    }
                }
                else
                {
                    // Not all mandatory mappings have been set
                    throw new ArgumentNullException();
                }
            }

            /// <summary>
            /// Takes the mappings as given: no null checks and no slot-type checks run. The
            /// caller's dictionary object itself is stored, so later changes the caller makes to it
            /// show up in this group.
            /// </summary>
            public DatabaseMappingGroup(string mappingName, bool canOverlap, int maxOverlapLevel, bool allowsDirectionalOverlap, Dictionary<DatabaseMapping.DatabaseMappingTypes, DatabaseMapping> mappings)
            {
                MappingName              = mappingName;
                CanOverlap               = canOverlap;
                MaxOverlaplevel          = maxOverlapLevel;
                AllowsDirectionalOverlap = allowsDirectionalOverlap;
                DatabaseMappings         = mappings;
            }
        }

        /// <summary>
        /// Every field sits at offset 0, so all seven hold the same array reference. The
        /// constructors assign a byte[] to _uint8Database, and the typed accessors index that same
        /// memory through the wider views. Those accessors bound their element index themselves, by
        /// DatabaseSize/2 or DatabaseSize/4. For example, a 10-byte image allows 16-bit indexes 0
        /// to 4 and 32-bit indexes 0 to 1.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        struct Database
        {
            [FieldOffset(0)]
            public Byte[] _uint8Database;
            [FieldOffset(0)]
            public SByte[] _int8Database;
            [FieldOffset(0)]
            public UInt16[] _uint16Database;
            [FieldOffset(0)]
            public Int16[] _int16Database;
            [FieldOffset(0)]
            public UInt32[] _uint32Database;
            [FieldOffset(0)]
            public Int32[] _int32Database;
            [FieldOffset(0)]
            public float[] _floatDatabase;
        }

        /// <summary>
        /// _database holds the main image, addressed from byte 0. _diagnostics holds the
        /// diagnostics area, which callers address from DiagnosticsDatabaseOffsetAddress upward.
        /// </summary>
        private Database                 _database;
        private Database                 _diagnostics;
        private DatabaseAccessTypes      _databaseAccessType;
        /// <summary>
        /// Byte addresses from which the sync loop reads 16 bytes on every pass. The same address
        /// may appear more than once.
        /// </summary>
        private List<Int32>              _diagnosticsAddresses;
        /// <summary>
        /// Byte offsets that were changed locally but not yet written to the device. Read-backs
        /// skip these offsets, so the device's older value does not replace a pending edit.
        /// </summary>
        private List<Int32>              _databaseDirtyBytes;
        /// <summary>
        /// Set by each setter call that marks bytes dirty. The sync loop waits on it for up to 100
        /// ms per pass, and a signal makes the next pass write the dirty bytes first.
        /// </summary>
        private AutoResetEvent           _databaseDirty;
        /// <summary>
        /// Guards both byte arrays and _databaseDirtyBytes. A Mutex belongs to the thread that
        /// acquired it, so each WaitOne here is released with ReleaseMutex on the same thread in
        /// the same method.
        /// </summary>
        private Mutex                    _databaseMutex;
        /// <summary>
        /// The thread that owns the sync loop. Clearing or replacing this field makes a running
        /// loop exit at its next identity check.
        /// </summary>
        private Thread                   _databaseReaderThread;
        private bool                     _databaseSyncEnabled;
        private bool                     _databaseSyncError;
        private bool                     _databaseSynchronized;
        private bool                     _databaseSyncSuspend;
        /// <summary>
        /// The byte range that the sync loop reads in SYNC_VALUES mode. A length of 0 means no
        /// range read is done.
        /// </summary>
        private int                      _syncStartAddress;
        private int                      _syncLength;
        private DatabaseSyncMethods      _databaseSyncMethod;
        private IccOnlineDevice          _onlineDevice;

        /// <summary>
        /// Size of the main image in bytes. Valid byte addresses run from 0 to DatabaseSize - 1.
        /// </summary>
        public Int32 DatabaseSize { get; private set; }

        public Int32 DatabaseStartAddress { get; private set; }

        public Int32 DatabaseAddressDivisor { get; private set; }

        public Int32 DatabaseAddressOffset { get; private set; }

        public Int32 DiagnosticsDatabaseSize { get; private set; }

        /// <summary>
        /// Byte address where the diagnostics area begins. When that area exists, the constructor
        /// requires this to be at or past DatabaseSize, so no address can fall in both regions.
        /// </summary>
        public Int32 DiagnosticsDatabaseOffsetAddress { get; private set; }

        public DatabaseAccessTypes DatabaseAccessType
        {
            get
            {
                return _databaseAccessType;
            }
            private set
            {
                if(value != _databaseAccessType)
                {
                    _databaseAccessType = value;
                }
            }
        }

        public DatabaseReferenceTypes DatabaseReferenceType { get; private set; }

        public DatabaseReferenceTypes DiagnosticsReferenceType { get; private set; }

        /// <summary>
        /// Both accessors lock _thisLock, the same lock the sync loop holds while it decides
        /// whether to keep running and takes its snapshot of settings.
        /// </summary>
        public IccOnlineDevice OnlineDevice
        {
            get
            {
                lock(_thisLock)
                {
                    return _onlineDevice;
                }
            }
            set
            {
                // The comparison is by reference and happens before the lock. Assigning the device
                // that is already set does nothing and starts no thread.
                if(value != _onlineDevice)
                {
                    lock(_thisLock)
                    {
                        _onlineDevice = value;

                        // Dropping the device clears the thread reference, and the status flags
                        // are reset here. The running loop then finds it is no longer the recorded
                        // thread and exits.
                        if(_onlineDevice == null)
                        {
                            _databaseReaderThread = null;

                            DatabaseSyncError   = false;
                            DatabaseSynchronized = false;
                        }
                        else if(DatabaseSyncEnabled)
                        {
                            // A thread starts only when none is recorded. So swapping one device
                            // for another while a loop runs keeps that loop, which reads the new
                            // device on its next pass. Reading DatabaseSyncEnabled inside this
                            // lock works because a thread that already owns a C# lock may enter it
                            // again.
                            if(_databaseReaderThread == null)
                            {
                                _databaseReaderThread = new Thread(SyncOnlineDatabase);
                                // As a background thread, it does not keep the process alive when
                                // the application exits.
                                _databaseReaderThread.IsBackground = true;
                                _databaseReaderThread.Start();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Guards the sync settings, the online device and the diagnostics address list. The byte
        /// data is guarded separately by _databaseMutex.
        /// </summary>
        private object _thisLock = new object();

        public bool DatabaseSyncEnabled
        {
            get
            {
                lock(_thisLock)
                {
                    return _databaseSyncEnabled;
                }
            }
            set
            {
                // Disabling clears the thread reference so the loop ends at its next check, and
                // the flags are reset. Enabling starts a loop only when a device is present and no
                // thread is recorded.
                if(value != _databaseSyncEnabled)
                {
                    lock(_thisLock)
                    {
                        _databaseSyncEnabled = value;

                        if(!_databaseSyncEnabled)
                        {
                            _databaseReaderThread = null;

                            DatabaseSyncError   = false;
                            DatabaseSynchronized = false;
                        }
                        else if(OnlineDevice != null)
                        {
                            if(_databaseReaderThread == null)
                            {
                                _databaseReaderThread = new Thread(SyncOnlineDatabase);
                                _databaseReaderThread.IsBackground = true;
                                _databaseReaderThread.Start();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Set from the sync thread, so PropertyChanged for it is raised on that thread. It is
        /// raised only when the value actually changes.
        /// </summary>
        public bool DatabaseSyncError
        {
            get
            {
                return _databaseSyncError;
            }
            private set
            {
                if(value != _databaseSyncError)
                {
                    _databaseSyncError = value;

                    RaisePropertyChanged("DatabaseSyncError");
                }
            }
        }

        /// <summary>
        /// Set to true after a pass in which every write and read succeeded. Set to false when a
        /// pass fails, when the device is not ready, or when sync stops.
        /// </summary>
        public bool DatabaseSynchronized
        {
            get
            {
                return _databaseSynchronized;
            }
            private set
            {
                if(value != _databaseSynchronized)
                {
                    _databaseSynchronized = value;

                    RaisePropertyChanged("DatabaseSynchronized");
                }
            }
        }

        /// <summary>
        /// While true, the loop skips all device traffic: it reports DatabaseSynchronized false
        /// with no error and sleeps 100 ms per pass. Unlike disabling sync, the thread keeps
        /// running.
        /// </summary>
        public bool DatabaseSyncSuspend
        {
            get
            {
                lock(_thisLock)
                {
                    return _databaseSyncSuspend;
                }
            }
            set
            {
                lock(_thisLock)
                {
                    _databaseSyncSuspend = value;
                }
            }
        }

        /// <summary>
        /// Read once per pass, so a change takes effect on the sync loop's next pass.
        /// </summary>
        public DatabaseSyncMethods DatabaseSyncMethod
        {
            get
            {
                lock(_thisLock)
                {
                    return _databaseSyncMethod;
                }
            }
            set
            {
                lock(_thisLock)
                {
                    _databaseSyncMethod = value;
                }
            }
        }

        public int SyncStartAddress
        {
            get
            {
                lock(_thisLock)
                {
                    return _syncStartAddress;
                }
            }
            set
            {
                lock(_thisLock)
                {
                    _syncStartAddress = value;
                }
            }
        }

        /// <summary>
        /// Zero or a negative value disables the range read in SYNC_VALUES mode.
        /// </summary>
        public int SyncLength
        {
            get
            {
                lock(_thisLock)
                {
                    return _syncLength;
                }
            }
            set
            {
                lock(_thisLock)
                {
                    _syncLength = value;
                }
            }
        }

        /// <summary>
        /// Builds a model with both images zeroed and no dirty bytes. OnlineDevice is assigned
        /// while sync is still disabled, so no thread starts. A later DatabaseSyncEnabled = true is
        /// needed to start syncing.
        /// </summary>
        public DatabaseModel(Int32 databaseSize, Int32 databaseStartAddress, Int32 databaseAddressDivisor, Int32 databaseAddressOffset, Int32 diagnosticsDatabaseSize, Int32 diagnosticsDatabaseOffsetAddress, DatabaseAccessTypes databaseAccessType, DatabaseReferenceTypes databaseReferenceType, DatabaseReferenceTypes diagnosticsReferenceType, IccOnlineDevice onlineDevice)
        {
            // Example: with databaseSize 256 and a 64-byte diagnostics area, offset 200 throws,
            // while 256 or 4096 is accepted. With diagnosticsDatabaseSize 0, the offset is not
            // checked at all.
            if(diagnosticsDatabaseSize > 0 && diagnosticsDatabaseOffsetAddress < databaseSize)
            {
                throw new ArgumentException("The diagnostics database offset must be outside of the normal database.");
            }

            // Only the byte view is allocated. The other Database fields see the same array
            // because of the shared offset.
            _database._uint8Database      = new byte[databaseSize];
            _diagnostics._uint8Database   = new byte[diagnosticsDatabaseSize];
            _diagnosticsAddresses         = new List<Int32>();
            _databaseDirtyBytes           = new List<Int32>();
            _databaseDirty                = new AutoResetEvent(false);
            _databaseMutex                = new Mutex();
            _databaseReaderThread         = null;

            DatabaseSize                  = databaseSize;
            DatabaseStartAddress          = databaseStartAddress;
            DatabaseAddressDivisor        = databaseAddressDivisor;
            DatabaseAddressOffset         = databaseAddressOffset;
            DiagnosticsDatabaseSize       = diagnosticsDatabaseSize;
            DiagnosticsDatabaseOffsetAddress = diagnosticsDatabaseOffsetAddress;
            DatabaseAccessType            = databaseAccessType;
            DatabaseReferenceType         = databaseReferenceType;
            DiagnosticsReferenceType      = diagnosticsReferenceType;
            OnlineDevice                  = onlineDevice;

            // Each setter returns early when the new value equals the current field. So these
            // resets leave the defaults as they are and raise no PropertyChanged.
            DatabaseSyncEnabled           = false;
            DatabaseSyncError             = false;
            DatabaseSynchronized          = false;
            DatabaseSyncSuspend           = false;
            DatabaseSyncMethod            = DatabaseSyncMethods.SYNC_VALUES;
            // The read range starts at databaseStartAddress with length 0. Even after sync is
            // enabled, no range is read until SyncLength is set.
            SyncStartAddress              = databaseStartAddress;
            SyncLength                    = 0;
        }

        /// <summary>
        /// Copies the configuration, both byte images and the diagnostics address list into new
        /// objects. It starts with no dirty bytes, its own mutex and event, and no thread, so
        /// pending writes of the source are not carried over.
        /// </summary>
        public DatabaseModel(DatabaseModel database)
        {
            if(database != null)
            {
                _database._uint8Database = new byte[database.DatabaseSize];
                _diagnostics._uint8Database = new byte[database.DiagnosticsDatabaseSize];
                _diagnosticsAddresses    = new List<Int32>(database._diagnosticsAddresses);
                _databaseDirtyBytes      = new List<Int32>();
                _databaseDirty           = new AutoResetEvent(false);
                _databaseMutex           = new Mutex();
                _databaseReaderThread    = null;

                DatabaseSize              = database.DatabaseSize;
                DatabaseStartAddress      = database.DatabaseStartAddress;
                DatabaseAddressDivisor    = database.DatabaseAddressDivisor;
                DatabaseAddressOffset     = database.DatabaseAddressOffset;
                DiagnosticsDatabaseSize   = database.DiagnosticsDatabaseSize;
                DiagnosticsDatabaseOffsetAddress = database.DiagnosticsDatabaseOffsetAddress;
                DatabaseAccessType        = database.DatabaseAccessType;
                DatabaseReferenceType     = database.DatabaseReferenceType;
                DiagnosticsReferenceType  = database.DiagnosticsReferenceType;

                Array.Copy(database._database._uint8Database, _database._uint8Database, DatabaseSize);
                Array.Copy(database._diagnostics._uint8Database, _diagnostics._uint8Database, DiagnosticsDatabaseSize);

                // Assigned while this copy's sync is still off, so it starts no thread. If the
                // source had sync enabled, the next line finds a device and no thread and starts
                // one.
                OnlineDevice                  = database.OnlineDevice;

                DatabaseSyncEnabled           = database.DatabaseSyncEnabled;
                DatabaseSyncError             = database.DatabaseSyncError;
                DatabaseSynchronized          = database.DatabaseSynchronized;
                DatabaseSyncSuspend           = database.DatabaseSyncSuspend;
                DatabaseSyncMethod            = database.DatabaseSyncMethod;
                SyncStartAddress              = database.SyncStartAddress;
                SyncLength                    = database.SyncLength;
            }
            else
            {
                throw new ArgumentNullException("database");
            }
        }

        /// <summary>
        /// Duplicates are kept, so an address added twice is read twice per pass. The sync loop
        /// copies this list under the same lock at the start of each pass, so a change applies from
        /// the next pass.
        /// </summary>
        public void AddDiagnosticsAddress(int address)
        {
            lock(_thisLock)
            {
                _diagnosticsAddresses.Add(address);
            }
        }

        public void RemoveDiagnosticsAddress(int address)
        {
            lock(_thisLock)
            {
                // List.Remove drops only the first matching entry and does nothing when the
                // address is absent.
                _diagnosticsAddresses.Remove(address);
            }
        }

        /// <summary>
        /// Always returns exactly length bytes. A read past the end of its region copies only the
        /// bytes inside it and leaves the rest zero, and an address outside both regions returns
        /// all zeros. Example: with DatabaseSize 100, GetBytes(96, 8) copies bytes 96 to 99 into
        /// positions 0 to 3 and leaves 4 to 7 as 0.
        /// </summary>
        public Byte[] GetBytes(Int32 index, Int32 length)
        {
            byte[] bytes = new byte[length];

            // The diagnostics area is checked first. Its index is rebased by subtracting
            // DiagnosticsDatabaseOffsetAddress, so with the offset at 4096, address 4100 reads
            // diagnostics byte 4.
            if(DiagnosticsDatabaseSize > 0 && index >= DiagnosticsDatabaseOffsetAddress && (index - DiagnosticsDatabaseOffsetAddress) < DiagnosticsDatabaseSize)
            {
                if((index - DiagnosticsDatabaseOffsetAddress) + length > DiagnosticsDatabaseSize)
                {
                    length = DiagnosticsDatabaseSize - (index - DiagnosticsDatabaseOffsetAddress);
                }
                // The mutex is held only for the copy. Clamping can run before it because the
                // sizes never change after construction.
                _databaseMutex.WaitOne();
                Array.Copy(_diagnostics._uint8Database, index - DiagnosticsDatabaseOffsetAddress, bytes, 0, length);
                _databaseMutex.ReleaseMutex();
            }
            else if(index >= 0 && index < DatabaseSize)
            {
                if(index + length > DatabaseSize)
                {
                    length = DatabaseSize - index;
                }
                _databaseMutex.WaitOne();
                Array.Copy(_database._uint8Database, index, bytes, 0, length);
                _databaseMutex.ReleaseMutex();
            }

            return bytes;
        }

        /// <summary>
        /// Returns 0 without throwing for an address outside both regions.
        /// </summary>
        public Byte GetUInt8(Int32 index)
        {
            Byte value = 0;

            if(DiagnosticsDatabaseSize > 0 && index >= DiagnosticsDatabaseOffsetAddress && (index - DiagnosticsDatabaseOffsetAddress) < DiagnosticsDatabaseSize)
            {
                _databaseMutex.WaitOne();
                value = _diagnostics._uint8Database[index - DiagnosticsDatabaseOffsetAddress];
                _databaseMutex.ReleaseMutex();
            }
            else if(index >= 0 && index < DatabaseSize)
            {
                _databaseMutex.WaitOne();
                value = _database._uint8Database[index];
                _databaseMutex.ReleaseMutex();
            }

            return value;
        }

        /// <summary>
        /// Same lookup as GetUInt8 but through the signed view of the same bytes, so a stored 255
        /// reads back as -1.
        /// </summary>
        public SByte GetInt8(Int32 index)
        {
            SByte value = 0;

            if(DiagnosticsDatabaseSize > 0 && index >= DiagnosticsDatabaseOffsetAddress && (index - DiagnosticsDatabaseOffsetAddress) < DiagnosticsDatabaseSize)
            {
                _databaseMutex.WaitOne();
                value = _diagnostics._int8Database[index - DiagnosticsDatabaseOffsetAddress];
                _databaseMutex.ReleaseMutex();
            }
            else if(index >= 0 && index < DatabaseSize)
            {
                _databaseMutex.WaitOne();
                value = _database._int8Database[index];
                _databaseMutex.ReleaseMutex();
            }

            return value;
        }

        /// <summary>
        /// index counts 16-bit elements, not bytes: GetUInt16(3) reads bytes 6 and 7 of the main
        /// image, and the bound is DatabaseSize/2. In the diagnostics branch the element index is
        /// the address minus DiagnosticsDatabaseOffsetAddress. Without an online device, no byte
        /// swap is done.
        /// </summary>
        public UInt16 GetUInt16(Int32 index)
        {
            UInt16 value = 0;

            if(DiagnosticsDatabaseSize > 0 && index >= DiagnosticsDatabaseOffsetAddress && (index - DiagnosticsDatabaseOffsetAddress) < (DiagnosticsDatabaseSize/2))
            {
                _databaseMutex.WaitOne();
                value = _diagnostics._uint16Database[index - DiagnosticsDatabaseOffsetAddress];
                _databaseMutex.ReleaseMutex();
            }
            else if(index >= 0 && index < (DatabaseSize/2))
            {
                _databaseMutex.WaitOne();
                value = _database._uint16Database[index];
                _databaseMutex.ReleaseMutex();
            }

            // Only need to convert endianness if the reader machine endianness is different from the device endianness
            if((BitConverter.IsLittleEndian  && OnlineDevice != null && OnlineDevice.DeviceEndianness == SytarexDeviceEndianness.BIG_ENDIAN) ||
               (!BitConverter.IsLittleEndian && OnlineDevice != null && OnlineDevice.DeviceEndianness == SytarexDeviceEndianness.LITTLE_ENDIAN))
            {
                // The element is loaded in host order, and its bytes are reversed when the
                // device's byte order differs from the host's. Example: on a little-endian host
                // with a big-endian device, stored bytes 0x12 0x34 load as 0x3412, and the swap
                // returns 0x1234.
                value = BitConverter.ToUInt16(BitConverter.GetBytes(value).Reverse().ToArray(), 0);
            }

            return value;
        }

        /// <summary>
        /// Signed form of GetUInt16, with the same element indexing, bounds and byte swap.
        /// </summary>
        public Int16 GetInt16(Int32 index)
        {
            Int16 value = 0;

            if(DiagnosticsDatabaseSize > 0 && index >= DiagnosticsDatabaseOffsetAddress && (index - DiagnosticsDatabaseOffsetAddress) < (DiagnosticsDatabaseSize/2))
            {
                _databaseMutex.WaitOne();
                value = _diagnostics._int16Database[index - DiagnosticsDatabaseOffsetAddress];
                _databaseMutex.ReleaseMutex();
            }
            else if(index >= 0 && index < (DatabaseSize/2))
            {
                _databaseMutex.WaitOne();
                value = _database._int16Database[index];
                _databaseMutex.ReleaseMutex();
            }

            // Only need to convert endianness if the reader machine endianness is different from the device endianness
            if((BitConverter.IsLittleEndian  && OnlineDevice != null && OnlineDevice.DeviceEndianness == SytarexDeviceEndianness.BIG_ENDIAN) ||
               (!BitConverter.IsLittleEndian && OnlineDevice != null && OnlineDevice.DeviceEndianness == SytarexDeviceEndianness.LITTLE_ENDIAN))
            {
                value = BitConverter.ToInt16(BitConverter.GetBytes(value).Reverse().ToArray(), 0);
            }

            return value;
        }

        /// <summary>
        /// index counts 32-bit elements: GetUInt32(2) covers bytes 8 to 11, and the bound is
        /// DatabaseSize/4. The swap reverses all four bytes, so stored bytes 01 02 03 04 from a
        /// big-endian device return 0x01020304 on a little-endian host.
        /// </summary>
        public UInt32 GetUInt32(Int32 index)
        {
            UInt32 value = 0;

            if(DiagnosticsDatabaseSize > 0 && index >= DiagnosticsDatabaseOffsetAddress && (index - DiagnosticsDatabaseOffsetAddress) < (DiagnosticsDatabaseSize/4))
            {
                _databaseMutex.WaitOne();
                value = _diagnostics._uint32Database[index - DiagnosticsDatabaseOffsetAddress];
                _databaseMutex.ReleaseMutex();
            }
            else if(index >= 0 && index < (DatabaseSize/4))
            {
                _databaseMutex.WaitOne();
                value = _database._uint32Database[index];
                _databaseMutex.ReleaseMutex();
            }

            // Only need to convert endianness if the reader machine endianness is different from the device endianness
            if((BitConverter.IsLittleEndian  && OnlineDevice != null && OnlineDevice.DeviceEndianness == SytarexDeviceEndianness.BIG_ENDIAN) ||
               (!BitConverter.IsLittleEndian && OnlineDevice != null && OnlineDevice.DeviceEndianness == SytarexDeviceEndianness.LITTLE_ENDIAN))
            {
                value = BitConverter.ToUInt32(BitConverter.GetBytes(value).Reverse().ToArray(), 0);
            }

            return value;
        }

        /// <summary>
        /// Signed form of GetUInt32, with identical indexing, bounds and swapping.
        /// </summary>
        public Int32 GetInt32(Int32 index)
        {
            Int32 value = 0;

            if(DiagnosticsDatabaseSize > 0 && index >= DiagnosticsDatabaseOffsetAddress && (index - DiagnosticsDatabaseOffsetAddress) < (DiagnosticsDatabaseSize/4))
            {
                _databaseMutex.WaitOne();
                value = _diagnostics._int32Database[index - DiagnosticsDatabaseOffsetAddress];
                _databaseMutex.ReleaseMutex();
            }
            else if(index >= 0 && index < (DatabaseSize/4))
            {
                _databaseMutex.WaitOne();
                value = _database._int32Database[index];
                _databaseMutex.ReleaseMutex();
            }

            // Only need to convert endianness if the reader machine endianness is different from the device endianness
            if((BitConverter.IsLittleEndian  && OnlineDevice != null && OnlineDevice.DeviceEndianness == SytarexDeviceEndianness.BIG_ENDIAN) ||
               (!BitConverter.IsLittleEndian && OnlineDevice != null && OnlineDevice.DeviceEndianness == SytarexDeviceEndianness.LITTLE_ENDIAN))
            {
                value = BitConverter.ToInt32(BitConverter.GetBytes(value).Reverse().ToArray(), 0);
            }

            return value;
        }

        /// <summary>
        /// Reads the four bytes as a single-precision float through the float view. The swap
        /// reverses the raw bytes via BitConverter, so it is the bit pattern that gets reordered,
        /// not the numeric value.
        /// </summary>
        public float GetFloat(Int32 index)
        {
            float value = 0;

            if(DiagnosticsDatabaseSize > 0 && index >= DiagnosticsDatabaseOffsetAddress && (index - DiagnosticsDatabaseOffsetAddress) < (DiagnosticsDatabaseSize/4))
            {
                _databaseMutex.WaitOne();
                value = _diagnostics._floatDatabase[index - DiagnosticsDatabaseOffsetAddress];
                _databaseMutex.ReleaseMutex();
            }
            else if(index >= 0 && index < (DatabaseSize/4))
            {
                _databaseMutex.WaitOne();
                value = _database._floatDatabase[index];
                _databaseMutex.ReleaseMutex();
            }

            // Only need to convert endianness if the reader machine endianness is different from the device endianness
            if((BitConverter.IsLittleEndian  && OnlineDevice != null && OnlineDevice.DeviceEndianness == SytarexDeviceEndianness.BIG_ENDIAN) ||
               (!BitConverter.IsLittleEndian && OnlineDevice != null && OnlineDevice.DeviceEndianness == SytarexDeviceEndianness.LITTLE_ENDIAN))
            {
                value = BitConverter.ToSingle(BitConverter.GetBytes(value).Reverse().ToArray(), 0);
            }

            return value;
        }

        /// <summary>
        /// Like GetBytes, it always yields length characters, with zero bytes for any part outside
        /// the region. Every byte outside 32 to 126 is then shown as '.'. Example: bytes 'H', 'i',
        /// 0, 0 with length 4 come back as "Hi..".
        /// </summary>
        public String GetAscii(Int32 index, Int32 length)
        {
            byte[] bytes = new byte[length];

            if(DiagnosticsDatabaseSize > 0 && index >= DiagnosticsDatabaseOffsetAddress && (index - DiagnosticsDatabaseOffsetAddress) < DiagnosticsDatabaseSize)
            {
                if((index - DiagnosticsDatabaseOffsetAddress) + length > DiagnosticsDatabaseSize)
                {
                    length = DiagnosticsDatabaseSize - (index - DiagnosticsDatabaseOffsetAddress);
                }
                _databaseMutex.WaitOne();
                Array.Copy(_diagnostics._uint8Database, index - DiagnosticsDatabaseOffsetAddress, bytes, 0, length);
                _databaseMutex.ReleaseMutex();
            }
            else if(index >= 0 && index < DatabaseSize)
            {
                if(index + length > DatabaseSize)
                {
                    length = DatabaseSize - index;
                }
                _databaseMutex.WaitOne();
                Array.Copy(_database._uint8Database, index, bytes, 0, length);
                _databaseMutex.ReleaseMutex();
            }

            for(int i=0; i<bytes.Count(); i++)
            {
                if(bytes[i] < 32 || bytes[i] > 126)
                {
                    bytes[i] = (byte)('.');
                }
            }

            return Encoding.ASCII.GetString(bytes);
        }

        /// <summary>
        /// Writes values from byte address index, clamped to the region index falls in, and raises
        /// DatabaseDataChanged once for the whole span. With setDirtyFlag true (a local edit),
        /// every byte is written and marked dirty, and the sync event is signalled. With false (a
        /// device read-back), bytes that are already dirty are skipped and nothing is marked.
        /// </summary>
        public void SetBytes(Int32 index, byte[] values, bool setDirtyFlag = true)
        {
            int length = values.Length;

            if(DiagnosticsDatabaseSize > 0 && index >= DiagnosticsDatabaseOffsetAddress && (index - DiagnosticsDatabaseOffsetAddress) < DiagnosticsDatabaseSize)
            {
                if((index - DiagnosticsDatabaseOffsetAddress) + length > DiagnosticsDatabaseSize)
                {
                    length = DiagnosticsDatabaseSize - (index - DiagnosticsDatabaseOffsetAddress);
                }
            }
            else if(index >= 0 && index < DatabaseSize)
            {
                if(index + length > DatabaseSize)
                {
                    // Example: with DatabaseSize 100, index 98 and four values, length becomes 2,
                    // so values[2] and values[3] are dropped.
                    length = DatabaseSize - index;
                }
            }
            else
            {
                // An index outside both regions writes nothing and raises no event.
                length = 0;
            }

            if(length > 0)
            {
                _databaseMutex.WaitOne();

                // Set all the values
                for(int i=0; i<length; i++)
                {
                    // Only reset the dirty flag if we are initializing the database
                    if(setDirtyFlag || !_databaseDirtyBytes.Contains(index + i))
                    {
                        // Check if this setting is part of the diagnostics database
                        if(DiagnosticsDatabaseSize > 0 && (index + i) >= DiagnosticsDatabaseOffsetAddress && ((index - DiagnosticsDatabaseOffsetAddress) + i) < DiagnosticsDatabaseSize)
                        {
                            // Each byte checks its region again. Since the run was clamped to one
                            // region above, every byte lands in the region chosen there.
                            _diagnostics._uint8Database[(index + i) - DiagnosticsDatabaseOffsetAddress] = values[i];
                        }
                        // Check if this setting is part of the normal database
                        else if(((index + i) >= 0 && (index + i) < DatabaseSize))
                        {
                            _database._uint8Database[index + i] = values[i];
                        }

                        // Set the dirty flag, only do this if this setting updated is not from the verifier
                        if(setDirtyFlag && !_databaseDirtyBytes.Contains(index + i))
                        {
                            // The Contains check keeps each offset in the list only once, however
                            // often it is written.
                            _databaseDirtyBytes.Add(index + i);
                        }
                    }
                }

                // Set the global dirty flag only if this update is not from the verifier
                if(setDirtyFlag)
                {
                    // Signalled while the mutex is still held, so once the sync loop wakes and
                    // copies the list, these offsets are already in it.
                    _databaseDirty.Set();
                }
                
                _databaseMutex.ReleaseMutex();

                // Raised after the mutex is released, so handlers run without holding it. The span
                // reported is the clamped length, even when a read-back skipped dirty bytes inside
                // it.
                RaiseDatabaseDataChanged(index, length, 1);
            }
        }

        /// <summary>
        /// Single-byte form of SetBytes with the same dirty rules. index is a byte address in
        /// either region.
        /// </summary>
        public void SetUInt8(Int32 index, byte value, bool setDirtyFlag = true)
        {
            bool validSetting = true;

            _databaseMutex.WaitOne();

            // Only reset the dirty flag if we are initializing the database
            if(setDirtyFlag || !_databaseDirtyBytes.Contains(index))
            {
                if(DiagnosticsDatabaseSize > 0 && index >= DiagnosticsDatabaseOffsetAddress && (index - DiagnosticsDatabaseOffsetAddress) < DiagnosticsDatabaseSize)
                {
                    _diagnostics._uint8Database[index - DiagnosticsDatabaseOffsetAddress] = value;
                }
                else if(index >= 0 && index < DatabaseSize)
                {
                    _database._uint8Database[index] = value;
                }
                else
                {
                    // Only an index outside both regions clears validSetting. A read-back skipped
                    // because the byte is dirty still counts as valid and still raises the event.
                    validSetting = false;
                }
            }

            if(validSetting)
            {
                // Only do the following for valid settings
                if(setDirtyFlag)
                {
                    // Set the dirty flag only if this update is not from the verifier
                    if(!_databaseDirtyBytes.Contains(index))
                    {
                       _databaseDirtyBytes.Add(index);
                    }
                    // Set even when the byte was already dirty, so a repeated edit still wakes the
                    // loop.
                    _databaseDirty.Set();
                }
            }

            _databaseMutex.ReleaseMutex();

            // Only raise database data changed for valid settings
            if(validSetting)
            {
                RaiseDatabaseDataChanged(index, 1, 1);
            }
        }

        /// <summary>
        /// Same as SetUInt8 but through the signed view of the byte array.
        /// </summary>
        public void SetInt8(Int32 index, SByte value, bool setDirtyFlag = true)
        {
            bool validSetting = true;

            _databaseMutex.WaitOne();

            // Only reset the dirty flag if we are initializing the database
            if(setDirtyFlag || !_databaseDirtyBytes.Contains(index))
            {
                if(DiagnosticsDatabaseSize > 0 && index >= DiagnosticsDatabaseOffsetAddress && (index - DiagnosticsDatabaseOffsetAddress) < DiagnosticsDatabaseSize)
                {
                    _diagnostics._int8Database[index - DiagnosticsDatabaseOffsetAddress] = value;
                }
                else if(index >= 0 && index < DatabaseSize)
                {
                    _database._int8Database[index] = value;
                }
                else
                {
                    validSetting = false;
                }
            }

            if(validSetting)
            {
                // Only do the following for valid settings
                if(setDirtyFlag)
                {
                    // Set the dirty flag only if this update is not from the verifier
                    if(!_databaseDirtyBytes.Contains(index))
                    {
                        _databaseDirtyBytes.Add(index);
                    }
                    _databaseDirty.Set();
                }
            }

            _databaseMutex.ReleaseMutex();

            // Only raise database data changed for valid settings
            if(validSetting)
            {
                RaiseDatabaseDataChanged(index, 1, 1);
            }
        }

        /// <summary>
        /// index counts 16-bit elements, so element 3 covers bytes 6 and 7. Those are the offsets
        /// checked and added to the dirty list, and the event reports byte offset 6 with length 2.
        /// On a read-back (setDirtyFlag false), the whole element is skipped if either of its two
        /// bytes is dirty.
        /// </summary>
        public void SetUInt16(Int32 index, UInt16 value, bool setDirtyFlag = true)
        {
            bool validSetting = true;
            bool alreadyDirty = false;

            _databaseMutex.WaitOne();

            if(!setDirtyFlag)
            {
                for(int i=0; i<2; i++)
                {
                    if(_databaseDirtyBytes.Contains((index * 2) + i))
                    {
                        alreadyDirty = true;
                    }
                }
            }

            // Stores the value in the device's byte order: when host and device differ, the bytes
            // are reversed before storing. This is the inverse of the swap in GetUInt16, so
            // setting and then getting returns the same number.
            if(!alreadyDirty)
            {
                // Only need to convert endianness if the reader machine endianness is different from the device endianness
                if((BitConverter.IsLittleEndian  && OnlineDevice != null && OnlineDevice.DeviceEndianness == SytarexDeviceEndianness.BIG_ENDIAN) ||
                   (!BitConverter.IsLittleEndian && OnlineDevice != null && OnlineDevice.DeviceEndianness == SytarexDeviceEndianness.LITTLE_ENDIAN))
                {
                    if(DiagnosticsDatabaseSize > 0 && index >= DiagnosticsDatabaseOffsetAddress && (index - DiagnosticsDatabaseOffsetAddress) < (DiagnosticsDatabaseSize/2))
                    {
                        _diagnostics._uint16Database[index - DiagnosticsDatabaseOffsetAddress] = BitConverter.ToUInt16(BitConverter.GetBytes(value).Reverse().ToArray(), 0);
                    }
                    else if(index >= 0 && index < (DatabaseSize/2))
                    {
                        _database._uint16Database[index] = BitConverter.ToUInt16(BitConverter.GetBytes(value).Reverse().ToArray(), 0);
                    }
                    else
                    {
                        // An out-of-range element index clears validSetting, so nothing is marked
                        // dirty and no event is raised.
                        validSetting = false;
                    }
                }
                else
                {
                    if(DiagnosticsDatabaseSize > 0 && index >= DiagnosticsDatabaseOffsetAddress && (index - DiagnosticsDatabaseOffsetAddress) < (DiagnosticsDatabaseSize/2))
                    {
                        _diagnostics._uint16Database[index - DiagnosticsDatabaseOffsetAddress] = value;
                    }
                    else if(index >= 0 && index < (DatabaseSize/2))
                    {
                        _database._uint16Database[index] = value;
                    }
                    else
                    {
                        validSetting = false;
                    }
                }
            }

            if(validSetting)
            {
                // Only do the following for valid settings
                if(setDirtyFlag)
                {
                    // Both bytes of the element are marked, so WriteDirtyDatabaseBytes sends the
                    // whole element.
                    for(int i=0; i<2; i++)
                    {
                        if(!_databaseDirtyBytes.Contains((index * 2) + i))
                        {
                            _databaseDirtyBytes.Add((index * 2) + i);
                        }
                    }
                    _databaseDirty.Set();
                }
            }

            _databaseMutex.ReleaseMutex();

            // Only raise database data changed for valid settings
            if(validSetting)
            {
                // RaiseDatabaseDataChanged multiplies by the element size, turning element index 3
                // and count 1 into byte offset 6 and length 2.
                RaiseDatabaseDataChanged(index, 1, 2);
            }
        }

        /// <summary>
        /// Signed form of SetUInt16, with the same element indexing, dirty handling and byte-order
        /// conversion.
        /// </summary>
        public void SetInt16(Int32 index, Int16 value, bool setDirtyFlag = true)
        {
            bool validSetting = true;
            bool alreadyDirty = false;

            _databaseMutex.WaitOne();

            if(!setDirtyFlag)
            {
                for(int i=0; i<2; i++)
                {
                    if(_databaseDirtyBytes.Contains((index * 2) + i))
                    {
                        alreadyDirty = true;
                    }
                }
            }

            if(!alreadyDirty)
            {
                // Only need to convert endianness if the reader machine endianness is different from the device endianness
                if((BitConverter.IsLittleEndian  && OnlineDevice != null && OnlineDevice.DeviceEndianness == SytarexDeviceEndianness.BIG_ENDIAN) ||
                   (!BitConverter.IsLittleEndian && OnlineDevice != null && OnlineDevice.DeviceEndianness == SytarexDeviceEndianness.LITTLE_ENDIAN))
                {
                    if(DiagnosticsDatabaseSize > 0 && index >= DiagnosticsDatabaseOffsetAddress && (index - DiagnosticsDatabaseOffsetAddress) < (DiagnosticsDatabaseSize/2))
                    {
                        _diagnostics._int16Database[index - DiagnosticsDatabaseOffsetAddress] = BitConverter.ToInt16(BitConverter.GetBytes(value).Reverse().ToArray(), 0);
                    }
                    else if(index >= 0 && index < (DatabaseSize/2))
                    {
                        _database._int16Database[index] = BitConverter.ToInt16(BitConverter.GetBytes(value).Reverse().ToArray(), 0);
                    }
                    else
                    {
                        validSetting = false;
                    }
                }
                else
                {
                    if(DiagnosticsDatabaseSize > 0 && index >= DiagnosticsDatabaseOffsetAddress && (index - DiagnosticsDatabaseOffsetAddress) < (DiagnosticsDatabaseSize/2))
                    {
                        _diagnostics._int16Database[index - DiagnosticsDatabaseOffsetAddress] = value;
                    }
                    else if(index >= 0 && index < (DatabaseSize/2))
                    {
                        _database._int16Database[index] = value;
                    }
                    else
                    {
                        validSetting = false;
                    }
                }
            }

            if(validSetting)
            {
                // Only do the following for valid settings
                if(setDirtyFlag)
                {
                    for(int i=0; i<2; i++)
                    {
                        if(!_databaseDirtyBytes.Contains((index * 2) + i))
                        {
                            _databaseDirtyBytes.Add((index * 2) + i);
                        }
                    }
                    _databaseDirty.Set();
                }
            }

            _databaseMutex.ReleaseMutex();

            // Only raise database data changed for valid settings
            if(validSetting)
            {
                RaiseDatabaseDataChanged(index, 1, 2);
            }
        }

        /// <summary>
        /// Four-byte form of SetUInt16: element 2 covers bytes 8 to 11. A read-back is stored only
        /// if all four are clean, and a local edit marks all four dirty.
        /// </summary>
        public void SetUInt32(Int32 index, UInt32 value, bool setDirtyFlag = true)
        {
            bool validSetting = true;
            bool alreadyDirty = false;

            _databaseMutex.WaitOne();

            if(!setDirtyFlag)
            {
                for(int i=0; i<4; i++)
                {
                    if(_databaseDirtyBytes.Contains((index * 4) + i))
                    {
                        alreadyDirty = true;
                    }
                }
            }

            if(!alreadyDirty)
            {
                // Only need to convert endianness if the reader machine endianness is different from the device endianness
                if((BitConverter.IsLittleEndian  && OnlineDevice != null && OnlineDevice.DeviceEndianness == SytarexDeviceEndianness.BIG_ENDIAN) ||
                   (!BitConverter.IsLittleEndian && OnlineDevice != null && OnlineDevice.DeviceEndianness == SytarexDeviceEndianness.LITTLE_ENDIAN))
                {
                    if(DiagnosticsDatabaseSize > 0 && index >= DiagnosticsDatabaseOffsetAddress && (index - DiagnosticsDatabaseOffsetAddress) < (DiagnosticsDatabaseSize/4))
                    {
                        _diagnostics._uint32Database[index - DiagnosticsDatabaseOffsetAddress] = BitConverter.ToUInt32(BitConverter.GetBytes(value).Reverse().ToArray(), 0);
                    }
                    else if(index >= 0 && index < (DatabaseSize/4))
                    {
                        _database._uint32Database[index] = BitConverter.ToUInt32(BitConverter.GetBytes(value).Reverse().ToArray(), 0);
                    }
                    else
                    {
                        validSetting = false;
                    }
                }
                else
                {
                    if(DiagnosticsDatabaseSize > 0 && index >= DiagnosticsDatabaseOffsetAddress && (index - DiagnosticsDatabaseOffsetAddress) < (DiagnosticsDatabaseSize/4))
                    {
                        _diagnostics._uint32Database[index - DiagnosticsDatabaseOffsetAddress] = value;
                    }
                    else if(index >= 0 && index < (DatabaseSize/4))
                    {
                        _database._uint32Database[index] = value;
                    }
                    else
                    {
                        validSetting = false;
                    }
                }
            }

            if(validSetting)
            {
                // Only do the following for valid settings
                if(setDirtyFlag)
                {
                    for(int i=0; i<4; i++)
                    {
                        if(!_databaseDirtyBytes.Contains((index * 4) + i))
                        {
                            _databaseDirtyBytes.Add((index * 4) + i);
                        }
                    }
                    _databaseDirty.Set();
                }
            }

            _databaseMutex.ReleaseMutex();

            // Only raise database data changed for valid settings
            if(validSetting)
            {
                RaiseDatabaseDataChanged(index, 1, 4);
            }
        }

        /// <summary>
        /// Signed form of SetUInt32, with the same indexing, swap and dirty rules.
        /// </summary>
        public void SetInt32(Int32 index, Int32 value, bool setDirtyFlag = true)
        {
            bool validSetting = true;
            bool alreadyDirty = false;

            _databaseMutex.WaitOne();

            if(!setDirtyFlag)
            {
                for(int i=0; i<4; i++)
                {
                    if(_databaseDirtyBytes.Contains((index * 4) + i))
                    {
                        alreadyDirty = true;
                    }
                }
            }

            if(!alreadyDirty)
            {
                // Only need to convert endianness if the reader machine endianness is different from the device endianness
                if((BitConverter.IsLittleEndian  && OnlineDevice != null && OnlineDevice.DeviceEndianness == SytarexDeviceEndianness.BIG_ENDIAN) ||
                   (!BitConverter.IsLittleEndian && OnlineDevice != null && OnlineDevice.DeviceEndianness == SytarexDeviceEndianness.LITTLE_ENDIAN))
                {
                    if(DiagnosticsDatabaseSize > 0 && index >= DiagnosticsDatabaseOffsetAddress && (index - DiagnosticsDatabaseOffsetAddress) < (DiagnosticsDatabaseSize/4))
                    {
                        _diagnostics._int32Database[index - DiagnosticsDatabaseOffsetAddress] = BitConverter.ToInt32(BitConverter.GetBytes(value).Reverse().ToArray(), 0);
                    }
                    else if(index >= 0 && index < (DatabaseSize/4))
                    {
                        _database._int32Database[index] = BitConverter.ToInt32(BitConverter.GetBytes(value).Reverse().ToArray(), 0);
                    }
                    else
                    {
                        validSetting = false;
                    }
                }
                else
                {
                    if(DiagnosticsDatabaseSize > 0 && index >= DiagnosticsDatabaseOffsetAddress && (index - DiagnosticsDatabaseOffsetAddress) < (DiagnosticsDatabaseSize/4))
                    {
                        _diagnostics._int32Database[index - DiagnosticsDatabaseOffsetAddress] = value;
                    }
                    else if(index >= 0 && index < (DatabaseSize/4))
                    {
                        _database._int32Database[index] = value;
                    }
                    else
                    {
                        validSetting = false;
                    }
                }
            }

            if(validSetting)
            {
                // Only do the following for valid settings
                if(setDirtyFlag)
                {
                    for(int i=0; i<4; i++)
                    {
                        if(!_databaseDirtyBytes.Contains((index * 4) + i))
                        {
                            _databaseDirtyBytes.Add((index * 4) + i);
                        }
                    }
                    _databaseDirty.Set();
                }
            }

            _databaseMutex.ReleaseMutex();

            // Only raise database data changed for valid settings
            if(validSetting)
            {
                RaiseDatabaseDataChanged(index, 1, 4);
            }
        }

        /// <summary>
        /// Stores a float through the float view. In the swap case the four raw bytes are reversed,
        /// matching GetFloat, so a value written and then read round-trips bit for bit.
        /// </summary>
        public void SetFloat(Int32 index, float value, bool setDirtyFlag = true)
        {
            bool validSetting = true;
            bool alreadyDirty = false;

            _databaseMutex.WaitOne();

            if(!setDirtyFlag)
            {
                for(int i=0; i<4; i++)
                {
                    if(_databaseDirtyBytes.Contains((index * 4) + i))
                    {
                        alreadyDirty = true;
                    }
                }
            }

            if(!alreadyDirty)
            {
                // Only need to convert endianness if the reader machine endianness is different from the device endianness
                if((BitConverter.IsLittleEndian  && OnlineDevice != null && OnlineDevice.DeviceEndianness == SytarexDeviceEndianness.BIG_ENDIAN) ||
                   (!BitConverter.IsLittleEndian && OnlineDevice != null && OnlineDevice.DeviceEndianness == SytarexDeviceEndianness.LITTLE_ENDIAN))
                {
                    if(DiagnosticsDatabaseSize > 0 && index >= DiagnosticsDatabaseOffsetAddress && (index - DiagnosticsDatabaseOffsetAddress) < (DiagnosticsDatabaseSize/4))
                    {
                        _diagnostics._floatDatabase[index - DiagnosticsDatabaseOffsetAddress] = BitConverter.ToSingle(BitConverter.GetBytes(value).Reverse().ToArray(), 0);
                    }
                    else if(index >= 0 && index < (DatabaseSize/4))
                    {
                        _database._floatDatabase[index] = BitConverter.ToSingle(BitConverter.GetBytes(value).Reverse().ToArray(), 0);
                    }
                    else
                    {
                        validSetting = false;
                    }
                }
                else
                {
                    if(DiagnosticsDatabaseSize > 0 && index >= DiagnosticsDatabaseOffsetAddress && (index - DiagnosticsDatabaseOffsetAddress) < (DiagnosticsDatabaseSize/4))
                    {
                        _diagnostics._floatDatabase[index - DiagnosticsDatabaseOffsetAddress] = value;
                    }
                    else if(index >= 0 && index < (DatabaseSize/4))
                    {
                        _database._floatDatabase[index] = value;
                    }
                    else
                    {
                        validSetting = false;
                    }
                }
            }

            if(validSetting)
            {
                // Only do the following for valid settings
                if(setDirtyFlag)
                {
                    for(int i=0; i<4; i++)
                    {
                        if(!_databaseDirtyBytes.Contains((index * 4) + i))
                        {
                            _databaseDirtyBytes.Add((index * 4) + i);
                        }
                    }
                    _databaseDirty.Set();
                }
            }

            _databaseMutex.ReleaseMutex();

            // Only raise database data changed for valid settings
            if(validSetting)
            {
                RaiseDatabaseDataChanged(index, 1, 4);
            }
        }

        /// <summary>
        /// Writes exactly length bytes from index: the string's ASCII bytes first, then zeros to
        /// fill the field; characters past length are dropped. Example: SetAscii(10, 4, "AB")
        /// stores 'A', 'B', 0, 0 at bytes 10 to 13, while "ABCDEF" stores only "ABCD". Dirty rules
        /// match SetBytes.
        /// </summary>
        public void SetAscii(Int32 index, Int32 length, String value, bool setDirtyFlag = true)
        {
            // Encoding.ASCII replaces characters outside 0 to 127 with '?'.
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(value);

            if(DiagnosticsDatabaseSize > 0 && index >= DiagnosticsDatabaseOffsetAddress && (index - DiagnosticsDatabaseOffsetAddress) < DiagnosticsDatabaseSize)
            {
                if((index - DiagnosticsDatabaseOffsetAddress) + length > DiagnosticsDatabaseSize)
                {
                    length = DiagnosticsDatabaseSize - (index - DiagnosticsDatabaseOffsetAddress);
                }
            }
            else if(index >= 0 && index < DatabaseSize)
            {
                if(index + length > DatabaseSize)
                {
                    length = DatabaseSize - index;
                }
            }
            else
            {
                // Outside both regions, nothing is written and no event is raised.
                length = 0;
            }

            if(length > 0)
            {
                _databaseMutex.WaitOne();

                // Set all the values
                for(int i=0; i<length; i++)
                {
                    // Only reset the dirty flag if we are initializing the database
                    if(setDirtyFlag || !_databaseDirtyBytes.Contains(index + i))
                    {
                        // Check if this setting is part of the diagnostics database
                        if(DiagnosticsDatabaseSize > 0 && (index + i) >= DiagnosticsDatabaseOffsetAddress && ((index - DiagnosticsDatabaseOffsetAddress) + i) < DiagnosticsDatabaseSize)
                        {
                            // i indexes both the field and the string's bytes, so positions past
                            // the end of the string get 0.
                            if(i < bytes.Length)
                            {
                                _diagnostics._uint8Database[(index - DiagnosticsDatabaseOffsetAddress) + i] = bytes[i];
                            }
                            else
                            {
                                _diagnostics._uint8Database[(index - DiagnosticsDatabaseOffsetAddress) + i] = 0;
                            }
                        }
                        // Check if this setting is part of the normal database
                        else if(((index + i) >= 0 && (index + i) < DatabaseSize))
                        {
                            if(i < bytes.Length)
                            {
                                _database._uint8Database[index + i] = bytes[i];
                            }
                            else
                            {
                                _database._uint8Database[index + i] = 0;
                            }
                        }

                        // Set the dirty flag, only do this if this setting updated is not from the verifier
                        if(setDirtyFlag && !_databaseDirtyBytes.Contains(index + i))
                        {
                            _databaseDirtyBytes.Add(index + i);
                        }
                    }
                }

                // Set the global dirty flag only if this update is not from the verifier
                if(setDirtyFlag)
                {
                    _databaseDirty.Set();
                }

                _databaseMutex.ReleaseMutex();

                RaiseDatabaseDataChanged(index, length, 1);
            }
        }

        /// <summary>
        /// Converts element units to bytes. SetUInt32(2, ...) passes (2, 1, 4), which becomes
        /// offset 8 and length 4, while SetBytes and SetAscii pass (index, length, 1) unchanged.
        /// </summary>
        private void RaiseDatabaseDataChanged(Int32 elementIndex, Int32 numElements, Int32 elementSize)
        {
            if(DatabaseDataChanged != null)
            {
                DatabaseDataChanged(new DatabaseDataChangedEventArgs(elementIndex * elementSize, numElements * elementSize));
            }
        }

        /// <summary>
        /// Body of the sync thread. Each pass snapshots the settings under _thisLock and then works
        /// without holding it. Unless suspended or the device is not ready, it writes dirty bytes
        /// when the previous wait saw a signal or the previous pass failed. It then reads the sync
        /// range in SYNC_VALUES mode, reads 16 bytes at each diagnostics address, and records the
        /// outcome.
        /// </summary>
        private void SyncOnlineDatabase()
        {
            bool                     dataReadOk;
            DatabaseSyncMethods      syncMethod;
            Int32                    syncStartAddress;
            Int32                    syncLength;
            List<Int32>              syncAddresses;
            IccOnlineDevice          onlineDevice;
            bool                     commErr;
            // Starts false, so the first pass only reads. Edits made before the thread started
            // left the event set, so the first wait returns at once and the second pass writes
            // them.
            bool                     initializeVerify = false;

            while(true)
            {
                lock(_thisLock)
                {
                    // Check if this database sync thread is valid, or if we must terminate
                    if(Thread.CurrentThread.Equals(_databaseReaderThread) && DatabaseSyncEnabled && OnlineDevice != null && OnlineDevice.IsOnline && !OnlineDevice.IsBootloader())
                    {
                        onlineDevice      = OnlineDevice;
                        syncMethod        = DatabaseSyncMethod;
                        syncStartAddress  = SyncStartAddress;
                        syncLength        = SyncLength;
                        // A copy, so AddDiagnosticsAddress and RemoveDiagnosticsAddress can change
                        // the list while this pass iterates over it.
                        syncAddresses     = new List<Int32>(_diagnosticsAddresses);
                    }
                    else
                    {
                        break;
                    }
                }

                // Reset on each pass. When suspension short-circuits CheckDeviceReady, it stays
                // false, so a suspended loop reports no error.
                commErr = false;

                if(!DatabaseSyncSuspend && CheckDeviceReady(onlineDevice, out commErr))
                {
                    dataReadOk = true;

                    // A failed write leaves dataReadOk false, which skips both reads below for
                    // this pass.
                    if(initializeVerify)
                    {
                        // Write out any dirty settings
                        dataReadOk = WriteDirtyDatabaseBytes(onlineDevice);
                    }


                    // Read the database
                    if(dataReadOk && syncMethod == DatabaseSyncMethods.SYNC_VALUES && syncLength > 0)
                    {
                        // Read-backs go through SetBytes with dirty tracking off, so bytes edited
                        // locally since the dirty list was copied keep their local values.
                        dataReadOk = ReadOnlineDatabaseBytes(onlineDevice, syncStartAddress, syncLength);
                    }

                    // Read the diagnostics addresses
                    if(dataReadOk)
                    {
                        foreach(int diagnosticAddress in syncAddresses)
                        {
                            // A diagnostics address outside both regions makes
                            // ReadOnlineDatabaseBytes return false. That pass then reports a sync
                            // error, and the next pass runs the dirty write again.
                            dataReadOk = ReadOnlineDatabaseBytes(onlineDevice, diagnosticAddress, 16);
                            if(!dataReadOk)
                            {
                                break;
                            }
                        }
                    }

                    // These setters raise PropertyChanged only on a change, so passes in a steady
                    // state raise nothing.
                    DatabaseSyncError    = !dataReadOk;
                    DatabaseSynchronized = dataReadOk;

                    // Waits up to 100 ms. This paces the loop and also reports whether a setter
                    // signalled dirty data in the meantime, which triggers a write on the next
                    // pass. A failed pass writes again too, for the bytes it could not write.
                    initializeVerify = _databaseDirty.WaitOne(100) || !dataReadOk;
                }
                else
                {
                    // commErr from CheckDeviceReady distinguishes a lost connection, which is an
                    // error, from a device that is merely not ready, which is not.
                    DatabaseSyncError    = commErr;
                    DatabaseSynchronized = false;

                    // Keeps this branch at the same 100 ms pace as the wait in the branch above.
                    Thread.Sleep(100);
                }
            }

            lock(_thisLock)
            {
                // Only the thread that is still recorded clears the field and the flags. An older
                // loop replaced by a newer thread exits without touching the newer thread's state.
                if(Thread.CurrentThread.Equals(_databaseReaderThread))
                {
                    // Clean up the thread instance
                    _databaseReaderThread = null;

                    DatabaseSyncError    = false;
                    DatabaseSynchronized = false;
                }
            }
        }

        /// <summary>
        /// Reads length bytes from the device at byte address address and stores them locally
        /// without marking anything dirty. Returns false when the device is missing or not
        /// CONNECTED_READY, when length is not positive, when the address is outside both regions,
        /// or when the device read fails or returns no bytes.
        /// </summary>
        private bool ReadOnlineDatabaseBytes(IccOnlineDevice device, Int32 address, int length)
        {
            bool dataReadOk = false;

            // Make sure we are in a sane state
            if(device != null &&
               device.DataInterface.GetConnectionStatus() == Device_Interfaces.InterfaceConnectionStatus.CONNECTED_READY &&
               length > 0 &&
               ((DiagnosticsDatabaseSize > 0 && address >= DiagnosticsDatabaseOffsetAddress && (address - DiagnosticsDatabaseOffsetAddress) < DiagnosticsDatabaseSize) ||
               (address >= 0 && address < DatabaseSize)))
            {
                // Example: with DatabaseSize 256, address 250 and length 16, the read is cut to 6
                // bytes so the local copy stays inside the image.
                if((DiagnosticsDatabaseSize > 0 && address >= DiagnosticsDatabaseOffsetAddress && (address - DiagnosticsDatabaseOffsetAddress) < DiagnosticsDatabaseSize &&
                     (address - DiagnosticsDatabaseOffsetAddress) + length > DiagnosticsDatabaseSize) || 
                   (address >= 0 && address < DatabaseSize && (address + length) > DatabaseSize))
                {
                    // Truncate the read length to make sure we don't overflow the array
                    if(DiagnosticsDatabaseSize > 0 && address >= DiagnosticsDatabaseOffsetAddress && (address - DiagnosticsDatabaseOffsetAddress) < DiagnosticsDatabaseSize)
                    {
                        length = DiagnosticsDatabaseSize - (address - DiagnosticsDatabaseOffsetAddress);
                    }
                    else
                    {
                        length = DatabaseSize - address;
                    }
                }
                
                // Calculate the database access address
                int readAddress;

                // Only the address is converted to device units; the length passed to the device
                // stays in bytes.
                switch(DatabaseAccessType)
                {
                    case DatabaseAccessTypes.DWORD_ADDRESSABLE:
                        readAddress = address / 4;
                        break;
                    case DatabaseAccessTypes.WORD_ADDRESSABLE:
                        readAddress = address / 2;
                        break;
                    case DatabaseAccessTypes.BYTE_ADDRESSABLE:
                    default:
                        readAddress = address;
                        break;
                }

                byte[] dbBytes;

                // Attempt to open a connection and read the database
                if(device.DataInterface.ReadDeviceData((UInt32)readAddress, (UInt32)length, out dbBytes) && dbBytes != null && dbBytes.Length > 0)
                {
                    dataReadOk = true;

                    // Stores as many bytes as the device returned, starting at the original byte
                    // address. SetBytes clamps them again to the region.
                    SetBytes(address, dbBytes, false);
                }
            }

            return dataReadOk;
        }

        /// <summary>
        /// Sends the local bytes of one run to the device. It first aligns the start down to an
        /// access unit. It then checks and clamps the range the same way ReadOnlineDatabaseBytes
        /// does, fetches the current local bytes with GetBytes, and writes them at the device unit
        /// address.
        /// </summary>
        private bool WriteOnlineDatabaseBytes(IccOnlineDevice device, Int32 address, int length)
        {
            bool dataWriteOk = false;

            // The device address counts access units, so a run that starts inside a unit starts
            // at that unit with its local bytes. Byte 5 of a WORD device is written as bytes 4
            // and 5 at address 2.
            int unitSize = DatabaseAccessType == DatabaseAccessTypes.DWORD_ADDRESSABLE ? 4 : (DatabaseAccessType == DatabaseAccessTypes.WORD_ADDRESSABLE ? 2 : 1);
            length  += address % unitSize;
            address -= address % unitSize;

            // Make sure we are in a sane state
            if(device != null &&
               device.DataInterface.GetConnectionStatus() == Device_Interfaces.InterfaceConnectionStatus.CONNECTED_READY &&
               length > 0 &&
               ((DiagnosticsDatabaseSize > 0 && address >= DiagnosticsDatabaseOffsetAddress && (address - DiagnosticsDatabaseOffsetAddress) < DiagnosticsDatabaseSize) ||
               (address >= 0 && address < DatabaseSize)))
            {
                // Clamping happens after alignment, so it is the widened run that gets cut at the
                // end of its region.
                if((DiagnosticsDatabaseSize > 0 && address >= DiagnosticsDatabaseOffsetAddress && (address - DiagnosticsDatabaseOffsetAddress) < DiagnosticsDatabaseSize &&
                     (address - DiagnosticsDatabaseOffsetAddress) + length > DiagnosticsDatabaseSize) || 
                   (address >= 0 && address < DatabaseSize && (address + length) > DatabaseSize))
                {
                    // Truncate the write length to make sure we don't overflow the array
                    if(DiagnosticsDatabaseSize > 0 && address >= DiagnosticsDatabaseOffsetAddress && (address - DiagnosticsDatabaseOffsetAddress) < DiagnosticsDatabaseSize)
                    {
                        length = DiagnosticsDatabaseSize - (address - DiagnosticsDatabaseOffsetAddress);
                    }
                    else
                    {
                        length = DatabaseSize - address;
                    }
                }
                
                // Calculate the database access address
                int writeAddress;
                // GetBytes takes the mutex itself and copies the bytes as they are at this moment.
                // An edit made after the dirty list was copied is therefore sent with its newer
                // value.
                byte[] dbBytes = GetBytes(address, length);

                if(dbBytes != null && dbBytes.Length > 0)
                {
                    // Example: on a WORD device, an aligned run at byte 8 is written at device
                    // address 4.
                    switch(DatabaseAccessType)
                    {
                        case DatabaseAccessTypes.DWORD_ADDRESSABLE:
                            writeAddress = address / 4;
                            break;
                        case DatabaseAccessTypes.WORD_ADDRESSABLE:
                            writeAddress = address / 2;
                            break;
                        case DatabaseAccessTypes.BYTE_ADDRESSABLE:
                        default:
                            writeAddress = address;
                            break;
                    }

                    // Attempt to write the database
                    dataWriteOk = device.DataInterface.WriteDeviceData((UInt32)writeAddress, (UInt32)length, dbBytes);
                }
            }

            return dataWriteOk;
        }

        /// <summary>
        /// Sends every dirty byte to the device as contiguous runs and returns whether every write
        /// succeeded. With no dirty bytes, nothing is written and the result is true.
        /// </summary>
        private bool WriteDirtyDatabaseBytes(IccOnlineDevice device)
        {
            bool dataWriteOk = true;
            // lastAddress is the start of the run being built and serialLength its length so far.
            int? lastAddress = null;
            int serialLength = 0;

            _databaseMutex.WaitOne();
            // The list is copied and cleared before anything is written. Bytes from a run that
            // fails on are put back below.
            List<Int32> dirtyBytes = new List<Int32>(_databaseDirtyBytes);
            _databaseDirtyBytes.Clear();
            // Clears any signal raised before the copy, so the loop's next wait reports only edits
            // made after it.
            _databaseDirty.Reset();
            _databaseMutex.ReleaseMutex();
            // Sorting lets a single pass join adjacent offsets. For example, {7, 3, 4, 5} becomes
            // 3, 4, 5, 7, which is sent as a 3-byte run at 3 and then a 1-byte run at 7.
            dirtyBytes.Sort();

            foreach(var address in dirtyBytes)
            {
                // Check if this address is continuous with the last address
                if(lastAddress != null)
                {
                    // lastAddress + serialLength is the next offset the current run would cover.
                    // With lastAddress 3 and length 2, offset 5 extends the run to length 3.
                    if(address == (lastAddress + serialLength))
                    {
                        serialLength++;
                    }
                    else
                    {
                        // On a write failure the loop stops at the failed run. The final write
                        // below is skipped because serialLength is cleared.
                        dataWriteOk = WriteOnlineDatabaseBytes(device, (int)lastAddress, serialLength);
                        if(!dataWriteOk)
                        {
                            serialLength = 0;
                            break;
                        }

                        lastAddress = address;
                        serialLength = 1;
                    }
                }
                else
                {
                    lastAddress = address;
                    serialLength = 1;
                }
            }

            // Sends the last run, which the loop leaves open because no later offset closes it.
            if(lastAddress != null && serialLength > 0)
            {
                dataWriteOk = WriteOnlineDatabaseBytes(device, (int)lastAddress, serialLength);
            }

            // The bytes from the failed run on stay dirty, so the next pass writes them again and
            // read-backs keep their local values.
            if(!dataWriteOk)
            {
                _databaseMutex.WaitOne();
                // Only offsets from the failed run's start upward are put back, and offsets a
                // setter has added again since the clear are skipped. Example: if the run at 3
                // fails, 3, 4, 5 and 7 return; if only the run at 7 fails, just 7 returns.
                _databaseDirtyBytes.AddRange(dirtyBytes.Where(dirtyAddress => dirtyAddress >= lastAddress && !_databaseDirtyBytes.Contains(dirtyAddress)).ToList());
                _databaseMutex.ReleaseMutex();
            }

            return dataWriteOk;
        }

        /// <summary>
        /// Decides whether the sync loop may talk to the device now; true needs a CONNECTED_READY
        /// data interface, plus extra checks for ProductId 1025. commErr stays true for a null
        /// device or a status other than CONNECTED_READY or CONNECTED_NOT_READY. For ProductId 1025
        /// it is also true when the management interface is not ready or its status cannot be read.
        /// </summary>
        private bool CheckDeviceReady(IccOnlineDevice device, out bool commErr)
        {
            bool deviceReady           = false;
            commErr                    = true;

            if(device != null)
            {
                if(device.DataInterface.CanDoInterfaceOperations)
                {
                    bool   commStatus;
                    Device_Interfaces.BaseManagementInterface.SytarexDeviceStatus deviceStatus;

                    // Check that the device is still online
                    Device_Interfaces.InterfaceConnectionStatus deviceStatusCode = device.DataInterface.GetConnectionStatus();
                    if(deviceStatusCode == Device_Interfaces.InterfaceConnectionStatus.CONNECTED_READY)
                    {
                        // A ready data connection clears the error before any product-specific
                        // check can set it again.
                        commErr = false;

                        // Check if this device that needs special operations to access the database
                        if(device.ProductId == 1025u)
                        {
                            // Check if the device is in bootloader or application or warmboot wait mode
                            if(device.ManagementInterface.GetConnectionStatus() != Device_Interfaces.InterfaceConnectionStatus.CONNECTED_READY ||
                               !device.ManagementInterface.GetDeviceStatus(out deviceStatus))
                            {
                                // A management interface that is not ready, or whose device status
                                // cannot be read, counts as a communication error.
                                commErr = true;
                            }
                            else if(deviceStatus != Device_Interfaces.BaseManagementInterface.SytarexDeviceStatus.BOOTLOADER_MODE)
                            {
                                // Any status other than BOOTLOADER_MODE allows the checks to
                                // continue.
                                deviceReady = true;

                                // Revision 4.1 and later, such as 4.1 or 5.0, also query the
                                // coprocessor status, while 4.0 or 3.9 skip it. If that query
                                // itself fails, deviceReady stays true.
                                if(device.MajorRevision > 4 || (device.MajorRevision == 4 && device.MinorRevision >= 1))
                                {
                                    // Check the power-up write and still return false if a write is in progress
                                    if(device.ManagementInterface.GetCoprocessorComStatus(out commStatus))
                                    {
                                        deviceReady = commStatus;
                                    }
                                }

                                // The ping result decides readiness. A failed ping makes the pass
                                // wait without reporting an error, because commErr is already
                                // false here.
                                if(deviceReady)
                                {
                                    // Send ping to make sure the device won't reset while we execute our operations
                                    deviceReady = device.ManagementInterface.PingCoprocessor(100);
                                }
                            }
                        }
                        else
                        {
                            // Device can directly access the database region
                            deviceReady = true;
                        }
                    }
                    else if(deviceStatusCode == Device_Interfaces.InterfaceConnectionStatus.CONNECTED_NOT_READY)
                    {
                        // Connected but not ready: no error, the loop simply waits and tries
                        // again.
                        commErr = false;
                    }
                }
                else
                {
                    // An interface that cannot run operations at all makes the device not ready,
                    // without an error.
                    commErr = false;
                }
            }

            return deviceReady;
        }
    }
}
