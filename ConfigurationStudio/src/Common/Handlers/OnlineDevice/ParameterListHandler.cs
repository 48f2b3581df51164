using ConfigurationStudio.Messaging;
using ConfigurationStudio.View;
using ConfigurationStudio.ViewModel;
using GalaSoft.MvvmLight.Messaging;
using SolbeVo;
using SolbeVo.Device_Discovery;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using static ConfigurationStudio.ViewModel.ParameterListViewModel;

namespace ConfigurationStudio.Common.Handlers.OnlineDevice
{
    /// <summary>
    /// Opens the drive parameter list for an online device and acts on its result. Values read
    /// from the device or a file are kept here, by parameter number, between dialogs. A value is
    /// 16 bits at the parameter's comm number in the device's data, in the device's byte order.
    /// </summary>
    public class ParameterListHandler
    {
        #region Fields

        private const string PARAMETER_DATA = "ConfigurationStudio.DriveParameters.csv";
        private const string VALUE_FILE_FILTER = "Parameter Values (*.csv)|*.csv";
        private const int MONITOR_INTERVAL = 250;       // ms

        #endregion Fields

        #region Properties

        public Dictionary<string, UInt32> Values { get; private set; }

        #endregion Properties

        #region Constructors

        public ParameterListHandler()
        {
            Values = new Dictionary<string, UInt32>();
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Shows the list modally for the device in the operation, monitoring the visible rows
        /// while it is open in MONITOR. Load reopens the list with the loaded values.
        /// </summary>
        public void Open(IccOnlineDevice device, ParameterOperations operation)
        {
            ParameterListViewModel viewModel = CreateViewModel(device.ProductId, operation);
            ParameterListView view = new ParameterListView(Application.Current.MainWindow);
            ManualResetEvent stopMonitor = new ManualResetEvent(false);
            Thread monitor = null;

            view.DataContext = viewModel;

            if (operation == ParameterOperations.MONITOR)
            {
                viewModel.MonitorOnlineStatus = MonitorOnlineStatuses.CONNECTING;
                monitor = new Thread(() =>
                {
                    while (!stopMonitor.WaitOne(MONITOR_INTERVAL))
                    {
                        PollMonitor(device, viewModel);
                    }
                });
                monitor.IsBackground = true;
                monitor.Start();
            }

            view.ShowDialog();

            if (monitor != null)
            {
                stopMonitor.Set();
                monitor.Join();
            }

            switch (viewModel.Result)
            {
                case ParameterActions.OK:
                    if (operation == ParameterOperations.UPDATE)
                    {
                        StoreValues(viewModel);
                    }
                    else if (((operation == ParameterOperations.BACKUP) && !Backup(device, viewModel)) ||
                             ((operation == ParameterOperations.RESTORE) && !Restore(device, viewModel)))
                    {
                        ReportFailure(viewModel.WindowTitle);
                    }
                    break;
                case ParameterActions.SAVE:
                    Messenger.Default.Send(new FileDialogMessage(this, FileDialogMessage.FileDialogTypes.SaveFileDialog, (result, fileName) =>
                    {
                        if ((result == true) && !Save(fileName, viewModel))
                        {
                            ReportFailure("Save to " + fileName);
                        }
                    }) { Filter = VALUE_FILE_FILTER });
                    break;
                case ParameterActions.LOAD:
                    Messenger.Default.Send(new FileDialogMessage(this, FileDialogMessage.FileDialogTypes.OpenFileDialog, (result, fileName) =>
                    {
                        if (result == true)
                        {
                            if (Load(fileName))
                            {
                                Open(device, operation);
                            }
                            else
                            {
                                ReportFailure("Load from " + fileName);
                            }
                        }
                    }) { Filter = VALUE_FILE_FILTER });
                    break;
            }
        }

        /// <summary>
        /// Builds the list for the device in the operation: BACKUP selects parameters, MONITOR
        /// shows live values, the others show the kept values.
        /// </summary>
        public ParameterListViewModel CreateViewModel(UInt32 deviceId, ParameterOperations operation)
        {
            ParameterListViewModel viewModel = new ParameterListViewModel(operation, deviceId);

            switch (operation)
            {
                case ParameterOperations.BACKUP:
                    LoadParameters(viewModel, () => new SelectedDriveParameter());
                    break;
                case ParameterOperations.MONITOR:
                    LoadParameters(viewModel, () => new MonitorDriveParameter());
                    break;
                default:
                    LoadParameters(viewModel, () => new ValueDriveParameter());
                    break;
            }

            foreach (ValueDriveParameter param in viewModel.ParameterList.OfType<ValueDriveParameter>().Where(p => Values.ContainsKey(p.ParamNumString)))
            {
                param.Value = Values[param.ParamNumString];
            }

            return viewModel;
        }

        /// <summary>
        /// Adds the parameters of the view model's drive type from the program's parameter data
        /// (Drive names separated by '|', Access R and/or W, Priorities offered besides LOW and
        /// HIGH separated by spaces).
        /// </summary>
        public static void LoadParameters(ParameterListViewModel viewModel, Func<DriveParameterBase> createParameter)
        {
            using (StreamReader reader = new StreamReader(typeof(ParameterListHandler).Assembly.GetManifestResourceStream(PARAMETER_DATA)))
            {
                string line = reader.ReadLine();       // Column headings

                while ((line = reader.ReadLine()) != null)
                {
                    // Drive,Parameter,Description,Group,ComNum,Access,Priorities
                    string[] fields = line.Split(',');

                    if (fields[0].Split('|').Contains(viewModel.DriveTypeString))
                    {
                        DriveParameterBase param = createParameter();
                        PriorityDriveParameter priParam = param as PriorityDriveParameter;

                        param.ParamNumString = fields[1];
                        param.Description = fields[2];
                        param.GroupName = fields[3];
                        param.ComNum = UInt32.Parse(fields[4]);
                        param.AccessPermissions = (fields[5].Contains("R") ? DriveParameterBase.AccessPermissionTypes.READ : DriveParameterBase.AccessPermissionTypes.NONE) |
                            (fields[5].Contains("W") ? DriveParameterBase.AccessPermissionTypes.WRITE : DriveParameterBase.AccessPermissionTypes.NONE);

                        if (priParam != null)
                        {
                            foreach (string priority in fields[6].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                            {
                                priParam.PriorityOptions.Add((PriorityDriveParameter.ScanPriority)Enum.Parse(typeof(PriorityDriveParameter.ScanPriority), priority));
                            }
                        }

                        viewModel.AddParameter(param);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the selected parameters' values from the device into Values; false if any read
        /// failed.
        /// </summary>
        public bool Backup(IccOnlineDevice device, ParameterListViewModel viewModel)
        {
            bool success = true;
            UInt32 value;

            foreach (SelectedDriveParameter param in viewModel.ParameterList.OfType<SelectedDriveParameter>().Where(p => p.Selected))
            {
                if (ReadValue(device, param.ComNum, out value))
                {
                    Values[param.ParamNumString] = value;
                }
                else
                {
                    success = false;
                }
            }

            return success;
        }

        /// <summary>
        /// Writes the selected writable parameters' values to the device; false if any write
        /// failed.
        /// </summary>
        public bool Restore(IccOnlineDevice device, ParameterListViewModel viewModel)
        {
            bool success = true;

            foreach (ValueDriveParameter param in viewModel.ParameterList.OfType<ValueDriveParameter>().Where(p => p.Selected && p.AccessPermissions.HasFlag(DriveParameterBase.AccessPermissionTypes.WRITE)))
            {
                success &= WriteValue(device, param.ComNum, param.Value);
            }

            return success;
        }

        /// <summary>
        /// Keeps the selected parameters' values.
        /// </summary>
        public void StoreValues(ParameterListViewModel viewModel)
        {
            foreach (ValueDriveParameter param in viewModel.ParameterList.OfType<ValueDriveParameter>().Where(p => p.Selected))
            {
                Values[param.ParamNumString] = param.Value;
            }
        }

        /// <summary>
        /// Writes the selected parameters' values to a file, one "parameter,value" a line; false if
        /// the file could not be written.
        /// </summary>
        public bool Save(string fileName, ParameterListViewModel viewModel)
        {
            StoreValues(viewModel);

            try
            {
                File.WriteAllLines(fileName, viewModel.ParameterList.OfType<ValueDriveParameter>().Where(p => p.Selected).Select(p => p.ParamNumString + "," + p.Value));
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads "parameter,value" lines into Values; false, and Values unchanged, if the file could
        /// not be read or a line is not of that form.
        /// </summary>
        public bool Load(string fileName)
        {
            Dictionary<string, UInt32> values = new Dictionary<string, UInt32>();

            try
            {
                foreach (string[] fields in File.ReadAllLines(fileName).Select(line => line.Split(',')))
                {
                    values[fields[0]] = UInt32.Parse(fields[1]);
                }
            }
            catch (Exception)
            {
                return false;
            }

            foreach (KeyValuePair<string, UInt32> value in values)
            {
                Values[value.Key] = value.Value;
            }

            return true;
        }

        /// <summary>
        /// Tells the user that the action failed.
        /// </summary>
        private static void ReportFailure(string action)
        {
            Messenger.Default.Send(new DialogMessage(action + " failed.", null) { Caption = Utilities.GetApplicationTitle(), Icon = MessageBoxImage.Error });
        }

        /// <summary>
        /// One monitor step: writes each edited row in MonitorSyncParams to the device and reads
        /// the others, then reports the outcome in MonitorOnlineStatus.
        /// </summary>
        public static void PollMonitor(IccOnlineDevice device, ParameterListViewModel viewModel)
        {
            List<MonitorDriveParameter> monitorParams = viewModel.MonitorSyncParams;
            MonitorOnlineStatuses status = MonitorOnlineStatuses.IDLE;
            UInt32 value;

            if ((monitorParams != null) && (monitorParams.Count > 0))
            {
                status = MonitorOnlineStatuses.CONNECTED;

                foreach (MonitorDriveParameter param in monitorParams)
                {
                    if (param.IsValueDirty)
                    {
                        // Cleared first, so an edit made during the write is written next time.
                        param.IsValueDirty = false;

                        if (!WriteValue(device, param.ComNum, param.Value))
                        {
                            param.IsValueDirty = true;
                            status = MonitorOnlineStatuses.ERROR;
                        }
                    }
                    else if (ReadValue(device, param.ComNum, out value))
                    {
                        param.UpdateValue(value);
                    }
                    else
                    {
                        status = MonitorOnlineStatuses.ERROR;
                    }
                }
            }

            viewModel.MonitorOnlineStatus = status;
        }

        private static bool ReadValue(IccOnlineDevice device, UInt32 comNum, out UInt32 value)
        {
            byte[] data;
            bool success = device.DataInterface.ReadDeviceData(comNum, 2, out data) && (data != null) && (data.Length == 2);

            value = 0;

            if (success)
            {
                value = (device.DeviceEndianness == SytarexDeviceEndianness.BIG_ENDIAN) ? (UInt32)((data[0] << 8) | data[1]) : (UInt32)(data[0] | (data[1] << 8));
            }

            return success;
        }

        private static bool WriteValue(IccOnlineDevice device, UInt32 comNum, UInt32 value)
        {
            byte[] data = (device.DeviceEndianness == SytarexDeviceEndianness.BIG_ENDIAN) ? new byte[] { (byte)(value >> 8), (byte)value } : new byte[] { (byte)value, (byte)(value >> 8) };

            return device.DataInterface.WriteDeviceData(comNum, 2, data);
        }

        #endregion Methods
    }
}
