#region Using Directives

using ConfigurationStudio.Model;
using GalaSoft.MvvmLight;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;

#endregion // Using Directives

namespace ConfigurationStudio.ViewModel
{
    /// <summary>
    /// View model of one setting of a tree item: its value with the errors of its own validation
    /// and of the item's validations, and its links to the settings it depends on or is bound to.
    /// </summary>
    public class SettingViewModel : ViewModelBase, INotifyDataErrorInfo
    {
        #region Fields
        /// <summary>
        /// Key of the errors of the setting's own validation functions, kept apart from the ids of
        /// the item validations.
        /// </summary>
        private const uint SETTING_VALIDATION_ID = Customizable.NO_ID;
        /// <summary />
        private readonly SettingModel _setting;
        /// <summary />
        private readonly Dictionary<uint, ObservableCollection<ProjectTreeItemViewModel.ProjectTreeItemError>> _currentErrors;
        /// <summary />
        private object _lastValue;

        #endregion // Fields

        #region Events

        /// <summary />
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        #endregion // Events

        #region Properties

        /// <summary />
        public string SettingName => _setting.SettingName;

        /// <summary />
        public string SettingDescription => _setting.SettingDescription;

        /// <summary />
        public string GroupName => _setting.GroupName;

        /// <summary />
        public object SettingValue
        {
            get => _setting.CurrentValue;

            set
            {
                _setting.CurrentValue = value;
                UpdateSettingValue();
            }
        }

        /// <summary />
        public SettingModel.SettingValueTypes SettingType => _setting.SettingType;

        /// <summary />
        public SettingModel.SettingCategories SettingCategory => _setting.SettingCategory;

        /// <summary />
        public List<KeyValuePair<string, object>> SelectionOptions => _setting.SelectionOptions;

        /// <summary />
        public List<Tuple<string, string, object>> GroupSelectionOptions => _setting.GroupSelectionOptions;

        /// <summary />
        public List<Tuple<uint, uint>> ValidationMembershipIds => _setting.ValidationMembershipIds;

        /// <summary />
        public bool UseAsItemDisplayName => _setting.UseAsItemDisplayName;

        /// <summary />
        public bool UseAsModuleDisplayName => _setting.UseAsModuleDisplayName;

        /// <summary />
        public bool IsSettingHidden => _setting.IsHidden;

        /// <summary />
        public bool IsSettingReadOnly => _setting.IsReadOnly;

        /// <summary />
        public bool IsSettingNameEnabled => _setting.IsSettingNameEnabled;

        /// <summary />
        public bool IsSettingValueEnabled => _setting.IsSettingValueEnabled;

        /// <summary />
        public bool HasErrors => _currentErrors.Count > 0;

        #endregion // Properties

        #region Constructor

        /// <summary />
        /// <param name="setting"></param>
        public SettingViewModel(SettingModel setting)
        {
            _setting = setting;
            _currentErrors = new Dictionary<uint, ObservableCollection<ProjectTreeItemViewModel.ProjectTreeItemError>>();
            _lastValue = setting.CurrentValue;
        }

        #endregion // Constructor

        #region Methods

        /// <summary />
        /// <param name="setting"></param>
        /// <returns></returns>
        public bool IsCompatible(SettingViewModel setting)
        {
            return setting != null && _setting.IsCompatible(setting._setting);
        }

        /// <summary />
        /// <param name="settings"></param>
        public void RegisterDependencySources(List<SettingViewModel> settings)
        {
            foreach (SettingModel.SettingDependency dependency in _setting.DependencySourceList)
            {
                if (dependency.DependencySources != null)
                {
                    RegisterSources(dependency.DependencySources, settings, HandleDependencySourceChanged);
                }
            }
        }

        /// <summary />
        /// <param name="settings"></param>
        public void UnregisterDependencySources(List<SettingViewModel> settings)
        {
            foreach (SettingViewModel setting in settings)
            {
                setting.PropertyChanged -= HandleDependencySourceChanged;
                setting.PropertyChanged -= HandleValueBindingSourceChanged;
            }
        }

        /// <summary />
        /// <param name="settings"></param>
        public void RegisterValueBindingSources(List<SettingViewModel> settings)
        {
            if (_setting.ValueBinding != null && _setting.ValueBinding.BindingSources != null)
            {
                RegisterSources(_setting.ValueBinding.BindingSources, settings, HandleValueBindingSourceChanged);
            }
        }

        /// <summary />
        public void Validate()
        {
            ValidationResult result = _setting.Validate();

            ClearSettingValueErrors(SETTING_VALIDATION_ID);

            if (!result.IsValid)
            {
                AddSettingValueError(result.ErrorContent as string, SETTING_VALIDATION_ID);
            }
        }

