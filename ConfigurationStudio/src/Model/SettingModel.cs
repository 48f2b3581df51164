using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Windows.Controls;

namespace ConfigurationStudio.Model
{
    /// <summary>
    /// Defines a model of the data for a setting.
    /// </summary>
    public class SettingModel
    {
        #region Public Enums

        /// <summary>
        /// Defines the dependency combination for dependencies.
        /// </summary>
        public enum DependencyCombinations
        {
            /// <summary>
            /// Defines that all other settings must be true evaluated.
            /// </summary>
            ALL,

            /// <summary>
            /// Defines that at least one other setting must evaluate to true.
            /// </summary>
            ANY,
        }        

        /// <summary>
        /// Defines the various categories that a setting can belong to.
        /// </summary>
        public enum SettingCategories
        {
            /// <summary>
            /// A setting with no special categorization.
            /// </summary>
            NONE = 0,

            /// <summary>
            /// A setting that defines a child index.
            /// </summary>
            CHILD_INDEX,

            /// <summary>
            /// A setting that defines the lock status of a configuration.
            /// </summary>
            CONFIG_LOCK_EN,

            /// <summary>
            /// A setting that defines the username to login to configuration with.
            /// </summary>
            CONFIG_LOCK_USER,

            /// <summary>
            /// A setting that defines the password to login to configuration with.
            /// </summary>
            CONFIG_LOCK_PASS,

            /// <summary>
            /// A setting that defines the Firewall Rule Address.
            /// </summary>
            FW_RULE_ADDR_EN,

            /// <summary>
            /// A setting that defines the Firewall Rule FC.
            /// </summary>
            FW_RULE_FC_EN,

            /// <summary>
            /// A setting that defines the enabling of Register Discovery for a Firewall Rule.
            /// </summary>
            FW_RULE_REG_DISC_EN,

            /// <summary>
            /// A setting that defines the enabling of value checking.
            /// </summary>
            FW_RULE_VAL_EN,

            /// <summary>
            /// A bitmask section in the ChannelMap.
            /// </summary>
            BITMASK,
        }

        /// <summary>
        /// Defines the varous types of values that a setting can be.
        /// </summary>
        public enum SettingValueTypes
        {
            /// <summary>
            /// The setting value is a text value (string).
            /// </summary>
            Text = 0,

            /// <summary>
            /// The setting value is a number value (integer, double, float, etc. - can also have a fractional part).
            /// </summary>
            Number,

            /// <summary>
            /// The setting value is a hex number (integer).
            /// </summary>
            HexNumber,

            /// <summary>
            /// The setting value is a hex number (integer) that will not show a '0x' prefix in the UI.
            /// </summary>
            HexOnlyNumber,

            /// <summary>
            /// The setting value is an array of bytes (hex formatted).
            /// </summary>
            HexByteArray,

            /// <summary>
            /// The setting value is a floating point number using a '.' as the decimal separator.
            /// </summary>
            FloatingPoint,

            /// <summary>
            /// The setting value is a double (64-bit) floating point number using a '.' as the decimal separator.
            /// </summary>
            Double,

            /// <summary>
            /// The setting value is an IP address.
            /// </summary>
            IpAddress,

            /// <summary>
            /// The setting value is a MAC address.
            /// </summary>
            MacAddress,

            /// <summary>
            /// The setting value is a boolean value.
            /// </summary>
            Boolean,

            /// <summary>
            /// The setting value is a selection from a list of values with corresponding value (pairs).
            /// </summary>
            Selection,

            /// <summary>
            /// The setting value is a selection from a grouped list of values with corresponding value (pairs).
            /// </summary>
            GroupSelection,

            /// <summary>
            /// The setting value is made up of two selections which define an 8-bit value.
            /// </summary>
            BitSelection,

            /// <summary>
            /// The setting value represents a bitmask of some sort.
            /// </summary>
            Bitmask,

            /// <summary>
            /// The setting value is made up of two selections which define a 16-bit value.
            /// </summary>
            BitSelection16,

            /// <summary>
            /// The setting value represents a 16-bit bitmask.
            /// </summary>
            Bitmask16,

            /// <summary>
            /// The setting value is made up of a bitmap image.
            /// </summary>
            Image,
        }

        #endregion // Public Enums

        #region Public Properties

        /// <summary>
        /// Gets the name of the setting.
        /// </summary>
        public string SettingName { get; private set; }

        /// <summary>
        /// Gets or sets the description of the setting.
        /// </summary>
        public string SettingDescription { get; set; }

