#region Using Directives

using ConfigurationStudio.Model;
using GalaSoft.MvvmLight;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

#endregion // Using Directives

namespace ConfigurationStudio.ViewModel
{
    /// <summary>
    /// View model of a device's database: the database itself, the tree items mapped into it and
    /// the way its values are shown.
    /// </summary>
    public class DatabaseViewModel : ViewModelBase
    {
        #region Fields
        /// <summary />
        private int _currentRadix;
        /// <summary />
        private DatabaseModel.DataTypes _currentDataType;
        /// <summary />
        private List<DatabaseValue> _values;

        #endregion // Fields

        #region Properties

        /// <summary />
        public DatabaseModel Model { get; private set; }

        /// <summary />
        public ObservableCollection<MappedItem> MappedItems { get; private set; }

        /// <summary />
        public int CurrentRadix
        {
            get => _currentRadix;
            set => Set(ref _currentRadix, value);
        }

        /// <summary>
        /// Setting it shows the database in values of the new type.
        /// </summary>
        public DatabaseModel.DataTypes CurrentDataType
        {
            get => _currentDataType;
            set
            {
                if (Set(ref _currentDataType, value))
                {
                    Values = CreateValues();
                }
            }
        }

        /// <summary>
        /// The database area as values of CurrentDataType, by address.
        /// </summary>
        public List<DatabaseValue> Values
        {
            get => _values;
            private set => Set(ref _values, value);
        }

        /// <summary>
        /// Diagnostics of the mapped items in the diagnostics area while the device is online.
        /// </summary>
        public ObservableCollection<DiagnosticsObjectViewModel> Diagnostics { get; private set; }

        #endregion // Properties

        #region Constructor

        /// <summary />
        /// <param name="database"></param>
        public DatabaseViewModel(DatabaseModel database)
        {
            Model = database;
            MappedItems = new ObservableCollection<MappedItem>();
            Diagnostics = new ObservableCollection<DiagnosticsObjectViewModel>();
            _currentDataType = DatabaseModel.DataTypes.UInt16;
            _values = CreateValues();

            database.DatabaseDataChanged += HandleDatabaseDataChanged;
        }

        #endregion // Constructor

        #region Methods

        /// <summary />
        /// <param name="item"></param>
        public void RegisterMappedItem(MappedItem item)
        {
            MappedItems.Add(item);
        }

        /// <summary />
        /// <param name="item"></param>
        public void UnregisterMappedItem(MappedItem item)
        {
            MappedItems.Remove(item);
        }

        /// <summary />
        /// <param name="mappings"></param>
        /// <returns></returns>
        public MappedItem FindMappedItem(Dictionary<DatabaseModel.DatabaseMapping.DatabaseMappingTypes, DatabaseModel.DatabaseMapping> mappings)
        {
            // A mapping group keeps its dictionary, so the dictionary identifies the mapped item.
            return MappedItems.FirstOrDefault(item => item.Mapping.DatabaseMappings == mappings);
        }

        /// <summary />
        /// <param name="source"></param>
        public void CopyViewSettings(DatabaseViewModel source)
        {
            CurrentRadix = source.CurrentRadix;
            CurrentDataType = source.CurrentDataType;
        }

        /// <summary>
        /// Gives each mapped item in the diagnostics area its diagnostics view model, whose block
        /// the sync then reads.
        /// </summary>
        public void CreateDiagnostics()
        {
            foreach (MappedItem item in MappedItems.Where(item => Model.DiagnosticsDatabaseSize > 0 && item.StartAddress >= Model.DiagnosticsDatabaseOffsetAddress))
            {
                Diagnostics.Add(new DiagnosticsObjectViewModel(Model, item));
            }
        }

        /// <summary />
        public void DisposeDiagnostics()
        {
            foreach (DiagnosticsObjectViewModel diagnostics in Diagnostics)
            {
                diagnostics.Dispose();
            }
            Diagnostics.Clear();
        }

        /// <summary>
        /// The low bits of a data type are its size in bytes.
        /// </summary>
        private List<DatabaseValue> CreateValues()
        {
            int size = (int)CurrentDataType & 0x0F;

            return Enumerable.Range(0, Model.DatabaseSize / size).Select(index => new DatabaseValue(Model, CurrentDataType, index * size)).ToList();
        }

        /// <summary>
        /// Raised on the sync thread too; the values in the changed bytes are refreshed.
        /// </summary>
        private void HandleDatabaseDataChanged(DatabaseDataChangedEventArgs e)
        {
            List<DatabaseValue> values = Values;
            int size = (int)CurrentDataType & 0x0F;

            for (int index = e.StartAddress / size; index < Math.Min(values.Count, (e.StartAddress + e.NumBytes + size - 1) / size); index++)
            {
                values[index].Refresh();
            }
        }

        #endregion // Methods

        #region Helper Classes

        /// <summary>
        /// One mapping group of a tree item in the database. Index and StartAddress follow the
        /// settings the mappings read, and raise their change when a setting changes them.
        /// </summary>
        public class MappedItem : ObservableObject
        {
            /// <summary />
            private readonly string _name;
            /// <summary />
            private int _index;
            /// <summary />
            private int _startAddress;