        /// <summary />
        /// <param name="validationId"></param>
        public void ClearSettingValueErrors(uint validationId)
        {
            if (_currentErrors.Remove(validationId))
            {
                RaiseErrorsChanged();
            }
        }

        /// <summary />
        /// <param name="errorMessage"></param>
        /// <param name="validationId"></param>
        public void AddSettingValueError(string errorMessage, uint validationId)
        {
            if (!_currentErrors.ContainsKey(validationId))
            {
                _currentErrors.Add(validationId, new ObservableCollection<ProjectTreeItemViewModel.ProjectTreeItemError>());
            }

            _currentErrors[validationId].Add(new ProjectTreeItemViewModel.ProjectTreeItemError(errorMessage));
            RaiseErrorsChanged();
        }

        /// <summary />
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public IEnumerable GetErrors(string propertyName)
        {
            // Every error is one of the value, so null, empty and "SettingValue" return them all,
            // flat: they are the leaves under the setting's name in the item's error tree.
            ObservableCollection<ProjectTreeItemViewModel.ProjectTreeItemError> errors = new ObservableCollection<ProjectTreeItemViewModel.ProjectTreeItemError>();

            if (string.IsNullOrEmpty(propertyName) || propertyName == nameof(SettingValue))
            {
                foreach (ProjectTreeItemViewModel.ProjectTreeItemError error in _currentErrors.Values.SelectMany(value => value))
                {
                    errors.Add(error);
                }
            }

            return errors;
        }

        /// <summary />
        /// <returns></returns>
        public string GetSettingHeadingString()
        {
            // Grouped settings are told apart by their group, e.g. "Read Address" and "Write
            // Address".
            return GroupName != null ? GroupName + " " + SettingName : SettingName;
        }

        /// <summary />
        /// <returns></returns>
        public string GetSettingValueString()
        {
            // Options show their text, Booleans "Yes" or "No", and hex values their digits, as in
            // the item summary.
            object value = SettingValue;

            switch (SettingType)
            {
                case SettingModel.SettingValueTypes.Boolean:
                    return SafeConvert.ToBoolean(value) ? "Yes" : "No";
                case SettingModel.SettingValueTypes.Selection:
                    return SelectionOptions.Find(selection => selection.Value.EqualsIgnoreType(value)).Key;
                case SettingModel.SettingValueTypes.GroupSelection:
                    return GroupSelectionOptions.Find(selection => selection.Item3.EqualsIgnoreType(value))?.Item2;
                case SettingModel.SettingValueTypes.HexNumber:
                    return string.Format("0x{0:X}", value);
                case SettingModel.SettingValueTypes.HexByteArray:
                    return value != null ? BitConverter.ToString((byte[])value).Replace("-", " ") : null;
                default:
                    return value != null ? value.ToString() : null;
            }
        }

        #endregion // Methods

        #region Privates/Internals

        /// <summary />
        /// <param name="sources"></param>
        /// <param name="settings"></param>
        /// <param name="handler"></param>
        private void RegisterSources(List<SettingModel> sources, List<SettingViewModel> settings, PropertyChangedEventHandler handler)
        {
            // A copied setting still points at the settings of the item it was copied from (the
            // catalog's, at first). Each source is pointed at the matching setting of the list,
            // which is then watched for changes.
            for (int i = 0; i < sources.Count; ++i)
            {
                SettingViewModel source = settings.FirstOrDefault(setting => setting != this && sources[i] != null && setting._setting.IsMatch(sources[i]));

                if (source != null)
                {
                    sources[i] = source._setting;
                    source.PropertyChanged -= handler;
                    source.PropertyChanged += handler;
                }
            }
        }

        /// <summary />
        private void UpdateSettingValue()
        {
            // Validated and raised only when the value differs from the one last raised, so bound
            // settings that feed each other stop once their values settle.
            object value = _setting.CurrentValue;

            if (!Equals(value, _lastValue))
            {
                _lastValue = value;
                Validate();
                RaisePropertyChanged(nameof(SettingValue));
            }
        }

        /// <summary />
        private void RaiseErrorsChanged()
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(nameof(SettingValue)));
            RaisePropertyChanged(nameof(HasErrors));
        }

        /// <summary />
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleDependencySourceChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SettingValue))
            {
                RaisePropertyChanged(nameof(IsSettingNameEnabled));
                RaisePropertyChanged(nameof(IsSettingValueEnabled));
            }
        }

        /// <summary />
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleValueBindingSourceChanged(object sender, PropertyChangedEventArgs e)
        {
            // An on-change binding takes the computed value once; any other binding computes it on
            // every read.
            if (e.PropertyName == nameof(SettingValue))
            {
                if (_setting.ValueBinding.OnChangeOnly)
                {
                    _setting.CurrentValue = _setting.ValueBinding.GetBoundValue();
                }

                UpdateSettingValue();
            }
        }

        #endregion // Privates/Internals
    }
}