        /// <summary>
        /// Gets or sets special categorization for the setting.
        /// </summary>
        public SettingCategories SettingCategory { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is used as display name for items in a group.
        /// </summary>
        public bool UseAsItemDisplayName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is used as display name for module trees.
        /// </summary>
        public bool UseAsModuleDisplayName { get; set; }

        /// <summary>
        /// Gets the name of the group that this setting should be organized under.
        /// </summary>
        public string GroupName { get; private set; }

        /// <summary>
        /// Gets or sets the description that should be used for the group.
        /// </summary>
        public string GroupDescription { get; set; }

        /// <summary>
        /// Gets the current value of the setting (may be different than the initial value).
        /// </summary>
        public object CurrentValue
        {
            get
            {
                if (ValueBinding != null && !ValueBinding.OnChangeOnly)
                {
                    bool isCircularBase;
                    // Check for circular dependencies
                    if (SettingBinding.CheckCircularReference(this, out isCircularBase))
                    {
                        // A value-bound setting on one side of a mutual link defers to
                        // GetCircularRefValue so the two getters never read each other endlessly.
                        _currentValue = SettingBinding.GetCircularRefValue(this);
                    }
                    else
                    {
                        // Recomputed on every read, so the stored value is overwritten by whatever
                        // the bound sources give now.
                        _currentValue = this.ValueBinding.GetBoundValue();
                    }                    
                }

                return _currentValue;
            }

            set
            {
                bool isCircularBase;
                if (ValueBinding != null && !ValueBinding.OnChangeOnly)
                {
                    // Check for circular dependencies
                    if (SettingBinding.CheckCircularReference(this, out isCircularBase))
                    {
                        // The base side (lower id) only stores the value below; the other side
                        // first pushes it through to its partner's stored value.
                        if (!isCircularBase)
                        {
                            // Pass the value on through the circular reference before storing it
                            SettingBinding.SetCircularRefValue(this, value);
                        }
                    }
                }

                // Always stored, even when bound, so the constructor's assignment gives a value
                // before any binding exists.
                _currentValue = value;
            }
        }

        /// <summary>
        /// Gets the initial value of the setting.
        /// </summary>
        public object InitialValue { get; private set; }

        /// <summary>
        /// Gets the minimum value of the setting.
        /// </summary>
        public object MinimumValue { get; private set; }

        /// <summary>
        /// Gets the maximum value of the setting.
        /// </summary>
        public object MaximumValue { get; private set; }

        /// <summary>
        /// Gets the type for the value of this setting.
        /// </summary>
        public SettingValueTypes SettingType { get; private set; }

        /// <summary>
        /// Gets the selection options for the setting (if this is a selection setting).
        /// </summary>
        public List<KeyValuePair<string, object>> SelectionOptions { get; private set; }

        /// <summary>
        /// Gets the selection options with grouping for the setting (if this is a group selection setting).
        /// </summary>
        public List<Tuple<string, string, object>> GroupSelectionOptions { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether this setting is read only.
        /// </summary>
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the setting should be hidden (not functionally accessible).
        /// </summary>
        public bool IsHidden { get; set; }

        /// <summary>
        /// Gets the list of sources that this setting depends upon (in order to enable).
        /// </summary>
        public List<SettingDependency> DependencySourceList { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating the dependency source combination checking algorithm to apply.
        /// (In ALL mode, all of the DependencySourceCheckList entries must pass, in ANY mode, only one
        /// of the DependencySourceCheckList entries is required to pass.)
        /// </summary>
        public DependencyCombinations DependencySourceCombination { get; set; }

        /// <summary>
        /// Gets or sets a value indicating the binding to this setting (and how to receive its value).
        /// </summary>
        public SettingBinding ValueBinding { get; set; }

        /// <summary>
        /// Gets or sets the list of operations that perform validation on this setting.
        /// </summary>
        public Func<SettingModel, string> ValidationFunctions { get; set; }

        /// <summary>
        /// Gets the list of setting challenge/response type identifiers.
        /// </summary>
        public List<Tuple<uint, uint>> ValidationMembershipIds { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the setting name should be enabled.
        /// </summary>
        public bool IsSettingNameEnabled
        {
            get
            {
                bool isReadOnly = true;
                // Example, ALL mode with one read-only dependency that checks false and one normal
                // dependency that checks true: the name stays enabled, because read-only
                // dependencies are skipped in ALL mode.
                if (this.DependencySourceList != null && this.DependencySourceList.Count > 0)
                {
                    foreach (SettingDependency depend in this.DependencySourceList)
                    {
                        // Cleared by any non-read-only dependency seen before an early return; in
                        // ANY mode a list made only of read-only dependencies therefore still
                        // enables the name when none passes.
                        if (!depend.IsReadOnlyDependency)
                        {
                            isReadOnly = false;
                        }

                        if (this.DependencySourceCombination == DependencyCombinations.ANY)
                        {
                            // In ANY mode a read-only dependency that passes also enables the
                            // name.
                            if (depend.CheckDependency())
                            {
                                return true;
                            }
                        }
                        else if (!depend.IsReadOnlyDependency)
                        {
                            if (!depend.CheckDependency())
                            {
                                return false;
                            }
                        }
                    }

                    // If no dependency passed and not all of them were read-only checks,
                    // the setting name is disabled
                    if (this.DependencySourceCombination == DependencyCombinations.ANY)
                    {
                        // An empty or null list skips this block and the name is enabled.
                        if (!isReadOnly)
                        {
                            return false;
                        }
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the setting value should be enabled.
        /// </summary>
        public bool IsSettingValueEnabled
        {
            get
            {
                // An explicit read-only flag wins over every dependency.
                if (this.IsReadOnly)
                {
                    return false;
                }

                if (this.DependencySourceList != null && this.DependencySourceList.Count > 0)
                {
                    foreach (SettingDependency depend in this.DependencySourceList)
                    {
                        // Unlike IsSettingNameEnabled, read-only dependencies count here: a
                        // passing read-only condition enables the value in ANY mode and makes it
                        // read-only in ALL mode, where a failing one leaves it enabled.
                        if (this.DependencySourceCombination == DependencyCombinations.ANY)
                        {
                            if (depend.CheckDependency())
                            {
                                return true;
                            }
                        }
                        else
                        {
                            if (depend.CheckDependency() == depend.IsReadOnlyDependency)
                            {
                                return false;
                            }
                        }
                    }

                    // ANY mode with no passing dependency disables the value; a null or empty list
                    // leaves it enabled.
                    if (this.DependencySourceCombination == DependencyCombinations.ANY)
                    {
                        return false;
                    }
                }

                return true;
            }
        }
        #endregion // Public Properties

        #region Constructors

        /// <summary>
        ///  Initializes a new instance of the SettingModel class.
        /// </summary>
        /// <param name="name">The name of the setting.</param>
        /// <param name="type">The type of value for the setting.</param>
        public SettingModel(string name, SettingValueTypes type)
            : this(name, null, null, null, null, type, null, null, false)
        {
        }

        /// <summary>
        ///  Initializes a new instance of the SettingModel class.
        /// </summary>
        /// <param name="name">The name of the setting.</param>
        /// <param name="minValue">The minimum value.</param>
        /// <param name="maxValue">The maximum value.</param>
        /// <param name="type">The type of value for the setting.</param>
        public SettingModel(string name, object minValue, object maxValue, SettingValueTypes type)
            : this(name, null, null, minValue, maxValue, type, null, null, false)
        {            
        }

        /// <summary>
        /// Initializes a new instance of the SettingModel class.
        /// </summary>
        /// <param name="name">The name of the setting.</param>
        /// <param name="initialValue">The initial value of the setting.</param>
        /// <param name="type">The type of value for the setting.</param>
        public SettingModel(string name, object initialValue, SettingValueTypes type)
            : this(name, null, initialValue, null, null, type, null, null, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the SettingModel class.
        /// </summary>
        /// <param name="name">The name of the setting.</param>
        /// <param name="initialValue">The initial value of the setting.</param>
        /// <param name="type">The type of value for the setting.</param>
        /// <param name="isReadOnly">Indicates whether this setting is read only.</param>
        public SettingModel(string name, object initialValue, SettingValueTypes type, bool isReadOnly)
            : this(name, null, initialValue, null, null, type, null, null, isReadOnly)
        {
        }

        /// <summary>
        /// Initializes a new instance of the SettingModel class.
        /// </summary>
        /// <param name="name">The name of the setting.</param>
        /// <param name="groupName">The name of the group the setting is a part of.</param>
        /// <param name="initialValue">The initial value of the setting.</param>
        /// <param name="type">The type of value for the setting.</param>
        /// <param name="isReadOnly">Indicates whether this setting is read only.</param>
        public SettingModel(string name, string groupName, object initialValue, SettingValueTypes type, bool isReadOnly)
            : this(name, groupName, initialValue, null, null, type, null, null, isReadOnly)
        {
        }

        /// <summary>
        /// Initializes a new instance of the SettingModel class.
        /// </summary>
        /// <param name="name">The name of the setting.</param>
        /// <param name="groupName">The name of the group the setting is a part of.</param>
        /// <param name="initialValue">The initial value of the setting.</param>
        /// <param name="type">The type of value for the setting.</param>
        public SettingModel(string name, string groupName, object initialValue, SettingValueTypes type)
            : this(name, groupName, initialValue, null, null, type, null, null, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the SettingModel class.
        /// </summary>
        /// <param name="name">The name of the setting.</param>
        /// <param name="initialValue">The initial value of the setting.</param>
        /// <param name="minValue">The minimum value.</param>
        /// <param name="maxValue">The maximum value.</param>
        /// <param name="type">The type of value for the setting.</param>
        public SettingModel(string name, object initialValue, object minValue, object maxValue, SettingValueTypes type)
            : this(name, null, initialValue, minValue, maxValue, type, null, null, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the SettingModel class.
        /// </summary>
        /// <param name="name">The name of the setting.</param>
        /// <param name="groupName">The name of the group the setting is a part of.</param>
        /// <param name="minValue">The minimum value.</param>
        /// <param name="maxValue">The maximum value.</param>
        /// <param name="type">The type of value for the setting.</param>
        public SettingModel(string name, string groupName, object minValue, object maxValue, SettingValueTypes type)
            : this(name, groupName, null, minValue, maxValue, type, null, null, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the SettingModel class.
        /// </summary>
        /// <param name="name">The name of the setting.</param>
        /// <param name="groupName">The name of the group the setting is a part of.</param>
        /// <param name="initialValue">The initial value of the setting.</param>
        /// <param name="minValue">The minimum value.</param>
        /// <param name="maxValue">The maximum value.</param>
        /// <param name="type">The type of value for the setting.</param>
        public SettingModel(string name, string groupName, object initialValue, object minValue, object maxValue, SettingValueTypes type)
            : this(name, groupName, initialValue, minValue, maxValue, type, null, null, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the SettingModel class.
        /// </summary>
        /// <param name="name">The name of the setting.</param>
        /// <param name="initialValue">The initial value of the setting.</param>
        /// <param name="type">The type of value for the setting.</param>
        /// <param name="selectionOptions">The available selection options for the setting.</param>
        public SettingModel(string name, object initialValue, SettingValueTypes type, List<KeyValuePair<string, object>> selectionOptions)
            : this(name, null, initialValue, null, null, type, selectionOptions, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the SettingModel class.
        /// </summary>
        /// <param name="name">The name of the setting.</param>
        /// <param name="initialValue">The initial value of the setting.</param>
        /// <param name="type">The type of value for the setting.</param>
        /// <param name="selectionOptions">The available selection options for the setting.</param>
        /// <param name="isReadOnly">Indicates whether this setting is read only.</param>
        public SettingModel(string name, object initialValue, SettingValueTypes type, List<KeyValuePair<string, object>> selectionOptions, bool isReadOnly)
            : this(name, null, initialValue, null, null, type, selectionOptions, isReadOnly)
        {
        }

        /// <summary>
        /// Initializes a new instance of the SettingModel class.
        /// </summary>
        /// <param name="name">The name of the setting.</param>
        /// <param name="groupName">The name of the group the setting is a part of.</param>
        /// <param name="initialValue">The initial value of the setting.</param>
        /// <param name="type">The type of value for the setting.</param>
        /// <param name="selectionOptions">The available selection options for the setting.</param>
        public SettingModel(string name, string groupName, object initialValue, SettingValueTypes type, List<KeyValuePair<string, object>> selectionOptions)
            : this(name, groupName, initialValue, null, null, type, selectionOptions, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the SettingModel class.
        /// </summary>
        /// <param name="name">The name of the setting.</param>
        /// <param name="groupName">The name of the group the setting is a part of.</param>
        /// <param name="initialValue">The initial value of the setting.</param>
        /// <param name="type">The type of value for the setting.</param>
        /// <param name="selectionOptions">The available selection options for the setting.</param>
        /// <param name="isReadOnly">Indicates whether this setting is read only.</param>
        public SettingModel(string name, string groupName, object initialValue, SettingValueTypes type, List<KeyValuePair<string, object>> selectionOptions, bool isReadOnly)
            : this(name, groupName, initialValue, null, null, type, selectionOptions, isReadOnly)
        {
        }

        /// <summary>
        /// Initializes a new instance of the SettingModel class.
        /// </summary>
        /// <param name="name">The name of the setting.</param>
        /// <param name="groupName">The name of the group the setting is a part of.</param>
        /// <param name="initialValue">The initial value of the setting.</param>
        /// <param name="minValue">The minimum value.</param>
        /// <param name="maxValue">The maximum value.</param>
        /// <param name="type">The type of value for the setting.</param>
        /// <param name="selectionOptions">The available selection options for the setting.</param>
        /// <param name="isReadOnly">Indicates whether this setting is read only.</param>
        public SettingModel(string name, string groupName, object initialValue, object minValue, object maxValue, SettingValueTypes type, List<KeyValuePair<string, object>> selectionOptions, bool isReadOnly)
            : this(name, groupName, initialValue, minValue, maxValue, type, selectionOptions, null, isReadOnly)
        {
        }

        /// <summary>
        /// Initializes a new instance of the SettingModel class.
        /// </summary>
        /// <param name="name">The name of the setting.</param>
        /// <param name="initialValue">The initial value of the setting.</param>
        /// <param name="type">The type of value for the setting.</param>
        /// <param name="groupSelectionOptions">The available selection options for the setting with grouping.</param>
        public SettingModel(string name, object initialValue, SettingValueTypes type, List<Tuple<string, string, object>> groupSelectionOptions)
            : this(name, null, initialValue, null, null, type, groupSelectionOptions, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the SettingModel class.
        /// </summary>
        /// <param name="name">The name of the setting.</param>
        /// <param name="initialValue">The initial value of the setting.</param>
        /// <param name="type">The type of value for the setting.</param>
        /// <param name="groupSelectionOptions">The available selection options for the setting with grouping.</param>
        /// <param name="isReadOnly">Indicates whether this setting is read only.</param>
        public SettingModel(string name, object initialValue, SettingValueTypes type, List<Tuple<string, string, object>> groupSelectionOptions, bool isReadOnly)
            : this(name, null, initialValue, null, null, type, groupSelectionOptions, isReadOnly)
        {
        }

        /// <summary>
        /// Initializes a new instance of the SettingModel class.
        /// </summary>
        /// <param name="name">The name of the setting.</param>
        /// <param name="groupName">The name of the group the setting is a part of.</param>
        /// <param name="initialValue">The initial value of the setting.</param>
        /// <param name="type">The type of value for the setting.</param>
        /// <param name="groupSelectionOptions">The available selection options for the setting with grouping.</param>
        public SettingModel(string name, string groupName, object initialValue, SettingValueTypes type, List<Tuple<string, string, object>> groupSelectionOptions)
            : this(name, groupName, initialValue, null, null, type, groupSelectionOptions, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the SettingModel class.
        /// </summary>
        /// <param name="name">The name of the setting.</param>
        /// <param name="groupName">The name of the group the setting is a part of.</param>
        /// <param name="initialValue">The initial value of the setting.</param>
        /// <param name="type">The type of value for the setting.</param>
        /// <param name="groupSelectionOptions">The available selection options for the setting with grouping.</param>
        /// <param name="isReadOnly">Indicates whether this setting is read only.</param>
        public SettingModel(string name, string groupName, object initialValue, SettingValueTypes type, List<Tuple<string, string, object>> groupSelectionOptions, bool isReadOnly)
            : this(name, groupName, initialValue, null, null, type, groupSelectionOptions, isReadOnly)
        {
        }

        /// <summary>
        /// Initializes a new instance of the SettingModel class.
        /// </summary>
        /// <param name="name">The name of the setting.</param>
        /// <param name="groupName">The name of the group the setting is a part of.</param>
        /// <param name="initialValue">The initial value of the setting.</param>
        /// <param name="minValue">The minimum value.</param>
        /// <param name="maxValue">The maximum value.</param>
        /// <param name="type">The type of value for the setting.</param>
        /// <param name="groupSelectionOptions">The available selection options for the setting with grouping.</param>
        /// <param name="isReadOnly">Indicates whether this setting is read only.</param>
        public SettingModel(string name, string groupName, object initialValue, object minValue, object maxValue, SettingValueTypes type, List<Tuple<string, string, object>> groupSelectionOptions, bool isReadOnly)
            : this(name, groupName, initialValue, minValue, maxValue, type, null, groupSelectionOptions, isReadOnly)
        {
        }

        /// <summary>
        /// Initializes a new instance of the SettingModel class.
        /// </summary>
        /// <param name="name">The name of the setting.</param>
        /// <param name="groupName">The name of the group the setting is a part of.</param>
        /// <param name="initialValue">The initial value of the setting.</param>
        /// <param name="minValue">The minimum value.</param>
        /// <param name="maxValue">The maximum value.</param>
        /// <param name="type">The type of value for the setting.</param>
        /// <param name="selectionOptions">The selection options for the setting (if this is a selection setting).</param>
        /// <param name="groupSelectionOptions">The selection options with grouping for the setting (if this is a group selection setting).</param>
        /// <param name="isReadOnly">Indicates whether this setting is read only.</param>
        public SettingModel(string name, string groupName, object initialValue, object minValue, object maxValue, SettingValueTypes type, List<KeyValuePair<string, object>> selectionOptions, List<Tuple<string, string, object>> groupSelectionOptions, bool isReadOnly)
        {
            // The id is taken from a static counter that is increased without locking, so ids are
            // unique only while settings are created on one thread. Ids give each instance its own
            // hash code and choose the base side of a mutual link.
            _settingId = _nextSettingId++;

            this.SettingName = name;
            this.SettingDescription = null;
            this.SettingCategory = SettingCategories.NONE;
            this.UseAsItemDisplayName = false;
            this.UseAsModuleDisplayName = false;
            this.GroupName = groupName;
            this.GroupDescription = null;
            // Runs while ValueBinding is still null, so the setter only stores the value and no
            // binding code runs.
            this.CurrentValue = initialValue;
            this.InitialValue = initialValue;
            this.MinimumValue = minValue;
            this.MaximumValue = maxValue;
            this.SettingType = type;
            this.SelectionOptions = selectionOptions;
            this.GroupSelectionOptions = groupSelectionOptions;
            this.IsReadOnly = isReadOnly;
            this.IsHidden = false;
            this.DependencySourceList = new List<SettingDependency>();
            this.DependencySourceCombination = DependencyCombinations.ALL;
            this.ValueBinding = null;
            this.ValidationFunctions = null;
            this.ValidationMembershipIds = new List<Tuple<uint, uint>>();

            // The range rule is added only when a limit is given; setting ValidationFunctions
            // later replaces it, and only += keeps it.
            if (minValue != null || maxValue != null)
            {
                ValidationFunctions += ValidateRange;
            }
        }

        /// <summary>
        /// Initializes a new instance of the SettingModel class.
        /// </summary>
        /// <param name="setting">The SettingModel to copy.</param>        
        public SettingModel(SettingModel setting)
        {
            // A copy gets a new id, so it hashes differently from the original and can become a
            // different base in circular bindings.
            _settingId = _nextSettingId++;

            this.SettingName = setting.SettingName;
            this.SettingDescription = setting.SettingDescription;
            this.SettingCategory = setting.SettingCategory;
            this.UseAsItemDisplayName = setting.UseAsItemDisplayName;
            this.UseAsModuleDisplayName = setting.UseAsModuleDisplayName;
            this.GroupName = setting.GroupName;
            this.GroupDescription = setting.GroupDescription;
            this.InitialValue = setting.InitialValue;
            this.MinimumValue = setting.MinimumValue;
            this.MaximumValue = setting.MaximumValue;
            this.SettingType = setting.SettingType;
            // The option lists are shared with the original, not copied.
            this.SelectionOptions = setting.SelectionOptions;
            this.GroupSelectionOptions = setting.GroupSelectionOptions;
            this.IsReadOnly = setting.IsReadOnly;
            this.IsHidden = setting.IsHidden;
            // Each dependency is cloned, but the clones still point to the same source settings as
            // the original.
            this.DependencySourceList = new List<SettingDependency>();
            this.DependencySourceCombination = setting.DependencySourceCombination;
            this.ValidationFunctions = setting.ValidationFunctions;
            this.ValidationMembershipIds = new List<Tuple<uint, uint>>(setting.ValidationMembershipIds);

            if (setting.DependencySourceList != null)
            {
                foreach (SettingDependency depend in setting.DependencySourceList)
                {
                    this.DependencySourceList.Add(new SettingDependency(depend));
                }
            }

            this.ValueBinding = null;
            if (setting.ValueBinding != null)
            {
                // The cloned binding still reads from the original's source settings.
                this.ValueBinding = new SettingBinding(setting.ValueBinding);
            }

            // Must assign CurrentValue last, since it might depend on SelectionOptions, ValidationFunctions, etc.
            this.CurrentValue = setting.CurrentValue;
        }

        #endregion // Constructors

        #region Public Methods

        /// <summary>
        /// Determines whether this setting is an exact match to the specified SettingModel.
        /// </summary>
        /// <param name="setting">The SettingModel to check.</param>
        /// <returns>
        /// True if this is an exact match, otherwise false.
        /// </returns>
        public bool IsMatch(SettingModel setting)
        {
            // Exact comparison used to find the same setting elsewhere, including the partner in
            // circular bindings. CurrentValue, IsHidden, display flags and validation functions
            // are not compared.
            if (this.SettingName == setting.SettingName &&
                this.SettingDescription == setting.SettingDescription &&
                this.SettingCategory == setting.SettingCategory &&
                this.GroupName == setting.GroupName &&
                this.GroupDescription == setting.GroupDescription)
            {
                // With one side null, EqualsIgnoreType decides the result.
                if ((this.InitialValue == null && setting.InitialValue == null) ||
                    ExtensionMethods.EqualsIgnoreType(this.InitialValue, setting.InitialValue))
                {
                    if ((this.MinimumValue == null && setting.MinimumValue == null) ||
                        ExtensionMethods.EqualsIgnoreType(this.MinimumValue, setting.MinimumValue))
                    {
                        if ((this.MaximumValue == null && setting.MaximumValue == null) ||
                            ExtensionMethods.EqualsIgnoreType(this.MaximumValue, setting.MaximumValue))
                        {
                            if (this.SettingType == setting.SettingType)
                            {
                                // Count is read only when the lists are not both null; if just one
                                // is null, this line throws.
                                if ((this.SelectionOptions == null && setting.SelectionOptions == null) ||
                                    ((this.SelectionOptions.Count == setting.SelectionOptions.Count) &&
                                     this.SelectionOptions.SequenceEqual(setting.SelectionOptions)))
                                {
                                    if ((this.GroupSelectionOptions == null && setting.GroupSelectionOptions == null) ||
                                        ((this.GroupSelectionOptions.Count == setting.GroupSelectionOptions.Count) &&
                                         this.GroupSelectionOptions.SequenceEqual(setting.GroupSelectionOptions)))
                                    {
                                        // Dependencies are compared by position, so the same
                                        // dependencies in a different order do not match.
                                        if (this.IsReadOnly == setting.IsReadOnly &&
                                            this.DependencySourceList != null &&
                                            setting.DependencySourceList != null &&
                                            this.DependencySourceList.Count == setting.DependencySourceList.Count &&
                                            this.DependencySourceCombination == setting.DependencySourceCombination)
                                        {
                                            // Bindings are compared on source count and delegate
                                            // only.
                                            if ((this.ValueBinding == null && setting.ValueBinding == null) ||
                                                (this.ValueBinding != null &&
                                                 this.ValueBinding.IsMatch(setting.ValueBinding)))
                                            {
                                                for (int i = 0; i < DependencySourceList.Count; i++)
                                                {
                                                    if (!DependencySourceList[i].IsMatch(setting.DependencySourceList[i]))
                                                    {
                                                        return false;
                                                    }
                                                }

                                                // Just assume validation functions match...
                                                return true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Determines whether this setting is compatible with the specified SettingModel.
        /// </summary>
        /// <param name="setting">The SettingModel to check.</param>
        /// <returns>
        /// True if this is compatible, otherwise false.
        /// </returns>
        public bool IsCompatible(SettingModel setting)
        {
            // A shared category other than NONE is enough to link two settings even when names and
            // types differ; otherwise name, group and type must all agree.
            if (((this.SettingCategory != SettingCategories.NONE) &&
                (this.SettingCategory == setting.SettingCategory)) ||
                (this.SettingName == setting.SettingName &&
                this.GroupName == setting.GroupName &&
                this.SettingType == setting.SettingType))
            {
                // Besides compatible options, this setting's current value must be one of the
                // other setting's option values, so the value carries over. Example: a current
                // value of 3 is compatible only if the other list holds an option whose value
                // equals 3.
                if ((this.SelectionOptions == null && setting.SelectionOptions == null) ||
                    (ExtensionMethods.SequenceCompatible(this.SelectionOptions, setting.SelectionOptions) &&
                     setting.SelectionOptions.Exists(match =>
                         ((match.Value == null) && (this.CurrentValue == null)) ||
                         ((match.Value != null) && (ExtensionMethods.EqualsIgnoreType(match.Value, this.CurrentValue))))))
                {
                    if ((this.GroupSelectionOptions == null && setting.GroupSelectionOptions == null) ||
                        (ExtensionMethods.SequenceCompatible(this.GroupSelectionOptions, setting.GroupSelectionOptions) &&
                         setting.GroupSelectionOptions.Exists(match =>
                             ((match.Item3 == null) && (this.CurrentValue == null)) ||
                             ((match.Item3 != null) && (ExtensionMethods.EqualsIgnoreType(match.Item3, this.CurrentValue))))))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Validates the setting using the validation functions defined for it to determine if a problem exists.
        /// </summary>
        /// <returns>A ValidationResult indicating whether the setting is valid or not and the error message if not.</returns>
        public ValidationResult Validate()
        {
            // Returns the valid result when no rule is registered.
            ValidationResult result = ValidationResult.ValidResult;
            if (this.ValidationFunctions != null)
            {
                string error;
                // Each delegate added with += runs separately in order of adding, so the first
                // error can be reported rather than only the last return value.
                foreach (Func<SettingModel, string> check in this.ValidationFunctions.GetInvocationList())
                {
                    error = check(this);
                    if (error != null)
                    {
                        result = new ValidationResult(false, error);
                        break; // Only report the error from the first rule that fails...
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>A hash code for the current SettingModel.</returns>
        public override int GetHashCode()
        {
            // Based on the instance id, not the contents, so two settings that IsMatch each other
            // still hash differently.
            return _settingId;
        }

        /// <summary>
        /// Validates that only Aphanumeric characters are in the value.
        /// </summary>
        /// <param name="setting">The SettingModel to validate.</param>
        /// <returns>A string containing the error message, or null if no problems exist.</returns>
        public static string ValidateAlphaNumericUnderscoreString(SettingModel setting)
        {
            string result = null;
            if (setting != null)
            {
                // Settings of other types and non-string values pass without a check.
                if (setting.SettingType == SettingValueTypes.Text)
                {
                    string text = setting.CurrentValue as string;
                    if (text != null)
                    {
                        // Characters outside ASCII encode as '?' (63), which falls outside every
                        // allowed range and so is rejected.
                        byte[] textBytes = System.Text.Encoding.ASCII.GetBytes(text);
                        foreach (byte value in textBytes)
                        {
                            // ASCII 48-57 is 0-9, 65-90 is A-Z, 97-122 is a-z, and 95 is the
                            // underscore.
                            if (!((value >= 48) && (value <= 57)) && // numeric
                                !((value >= 65) && (value <= 90)) && // uppercase alpha
                                !((value >= 97) && (value <= 122)) && // lowercase alpha
                                (value != 95)) // underscore
                            {
                                result = "The value entered must only contain alphanumeric characters or the '_' character.";
                                break;
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Validates that only lowercase Aphanumeric characters are in the value.
        /// </summary>
        /// <param name="setting">The SettingModel to validate.</param>
        /// <returns>A string containing the error message, or null if no problems exist.</returns>
        public static string ValidateLowercaseAlphaNumericUnderscoreString(SettingModel setting)
        {
            string result = null;
            if (setting != null)
            {
                if (setting.SettingType == SettingValueTypes.Text)
                {
                    string text = setting.CurrentValue as string;
                    if (text != null)
                    {
                        byte[] textBytes = System.Text.Encoding.ASCII.GetBytes(text);
                        foreach (byte value in textBytes)
                        {
                            if (!((value >= 48) && (value <= 57)) && // numeric
                                !((value >= 97) && (value <= 122)) && // lowercase alpha
                                (value != 95)) // underscore
                            {
                                result = "The value entered must only contain lowercase, alphanumeric characters or the '_' character.";
                                break;
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Validates that only Aphanumeric characters are in the value.
        /// </summary>
        /// <param name="setting">The SettingModel to validate.</param>
        /// <returns>A string containing the error message, or null if no problems exist.</returns>
        public static string ValidateAlphaNumericString(SettingModel setting)
        {
            string result = null;
            if (setting != null)
            {
                if (setting.SettingType == SettingValueTypes.Text)
                {
                    string text = setting.CurrentValue as string;
                    if (text != null)
                    {
                        byte[] textBytes = System.Text.Encoding.ASCII.GetBytes(text);
                        foreach (byte value in textBytes)
                        {
                            if (!((value >= 48) && (value <= 57)) && // numeric
                                !((value >= 65) && (value <= 90)) && // uppercase alpha
                                !((value >= 97) && (value <= 122))) // lowercase alpha
                            {
                                result = "The value entered must only contain alphanumeric characters.";
                                break;
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Validates that only lower-case Aphanumeric characters are in the value.
        /// </summary>
        /// <param name="setting">The SettingModel to validate.</param>
        /// <returns>A string containing the error message, or null if no problems exist.</returns>
        public static string ValidateLowercaseAlphaNumericString(SettingModel setting)
        {
            string result = null;
            if (setting != null)
            {
                if (setting.SettingType == SettingValueTypes.Text)
                {
                    string text = setting.CurrentValue as string;
                    if (text != null)
                    {
                        byte[] textBytes = System.Text.Encoding.ASCII.GetBytes(text);
                        foreach (byte value in textBytes)
                        {
                            if (!((value >= 48) && (value <= 57)) && // numeric
                                !((value >= 97) && (value <= 122))) // lowercase alpha
                            {
                                result = "The value entered must only contain lower-case, alphanumeric characters.";
                                break;
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Validates the value of an IP address.
        /// </summary>
        /// <param name="setting">The SettingModel to validate.</param>
        /// <returns>A string containing the error message, or null if no problems exist.</returns>
        public static string ValidateIpAddress(SettingModel setting)
        {
            string result = null;
            if (setting != null)
            {
                if (setting.SettingType == SettingValueTypes.IpAddress)
                {
                    byte[] valueBytes = null;
                    IPAddress address = setting.CurrentValue as IPAddress;
                    if (address != null)
                    {
                        valueBytes = address.GetAddressBytes();
                    }

                    // An IPv6 address gives 16 bytes and is rejected, as is a null value or one of
                    // another type.
                    if (valueBytes == null || valueBytes.Length != 4)
                    {
                        result = "The value entered is invalid.";
                    }
                    else
                    {
                        if (valueBytes[0] < 1 ||
                            valueBytes[0] > 223)
                        {
                            result = "The IP address must start with a value between 1 and 223.";
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Validates the value of a subnet mask IP address.
        /// </summary>
        /// <param name="setting">The SettingModel to validate.</param>
        /// <returns>A string containing the error message, or null if no problems exist.</returns>
        public static string ValidateSubnetMaskIpAddress(SettingModel setting)
        {
            string result = null;
            if (setting != null)
            {
                if (setting.SettingType == SettingValueTypes.IpAddress)
                {
                    byte bitMask;
                    IPAddress address = setting.CurrentValue as IPAddress;
                    // A null or non-IPAddress value passes here, unlike in ValidateIpAddress.
                    if (address != null)
                    {
                        byte[] valueBytes = address.GetAddressBytes();
                        if (valueBytes == null || valueBytes.Length != 4)
                        {
                            result = "The value entered is invalid.";
                        }
                        else
                        {
                            bool foundEndBreak = false;
                            // Check each bit for contiguous mask
                            for (int byteIdx = 3; byteIdx >= 0 && result == null; byteIdx--)
                            {
                                // The byte shift wraps to 0 after 0x80, which ends the eight-bit
                                // loop.
                                for (bitMask = 0x01; bitMask > 0 && result == null; bitMask <<= 1)
                                {
                                    if ((valueBytes[byteIdx] & bitMask) > 0)
                                    {
                                        foundEndBreak = true;
                                    }
                                    else if (foundEndBreak)
                                    {
                                        result = "The mask entered must be contiguous.";
                                    }
                                }
                            }

                            if (!foundEndBreak)
                            {
                                result = "All of the bits in the mask cannot be set to 0";
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Validates the value of a default gateway IP address.
        /// </summary>
        /// <param name="setting">The SettingModel to validate.</param>
        /// <returns>A string containing the error message, or null if no problems exist.</returns>
        public static string ValidateDefaultGatewayIpAddress(SettingModel setting)
        {
            string result = null;
            if (setting != null)
            {
                if (setting.SettingType == SettingValueTypes.IpAddress)
                {
                    byte[] valueBytes = null;
                    IPAddress address = setting.CurrentValue as IPAddress;
                    if (address != null)
                    {
                        valueBytes = address.GetAddressBytes();
                    }

                    if (valueBytes == null || valueBytes.Length != 4)
                    {
                        result = "The value entered is invalid.";
                    }
                    else
                    {
                        // Only validate the first octet when the Default Gateway is not "0.0.0.0"
                        if (!IPAddress.Any.Equals(address))
                        {
                            if (valueBytes[0] < 1 || valueBytes[0] > 223)
                            {
                                result = "The Default Gateway must start with a value between 1 and 223.";
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Validates that the value is within a specified range.
        /// </summary>
        /// <param name="setting">The SettingModel to validate.</param>
        /// <returns>A string containing the error message, or null if no problems exist.</returns>
        private static string ValidateRange(SettingModel setting)
        {
            string result = null;
            string textValue = null;
            string minString = null;
            string maxString = null;
            byte[] byteValue = null;
            IComparable value = null;
            IComparable minimum = null;
            IComparable maximum = null;

            if (setting != null)
            {
                try
                {
                    // Floating limits win over the type, so every comparison is done as a double
                    // when either limit is float or double.
                    if (setting.MinimumValue is float || setting.MinimumValue is double ||
                        setting.MaximumValue is float || setting.MaximumValue is double)
                    {
                        if (setting.CurrentValue != null)
                        {
                            value = SafeConvert.ToDouble(setting.CurrentValue);
                        }

                        if (setting.MinimumValue != null)
                        {
                            minimum = SafeConvert.ToDouble(setting.MinimumValue);
                        }

                        if (setting.MaximumValue != null)
                        {
                            maximum = SafeConvert.ToDouble(setting.MaximumValue);
                        }
                    }
                    else if (setting.SettingType == SettingValueTypes.Text)
                    {
                        // For text and byte arrays the limits are lengths, not values.
                        textValue = setting.CurrentValue as string;
                        if (setting.MinimumValue != null)
                        {
                            minimum = SafeConvert.ToInt32(setting.MinimumValue);
                        }

                        if (setting.MaximumValue != null)
                        {
                            maximum = SafeConvert.ToInt32(setting.MaximumValue);
                        }
                    }
                    else if (setting.SettingType == SettingValueTypes.HexByteArray)
                    {
                        byteValue = setting.CurrentValue as byte[];
                        if (setting.MinimumValue != null)
                        {
                            minimum = SafeConvert.ToInt32(setting.MinimumValue);
                        }

                        if (setting.MaximumValue != null)
                        {
                            maximum = SafeConvert.ToInt32(setting.MaximumValue);
                        }
                    }
                    else if (setting.SettingType == SettingValueTypes.MacAddress)
                    {
                        if (setting.CurrentValue != null)
                        {
                            // The MAC text is read as base 16; this works only when ToString gives
                            // bare hex digits, as PhysicalAddress does, for example 001122334455.
                            value = SafeConvert.ToInt64(setting.CurrentValue.ToString(), 16);
                        }

                        if (setting.MinimumValue != null)
                        {
                            minimum = SafeConvert.ToInt64(setting.MinimumValue.ToString(), 16);
                            if (setting.MinimumValue is PhysicalAddress)
                            {
                                // Kept so the error shows the colon-separated form instead of the
                                // raw number.
                                minString = ((PhysicalAddress)setting.MinimumValue).ToCharSeparatedString(':');
                            }
                        }

                        if (setting.MaximumValue != null)
                        {
                            maximum = SafeConvert.ToInt64(setting.MaximumValue.ToString(), 16);
                            if (setting.MaximumValue is PhysicalAddress)
                            {
                                maxString = ((PhysicalAddress)setting.MaximumValue).ToCharSeparatedString(':');
                            }
                        }
                    }
                    else
                    {
                        // Every other type, including Boolean and the selection types, is compared
                        // as a 64-bit integer; values that cannot convert give the message in the
                        // catch.
                        if (setting.CurrentValue != null)
                        {
                            value = SafeConvert.ToInt64(setting.CurrentValue);
                        }

                        if (setting.MinimumValue != null)
                        {
                            minimum = SafeConvert.ToInt64(setting.MinimumValue);
                        }

                        if (setting.MaximumValue != null)
                        {
                            maximum = SafeConvert.ToInt64(setting.MaximumValue);
                        }
                    }
                }
                catch
                {
                    // Any failed conversion becomes this one message, whichever value caused it.
                    return "The value could not be converted to a number";
                }
            }

            // The range check runs only after conversion, so a setting that has limits but cannot
            // convert never reaches it.
            if (minimum != null && maximum != null)
            {
                if (setting.SettingType == SettingValueTypes.Text)
                {
                    // Empty text passes only when the minimum is 0; null text also passes then.
                    // Example: limits 0-8 accept "", and limits 1-8 reject "".
                    if (!String.IsNullOrEmpty(textValue) ||
                        (minimum != null && minimum.CompareTo(0) == 0))
                    {
                        // A null value with a zero minimum is accepted without a length check.
                        if (textValue == null ||
                            (textValue.Length.CompareTo(minimum) >= 0 &&
                             textValue.Length.CompareTo(maximum) <= 0))
                        {
                            return result;
                        }
                    }

                    result = "The number of characters entered must be in the range (" + minimum + " - " + maximum + ").";
                }
                else if (setting.SettingType == SettingValueTypes.HexByteArray)
                {
                    if (byteValue != null &&
                        byteValue.Length.CompareTo(minimum) >= 0 &&
                        byteValue.Length.CompareTo(maximum) <= 0)
                    {
                        return result;
                    }

                    result = "The number of bytes entered must be in the range (" + minimum + " - " + maximum + ").";
                }
                else if (value == null ||
                         value.CompareTo(minimum) < 0 ||
                         value.CompareTo(maximum) > 0)
                {
                    if (setting.SettingType == SettingValueTypes.Bitmask)
                    {
                        // X2 pads to two digits and X4 to four, so 0x0F shows as 0x000F for 16-bit
                        // masks.
                        result = String.Format("The value entered must be in the range (0x{0:X2} - 0x{1:X2}).", minimum, maximum);
                    }
                    else if (setting.SettingType == SettingValueTypes.Bitmask16)
                    {
                        result = String.Format("The value entered must be in the range (0x{0:X4} - 0x{1:X4}).", minimum, maximum);
                    }
                    else if (setting.SettingType == SettingValueTypes.HexNumber)
                    {
                        result = String.Format("The value entered must be in the range (0x{0:X} - 0x{1:X}).", minimum, maximum);
                    }
                    else if (setting.SettingType == SettingValueTypes.HexOnlyNumber)
                    {
                        result = String.Format("The value entered must be in the range ({0:X} - {1:X}).", minimum, maximum);
                    }
                    else if (setting.SettingType == SettingValueTypes.MacAddress && minString != null && maxString != null)
                    {
                        result = String.Format("The value entered must be in the range ({0} - {1}).", minString, maxString);
                    }
                    else
                    {
                        result = "The value entered must be in the range (" + minimum + " - " + maximum + ").";
                    }
                }
            }
            else if (minimum != null)
            {
                if (setting.SettingType == SettingValueTypes.Text)
                {
                    // With only a minimum, empty text always fails, even when the minimum is 0.
                    if (!String.IsNullOrEmpty(textValue) &&
                        textValue.Length.CompareTo(minimum) >= 0)
                    {
                        return result;
                    }

                    result = "The number of characters entered must be greater than or equal to " + minimum + ".";
                }
                else if (setting.SettingType == SettingValueTypes.HexByteArray)
                {
                    if (byteValue != null &&
                        byteValue.Length.CompareTo(minimum) >= 0)
                    {
                        return result;
                    }

                    result = "The number of bytes entered must be greater than or equal to " + minimum + ".";
                }
                else if (value == null ||
                         value.CompareTo(minimum) < 0)
                {
                    if (setting.SettingType == SettingValueTypes.Bitmask)
                    {
                        result = String.Format("The value entered must be greater than or equal to 0x{0:X2}.", minimum);
                    }
                    else if (setting.SettingType == SettingValueTypes.Bitmask16)
                    {
                        result = String.Format("The value entered must be greater than or equal to 0x{0:X4}.", minimum);
                    }
                    else if (setting.SettingType == SettingValueTypes.HexNumber)
                    {
                        result = String.Format("The value entered must be greater than or equal to 0x{0:X}.", minimum);
                    }
                    else if (setting.SettingType == SettingValueTypes.HexOnlyNumber)
                    {
                        result = String.Format("The value entered must be greater than or equal to {0:X}.", minimum);
                    }
                    else if (setting.SettingType == SettingValueTypes.MacAddress && minString != null)
                    {
                        result = String.Format("The value entered must be greater than or equal to {0}.", minString);
                    }
                    else
                    {
                        result = "The value entered must be greater than or equal to " + minimum + ".";
                    }
                }
            }
            else if (maximum != null)
            {
                if (setting.SettingType == SettingValueTypes.Text)
                {
                    // With only a maximum, empty or null text always passes.
                    if (!String.IsNullOrEmpty(textValue) &&
                        textValue.Length.CompareTo(maximum) > 0)
                    {
                        result = "The number of characters entered must be less than or equal to " + maximum + ".";
                    }
                }
                else if (setting.SettingType == SettingValueTypes.HexByteArray)
                {
                    // A null byte array fails an upper limit, so a value is required.
                    if ((byteValue == null) ||
                        byteValue.Length.CompareTo(maximum) > 0)
                    {
                        result = "The number of bytes entered must be less than or equal to " + maximum + ".";
                    }
                }
                else if (value == null ||
                         value.CompareTo(maximum) > 0)
                {
                    if (setting.SettingType == SettingValueTypes.Bitmask)
                    {
                        result = String.Format("The value entered must be less than or equal to 0x{0:X2}.", maximum);
                    }
                    else if (setting.SettingType == SettingValueTypes.Bitmask16)
                    {
                        result = String.Format("The value entered must be less than or equal to 0x{0:X4}.", maximum);
                    }
                    else if (setting.SettingType == SettingValueTypes.HexNumber)
                    {
                        result = String.Format("The value entered must be less than or equal to 0x{0:X}.", maximum);
                    }
                    else if (setting.SettingType == SettingValueTypes.HexOnlyNumber)
                    {
                        result = String.Format("The value entered must be less than or equal to {0:X}.", maximum);
                    }
                    else if (setting.SettingType == SettingValueTypes.MacAddress && maxString != null)
                    {
                        result = String.Format("The value entered must be less than or equal to {0}.", maxString);
                    }
                    else
                    {
                        result = "The value entered must be less than or equal to " + maximum + ".";
                    }
                }
            }

            return result;
        }

        #endregion // Public Methods

        #region Private members

        /// <summary>
        /// Defines the next setting ID to use for a newly created instance of this class.
        /// </summary>
        private static int _nextSettingId;

        /// <summary>
        /// Defines the identification number of this setting.
        /// </summary>
        private int _settingId;

        /// <summary>
        /// Defines the value of the setting.
        /// </summary>
        private object _currentValue;

        #endregion

        #region SettingBinding

        /// <summary>
        /// Defines a storage class to hold information about binding to other settings.
        /// </summary>
        public class SettingBinding
        {
            /// <summary>
            /// Gets the list of setting sources to base upon.
            /// </summary>
            public List<SettingModel> BindingSources { get; private set; }

            /// <summary>
            /// Gets the delegate function used to retreive the value.
            /// </summary>
            public Func<List<object>, object> GetValueFunction { get; private set; }

            /// <summary>
            /// Gets a value indicating whether value changes should be binded only on change
            /// events (i.e. preventing circular calls).
            /// </summary>
            public bool OnChangeOnly { get; private set; }

            /// <summary>
            /// Initializes a new instance of the SettingBinding class.
            /// </summary>
            /// <param name="bindingSources">The sources to bind upon.</param>
            /// <param name="getValueFunction">The delegate function used to retreive the value.</param>
            public SettingBinding(List<SettingModel> bindingSources, Func<List<object>, object> getValueFunction)
                : this(bindingSources, getValueFunction, false)
            {
            }

            /// <summary>
            /// Initializes a new instance of the SettingBinding class.
            /// </summary>
            /// <param name="bindingSources">The sources to bind upon.</param>
            /// <param name="getValueFunction">The delegate function used to retreive the value.</param>
            /// <param name="onChangeOnly">Indicates whether this setting should only be updated on a change value event.</param>
            public SettingBinding(List<SettingModel> bindingSources, Func<List<object>, object> getValueFunction, bool onChangeOnly)
            {
                // The list is stored as given, so later changes to it affect this binding.
                this.BindingSources = bindingSources;
                this.GetValueFunction = getValueFunction;
                this.OnChangeOnly = onChangeOnly;
            }

            /// <summary>
            /// Initializes a new instance of the SettingBinding class.
            /// </summary>
            /// <param name="settingBinding">The existing binding to create a clone of.</param>
            public SettingBinding(SettingBinding settingBinding)
            {
                this.BindingSources = new List<SettingModel>();
                this.GetValueFunction = null;

                // This runs before the null check below, so a null argument throws here.
                this.OnChangeOnly = settingBinding.OnChangeOnly;

                if (settingBinding != null &&
                    settingBinding.BindingSources != null)
                {
                    foreach (SettingModel setting in settingBinding.BindingSources)
                    {
                        // Source settings are shared, not copied; the clone still reads the same
                        // instances.
                        this.BindingSources.Add(setting);
                    }

                    this.GetValueFunction = settingBinding.GetValueFunction;
                }
            }

            /// <summary>
            /// Gets the currently computed value for this binding.
            /// </summary>
            /// <returns>The object value that is to be returned as the new value for the setting.</returns>
            public object GetBoundValue()
            {
                // Query the value of our sources, then use those values to compute our own source
                List<object> sourceValues = new List<object>();
                foreach (SettingModel setting in this.BindingSources)
                {
                    sourceValues.Add(setting.CurrentValue);
                }

                // Throws when no function was set, for example on a clone of a binding that had no
                // source list.
                return this.GetValueFunction(sourceValues);
            }

            /// <summary>
            /// Determines whether this binding is an exact match to the specified SettingBinding.
            /// </summary>
            /// <param name="settingBinding">The SettingBinding to check.</param>
            /// <returns>
            /// True if this is an exact match, otherwise false.
            /// </returns>
            public bool IsMatch(SettingBinding settingBinding)
            {
                if (settingBinding != null)
                {
                    if (this.BindingSources != null &&
                        settingBinding.BindingSources != null &&
                        this.GetValueFunction != null &&
                        settingBinding.GetValueFunction != null)
                    {
                        // Delegates are equal when they target the same method and object; the
                        // sources themselves are not compared, only their count.
                        if ((this.BindingSources.Count == settingBinding.BindingSources.Count) &&
                            (this.GetValueFunction == settingBinding.GetValueFunction))
                        {
                            return true;
                        }
                    }
                }

                return false;
            }

            /// <summary>
            /// Determines if a circular reference exists for the given setting, defined by the settings
            /// ValueBinding.
            /// </summary>
            /// <param name="setting">The setting to check for a circular reference on.</param>
            /// <param name="isCircularBase">True if this setting is found to be the base of the reference, else false for an indirect reference.</param>
            /// <returns>True if a circular reference exists, else false.</returns>
            public static bool CheckCircularReference(SettingModel setting, out bool isCircularBase)
            {
                isCircularBase = false;
                // OnChangeOnly bindings are ignored, so a pair with either side marked
                // OnChangeOnly is not treated as circular.
                if ((setting != null) &&
                    (setting.ValueBinding != null) &&
                    (!setting.ValueBinding.OnChangeOnly) &&
                    (setting.ValueBinding.BindingSources != null))
                {
                    // Check current setting's binding sources
                    foreach (SettingModel source in setting.ValueBinding.BindingSources)
                    {
                        if ((source != null) &&
                            (source.ValueBinding != null) &&
                            (!source.ValueBinding.OnChangeOnly) &&
                            (source.ValueBinding.BindingSources != null))
                        {
                            // Check the source's bindings, see if one of them is current setting
                            foreach (SettingModel otherRef in source.ValueBinding.BindingSources)
                            {
                                // Matching uses IsMatch (name, group, values, options, and so on),
                                // not reference identity, so two distinct settings with identical
                                // definitions are treated as the same setting here.
                                if (setting.IsMatch(otherRef))
                                {
                                    // Compare Ids to see if this is the base of the reference
                                    isCircularBase = (setting._settingId < source._settingId);
                                    return true;
                                }
                            }
                        }
                    }
                }

                return false;
            }

            /// <summary>
            /// Gets the circular reference safe value for the given setting.
            /// </summary>
            /// <param name="setting">The setting to get the value for.</param>
            /// <returns>The correct circular reference safe value.</returns>
            public static object GetCircularRefValue(SettingModel setting)
            {
                if ((setting != null) &&
                    (setting.ValueBinding != null) &&
                    (setting.ValueBinding.BindingSources != null) &&
                    (setting.ValueBinding.GetValueFunction != null))
                {
                    // Check current setting's binding sources
                    foreach (SettingModel source in setting.ValueBinding.BindingSources)
                    {
                        if ((source != null) && (source.ValueBinding != null))
                        {
                            // Check the source's bindings, see if one of them is current setting
                            foreach (SettingModel otherRef in source.ValueBinding.BindingSources)
                            {
                                if (setting.IsMatch(otherRef))
                                {
                                    // Compare Ids to see if this is the base of the reference
                                    // We return the actual value if we are at the base, otherwise
                                    // just return the current value
                                    if (setting._settingId < source._settingId)
                                    {
                                        // The base reads its stored field directly; calling
                                        // CurrentValue here would enter the getter again.
                                        return setting._currentValue;
                                    }
                                    else
                                    {
                                        List<object> sourceValues = new List<object>();
                                        foreach (SettingModel circularSource in setting.ValueBinding.BindingSources)
                                        {
                                            if (source.IsMatch(circularSource) ||
                                                setting.IsMatch(circularSource))
                                            {
                                                // Sides of the loop are read from their fields to
                                                // avoid recursion; every other source goes through
                                                // CurrentValue and may be computed.
                                                sourceValues.Add(circularSource._currentValue);
                                            }
                                            else
                                            {
                                                sourceValues.Add(circularSource.CurrentValue);
                                            }
                                        }

                                        return setting.ValueBinding.GetValueFunction(sourceValues);
                                    }
                                }
                            }
                        }
                    }
                }

                // Shouldn't get here
                return null;
            }

            /// <summary>
            /// Sets the circular reference safe value for the given setting.
            /// </summary>
            /// <param name="setting">The setting to set the value for.</param>
            /// <param name="value">The value to set for the setting.</param>
            public static void SetCircularRefValue(SettingModel setting, object value)
            {
                if ((setting != null) && (setting.ValueBinding != null) && (setting.ValueBinding.BindingSources != null))
                {
                    // Check current setting's binding sources
                    foreach (SettingModel source in setting.ValueBinding.BindingSources)
                    {
                        if (source != null && source.ValueBinding != null)
                        {
                            // Check the source's bindings, see if one of them is current setting
                            foreach (SettingModel otherRef in source.ValueBinding.BindingSources)
                            {
                                if (setting.IsMatch(otherRef))
                                {
                                    // Compare Ids to see if this is the base of the reference
                                    // We assign the actual value if we are at the base, otherwise
                                    // just assign it to the current value
                                    if (setting._settingId < source._settingId)
                                    {
                                        setting._currentValue = value;
                                    }
                                    else
                                    {
                                        List<object> sourceValues = new List<object>();
                                        foreach (SettingModel circularSource in source.ValueBinding.BindingSources)
                                        {
                                            // Equals is not overridden in the shown code, so this
                                            // is a reference check, unlike the IsMatch test used
                                            // to find the partner.
                                            if (setting.Equals(circularSource))
                                            {
                                                sourceValues.Add(value);
                                            }
                                            else
                                            {
                                                sourceValues.Add(circularSource.CurrentValue);
                                            }
                                        }

                                        // The non-base side recomputes its partner's stored value
                                        // from the new value instead of storing its own, so the
                                        // base remains the single stored copy.
                                        source._currentValue = source.ValueBinding.GetValueFunction(sourceValues);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion // SettingBinding

        #region SettingDependency

        /// <summary>
        /// Defines a storage class that identifies a dependency for a setting and whether the setting
        /// should be enabled)
        /// </summary>
        public class SettingDependency
        {
            /// <summary>
            /// Gets a list of dependency sources that are used to evaluate if a setting is enabled.
            /// </summary>            
            public List<SettingModel> DependencySources { get; private set; }

            /// <summary>
            /// Gets a delegate that should be used to evaluate a single dependency source for whether the setting
            /// should be enabled (OR if the setting is read-only, for whether the setting should be read-only).
            /// </summary>
            public Predicate<object> CheckDependencyFunction { get; private set; }

            /// <summary>
            /// Gets a delegate that should be used to evaluate multiple dependency sources for whether the setting
            /// should be enabled (OR if the setting is read-only, for whether the setting should be read-only).
            /// </summary>
            public Predicate<List<object>> CheckDependenciesFunction { get; private set; }

            /// <summary>
            /// Gets a value indicating whether this dependency only dictates whether the setting is read-only. If
            /// this is the case, the setting value will remain enabled when this dependency evaluates to false, but
            /// will become read-only when the condition evaluates to true.
            /// </summary>
            public bool IsReadOnlyDependency { get; private set; }

            /// <summary>
            /// Initializes a new instance of the SettingDependency class.
            /// </summary>
            /// <param name="dependency">The dependency setting to watch.</param>            
            /// <param name="checkFunction">The delegate to use to determine if the setting should be enabled.</param>
            public SettingDependency(SettingModel dependency, Predicate<object> checkFunction)
                : this(new List<SettingModel>() { dependency }, checkFunction, null, false)
            {
            }

            /// <summary>
            /// Initializes a new instance of the SettingDependency class.
            /// </summary>
            /// <param name="dependencyList">The dependency settings to watch.</param>            
            /// <param name="checkFunction">The delegate to use to determine if the setting should be enabled.</param>
            public SettingDependency(List<SettingModel> dependencyList, Predicate<List<object>> checkFunction)
                : this(dependencyList, null, checkFunction, false)
            {
            }

            /// <summary>
            /// Initializes a new instance of the SettingDependency class.
            /// </summary>
            /// <param name="dependency">The dependency setting to watch.</param>            
            /// <param name="checkFunction">The delegate to use to determine if the setting should be enabled.</param>
            /// <param name="isReadOnly">The value indicating whether this is a read-only dependency.</param>
            public SettingDependency(SettingModel dependency, Predicate<object> checkFunction, bool isReadOnly)
                : this(new List<SettingModel>() { dependency }, checkFunction, null, isReadOnly)
            {
            }

            /// <summary>
            /// Initializes a new instance of the SettingDependency class.
            /// </summary>
            /// <param name="dependencyList">The dependency settings to watch.</param>            
            /// <param name="checkFunction">The delegate to use to determine if the setting should be enabled.</param>
            /// <param name="isReadOnly">The value indicating whether this is a read-only dependency.</param>
            public SettingDependency(List<SettingModel> dependencyList, Predicate<List<object>> checkFunction, bool isReadOnly)
                : this(dependencyList, null, checkFunction, isReadOnly)
            {
            }

            /// <summary>
            /// Initializes a new instance of the SettingDependency class.
            /// </summary>
            /// <param name="dependency">The dependency to clone.</param>
            public SettingDependency(SettingDependency dependency)
                : this(null, null, null, false)
            {
                // The protected constructor has already set everything to null or false, so a null
                // argument gives an empty dependency that always checks true.
                if (dependency != null)
                {
                    if (dependency.DependencySources != null)
                    {
                        this.DependencySources = new List<SettingModel>(dependency.DependencySources.Count);
                        foreach (SettingModel source in dependency.DependencySources)
                        {
                            // Source settings are shared with the original.
                            this.DependencySources.Add(source);
                        }
                    }

                    this.CheckDependencyFunction = dependency.CheckDependencyFunction;
                    this.CheckDependenciesFunction = dependency.CheckDependenciesFunction;
                    this.IsReadOnlyDependency = dependency.IsReadOnlyDependency;
                }
            }

            /// <summary>
            /// Initializes a new instance of the SettingDependency class.
            /// </summary>
            /// <param name="dependencyList">The dependency settings to watch.</param>
            /// <param name="checkSingle">The delegate to use to determine if the setting should be enabled for a single dependency.</param>
            /// <param name="checkMultiple">The delegate to use to determine if the setting should be enabled for multiple dependencies.</param>
            /// <param name="isReadOnly">The value indicating whether this is a read-only dependency.</param>
            protected SettingDependency(List<SettingModel> dependencyList, Predicate<object> checkSingle, Predicate<List<object>> checkMultiple, bool isReadOnly)
            {
                this.DependencySources = dependencyList;
                this.CheckDependencyFunction = checkSingle;
                this.CheckDependenciesFunction = checkMultiple;
                this.IsReadOnlyDependency = isReadOnly;
            }

            /// <summary>
            /// Checks whether all of the dependencies are valid.
            /// </summary>
            /// <returns>True if the dependency is okay, otherwise false.</returns>
            public bool CheckDependency()
            {
                // Every source value is read first, even when only the first is used by the
                // single-value check.
                if (this.DependencySources != null && this.DependencySources.Count > 0)
                {
                    List<object> depValues = new List<object>(this.DependencySources.Count);
                    foreach (SettingModel dependency in this.DependencySources)
                    {
                        depValues.Add(dependency.CurrentValue);
                    }

                    if (this.CheckDependencyFunction != null)
                    {
                        // A single-value check sees only the first source, even if the list holds
                        // more.
                        return this.CheckDependencyFunction(depValues[0]);
                    }
                    else if (this.CheckDependenciesFunction != null)
                    {
                        return this.CheckDependenciesFunction(depValues);
                    }
                }

                // A dependency with no sources or no check function counts as passed.
                return true;
            }

            /// <summary>
            /// Determines whether this dependency is an exact match to the specified SettingDependency.
            /// </summary>
            /// <param name="dependency">The dependency to check.</param>
            /// <returns>
            /// True if this is an exact match, otherwise false.
            /// </returns>
            public bool IsMatch(SettingDependency dependency)
            {
                if (dependency != null)
                {
                    // Count is read when the lists are not both null, so a null list on only one
                    // side throws here.
                    if ((this.DependencySources == null && dependency.DependencySources == null) ||
                        this.DependencySources.Count == dependency.DependencySources.Count)
                    {
                        // Source settings are not compared, only their count and the check
                        // delegates.
                        if (this.CheckDependencyFunction == dependency.CheckDependencyFunction &&
                            this.CheckDependenciesFunction == dependency.CheckDependenciesFunction)
                        {
                            return (this.IsReadOnlyDependency == dependency.IsReadOnlyDependency);
                        }
                    }
                }

                return false;
            }
        }

        #endregion // SettingDependency
    }
}
