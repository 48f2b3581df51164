/*
 * Keeps a list of the devices that discovery reports attached and links project devices to them.
 * GoOnline offers attached devices that are not yet online and either match the device's product
 * id or are bootloaders, and Connect links the chosen one and starts database sync. Disconnect
 * undoes this and disposes any port statistics still tied to the device. It runs when the device
 * is taken offline, when the online device detaches, or when the project is replaced. The commands
 * take a ProjectTreeItemViewModel as their parameter, and their can-execute checks are what keep
 * the execute lambdas from meeting null items.
 */
using ConfigurationStudio.Messaging;
using ConfigurationStudio.Model;
using ConfigurationStudio.View;
using ConfigurationStudio.ViewModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using SolbeVo;
using SolbeVo.Device_Discovery;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using static ConfigurationStudio.ViewModel.ParameterListViewModel;

namespace ConfigurationStudio.Common.Handlers.OnlineDevice
{
    /// <summary>
    /// Takes the project's devices online with the devices that discovery attaches, and opens the
    /// views of an online device. The commands take the selected tree item and act on its device.
    /// </summary>
    public class OnlineDeviceHandler : ViewModelBase
    {
        #region Fields

        private readonly ICustomDeviceDiscoverer _discoverer;
        /// <summary>
        /// Every device reported attached and not yet detached, whether online or not; the device's
        /// IsOnline flag tells which ones are in use.
        /// </summary>
        private readonly List<IccOnlineDevice> _attachedDevices = new List<IccOnlineDevice>();
        /// <summary>
        /// Project devices now linked to an online device, so that detach and project replacement
        /// can find what to disconnect.
        /// </summary>
        private readonly List<DeviceViewModel> _onlineDevices = new List<DeviceViewModel>();
        /// <summary>
        /// Open port statistics, keyed to the device they show, so that Disconnect can dispose
        /// those still open.
        /// </summary>
        private readonly Dictionary<PortDiagnosticsViewModel, DeviceViewModel> _portStatistics = new Dictionary<PortDiagnosticsViewModel, DeviceViewModel>();
        private readonly ParameterListHandler _parameterListHandler = new ParameterListHandler();

        #endregion Fields

        #region Properties

        public ICommand GoOnline { get; private set; }

        public ICommand GoOffline { get; private set; }

        public ICommand ShowDatabase { get; private set; }

        public ICommand ShowDiagnostics { get; private set; }

        public ICommand ShowPortStatistics { get; private set; }

        /// <summary>
        /// Opens the drive parameter list of the online device, one command per operation.
        /// </summary>
        public Dictionary<ParameterOperations, ICommand> OpenParameterList { get; private set; }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Starts the discovery; Cleanup stops it. A project replaced by another takes its online
        /// devices offline.
        /// </summary>
        public OnlineDeviceHandler(ICustomDeviceDiscoverer discoverer)
        {
            // Enabled only for a device that is not online and has at least one fitting attached
            // device; FindFittingDevices is rerun on every CanExecute query.
            GoOnline = new RelayCommand<ProjectTreeItemViewModel>(ExecuteGoOnline, item => item?.DeviceReference != null && item.DeviceReference.OnlineDevice == null && FindFittingDevices(item.DeviceReference).Count > 0);
            // The trailing true is MvvmLight's keepTargetAlive, which holds the closures strongly;
            // execute needs no null check because IsOnline already guards item and device.
            GoOffline = new RelayCommand<ProjectTreeItemViewModel>(item => Disconnect(item.DeviceReference), IsOnline, true);
            ShowDatabase = new RelayCommand<ProjectTreeItemViewModel>(item => ShowView(new DatabaseView(), item.DatabaseReference), item => item?.DatabaseReference != null, true);
            // The diagnostics this view shows are created by Connect and disposed by Disconnect.
            ShowDiagnostics = new RelayCommand<ProjectTreeItemViewModel>(item => ShowView(new DiagnosticsView(), item.DatabaseReference), item => IsOnline(item) && item.DatabaseReference != null, true);
            ShowPortStatistics = new RelayCommand<ProjectTreeItemViewModel>(ExecuteShowPortStatistics, item => IsOnline(item) && item.DeviceReference.Children.OfType<PortViewModel>().Any());
            // One command per ParameterOperations value, each closure holding its own operation.
            // It is enabled without an online item when any device is attached, because
            // ExecuteOpenParameterList then falls back to the attached list.
            OpenParameterList = Enum.GetValues(typeof(ParameterOperations)).Cast<ParameterOperations>().ToDictionary(operation => operation,
                operation => (ICommand)new RelayCommand<ProjectTreeItemViewModel>(item => ExecuteOpenParameterList(item, operation), item => IsOnline(item) || _attachedDevices.Count > 0, true));

            _discoverer = discoverer;
            // Attached devices are only recorded here; nothing goes online until a user picks one.
            _discoverer.DeviceAttached += (sender, e) => _attachedDevices.Add((IccOnlineDevice)e.Device);
            _discoverer.DeviceDetached += HandleDeviceDetached;
            // Started after both handlers are subscribed, so devices found at start are recorded.
            _discoverer.StartDiscovery();

            // When the project is replaced, devices whose parent project is the old one go
            // offline. ToList copies first, because Disconnect removes from _onlineDevices.
            Messenger.Default.Register<PropertyChangedMessage<ProjectViewModel>>(this, msg => _onlineDevices.Where(device => device.GetParentItem<ProjectViewModel>() == msg.OldValue).ToList().ForEach(Disconnect));
        }

