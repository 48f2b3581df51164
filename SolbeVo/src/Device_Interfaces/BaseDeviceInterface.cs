using System;
using System.Linq;
using SolbeVo.Device_Discovery;

namespace SolbeVo.Device_Interfaces
{
    /// <summary>
    /// Various connection states of a device interface.
    /// </summary>
    public enum InterfaceConnectionStatus
    {
        /// <summary>
        /// Connection unavailable.
        /// </summary>
        CONNECTION_UNAVAILABLE = 0,

        /// <summary>
        /// Connection available but in in error (device not reachable)
        /// </summary>
        CONNECTION_ERROR,

        /// <summary>
        /// Connection available, device responding, but still initializing.
        /// </summary>
        CONNECTED_NOT_READY,

        /// <summary>
        /// Connection available, device reachable, and interface ready for use.
        /// </summary>
        CONNECTED_READY
    }

    /// <summary>
    /// Handler for declaring and registering the operation progress report method to use
    /// </summary>
    /// <param name="progressPercent">The progress value of the operation in percentage.</param>
    /// <param name="status">The status message of the operation.</param>
    public delegate void OperationProgressChangedHandler(int progressPercent, string status);

    /// <summary>
    /// Handler for declaring and registering the method to use when checking if a long-running
    /// operation is being cancelled.
    /// </summary>
    public delegate bool IsOperationCancelledHandler();

    /// <summary>
    /// Base class for common definition of an SYTAREX device interface.
    /// </summary>
    public abstract class BaseDeviceInterface
    {
        /// <summary>
        /// The device being interfaced with.
        /// </summary>
        protected IActiveDevice _activeDevice = null;

        /// <summary>
        /// Base constructor for registering the device being interfaced.
        /// </summary>
        /// <param name="activeDevice">The interfaced device</param>
        protected BaseDeviceInterface(IActiveDevice activeDevice)
        {
            _activeDevice = activeDevice;
        }

        /// <summary>
        /// Handler upon a custom discovered device has been updated.
        /// </summary>
        public event EventHandler InterfaceUpdated;

        /// <summary>
        /// An optional method for a report progress method if the interface may take a while to
        /// complete an operation.
        /// </summary>
        public OperationProgressChangedHandler OperationProgressChanged { get; set; }

        /// <summary>
        /// An optional method for checking if a long-running operation is being cancelled.
        /// </summary>
        public IsOperationCancelledHandler IsOperationCancelled { get; set; }

        /// <summary>
        /// Gets a value indicating whether it does interface operations.
        /// </summary>
        public virtual bool CanDoInterfaceOperations
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the interfaced device is reachable.
        /// </summary>
        public virtual bool IsDeviceReachable
        {
            get
            {
                // A device interface built without a device reports unreachable instead of
                // throwing.
                return (_activeDevice != null && _activeDevice.IsDeviceReachable);
            }
        }

        /// <summary>
        /// Checks on the different levels of connection states of the interface.
        /// </summary>
        /// <returns>The current interface connection status.</returns>
        public virtual InterfaceConnectionStatus GetConnectionStatus()
        {
            // Without a device or when the subclass does not opt in to interface operations, the
            // status is unavailable whatever the reachability. The base class never returns
            // CONNECTED_NOT_READY; only an override can report that state.
            if (_activeDevice != null && CanDoInterfaceOperations)
            {
                // This goes through the virtual property, so an override of IsDeviceReachable
                // decides between ready and error.
                if (IsDeviceReachable)
                {
                    return InterfaceConnectionStatus.CONNECTED_READY;
                }
                else 
                { 
                    return InterfaceConnectionStatus.CONNECTION_ERROR; 
                }
            }
            return InterfaceConnectionStatus.CONNECTION_UNAVAILABLE;
        }

