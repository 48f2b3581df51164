using System;
using System.Collections.Generic;
using SolbeVo;
using SolbeVo.Device_Discovery;
using SolbeVo.Device_Interfaces;
using Xunit;

namespace ConfigurationStudio.Tests
{
    public class DeviceInterfaceTests
    {
        private class ReachableDevice : IccOnlineDevice
        {
            public ReachableDevice() : base("Test", "1", 1025u, new Version(1, 0, 0, 0), SytarexDeviceEndianness.LITTLE_ENDIAN) { }
            public void Reach(bool reachable) { SetReachable(reachable); }
        }

        private class OperatingInterface : BaseDataInterface
        {
            public OperatingInterface(IActiveDevice device) : base(device) { }
            public override bool CanDoInterfaceOperations { get { return true; } }
            public void Progress(int percent, string status) { ReportProgressChanged(percent, status); }
            public bool Cancelled() { return CheckIsOperationCancelled(); }
        }

        [Fact]
        public void ConnectionStatusFollowsDeviceOptInAndReachability()
        {
            var device = new ReachableDevice();
            Assert.Equal(InterfaceConnectionStatus.CONNECTION_UNAVAILABLE, new OperatingInterface(null).GetConnectionStatus());
            Assert.Equal(InterfaceConnectionStatus.CONNECTION_UNAVAILABLE, new BaseDataInterface(device).GetConnectionStatus());
            Assert.Equal(InterfaceConnectionStatus.CONNECTED_READY, new OperatingInterface(device).GetConnectionStatus());
            device.Reach(false);
            Assert.Equal(InterfaceConnectionStatus.CONNECTION_ERROR, new OperatingInterface(device).GetConnectionStatus());
        }

        [Fact]
        public void ProgressAndCancelCallbacksAreOptional()
        {
            var dataInterface = new OperatingInterface(new ReachableDevice());
            dataInterface.Progress(10, "none");
            Assert.False(dataInterface.Cancelled());

            var reports = new List<string>();
            dataInterface.OperationProgressChanged = (percent, status) => reports.Add(percent + " " + status);
            dataInterface.IsOperationCancelled = () => true;
            dataInterface.Progress(50, "half");
            Assert.Equal(new[] { "50 half" }, reports);
            Assert.True(dataInterface.Cancelled());
        }
    }
}
