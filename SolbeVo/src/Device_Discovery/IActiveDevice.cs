using System;
using System.Collections.Generic;
using System.Linq;

namespace SolbeVo.Device_Discovery
{
    /// <summary>
    /// Device Endianness enumeration
    /// </summary>
    public enum SytarexDeviceEndianness
    {
        /// <summary>
        /// Big endian format (MSB-LSB).
        /// </summary>
        BIG_ENDIAN = 0,

        /// <summary>
        /// Little endian format (LSB-MSB).
        /// </summary>
        LITTLE_ENDIAN,

        /// <summary>
        /// Unknown format.
        /// </summary>
        UNKNOWN = -1
    }

    /// <summary>
    /// Common properties shared with device discovery.
    /// </summary>
    public interface IActiveDevice : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Triggered when the device priority has changed.
        /// </summary>
        event EventHandler PriorityChanged;

        /// <summary>
        /// Gets a comparer object for determining device priority order.
        /// </summary>
        IComparer<IActiveDevice> PriorityComparer { get; }

        /// <summary>
        /// Gets a device specific lock object.
        /// </summary>
        object DeviceBusyLock { get; }

        /// <summary>
        /// Gets a device's friendly name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets a device's address.
        /// </summary>
        string Address { get; }

        /// <summary>
        /// Gets a device's firmware id #1 value (use only for UI purposes, DO NOT RELY ON THIS
        /// TO IDENTIFY DEVICES AS THIS VALUE CAN BE PROGRAMMED DYNAMICALLY BY THE USER).
        /// </summary>
        byte FirmwareId1 { get; }

        /// <summary>
        /// Gets a device's firmware id #2 value (use only for UI purposes, DO NOT RELYT ON THIS
        /// TO IDENTIFY DEVICES AS THIS VALUE CAN BE PROGRAMMED DYNAMICALLY BY THE USER).
        /// </summary>
        byte FirmwareId2 { get; }

        /// <summary>
        /// Gets a device's major firmware revision.
        /// </summary>
        byte MajorRevision { get; }

        /// <summary>
        /// Gets a device's minor firmware revision
        /// </summary>
        byte MinorRevision { get; }

        /// <summary>
        /// Gets a device's build firmware revision
        /// </summary>
        byte BuildRevision { get; }

        /// <summary>
        /// Gets a device's custom firmware revision.
        /// </summary>
        byte CustomRevision { get; }

        /// <summary>
        /// Gets a device's major bootloader revision.
        /// </summary>
        byte BootloaderMajorRevision { get; }

        /// <summary>
        /// Gets a device's minor bootloader revision.
        /// </summary>
        byte BootloaderMinorRevision { get; }

        /// <summary>
        /// Gets a device's build bootloader revision.
        /// </summary>
        byte BootloaderBuildRevision { get; }

        /// <summary>
        /// Gets a device's firmware name.
        /// </summary>
        string FirmwareName { get; }

        /// <summary>
        /// Gets a device's firmware revision. This is a generated string from
        /// MajorRevision-MinorRevision-BuildRevision + CustomRevision (if custom revision is valid)
        /// </summary>
        string FirmwareRevision { get; }

        /// <summary>
        /// Gets a device's bootloader firmware revision. Generated from
        /// BootloaderMajorRevision-BootloaderMinorRevision-BootloaderBuildRevision
        /// </summary>
        string BootloaderFirmwareRevision { get; }

        /// <summary>
        /// Gets a device's firmware's Product Id. This Id is from the original vendor assigned
        /// to a device by the firmware factory manager.
        /// </summary>
        uint ProductId { get; }

        /// <summary>
        /// Gets a device's unique 96-bit STM32 Id.
        /// </summary>
        byte[] DeviceId { get; }

        /// <summary>
        /// Gets a device's compatible Id.
        /// </summary>
        uint CompatibleId { get; }

        /// <summary>
        /// Gets the serial number of the device.
        /// </summary>
        byte[] SerialNumber { get; }

        /// <summary>
        /// Gets a device's hardware Id (how this field is populated may be up to the specific device implementation).
        /// </summary>
        byte[] HardwareId { get; }

        /// <summary>
        /// Application-provided authentication username for when device requires authentication
        /// for access.
        /// </summary>
        string AuthenticationUserName { get; set; }

        /// <summary>
        /// Application-provided authentication password for when device requires authentication
        /// for access.
        /// </summary>
        string AuthenticationPassword { get; set; }

        /// <summary>
        /// Gets a flag if the device is/is not reachable based on time since last received discovery
        /// request.
        /// </summary>
        bool IsDeviceReachable { get; }

        /// <summary>
        /// Determines if the device passed in is the same instance.
        /// </summary>
        /// <param name="device">The device to compare with.</param>
        bool IsSameDevice(IActiveDevice device);

        /// <summary>
        /// Returns the endianness of the device's data.
        /// </summary>
        SytarexDeviceEndianness DeviceEndianness { get; }

        /// <summary>
        /// Flag that let's the receiver know if this is a remote device (true) or a local device (false).
        /// </summary>
        bool IsRemoteDevice { get; }

        /// <summary>
        /// Gets the remote device details.
        /// </summary>
        RemoteDeviceDetails RemoteDetails { get; }
    }
}