        /// <summary>
        /// Method for raising the interface updated event
        /// </summary>
        protected void RaiseInterfaceUpdated()
        {
            // With no subscribers the event field is null, and raising it would throw. The field
            // is read twice, so a handler removed on another thread between the check and the call
            // can still make this throw.
            if (InterfaceUpdated != null)
            {
                InterfaceUpdated(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Method for raising the progress changed event
        /// </summary>
        /// <param name="progressPercent">The progress value of the operation in percentage.</param>
        /// <param name="status">The status message of the operation.</param>
        protected void ReportProgressChanged(int progressPercent, string status)
        {
            // The progress callback is optional; with none assigned, progress reports are dropped
            // silently.
            if (OperationProgressChanged != null)
            {
                OperationProgressChanged(progressPercent, status);
            }
        }

        /// <summary>
        /// Method for raising the is operation cancelled event
        /// </summary>
        protected bool CheckIsOperationCancelled()
        {
            // With no callback assigned, an operation is never treated as cancelled, so
            // long-running work runs to completion.
            return IsOperationCancelled != null && IsOperationCancelled();
        }
    }

    /// <summary>
    /// Class for defining an SYTAREX management interface.
    /// </summary>
    public class BaseManagementInterface : BaseDeviceInterface
    {
        /// <summary>
        /// Flag if the device supports network settings or not.
        /// </summary>
        public virtual bool SupportsNetworkSettings
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Base constructor for registering the device being interfaced.
        /// </summary>
        /// <param name="activeDevice">The interfaced device</param>
        public BaseManagementInterface(IActiveDevice activeDevice)
            : base(activeDevice)
        {
        }

#region DEVICE STATUS

        /// <summary>
        /// Various SYTAREX device status states.
        /// </summary>
        public enum SytarexDeviceStatus
        {
            /// <summary>
            /// Normal.
            /// </summary>
            NORMAL = 0,

            /// <summary>
            /// Internal error.
            /// </summary>
            INTERNAL_ERROR,

            /// <summary>
            /// Object allocation error.
            /// </summary>
            OBJECT_ALLOCATION_ERROR,

            /// <summary>
            /// Firmware mismatch error.
            /// </summary>
            FIRMWARE_MISMATCH_ERROR,

            /// <summary>
            /// Device in pass-through mode (for USB-to-Serial adapters).
            /// </summary>
            PASSTHROUGH_MODE,

            /// <summary>
            /// Invalid configuration parameters.
            /// </summary>
            INVALID_CONFIGURATION,

            /// <summary>
            /// Host communication error.
            /// </summary>
            HOST_COMMUNICATION_ERROR,

            /// <summary>
            /// Unauthorized execution error.
            /// </summary>
            UNAUTHORIZED_EXECUTION_ERROR,

            /// <summary>
            /// Device in bootloader mode.
            /// </summary>
            BOOTLOADER_MODE,

            /// <summary>
            /// Status unknown
            /// </summary>
            STATUS_UNKNOWN = 0xFF
        }
#endregion  // DEVICE STATUS

#region PUBLIC_METHODS

        /// <summary>
        /// Method for doing a device reset.
        /// </summary>
        /// <returns>True if successful, false otherwise.</returns>
        public virtual bool ResetDevice()
        {
            return false;
        }

        /// <summary>
        /// Method for issuing a command to toggle the configured mode (RS-232/RS-485) of the
        /// device.
        /// </summary>
        /// <returns>True if successful, false otherwise.</returns>
        public virtual bool ToggleDeviceMode()
        {
            return false;
        }

        /// <summary>
        /// Method for getting the device status.
        /// </summary>
        /// <param name="status">The device status</param>
        /// <returns>True if successful, false otherwise.</returns>
        public virtual bool GetDeviceStatus(out SytarexDeviceStatus status)
        {
            // The default reports STATUS_UNKNOWN together with false, so callers must check the
            // return value before trusting the status.
            status = SytarexDeviceStatus.STATUS_UNKNOWN;
            return false;
        }

        /// <summary>
        /// Method for getting the detail information of the device.
        /// </summary>
        /// <param name="devInfo">The devInfo property of the management interface represented
        /// in XML format.
        /// </param>
        /// <returns>True if successful, false otherwise.</returns>
        public virtual bool GetDeviceInfo(out string devInfo)
        {
            // A failed query yields null rather than an empty string.
            devInfo = null;
            return false;
        }

        /// <summary>
        /// Method for pinging the co-processor of the device.
        /// </summary>
        /// <param name="pingTimeout">Timeout of the ping in milliseconds.</param>
        /// <returns>True if successful, false otherwise.</returns>
        public virtual bool PingCoprocessor(ushort pingTimeout)
        {
            return false;
        }

        /// <summary>
        /// Method for getting the bridge status.
        /// </summary>
        /// <param name="comStatus">The bridge status</param>
        /// <returns>True if successful, false otherwise.</returns>
        public virtual bool GetCoprocessorComStatus(out bool comStatus)
        {
            comStatus = false;
            return false;
        }

        /// <summary>
        /// Method for getting the number of network interfaces available.
        /// </summary>
        /// <param name="numInterfaces">The number of interfaces avaliable</param>
        /// <returns>True if successful, false otherwise.</returns>
        public virtual bool GetNumInterfaces(out byte numInterfaces)
        {
            numInterfaces = 0;
            return false;
        }

        /// <summary>
        /// Method for getting the network settings of the device (DHCP).
        /// </summary>
        /// <param name="dhcpEnabled">DHCP state of the device.</param>
        /// <param name="ipAddress">if dhcpEnabled==false, ipAddress is the current ip address of the device, else it's filled to 0.</param>
        /// <param name="subnetMask">if dhcpEnabled==false, subnetMask is the current subnet mask of the device, else it's filled to 0.</param>
        /// <param name="defaultGateway">if dhcpEnabled==false, defaultGateway is the current default gateway of the device, else it's filled to 0.</param>
        /// <returns>True if successful, false otherwise.</returns>
        public virtual bool GetNetworkSettings(out bool dhcpEnabled, out System.Net.IPAddress ipAddress, out System.Net.IPAddress subnetMask, out System.Net.IPAddress defaultGateway)
        {
            dhcpEnabled = false;
            ipAddress = null;
            subnetMask = null;
            defaultGateway = null;
            return false;
        }

        /// <summary>
        /// Method for getting the network settings for a specific network interface of the device (DHCP).
        /// </summary>
        /// <param name="ifc">Network interface for which to get the settings.</param>
        /// <param name="dhcpEnabled">DHCP state of the device.</param>
        /// <param name="ipAddress">if dhcpEnabled==false, ipAddress is the current ip address of the device, else it's filled to 0.</param>
        /// <param name="subnetMask">if dhcpEnabled==false, subnetMask is the current subnet mask of the device, else it's filled to 0.</param>
        /// <param name="defaultGateway">if dhcpEnabled==false, defaultGateway is the current default gateway of the device, else it's filled to 0.</param>
        /// <returns>True if successful, false otherwise.</returns>
        public virtual bool GetNetworkSettings(byte ifc, out bool dhcpEnabled, out System.Net.IPAddress ipAddress, out System.Net.IPAddress subnetMask, out System.Net.IPAddress defaultGateway)
        {
            // Same failure contract as the overload without an interface number: false, DHCP off
            // and null addresses.
            dhcpEnabled = false;
            ipAddress = null;
            subnetMask = null;
            defaultGateway = null;            
            return false;
        }

        /// <summary>
        /// Method for setting the network settings to the device (DHCP). It always resets
        /// the device after the operation.
        /// </summary>
        /// <param name="dhcpEnabled">DHCP state of the device.</param>
        /// <param name="ipAddress">ipAddress of the device</param>
        /// <param name="subnetMask">subnetMask of the device</param>
        /// <param name="defaultGateway">defaultGateway of the device</param>
        /// <returns>True if successful, false otherwise.</returns>
        public virtual bool SetNetworkSettings(bool dhcpEnabled, System.Net.IPAddress ipAddress, System.Net.IPAddress subnetMask, System.Net.IPAddress defaultGateway)
        {
            return false;
        }

        /// <summary>
        /// Method for setting the network settings to a specific interface of the device (DHCP). It
        /// only resets the device after the operation if the current interface is 0 (primary network interface).
        /// </summary>
        /// <param name="ifc">Interface to whom to set the network settings to.</param>
        /// <param name="dhcpEnabled">DHCP state of the device.</param>
        /// <param name="ipAddress">ipAddress of the device</param>
        /// <param name="subnetMask">subnetMask of the device</param>
        /// <param name="defaultGateway">defaultGateway of the device</param>
        /// <returns>True if successful, false otherwise.</returns>
        public virtual bool SetNetworkSettings(byte ifc, bool dhcpEnabled, System.Net.IPAddress ipAddress, System.Net.IPAddress subnetMask, System.Net.IPAddress defaultGateway, out bool resetRequired)
        {
            // The default reports no reset needed, because nothing was written to the device.
            resetRequired = false;
            return false;
        }

        /// <summary>
        /// Method for getting the name information of a network interface.
        /// </summary>
        /// <param name="ifc">The network interface number being requested.</param>
        /// <param name="name">The name of the network interface being requested</param>
        /// <returns>True if successful, false otherwise.</returns>
        public virtual bool GetInterfaceName(byte ifc, out string name)
        {
            name = null;
            return false;
        }

        /// <summary>
        /// Method for getting the compatibility Id of the device firmware.
        /// </summary>
        /// <param name="compatibilityId">The compatibility Id of the device firmware</param>
        /// <returns>True if successful, false otherwise.</returns>
        public virtual bool GetCompatibilityId(out uint compatibilityId)
        {
            compatibilityId = 0;
            return false;
        }

        /// <summary>
        /// Method for getting the port statistics for the specified UART port index of the device.
        /// </summary>
        /// <param name="portIndex">The UART port index to get the port statistics from.</param>
        /// <param name="txBytes">The total number of transmitted bytes since last port statistics reset.</param>
        /// <param name="rxBytes">The total number of received bytes since last port statistics reset.</param>
        /// <param name="errBytes">The total number of errored bytes since last port statistics reset.</param>
        /// <returns>True if successful, false otherwise.</returns>
        public virtual bool GetPortStatistics(byte portIndex, out uint txBytes, out uint rxBytes, out uint errBytes)
        {
            // Counters are zeroed on failure, so a zero is only meaningful when the method returns
            // true.
            txBytes = 0;
            rxBytes = 0;
            errBytes = 0;
            return false;
        }

        /// <summary>
        /// Method for retrieving a friendly descriptive string from the Status value.
        /// </summary>
        /// <param name="status">Device status</param>
        /// <returns>Descriptive string</returns>
        public virtual string GetStatusString(SytarexDeviceStatus status)
        {
            // Each named status gets a fixed display text.
            switch (status)
            {
                case SytarexDeviceStatus.NORMAL:
                    return "Normal";
                case SytarexDeviceStatus.INTERNAL_ERROR:
                    return "Internal Error";
                case SytarexDeviceStatus.OBJECT_ALLOCATION_ERROR:
                    return "Object Allocation Error";
                case SytarexDeviceStatus.FIRMWARE_MISMATCH_ERROR:
                    return "Firmware Mismatch Error";
                case SytarexDeviceStatus.PASSTHROUGH_MODE:
                    return "USB to Serial Pass-Through";
                case SytarexDeviceStatus.INVALID_CONFIGURATION:
                    return "Invalid Configuration Parameters";
                case SytarexDeviceStatus.HOST_COMMUNICATION_ERROR:
                    return "Host Communication Error";
                case SytarexDeviceStatus.UNAUTHORIZED_EXECUTION_ERROR:
                    return "Unauthorized Execution Error";
                case SytarexDeviceStatus.BOOTLOADER_MODE:
                    return "Bootloader Mode";
                case SytarexDeviceStatus.STATUS_UNKNOWN:
                    return "Status Unknown";
                default:
                    // A value outside the declared members, such as a raw byte cast to the enum,
                    // falls back to the enum's own formatting, which gives its number.
                    return status.ToString();
            }
        }
#endregion  // PUBLIC_METHODS
    }

    /// <summary>
    /// Base class for common definition of a valid SYTAREX data interface.
    /// </summary>
    public class BaseDataInterface : BaseDeviceInterface
    {
        /// <summary>
        /// Base constructor for registering the device being interfaced.
        /// </summary>
        /// <param name="activeDevice">The interfaced device</param>
        public BaseDataInterface(IActiveDevice activeDevice)
            : base(activeDevice)
        {
        }

#region DEVICE_DATA_INTERFACE

        /// <summary>
        /// Method for writing data to the device.
        /// </summary>
        /// <param name="offset">The starting address to begin at.</param>
        /// <param name="length">The amount of data to write.</param>
        /// <param name="data">An array containing the data to write.</param>
        /// <returns>True if successful, false otherwise.</returns>
        public virtual bool WriteDeviceData(uint offset, uint length, byte[] data)
        {
            return false;
        }

        /// <summary>
        /// Method for reading data from the device.
        /// </summary>
        /// <param name="offset">The starting address to begin reading at.</param>
        /// <param name="length">The amount of data to read.</param>
        /// <param name="data">The data buffer being read from.</param>
        /// <returns>True if successful, false otherwise</returns>
        public virtual bool ReadDeviceData(uint offset, uint length, out byte[] data)
        {
            data = null;
            return false;
        }
#endregion  // DEVICE_DATA_INTERFACE

#region CO-PROCESSOR_DATA_INTERFACE

        /// <summary>
        /// Method for writing data to the co-processor.
        /// </summary>
        /// <param name="offset">The starting address to begin at.</param>
        /// <param name="length">The amount of data to write.</param>
        /// <param name="data">An array containing the data to write.</param>
        /// <returns>True if successful, false otherwise.</returns>
        public virtual bool WriteCoprocessorData(uint offset, uint length, byte[] data)
        {
            return false;
        }

        /// <summary>
        /// Method for reading data from the co-processor.
        /// </summary>
        /// <param name="offset">The starting address to begin reading at.</param>
        /// <param name="length">The amount of data to read.</param>
        /// <param name="data">The data buffer being read from.</param>
        /// <returns>True if successful, false otherwise</returns>
        public virtual bool ReadCoprocessorData(uint offset, uint length, out byte[] data)
        {
            data = null;
            return false;
        }
#endregion   // CO-PROCESSOR_DATA_INTERFACE
    }

    /// <summary>
    /// Class for defining an SYTAREX configuration interface.
    /// </summary>
    public class BaseConfigurationInterface : BaseDeviceInterface
    {
        /// <summary>
        /// Flag if the device supports configuration files or a directly-writable memory.
        /// </summary>
        public virtual bool SupportsFiles
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Flag if the device supports an active format operation or not.
        /// </summary>
        public virtual bool SupportsFormatting
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Base constructor for registering the device being interfaced.
        /// </summary>
        /// <param name="activeDevice">The interfaced device</param>
        public BaseConfigurationInterface(IActiveDevice activeDevice)
            : base(activeDevice)
        {
        }

#region PUBLIC_METHODS

        /// <summary>
        /// Method for writing the device configuration buffer to device memory.
        /// </summary>
        /// <param name="configBuf">The configuration buffer to write to device.</param>
        /// <returns>True if successful, false otherwise.</returns>
        public virtual bool WriteDeviceConfiguration(byte[] configBuf)
        {
            // The path-less overload passes null, meaning "first supported file type", so an
            // override of the two-argument form covers both calls.
            return WriteDeviceConfiguration(null, configBuf);
        }

        /// <summary>
        /// Method for writing the device configuration buffer to the destination configuration file.
        /// </summary>
        /// <param name="configFilePath">The desination configuration file path. If null, the first
        /// supported file type shall be used instead.</param>
        /// <param name="configBuf">The configuration buffer to write to device.</param>
        /// <returns>True if successful, false otherwise.</returns>
        public virtual bool WriteDeviceConfiguration(string configFilePath, byte[] configBuf)
        {
            return false;
        }

        /// <summary>
        /// Method for reading the device configuration buffer contents from memory.
        /// </summary>
        /// <param name="configBuf">The configuration buffer retrieved from device.</param>
        /// <returns>True if successful, false otherwise.</returns>
        public virtual bool ReadDeviceConfiguration(out byte[] configBuf)
        {
            // Passing null selects the first supported file type. Only the two-argument overload
            // needs overriding.
            return ReadDeviceConfiguration(null, out configBuf);
        }

        /// <summary>
        /// Method for reading the device configuration buffer from the source configuration file.
        /// </summary>
        /// <param name="configFilePath">The source configuration file path. If null, the first
        /// supported file type shall be used instead.</param>
        /// <param name="configBuf">The configuration buffer retrieved from device.</param>
        /// <returns>True if successful, false otherwise.</returns>
        public virtual bool ReadDeviceConfiguration(string configFilePath, out byte[] configBuf)
        {
            configBuf = null;
            return false;
        }

        /// <summary>
        /// Method for writing the coprocessor configuration buffer to co-processor memory.
        /// </summary>
        /// <param name="configBuf">The configuration buffer to write to co-processor.</param>
        /// <returns>True if successful, false otherwise.</returns>
        public virtual bool WriteCoprocessorConfiguration(byte[] configBuf)
        {
            // Forwards with a null path so a single override of the two-argument form handles both
            // cases.
            return WriteCoprocessorConfiguration(null, configBuf);
        }

        /// <summary>
        /// Method for writing the coprocessor configuration buffer to the destination
        /// configuration file.
        /// </summary>
        /// <param name="configFilePath">The destination configuration file path. If null, the
        /// first supported file type shall be used instead.</param>
        /// <param name="configBuf">The configuration buffer to write to device.</param>
        /// <returns>True if successful, false otherwise.</returns>
        public virtual bool WriteCoprocessorConfiguration(string configFilePath, byte[] configBuf)
        {
            // The coprocessor write falls back to the device write. A device type with a distinct
            // coprocessor memory must override this, or coprocessor data lands in device
            // configuration.
            return WriteDeviceConfiguration(configFilePath, configBuf);
        }

        /// <summary>
        /// Method for reading the coprocessor configuration buffer contents from memory.
        /// </summary>
        /// <param name="configBuf">The configuration buffer retrieved from co-processor.</param>
        /// <returns>True if successful, false otherwise.</returns>
        public virtual bool ReadCoprocessorConfiguration(out byte[] configBuf)
        {
            // Forwards with a null path to the two-argument coprocessor read.
            return ReadCoprocessorConfiguration(null, out configBuf);
        }

        /// <summary>
        /// Method for reading the coprocessor configuration buffer contents from memory.
        /// </summary>
        /// <param name="configFilePath">The source configuration file path. If null, the
        /// first supported file type shall be used instead.</param>
        /// <param name="configBuf">The configuration buffer retrieved from device.</param>
        /// <returns>True if successful, false otherwise.</returns>
        public virtual bool ReadCoprocessorConfiguration(string configFilePath, out byte[] configBuf)
        {
            // The coprocessor read falls back to the device read, so without an override both
            // return the same buffer.
            return ReadDeviceConfiguration(configFilePath, out configBuf);
        }

        /// <summary>
        /// Method for generically formatting the configuration memory of the device.
        /// </summary>
        /// <param name="quickFormat">A flag whether to do a quick format (erases the first
        /// sector of memory) or more comprehensive format.</param>
        /// <returns>True if successful, false otherwise.</returns>
        public virtual bool FormatConfigurationMemory(bool quickFormat = false)
        {
            return false;
        }

        /// <summary>
        /// Method for invalidating the network parameters of the current memory.
        /// </summary>
        /// <returns>True if successful, false otherwise.</returns>
        public virtual bool InvalidateNetworkParameters()
        {
            return false;
        }
#endregion  // PUBLIC_METHODS
    }

    /// <summary>
    /// Class for defining an SYTAREX firmware interface.
    /// </summary>
    public class BaseFirmwareInterface : BaseDeviceInterface
    {
        /// <summary>
        /// Various image types of device firmware files.
        /// </summary>
        public enum SytarexFirmwareTypes: byte
        {
            /// <summary>
            /// Application-only firmware update.
            /// </summary>
            APPLICATION = 0,

            /// <summary>
            /// Bootloader-only firmware update.
            /// </summary>
            BOOTLOADER,

            /// <summary>
            /// Combined firmware update (both application and bootloader).
            /// </summary>
            COMBINED
        };

        /// <summary>
        /// Flag if the device supports destination firmware files or a directly-writable memory.
        /// </summary>
        public virtual bool SupportsDestinationFiles
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Flag if the device supports an active format operation or not.
        /// </summary>
        public virtual bool SupportsFormatting
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Base constructor for registering the device being interfaced.
        /// </summary>
        /// <param name="activeDevice">The interfaced device</param>
        public BaseFirmwareInterface(IActiveDevice activeDevice)
            : base(activeDevice)
        {
        }

#region PUBLIC METHODS

        /// <summary>
        /// Method for updating the device firmware given the updated firmware file source.
        /// Defaults to using the first firmware file source based on implementation of the
        /// device application layer.
        /// </summary>
        /// <param name="srcFwFilePath">The firmware source file path.</param>
        /// <param name="fwType">Firmware update file image type to send.</param>
        /// <returns>True if successful, false otherwise.</returns>
        public virtual bool UpdateDeviceFirmware(string srcFwFilePath, SytarexFirmwareTypes fwType)
        {
            // A null destination asks the implementation to use its first or default firmware
            // target.
            return UpdateDeviceFirmware(null, srcFwFilePath, fwType);
        }

        /// <summary>
        /// Method for updating the device firmware given the updated firmware file destination and source.
        /// </summary>
        /// <param name="destFwFilePath">The firmware destination file path.</param>
        /// <param name="srcFwFilePath">The firmware source file path.</param>
        /// <param name="fwType">Firmware update file image type to send.</param>
        /// <returns>True if successful, false otherwise.</returns>
        public virtual bool UpdateDeviceFirmware(string destFwFilePath, string srcFwFilePath, SytarexFirmwareTypes fwType)
        {
            return false;
        }

        /// <summary>
        /// Method for updating the co-processor firmware given the updated firmware file source.
        /// Defaults to using the first firmware file source based on implementation of the
        /// device application layer.
        /// </summary>
        /// <param name="srcFwFilePath">The firmware source file path.</param>
        /// <param name="fwType">Firmware update file image type to send.</param>
        /// <returns>True if successful, false otherwise.</returns>
        public virtual bool UpdateCoprocessorFirmware(string srcFwFilePath, SytarexFirmwareTypes fwType)
        {
            // A null destination lets the implementation choose its default co-processor target.
            return UpdateCoprocessorFirmware(null, srcFwFilePath, fwType);
        }

        /// <summary>
        /// Method for updating the co-processor firmware given the updated firmware file destination
        /// and source.
        /// </summary>
        /// <param name="destFwFilePath">The firmware destination file path.</param>
        /// <param name="srcFwFilePath">The firmware source file path.</param>
        /// <param name="fwType">Firmware update file image type to send.</param>
        /// <returns>True if successful, false otherwise.</returns>
        public virtual bool UpdateCoprocessorFirmware(string destFwFilePath, string srcFwFilePath, SytarexFirmwareTypes fwType)
        {
            // The co-processor update falls back to the device update. It must be overridden where
            // the co-processor is flashed separately, or the image goes to the device instead.
            return UpdateDeviceFirmware(destFwFilePath, srcFwFilePath, fwType);
        }

        /// <summary>
        /// Method for generic formatting the firmware memory space of the device.
        /// </summary>
        /// <returns>True if successful, false otherwise.</returns>
        public virtual bool FormatFirmwareMemory()
        {
            return false;
        }
#endregion  // PUBLIC METHODS
    }
}