        #endregion Constructors

        #region Methods

        public override void Cleanup()
        {
            _discoverer.StopDiscovery();
            base.Cleanup();
        }

        /// <summary>
        /// Port statistics of the online device's ports, in their order in the tree; disposed when
        /// the device goes offline, if not before.
        /// </summary>
        internal PortDiagnosticsViewModel CreatePortStatistics(DeviceViewModel device)
        {
            // Ports are numbered by their position among the device's PortViewModel children; for
            // ports A, B, C this gives (A,0), (B,1), (C,2).
            List<KeyValuePair<string, byte>> ports = device.Children.OfType<PortViewModel>().Select((port, index) => new KeyValuePair<string, byte>(port.Name, (byte)index)).ToList();
            PortDiagnosticsViewModel portStatistics = new PortDiagnosticsViewModel(device.OnlineDevice, ports, device, "OnlineDevice");

            // Registered so that Disconnect can dispose it; otherwise ClosePortStatistics removes
            // it when its window closes.
            _portStatistics.Add(portStatistics, device);
            return portStatistics;
        }

        private static bool IsOnline(ProjectTreeItemViewModel item)
        {
            return item?.DeviceReference?.OnlineDevice != null;
        }

        /// <summary>
        /// Attached devices not yet online with the device's product id, and bootloaders, which
        /// any device may be running.
        /// </summary>
        private List<IccOnlineDevice> FindFittingDevices(DeviceViewModel device)
        {
            // A bootloader fits any project device whatever its product id; devices already online
            // are left out, so one attached device serves one project device.
            return _attachedDevices.Where(attached => !attached.IsOnline && (attached.ProductId == device.Id || attached.IsBootloader())).ToList();
        }

        private void ExecuteGoOnline(ProjectTreeItemViewModel item)
        {
            DeviceViewModel device = item.DeviceReference;
            List<IccOnlineDevice> devices = FindFittingDevices(device);

            // The selected device is connected only after PickDevice's choice, which may come
            // later from the dialog callback.
            PickDevice(devices, "Go Online", "Attached device for " + device.Name + ":", onlineDevice => Connect(device, onlineDevice));
        }

        /// <summary>
        /// The parameter list of the selected item's online device or, without one, of an
        /// attached device (a drive need not be a project device).
        /// </summary>
        private void ExecuteOpenParameterList(ProjectTreeItemViewModel item, ParameterOperations operation)
        {
            // A copy, so attach and detach events during the dialog do not change the list
            // offered.
            List<IccOnlineDevice> devices = IsOnline(item) ? new List<IccOnlineDevice> { item.DeviceReference.OnlineDevice } : _attachedDevices.ToList();

            PickDevice(devices, "Parameter List", "Attached device:", onlineDevice => _parameterListHandler.Open(onlineDevice, operation));
        }

