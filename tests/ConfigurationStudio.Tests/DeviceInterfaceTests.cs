/*
 * Tests BaseDataInterface through OperatingInterface, a subclass that opts in to interface
 * operations and exposes the protected progress and cancel helpers. The connection status depends
 * on whether a device is given, on that opt-in, and on whether the StandInDevice is still
 * attached. The progress and cancel callbacks may be left unset.
 */
using System.Collections.Generic;
using ConfigurationStudio.Stubs;
using SolbeVo.Device_Discovery;
using SolbeVo.Device_Interfaces;
using Xunit;

namespace ConfigurationStudio.Tests
{
    public class DeviceInterfaceTests
    {
        /// <summary>
        /// Returns true from CanDoInterfaceOperations and wraps ReportProgressChanged and
        /// CheckIsOperationCancelled so the tests can call them.
        /// </summary>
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
            var device = new StandInDevice(1025u, "1.1");
            Assert.Equal(InterfaceConnectionStatus.CONNECTION_UNAVAILABLE, new OperatingInterface(null).GetConnectionStatus());
            // The base class reports the connection as unavailable even with a device, while the
            // opted-in subclass reports it ready.
            Assert.Equal(InterfaceConnectionStatus.CONNECTION_UNAVAILABLE, new BaseDataInterface(device).GetConnectionStatus());
            Assert.Equal(InterfaceConnectionStatus.CONNECTED_READY, new OperatingInterface(device).GetConnectionStatus());
            device.Detach();
            // After Detach the same device gives a connection error, not unavailable.
            Assert.Equal(InterfaceConnectionStatus.CONNECTION_ERROR, new OperatingInterface(device).GetConnectionStatus());
        }

        [Fact]
        public void ProgressAndCancelCallbacksAreOptional()
        {
            var dataInterface = new OperatingInterface(new StandInDevice(1025u, "1.1"));
            // With no callbacks set, reporting progress does nothing and the cancel check reads
            // false.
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
