using System;
using System.Linq;
using ConfigurationStudio.Common.Handlers.OnlineDevice;
using ConfigurationStudio.ViewModel;
using SolbeVo;
using SolbeVo.Device_Discovery;
using SolbeVo.Device_Interfaces;
using Xunit;
using static ConfigurationStudio.ViewModel.ParameterListViewModel;
using static ConfigurationStudio.ViewModel.ParameterListViewModel.PriorityDriveParameter;

namespace ConfigurationStudio.Tests
{
    public class ParameterListTests
    {
        /// <summary>
        /// An "800 Series" device whose data are 16-bit words in memory.
        /// </summary>
        private class MemoryDevice : IccOnlineDevice
        {
            public readonly byte[] Memory = new byte[256];

            public MemoryDevice() : base("Test", "1", 8451u, new Version(1, 0, 0, 0), SytarexDeviceEndianness.BIG_ENDIAN)
            {
                DataInterface = new MemoryInterface(this);
            }
        }

        private class MemoryInterface : BaseDataInterface
        {
            private readonly MemoryDevice _device;
            public MemoryInterface(MemoryDevice device) : base(device) { _device = device; }
            public override bool ReadDeviceData(uint offset, uint length, out byte[] data)
            {
                data = new byte[length];
                Array.Copy(_device.Memory, offset * 2, data, 0, length);
                return true;
            }
            public override bool WriteDeviceData(uint offset, uint length, byte[] data)
            {
                Array.Copy(data, 0, _device.Memory, offset * 2, length);
                return true;
            }
        }

        private static ParameterListViewModel PriorityList()
        {
            var viewModel = new ParameterListViewModel(ParameterOperations.UPDATE, 8451u);
            ParameterListHandler.LoadParameters(viewModel, () => new PriorityDriveParameter());
            return viewModel;
        }

        [Fact]
        public void GroupSelectionAndPriorityReachTheirParameters()
        {
            var viewModel = PriorityList();
            var monitorGroup = viewModel.ParameterList.Where(p => p.GroupName == "Monitor").Cast<PriorityDriveParameter>().ToList();

            viewModel.GroupParamsSelected["Monitor"] = false;
            Assert.All(monitorGroup, p => Assert.False(p.Selected));
            Assert.Equal(3, viewModel.NumSelectedParams);
            Assert.Null(viewModel.AllParamsSelected);

            viewModel.GroupParamsPriority["Monitor"] = ScanPriority.CYCLIC_READ;
            Assert.All(monitorGroup, p => Assert.Equal(ScanPriority.CYCLIC_READ, p.Priority));
            Assert.Equal(2, viewModel.NumCyclicReadParams);
            Assert.Equal(0, viewModel.NumSelectedCyclicReadParams);
        }

        [Fact]
        public void AllSetToAPrioritySomeDoNotOfferLeavesThemTheirs()
        {
            var viewModel = PriorityList();

            viewModel.AllParamsPriority = ScanPriority.CYCLIC_READ;
            Assert.Equal(new[] { ScanPriority.CYCLIC_READ, ScanPriority.LOW, ScanPriority.LOW, ScanPriority.CYCLIC_READ, ScanPriority.CYCLIC_READ },
                viewModel.ParameterList.Cast<PriorityDriveParameter>().Select(p => p.Priority).ToArray());
            Assert.Equal(3, viewModel.NumCyclicReadParams);
            Assert.Equal(2, viewModel.NumLowPriorityParams);
        }

        [Fact]
        public void MonitorReadsVisibleRowsAndWritesEditedValues()
        {
            var device = new MemoryDevice();
            var viewModel = new ParameterListHandler().CreateViewModel(device.ProductId, ParameterOperations.MONITOR);
            var rows = viewModel.ParameterList.Cast<MonitorDriveParameter>().ToList();
            device.Memory[202] = 0x01;      // Output Frequency (comm number 101) = 300
            device.Memory[203] = 0x2C;
            device.Memory[5] = 9;           // Acceleration Time, not visible

            ParameterListHandler.PollMonitor(device, viewModel);
            Assert.Equal(MonitorOnlineStatuses.IDLE, viewModel.MonitorOnlineStatus);

            viewModel.MonitorSyncParams = new[] { rows[0], rows[3] }.ToList();
            rows[0].Value = 7;
            ParameterListHandler.PollMonitor(device, viewModel);
            Assert.Equal(7, device.Memory[3]);
            Assert.False(rows[0].IsValueDirty);
            Assert.Equal(300u, rows[3].Value);
            Assert.Equal(0u, rows[1].Value);
            Assert.Equal(MonitorOnlineStatuses.CONNECTED, viewModel.MonitorOnlineStatus);
        }

        [Fact]
        public void BackupThenRestoreWritesOnlyWritableParameters()
        {
            var device = new MemoryDevice();
            var handler = new ParameterListHandler();
            device.Memory[3] = 5;           // Frequency Command
            device.Memory[203] = 9;         // Output Frequency, read only

            Assert.True(handler.Backup(device, handler.CreateViewModel(device.ProductId, ParameterOperations.BACKUP)));
            Array.Clear(device.Memory, 0, device.Memory.Length);
            Assert.True(handler.Restore(device, handler.CreateViewModel(device.ProductId, ParameterOperations.RESTORE)));
            Assert.Equal(5, device.Memory[3]);
            Assert.Equal(0, device.Memory[203]);
        }
    }
}
