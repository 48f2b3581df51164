// Stands in for a gateway device on its USB transport, hardware we cannot have: a device held in
// memory. Its data interface reads and writes the memory bytes (database and diagnostics areas,
// where each diagnostics block counts its object's traffic); its management interface reports
// the device status and the traffic counters of its ports.
using System;
using System.Diagnostics;
using SolbeVo;
using SolbeVo.Device_Discovery;
using SolbeVo.Device_Interfaces;

namespace ConfigurationStudio.Stubs
{
    /// <summary>
    /// An attached gateway device held in memory. Its interfaces lock on DeviceBusyLock.
    /// </summary>
    public class StandInDevice : IccOnlineDevice
    {
        /// <summary>
        /// The diagnostics area in memory bytes, as the catalog's devices have it: 16-byte blocks
        /// of transmit, receive and receive-error counters (4 bytes each, in the device's byte
        /// order), a status byte and a last-error byte.
        /// </summary>
        public const int DiagnosticsOffset = 0x1000;
        public const int DiagnosticsSize   = 0x400;

        private readonly byte[]    _memory;
        private readonly uint      _addressUnit;
        private readonly byte      _portCount;
        private readonly Stopwatch _uptime = Stopwatch.StartNew();
        private long               _countedFrames;

        /// <summary>
        /// Builds a reachable device with zeroed memory, firmware revision 4.1.
        /// </summary>
        /// <param name="productId">The firmware's product id.</param>
        /// <param name="address">The device's address.</param>
        /// <param name="endianness">The byte order of the device's data.</param>
        /// <param name="memorySize">The memory size in bytes.</param>
        /// <param name="addressUnit">The bytes per data address (1, 2 or 4, as the database access type).</param>
        /// <param name="portCount">The number of ports (indexes 0 up).</param>
        public StandInDevice(uint productId, string address, SytarexDeviceEndianness endianness = SytarexDeviceEndianness.LITTLE_ENDIAN, int memorySize = 0x10000, uint addressUnit = 1, byte portCount = 2)
            : base("Stand-in " + productId, address, productId, new Version(4, 1, 0, 0), endianness)
        {
            _memory             = new byte[memorySize];
            _addressUnit        = addressUnit;
            _portCount          = portCount;
            DataInterface       = new MemoryDataInterface(this);
            ManagementInterface = new StatusManagementInterface(this);
        }

        /// <summary>
        /// Gets or sets whether the device runs its bootloader instead of its application.
        /// </summary>
        public bool BootloaderMode { get; set; }

        /// <summary>
        /// Makes the device unreachable, as when its cable is pulled.
        /// </summary>
        public void Detach()
        {
            SetReachable(false);
        }

        /// <summary>
        /// Counts in every diagnostics block the frames of its object since the last count: one
        /// sent and one received per 10 ms, one in a hundred received garbled.
        /// </summary>
        private void CountObjectTraffic()
        {
            long frames = _uptime.ElapsedMilliseconds / 10;
            uint count  = (uint)(frames - _countedFrames);

            _countedFrames = frames;
            for (int block = DiagnosticsOffset; block + 16 <= Math.Min(DiagnosticsOffset + DiagnosticsSize, _memory.Length); block += 16)
            {
                uint received = AddToCounter(block + 4, count);
                AddToCounter(block, count);
                AddToCounter(block + 8, received / 100 - (received - count) / 100);
            }
        }

        /// <summary>
        /// Adds to the 4-byte counter at the memory index and returns its new value.
        /// </summary>
        private uint AddToCounter(int index, uint count)
        {
            int[] shifts = DeviceEndianness == SytarexDeviceEndianness.BIG_ENDIAN ? new[] { 24, 16, 8, 0 } : new[] { 0, 8, 16, 24 };
            uint value   = count;

            for (int i = 0; i < 4; i++)
            {
                value += (uint)_memory[index + i] << shifts[i];
            }
            for (int i = 0; i < 4; i++)
            {
                _memory[index + i] = (byte)(value >> shifts[i]);
            }
            return value;
        }

        /// <summary>
        /// Reads and writes the device memory; the offset counts address units, the length bytes.
        /// </summary>
        private class MemoryDataInterface : BaseDataInterface
        {
            public MemoryDataInterface(StandInDevice device)
                : base(device)
            {
            }

            public override bool CanDoInterfaceOperations
            {
                get { return true; }
            }

            public override bool ReadDeviceData(uint offset, uint length, out byte[] data)
            {
                StandInDevice device = (StandInDevice)_activeDevice;
                data = null;
                lock (device.DeviceBusyLock)
                {
                    long index = (long)offset * device._addressUnit;
                    if (!IsDeviceReachable || index + length > device._memory.Length)
                    {
                        return false;
                    }
                    device.CountObjectTraffic();
                    data = new byte[length];
                    Array.Copy(device._memory, index, data, 0, length);
                    return true;
                }
            }

            public override bool WriteDeviceData(uint offset, uint length, byte[] data)
            {
                StandInDevice device = (StandInDevice)_activeDevice;
                lock (device.DeviceBusyLock)
                {
                    long index = (long)offset * device._addressUnit;
                    if (!IsDeviceReachable || data == null || data.Length < length || index + length > device._memory.Length)
                    {
                        return false;
                    }
                    Array.Copy(data, 0, device._memory, index, length);
                    return true;
                }
            }
        }

        /// <summary>
        /// Reports the device status, the co-processor link and the port traffic, which grows with
        /// the time since the device was attached.
        /// </summary>
        private class StatusManagementInterface : BaseManagementInterface
        {
            public StatusManagementInterface(StandInDevice device)
                : base(device)
            {
            }

            public override bool CanDoInterfaceOperations
            {
                get { return true; }
            }

            public override bool GetDeviceStatus(out SytarexDeviceStatus status)
            {
                lock (_activeDevice.DeviceBusyLock)
                {
                    if (!IsDeviceReachable)
                    {
                        return base.GetDeviceStatus(out status);
                    }
                    status = ((StandInDevice)_activeDevice).BootloaderMode ? SytarexDeviceStatus.BOOTLOADER_MODE : SytarexDeviceStatus.NORMAL;
                    return true;
                }
            }

            public override bool GetCoprocessorComStatus(out bool comStatus)
            {
                lock (_activeDevice.DeviceBusyLock)
                {
                    comStatus = IsDeviceReachable && !((StandInDevice)_activeDevice).BootloaderMode;
                    return IsDeviceReachable;
                }
            }

            public override bool PingCoprocessor(ushort pingTimeout)
            {
                lock (_activeDevice.DeviceBusyLock)
                {
                    return IsDeviceReachable && !((StandInDevice)_activeDevice).BootloaderMode;
                }
            }

            public override bool GetPortStatistics(byte portIndex, out uint txBytes, out uint rxBytes, out uint errBytes)
            {
                StandInDevice device = (StandInDevice)_activeDevice;
                lock (device.DeviceBusyLock)
                {
                    if (!IsDeviceReachable || portIndex >= device._portCount)
                    {
                        return base.GetPortStatistics(portIndex, out txBytes, out rxBytes, out errBytes);
                    }
                    // One 8-byte request and a 6-byte answer per 10 ms on port 0, more on higher
                    // ports; one frame in a hundred is garbled.
                    uint frames = (uint)(device._uptime.ElapsedMilliseconds / 10) * (portIndex + 1u);
                    txBytes  = frames * 8;
                    rxBytes  = frames * 6;
                    errBytes = frames / 100;
                    return true;
                }
            }
        }
    }
}
