// Stands in for the discovery of gateway devices on USB, hardware we cannot have: attaches one
// StandInDevice per product id listed in the App.config setting "StandInDeviceProductIds".
// A device of the catalog counts its data addresses in its database's access unit; any other,
// such as a drive, in 16-bit words, as the drive parameter list reads them.
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using ConfigurationStudio.Model;
using SolbeVo.Device_Discovery;

namespace ConfigurationStudio.Stubs
{
    /// <summary>
    /// Attaches the stand-in devices on start and detaches them on stop.
    /// </summary>
    public class StandInDeviceDiscoverer : ICustomDeviceDiscoverer
    {
        /// <summary>
        /// The appSettings key of the comma-separated product ids.
        /// </summary>
        public const string ProductIdsSetting = "StandInDeviceProductIds";

        private readonly uint[]                    _productIds;
        private readonly List<StandInDevice>       _devices       = new List<StandInDevice>();
        private readonly List<RemoteDeviceDetails> _remoteDevices = new List<RemoteDeviceDetails>();

        /// <summary>
        /// Builds a discoverer of the devices with the given product ids.
        /// </summary>
        /// <param name="productIds">Comma-separated decimal product ids, e.g. "1025,513"; null or
        /// empty for none.</param>
        public StandInDeviceDiscoverer(string productIds)
        {
            _productIds = (productIds ?? "").Split(',').Where(id => id.Trim().Length > 0).Select(id => uint.Parse(id.Trim())).ToArray();
        }

        /// <summary>
        /// Builds a discoverer from the application's setting.
        /// </summary>
        public static StandInDeviceDiscoverer FromAppSettings()
        {
            return new StandInDeviceDiscoverer(ConfigurationManager.AppSettings[ProductIdsSetting]);
        }

        public event CustomDeviceDiscoveryEventHandler DeviceAttached;

        public event CustomDeviceDiscoveryEventHandler DeviceDetached;

        public void StartDiscovery()
        {
            if (_devices.Count > 0)
            {
                return;
            }
            List<DeviceModel> catalog = DeviceCatalog.CreateProject().Children.OfType<DeviceModel>().ToList();

            foreach (uint productId in _productIds)
            {
                DatabaseModel database = catalog.FirstOrDefault(model => model.Id == productId)?.Database;
                // Addresses like USB port paths: "1.1", "1.2", ...
                StandInDevice device = new StandInDevice(productId, "1." + (_devices.Count + 1),
                    addressUnit: 1u << (int)(database?.DatabaseAccessType ?? DatabaseModel.DatabaseAccessTypes.WORD_ADDRESSABLE));
                _devices.Add(device);
                DeviceAttached?.Invoke(this, new CustomDeviceDiscoveryEventArgs(device));
            }
        }

        public void StopDiscovery()
        {
            foreach (StandInDevice device in _devices)
            {
                device.Detach();
                DeviceDetached?.Invoke(this, new CustomDeviceDiscoveryEventArgs(device));
            }
            _devices.Clear();
        }

        public void ClearRemoteDevices()
        {
            _remoteDevices.Clear();
        }

        public void RegisterRemoteDevice(RemoteDeviceDetails details)
        {
            _remoteDevices.Add(details);
        }
    }
}
