using System;
using System.Collections.Generic;
using System.ComponentModel;
using SolbeVo.Device_Discovery;
using SolbeVo.Device_Interfaces;

namespace SolbeVo
{
    /// <summary>
    /// An attached SYTAREX device as the application talks to it: its identity, whether it is
    /// online, and the management and data interfaces its transport provides.
    /// </summary>
    public class IccOnlineDevice : IActiveDevice
    {
        private readonly object _deviceBusyLock = new object();
        private volatile bool   _isOnline       = false;
        private volatile bool   _isReachable    = true;

        /// <summary>
        /// Builds a device from its identity; the transport sets the interfaces.
        /// </summary>
        /// <param name="name">The device's friendly name.</param>
        /// <param name="address">The device's address.</param>
        /// <param name="productId">The firmware's product id.</param>
        /// <param name="revision">The firmware revision (major, minor, build, custom).</param>
        /// <param name="endianness">The byte order of the device's data.</param>
        public IccOnlineDevice(string name, string address, uint productId, Version revision, SytarexDeviceEndianness endianness)
        {
            Name             = name;
            Address          = address;
            ProductId        = productId;
            MajorRevision    = (byte)revision.Major;
            MinorRevision    = (byte)revision.Minor;
            BuildRevision    = (byte)Math.Max(revision.Build, 0);
            CustomRevision   = (byte)Math.Max(revision.Revision, 0);
            DeviceEndianness = endianness;
        }

#region ONLINE DEVICE

        /// <summary>
        /// Gets the device's data interface.
        /// </summary>
        public BaseDataInterface DataInterface { get; protected set; }

        /// <summary>
        /// Gets the device's management interface.
        /// </summary>
        public BaseManagementInterface ManagementInterface { get; protected set; }

        /// <summary>
        /// Gets or sets whether the application holds the device online. Read by the database
        /// sync thread.
        /// </summary>
        public bool IsOnline
        {
            get { return _isOnline; }
            set
            {
                if (_isOnline != value)
                {
                    _isOnline = value;
                    RaisePropertyChanged("IsOnline");
                }
            }
        }

        /// <summary>
        /// Sets whether the transport still reaches the device.
        /// </summary>
        /// <param name="reachable">True while the device answers.</param>
        protected void SetReachable(bool reachable)
        {
            if (_isReachable != reachable)
            {
                _isReachable = reachable;
                RaisePropertyChanged("IsDeviceReachable");
            }
        }

        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

#endregion  // ONLINE DEVICE

#region IActiveDevice

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler PriorityChanged { add { } remove { } }

        public IComparer<IActiveDevice> PriorityComparer
        {
            get { return Comparer<IActiveDevice>.Create((a, b) => string.CompareOrdinal(a.Address, b.Address)); }
        }

        public object DeviceBusyLock { get { return _deviceBusyLock; } }

        public string Name { get; private set; }

        public string Address { get; private set; }

        public byte FirmwareId1 { get; protected set; }

        public byte FirmwareId2 { get; protected set; }

        public byte MajorRevision { get; private set; }

        public byte MinorRevision { get; private set; }

        public byte BuildRevision { get; private set; }

        public byte CustomRevision { get; private set; }

        public byte BootloaderMajorRevision { get; protected set; }

        public byte BootloaderMinorRevision { get; protected set; }

        public byte BootloaderBuildRevision { get; protected set; }

        public string FirmwareName { get; protected set; }

        public string FirmwareRevision
        {
            get
            {
                // The custom revision is shown only when it is set.
                return $"{MajorRevision}-{MinorRevision}-{BuildRevision}" + (CustomRevision != 0 ? $"-{CustomRevision}" : "");
            }
        }

        public string BootloaderFirmwareRevision
        {
            get { return $"{BootloaderMajorRevision}-{BootloaderMinorRevision}-{BootloaderBuildRevision}"; }
        }

        public uint ProductId { get; private set; }

        public byte[] DeviceId { get; protected set; }

        public uint CompatibleId { get; protected set; }

        public byte[] SerialNumber { get; protected set; }

        public byte[] HardwareId { get; protected set; }

        public string AuthenticationUserName { get; set; }

        public string AuthenticationPassword { get; set; }

        public bool IsDeviceReachable { get { return _isReachable; } }

        public bool IsSameDevice(IActiveDevice device)
        {
            return ReferenceEquals(this, device);
        }

        public SytarexDeviceEndianness DeviceEndianness { get; private set; }

        public bool IsRemoteDevice { get { return RemoteDetails != null; } }

        public RemoteDeviceDetails RemoteDetails { get; protected set; }

#endregion  // IActiveDevice
    }
}