        /// <summary>
        /// With several devices the user picks one.
        /// </summary>
        private static void PickDevice(List<IccOnlineDevice> devices, string title, string prompt, Action<IccOnlineDevice> action)
        {
            // With exactly one candidate the action runs without asking.
            if (devices.Count == 1)
            {
                action(devices[0]);
            }
            else
            {
                // The selection box shows each device's Address and preselects the first. The
                // action runs only if the dialog returns true with an IccOnlineDevice selected.
                Messenger.Default.Send(new GenericDialogMessage<SelectionBoxViewModel>(new SelectionBoxViewModel(title, prompt, devices, "Address", null, devices[0]), (result, selection) =>
                {
                    if (result == true && selection.SelectedValue is IccOnlineDevice onlineDevice)
                    {
                        action(onlineDevice);
                    }
                }));
            }
        }

        /// <summary>
        /// The device's database is synchronised with the whole database area.
        /// </summary>
        private void Connect(DeviceViewModel device, IccOnlineDevice onlineDevice)
        {
            // Setting IsOnline first takes the device out of FindFittingDevices for every other
            // project device.
            onlineDevice.IsOnline = true;
            device.OnlineDevice = onlineDevice;
            _onlineDevices.Add(device);

            if (device.Database != null)
            {
                DatabaseModel database = device.Database.Model;

                // Syncing the full DatabaseSize covers the whole database area; the online device
                // is assigned before sync is switched on, and diagnostics are created last.
                database.SyncLength = database.DatabaseSize;
                database.OnlineDevice = onlineDevice;
                database.DatabaseSyncEnabled = true;
                device.Database.CreateDiagnostics();
            }

            Messenger.Default.Send(new NotificationMessage<DeviceViewModel>(device, "Device Connected"));
        }

        private void Disconnect(DeviceViewModel device)
        {
            // Copied with ToList because ClosePortStatistics removes entries from the dictionary
            // being read.
            foreach (PortDiagnosticsViewModel portStatistics in _portStatistics.Where(entry => entry.Value == device).Select(entry => entry.Key).ToList())
            {
                ClosePortStatistics(portStatistics);
            }

            // Undoes Connect's database steps: diagnostics go first, then sync is turned off
            // before the online device is cleared.
            if (device.Database != null)
            {
                device.Database.DisposeDiagnostics();
                device.Database.Model.DatabaseSyncEnabled = false;
                device.Database.Model.OnlineDevice = null;
            }

            // Clearing the flag makes the attached device fitting again for GoOnline.
            device.OnlineDevice.IsOnline = false;
            device.OnlineDevice = null;
            _onlineDevices.Remove(device);

            Messenger.Default.Send(new NotificationMessage<DeviceViewModel>(device, "Device Disconnected"));
        }

        private void ClosePortStatistics(PortDiagnosticsViewModel portStatistics)
        {
            _portStatistics.Remove(portStatistics);
            portStatistics.Dispose();
        }

        private void HandleDeviceDetached(object sender, CustomDeviceDiscoveryEventArgs e)
        {
            // Finds the project device linked to the detached device, if any, so that it is
            // disconnected before the device leaves the attached list.
            DeviceViewModel device = _onlineDevices.FirstOrDefault(online => online.OnlineDevice == e.Device);

            if (device != null)
            {
                Disconnect(device);
            }
            // Removed whether or not it was online.
            _attachedDevices.Remove((IccOnlineDevice)e.Device);
        }

        private void ExecuteShowPortStatistics(ProjectTreeItemViewModel item)
        {
            PortDiagnosticsViewModel portStatistics = CreatePortStatistics(item.DeviceReference);
            Window view = new PortStatisticsView();

            // Closing the window disposes the view model and removes its map entry.
            view.Closed += (sender, e) => ClosePortStatistics(portStatistics);
            ShowView(view, portStatistics);
        }

        private static void ShowView(Window view, object dataContext)
        {
            // Owned by the main window, so it stays above it; Show keeps it modeless.
            view.Owner = Application.Current.MainWindow;
            view.DataContext = dataContext;
            view.Show();
        }

        #endregion Methods
    }
}
