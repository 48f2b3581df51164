using System;
using System.Collections.Generic;
using ConfigurationStudio.Model;
using ConfigurationStudio.ViewModel;
using Xunit;

namespace ConfigurationStudio.Tests
{
    /// <summary>
    /// Settings of tree items. A setting's own validation and every value change run
    /// SettingModel.Validate, which names WPF's ValidationResult and cannot run under Mono, so
    /// values are set on the models here.
    /// </summary>
    public class SettingsTests
    {
        [Fact]
        public void SettingErrorsReachTheItemErrorTree()
        {
            ProjectTreeItemViewModel item = new ProjectViewModel(new ProjectModel("Project"));
            SettingViewModel setting = new SettingViewModel(new SettingModel("Baud Rate", 0, SettingModel.SettingValueTypes.Number));

            // Wired as the item's constructor wires the settings of its model.
            item.Settings.Add(setting);
            setting.ErrorsChanged += item.HandleErrorsChanged;

            setting.AddSettingValueError("The baud rate is not supported by the port.", 3);
            Assert.Equal("Errors (1 Total)", item.Error);
            Assert.Equal(string.Join(Environment.NewLine, "Settings Errors (1 Total)", "    Baud Rate", "        The baud rate is not supported by the port."), item[ProjectTreeItemViewModel.SETTINGS_ERRORS_KEY]);

            setting.ClearSettingValueErrors(3);
            Assert.False(item.HasErrors);
            Assert.Null(item.Error);
        }

        [Fact]
        public void CopiedSettingFollowsTheCopiesItDependsOn()
        {
            SettingModel enable = new SettingModel("Enable", false, SettingModel.SettingValueTypes.Boolean);
            SettingModel address = new SettingModel("Address", 1, SettingModel.SettingValueTypes.Number);
            address.DependencySourceList.Add(new SettingModel.SettingDependency(enable, value => SafeConvert.ToBoolean(value)));

            // Copying an item copies its settings, whose dependencies still name the originals.
            SettingModel enableCopy = new SettingModel(enable), addressCopy = new SettingModel(address);
            SettingViewModel enableSetting = new SettingViewModel(enableCopy), addressSetting = new SettingViewModel(addressCopy);
            addressSetting.RegisterDependencySources(new List<SettingViewModel> { enableSetting, addressSetting });

            enableCopy.CurrentValue = true;
            Assert.True(addressSetting.IsSettingNameEnabled);
            Assert.False(address.IsSettingNameEnabled);
        }
    }
}