            /// <summary />
            public DatabaseViewModel Database { get; private set; }

            /// <summary />
            public ProjectTreeItemViewModel Item { get; private set; }

            /// <summary />
            public DatabaseModel.DatabaseMappingGroup Mapping { get; private set; }

            /// <summary />
            public int Index
            {
                get => _index;
                private set => Set(ref _index, value);
            }

            /// <summary>
            /// Byte address of the item's data: the mapped database address less the database's
            /// address offset, times its address divisor. Diagnostics are mapped at their address in
            /// the diagnostics area, which lies above the database area.
            /// </summary>
            public int StartAddress
            {
                get => _startAddress;
                private set => Set(ref _startAddress, value);
            }

            /// <summary />
            public MappedItem(DatabaseViewModel database, string name, ProjectTreeItemViewModel item, DatabaseModel.DatabaseMappingGroup mapping, List<SettingViewModel> settings)
            {
                _name = name;
                Database = database;
                Item = item;
                Mapping = mapping;

                foreach (SettingViewModel setting in settings)
                {
                    setting.PropertyChanged += HandleSettingChanged;
                }

                Update();
            }

            /// <summary />
            public override string ToString()
            {
                return _name;
            }

            /// <summary />
            private void Update()
            {
                DatabaseModel database = Database.Model;
                Index = GetMappingValue(DatabaseModel.DatabaseMapping.DatabaseMappingTypes.Index);
                StartAddress = (GetMappingValue(DatabaseModel.DatabaseMapping.DatabaseMappingTypes.DatabaseAddress) - database.DatabaseAddressOffset) * database.DatabaseAddressDivisor;
            }

            /// <summary />
            private int GetMappingValue(DatabaseModel.DatabaseMapping.DatabaseMappingTypes type)
            {
                // An absent mapping gives 0.
                if (Mapping.DatabaseMappings.TryGetValue(type, out DatabaseModel.DatabaseMapping mapping))
                {
                    return mapping.IsFixedValue ? mapping.FixedValue : mapping.ConvertValueFunction(mapping.ValueSetting.CurrentValue);
                }

                return 0;
            }

            /// <summary />
            private void HandleSettingChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == nameof(SettingViewModel.SettingValue))
                {
                    Update();
                }
            }
        }

        /// <summary>
        /// One value of the database area in a data type; an edited value is marked dirty, so the
        /// sync writes it to the device.
        /// </summary>
        public class DatabaseValue : ObservableObject
        {
            /// <summary />
            private readonly DatabaseModel _database;
            /// <summary />
            private readonly DatabaseModel.DataTypes _dataType;
            /// <summary />
            private object _shownValue;

            /// <summary>
            /// Byte address in the database area.
            /// </summary>
            public int Address { get; private set; }

            /// <summary>
            /// Typed as the data type, as the radix converter reads and writes it.
            /// </summary>
            public object Value
            {
                get
                {
                    switch (_dataType)
                    {
                        case DatabaseModel.DataTypes.Int8: return _database.GetInt8(Address);
                        case DatabaseModel.DataTypes.UInt16: return _database.GetUInt16(Address / 2);
                        case DatabaseModel.DataTypes.Int16: return _database.GetInt16(Address / 2);
                        case DatabaseModel.DataTypes.UInt32: return _database.GetUInt32(Address / 4);
                        case DatabaseModel.DataTypes.Int32: return _database.GetInt32(Address / 4);
                        case DatabaseModel.DataTypes.Float: return _database.GetFloat(Address / 4);
                        default: return _database.GetUInt8(Address);
                    }
                }
                set
                {
                    switch (_dataType)
                    {
                        case DatabaseModel.DataTypes.Int8: _database.SetInt8(Address, (sbyte)value); break;
                        case DatabaseModel.DataTypes.UInt16: _database.SetUInt16(Address / 2, (ushort)value); break;
                        case DatabaseModel.DataTypes.Int16: _database.SetInt16(Address / 2, (short)value); break;
                        case DatabaseModel.DataTypes.UInt32: _database.SetUInt32(Address / 4, (uint)value); break;
                        case DatabaseModel.DataTypes.Int32: _database.SetInt32(Address / 4, (int)value); break;
                        case DatabaseModel.DataTypes.Float: _database.SetFloat(Address / 4, (float)value); break;
                        default: _database.SetUInt8(Address, (byte)value); break;
                    }
                }
            }

            /// <summary />
            public DatabaseValue(DatabaseModel database, DatabaseModel.DataTypes dataType, int address)
            {
                _database = database;
                _dataType = dataType;
                Address = address;
            }

            /// <summary>
            /// Raises the change of Value only when it differs from the value last raised, so the
            /// read-backs of the sync do not overwrite an edit in progress.
            /// </summary>
            public void Refresh()
            {
                object value = Value;

                if (!value.Equals(_shownValue))
                {
                    _shownValue = value;
                    RaisePropertyChanged(nameof(Value));
                }
            }
        }

        #endregion // Helper Classes
    }
}
