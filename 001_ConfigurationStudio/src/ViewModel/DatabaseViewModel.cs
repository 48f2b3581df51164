#region Using Directives

using ConfigurationStudio.Model;
using GalaSoft.MvvmLight;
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

        /// <summary />
        public DatabaseModel.DataTypes CurrentDataType
        {
            get => _currentDataType;
            set => Set(ref _currentDataType, value);
        }

        #endregion // Properties

        #region Constructor

        /// <summary />
        /// <param name="database"></param>
        public DatabaseViewModel(DatabaseModel database)
        {
            Model = database;
            MappedItems = new ObservableCollection<MappedItem>();
            _currentDataType = DatabaseModel.DataTypes.UInt16;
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
            /// address offset, times its address divisor; diagnostics data lies in the diagnostics
            /// area.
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
                int address = (GetMappingValue(DatabaseModel.DatabaseMapping.DatabaseMappingTypes.DatabaseAddress) - database.DatabaseAddressOffset) * database.DatabaseAddressDivisor;

                if (GetMappingValue(DatabaseModel.DatabaseMapping.DatabaseMappingTypes.DataType) == (int)DatabaseModel.DataTypes.Diagnostics)
                {
                    address += database.DiagnosticsDatabaseOffsetAddress;
                }

                Index = GetMappingValue(DatabaseModel.DatabaseMapping.DatabaseMappingTypes.Index);
                StartAddress = address;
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

        #endregion // Helper Classes
    }
}
