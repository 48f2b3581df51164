/*
 * Drives OnlineDeviceHandler, DatabaseModel and the diagnostics and port view models against
 * StandInDevice objects, either built directly or attached by a StandInDeviceDiscoverer. A project
 * device from CreateDevice goes online through the handler's GoOnline command and goes offline
 * through GoOffline, through a project replacement, or when its device is detached. Data move both
 * ways: device writes reach the database view, and database edits reach the device in its byte
 * order and address unit. Because results arrive on other threads, assertions poll through
 * WaitFor. MvvmLight Messenger registrations are removed after each test so they do not outlive
 * it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using ConfigurationStudio.Common.Handlers.OnlineDevice;
using ConfigurationStudio.Messaging;
using ConfigurationStudio.Model;
using ConfigurationStudio.Stubs;
using ConfigurationStudio.ViewModel;
using GalaSoft.MvvmLight.Messaging;
using SolbeVo;
using SolbeVo.Device_Discovery;
using Xunit;
using static ConfigurationStudio.Model.DatabaseModel;
using static ConfigurationStudio.Model.DatabaseModel.DatabaseMapping;

namespace ConfigurationStudio.Tests
{
    /// <summary>
    /// Project devices going online with stand-in devices: database sync, diagnostics and port
    /// statistics. The sync and the port poller run on threads, so results are polled for.
    /// </summary>
    public class OnlineDeviceTests
    {
        /// <summary>
        /// A project device with product id 1025 and a byte-addressed database laid out as the
        /// stand-in's memory.
        /// </summary>
        private static DeviceViewModel CreateDevice()
        {
            DeviceModel model = new DeviceModel(new ProjectModel("Project"), 1025u, "Gateway", null)
            {
                Database = new DatabaseModel(StandInDevice.DiagnosticsOffset, 0, 1, 0, StandInDevice.DiagnosticsSize, StandInDevice.DiagnosticsOffset,
                    DatabaseAccessTypes.BYTE_ADDRESSABLE, DatabaseReferenceTypes.REF_BY_DB_ADDR, DatabaseReferenceTypes.REF_BY_DB_ADDR, null)
            };
            DeviceViewModel device = new DeviceViewModel(model);
            // Builds the device's database view, which the tests then reach through
            // device.Database.
            device.CreateDatabase();
            return device;
        }

        private static DeviceViewModel GoOnline(StandInDeviceDiscoverer discoverer)
        {
            DeviceViewModel device = CreateDevice();
            // Builds a new handler around the discoverer on every call.
            new OnlineDeviceHandler(discoverer).GoOnline.Execute(device);
            return device;
        }

        private static DatabaseViewModel.MappedItem Map(DatabaseViewModel database, int address, DataTypes type)
        {
            // Describes one object: its database address, its data type and a count of one.
            var mapping = new DatabaseMappingGroup("Object", false, 0, new DatabaseMapping(DatabaseMappingTypes.DatabaseAddress, address),
                new DatabaseMapping(DatabaseMappingTypes.DataType, (int)type), new DatabaseMapping(DatabaseMappingTypes.NumObjects, 1));
            return new DatabaseViewModel.MappedItem(database, "Object", null, mapping, new List<SettingViewModel>());
        }

        private static bool WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Polls every 20 ms for up to 3 s, then checks once more, so a condition that turns
            // true at the deadline still passes; on timeout it returns false instead of throwing.
            while (!condition() && watch.ElapsedMilliseconds < 3000)
            {
                Thread.Sleep(20);
            }
            return condition();
        }

        private static byte[] Read(IccOnlineDevice device, uint offset, uint length)
        {
            // Reads straight from the device's data interface; the call's own result is not
            // checked.
            device.DataInterface.ReadDeviceData(offset, length, out byte[] data);
            return data;
        }

        [Fact]
        public void GoingOnlineSyncsTheDatabaseBothWaysAndGoingOfflineUndoesIt()
        {
            var handler = new OnlineDeviceHandler(new StandInDeviceDiscoverer("1025"));
            DeviceViewModel device = CreateDevice();
            var notifications = new List<string>();
            // Records only the notifications about this device; the list also serves as the
            // recipient so it can be unregistered later.
            Messenger.Default.Register<NotificationMessage<DeviceViewModel>>(notifications, msg => { if (msg.Content == device) notifications.Add(msg.Notification); }, true);

            handler.GoOnline.Execute(device);
            IccOnlineDevice online = device.OnlineDevice;
            Assert.True(online.IsOnline);
            // While online, the project device is read-only.
            Assert.True(device.IsReadOnly);

            // Bytes 6 and 7, low byte first, make 0x1234 in value 3: each value here is two bytes,
            // so index 3 starts at byte 3 × 2 = 6.
            online.DataInterface.WriteDeviceData(6, 2, new byte[] { 0x34, 0x12 });
            Assert.True(WaitFor(() => (ushort)device.Database.Values[3].Value == 0x1234));
            // An edit in the database view.
            device.Database.Values[4].Value = (ushort)0xBEEF;
            // Value 4 covers bytes 8 and 9 and reaches the device low byte first.
            Assert.True(WaitFor(() => Read(online, 8, 2).SequenceEqual(new byte[] { 0xEF, 0xBE })));

            // Going offline clears OnlineDevice, takes the StandInDevice offline and turns sync
            // off; exactly two messages are sent, connected and then disconnected.
            handler.GoOffline.Execute(device);
            Messenger.Default.Unregister(notifications);
            Assert.Null(device.OnlineDevice);
            Assert.False(online.IsOnline);
            Assert.False(device.Database.Model.DatabaseSyncEnabled);
            Assert.Equal(new[] { "Device Connected", "Device Disconnected" }, notifications);
        }

        [Fact]
        public void AnOnlineDeviceStaysInItsProjectUntilAnotherProjectReplacesItAndTakesItOffline()
        {
            var handler = new OnlineDeviceHandler(new StandInDeviceDiscoverer("1025"));
            var main = new MainViewModel();
            // Project is set by reflection in the same way that New and Open replace it.
            PropertyInfo project = typeof(MainViewModel).GetProperty("Project");
            project.SetValue(main, new ProjectViewModel(new ProjectModel("Project")));
            DeviceViewModel device = CreateDevice();
            // Parent is set by reflection so the device belongs to the project's view model.
            typeof(ProjectTreeItemViewModel).GetProperty("Parent").SetValue(device, main.Project);
            main.Project.Children.Add(device);

            handler.GoOnline.Execute(device);
            IccOnlineDevice online = device.OnlineDevice;
            // A device that is online cannot be removed from its project.
            Assert.False(main.Project.RemoveFromChildren.CanExecute(device));

            // New and Open replace the project.
            project.SetValue(main, new ProjectViewModel(new ProjectModel("Project")));
            // Replacing the project takes the device offline just as GoOffline does.
            Assert.Null(device.OnlineDevice);
            Assert.False(online.IsOnline);
            Assert.False(device.Database.Model.DatabaseSyncEnabled);
        }

        [Fact]
        public void SeveralFittingDevicesAreOfferedAndADetachedOneGoesOffline()
        {
            // The discoverer numbers addresses "1." plus a running count: 257 gets 1.1 and the two
            // 1025 devices get 1.2 and 1.3. Only the two 1025 devices fit, so a selection dialog
            // is sent.
            var discoverer = new StandInDeviceDiscoverer("257,1025,1025");
            SelectionBoxViewModel offered = null;
            // Answers the dialog by choosing the last offered device and confirming.
            Messenger.Default.Register<GenericDialogMessage<SelectionBoxViewModel>>(this, msg =>
            {
                offered = msg.Content;
                offered.SelectedValue = offered.SelectionItems.Cast<IccOnlineDevice>().Last();
                msg.ProcessCallback(true);
            }, true);

            DeviceViewModel device = GoOnline(discoverer);
            Messenger.Default.Unregister(this);
            Assert.Equal(new[] { "1.2", "1.3" }, offered.SelectionItems.Cast<IccOnlineDevice>().Select(attached => attached.Address));
            Assert.Equal("1.3", device.OnlineDevice.Address);

            // Stopping discovery detaches every device; detaching the chosen one clears both the
            // view's and the database's reference to it.
            discoverer.StopDiscovery();
            Assert.Null(device.OnlineDevice);
            Assert.Null(device.Database.Model.OnlineDevice);
        }

        [Fact]
        public void SyncNeedsAReadyDevice()
        {
            // A gateway in bootloader mode, and a bootloader, which fits any project device.
            var inBootloaderMode = new StandInDeviceDiscoverer("1025");
            // Sets BootloaderMode while the device is being attached, before GoOnline takes it.
            inBootloaderMode.DeviceAttached += (sender, e) => ((StandInDevice)e.Device).BootloaderMode = true;
            DeviceViewModel[] bootloaders = { GoOnline(inBootloaderMode), GoOnline(new StandInDeviceDiscoverer("12288")) };
            DeviceViewModel device = GoOnline(new StandInDeviceDiscoverer("1025"));

            foreach (DeviceViewModel online in bootloaders.Append(device))
            {
                // Writes 0x55 to byte 0 of all three devices; only the ready device's database
                // should take it.
                online.OnlineDevice.DataInterface.WriteDeviceData(0, 1, new byte[] { 0x55 });
            }
            Assert.True(WaitFor(() => device.Database.Model.GetUInt8(0) == 0x55));
            // Gives a late sync of the bootloader devices 200 ms to show, so the zero checks below
            // are meaningful.
            Thread.Sleep(200);
            Assert.All(bootloaders, bootloader => Assert.Equal(0, bootloader.Database.Model.GetUInt8(0)));
            // Skipping sync on a device in bootloader mode is not counted as a sync error.
            Assert.All(bootloaders, bootloader => Assert.False(bootloader.Database.Model.DatabaseSyncError));

            ((StandInDevice)device.OnlineDevice).Detach();
            // Once the ready device is detached, its sync fails and the database is no longer
            // synchronized.
            Assert.True(WaitFor(() => device.Database.Model.DatabaseSyncError));
            Assert.False(device.Database.Model.DatabaseSynchronized);
        }

        [Fact]
        public void EditsAreWrittenInRunsOfDirtyBytesAndReadBacksKeepThem()
        {
            var discoverer = new StandInDeviceDiscoverer("1025");
            // Fills bytes 0 to 11 of each attached device with 0xAA before the database is synced.
            discoverer.DeviceAttached += (sender, e) => ((IccOnlineDevice)e.Device).DataInterface.WriteDeviceData(0, 12, Enumerable.Repeat((byte)0xAA, 12).ToArray());
            DeviceViewModel device = CreateDevice();
            var handler = new OnlineDeviceHandler(discoverer);
            // Edits bytes 3, 4, 5 and 10 out of order, which gives two dirty runs: bytes 3 to 5
            // and byte 10.
            foreach (int address in new[] { 5, 3, 4, 10 })
            {
                device.Database.Model.SetUInt8(address, 0x11);
            }

            handler.GoOnline.Execute(device);
            // Only the edited bytes overwrite the device, and the other bytes keep 0xAA. The
            // database reads those 0xAA bytes back while its own edits survive.
            byte[] expected = { 0xAA, 0xAA, 0xAA, 0x11, 0x11, 0x11, 0xAA, 0xAA, 0xAA, 0xAA, 0x11, 0xAA };
            Assert.True(WaitFor(() => Read(device.OnlineDevice, 0, 12).SequenceEqual(expected)));
            Assert.True(WaitFor(() => device.Database.Model.GetBytes(0, 12).SequenceEqual(expected)));
        }

        [Fact]
        public void AFailedWriteStaysPendingAndAByteOfAWordDeviceIsWrittenInItsWord()
        {
            // Byte 10 lies past the stand-in's memory, so its write fails after byte 3's succeeds.
            var small = new StandInDevice(1025u, "1.1", memorySize: 8) { IsOnline = true };
            // The database is given the device directly, without a handler, so syncing starts when
            // DatabaseSyncEnabled is set.
            var database = new DatabaseModel(16, 0, 1, 0, 0, 16, DatabaseAccessTypes.BYTE_ADDRESSABLE, DatabaseReferenceTypes.REF_BY_DB_ADDR, DatabaseReferenceTypes.REF_BY_DB_ADDR, small);
            database.SetUInt8(3, 0x11);
            database.SetUInt8(10, 0x22);
            database.DatabaseSyncEnabled = true;
            // Both outcomes must show: the run at byte 3 is written and the write at byte 10
            // fails.
            Assert.True(WaitFor(() => database.DatabaseSyncError && Read(small, 3, 1)[0] == 0x11));
            database.DatabaseSyncEnabled = false;
            // Gives the sync thread time to stop before the read-back.
            Thread.Sleep(300);
            // A read-back keeps the edit that is still to be written.
            database.SetBytes(10, new byte[] { 0xAA }, false);
            Assert.Equal(0x22, database.GetUInt8(10));

            // Device addresses count words: byte 5 goes out with byte 4, which keeps its value.
            var words = new StandInDevice(1025u, "1.2", addressUnit: 2) { IsOnline = true };
            // Device address 2 is the word holding database bytes 4 and 5, since 2 × 2 = 4; its
            // first byte is set to 0x44.
            words.DataInterface.WriteDeviceData(2, 1, new byte[] { 0x44 });
            database = new DatabaseModel(16, 0, 1, 0, 0, 16, DatabaseAccessTypes.WORD_ADDRESSABLE, DatabaseReferenceTypes.REF_BY_DB_ADDR, DatabaseReferenceTypes.REF_BY_DB_ADDR, words);
            // False stores byte 4 the way a read-back does, without marking it edited, so only
            // byte 5 is dirty.
            database.SetBytes(4, new byte[] { 0x44 }, false);
            database.SetUInt8(5, 0x55);
            database.DatabaseSyncEnabled = true;
            // The whole word is written: byte 4's 0x44 from the database together with the new
            // 0x55.
            Assert.True(WaitFor(() => Read(words, 2, 2).SequenceEqual(new byte[] { 0x44, 0x55 })));
            database.DatabaseSyncEnabled = false;
        }

        [Theory]
        [InlineData(SytarexDeviceEndianness.BIG_ENDIAN, new byte[] { 0x12, 0x34, 0x56, 0x78 })]
        [InlineData(SytarexDeviceEndianness.LITTLE_ENDIAN, new byte[] { 0x78, 0x56, 0x34, 0x12 })]
        public void ValuesAndCountersAreReadAndWrittenInTheDevicesByteOrder(SytarexDeviceEndianness endianness, byte[] deviceBytes)
        {
            var database = new DatabaseModel(16, 0, 1, 0, 16, 16, DatabaseAccessTypes.BYTE_ADDRESSABLE, DatabaseReferenceTypes.REF_BY_DB_ADDR, DatabaseReferenceTypes.REF_BY_DB_ADDR,
                new StandInDevice(1025u, "1.1", endianness));
            // The same device-order bytes go to the value at 0 and to the diagnostics block at 16.
            database.SetBytes(0, deviceBytes);
            database.SetBytes(16, deviceBytes);

            // GetUInt32 follows the device's byte order, so both orders read 0x12345678.
            Assert.Equal(0x12345678u, database.GetUInt32(0));
            // GetUInt16 indexes 16-bit words. Little-endian bytes 78 56 34 12 hold 0x1234 in word
            // 1 (bytes 2 and 3), while big-endian holds it in word 0.
            Assert.Equal(0x1234, database.GetUInt16(endianness == SytarexDeviceEndianness.BIG_ENDIAN ? 0 : 1));
            // TxCounter decodes the first four bytes of the diagnostics block in the same byte
            // order.
            Assert.Equal(0x12345678u, new DiagnosticsObjectViewModel(database, Map(new DatabaseViewModel(database), 16, DataTypes.Diagnostics)).TxCounter);

            // Index 1 of the 32-bit values is bytes 4 to 7, stored in the device's byte order.
            database.SetUInt32(1, 0x12345678u);
            Assert.Equal(deviceBytes, database.GetBytes(4, 4));
        }

        [Fact]
        public void DiagnosticsCountersAreTheStandInsCountsAndResetCountersZeroesThem()
        {
            var handler = new OnlineDeviceHandler(new StandInDeviceDiscoverer("1025"));
            DeviceViewModel device = CreateDevice();
            // Maps a UInt16 at byte 0 and a diagnostics block at DiagnosticsOffset + 32; only the
            // second yields a diagnostics view.
            device.Database.RegisterMappedItem(Map(device.Database, 0, DataTypes.UInt16));
            device.Database.RegisterMappedItem(Map(device.Database, StandInDevice.DiagnosticsOffset + 32, DataTypes.Diagnostics));
            handler.GoOnline.Execute(device);
            DiagnosticsObjectViewModel diagnostics = Assert.Single(device.Database.Diagnostics);
            Func<uint> counted = () => BitConverter.ToUInt32(Read(device.OnlineDevice, StandInDevice.DiagnosticsOffset + 32, 4), 0);

            uint before = counted();
            Assert.True(WaitFor(() => diagnostics.TxCounter > before + 5));
            // The view's count lies between the device's count before the wait and its count now,
            // so it comes from the device.
            Assert.InRange(diagnostics.TxCounter, before, counted());

            // Each read of the block counts, the test's own too: the device is read only once the
            // view shows the reset.
            before = counted();
            diagnostics.ResetCounters.Execute(null);
            // After the reset, both the view and the device fall below the earlier count.
            Assert.True(WaitFor(() => diagnostics.TxCounter < before && counted() < before));

            handler.GoOffline.Execute(device);
            // Going offline removes the diagnostics views.
            Assert.Empty(device.Database.Diagnostics);

            // Without a database there is nothing to reset.
            new DiagnosticsObjectViewModel(null, Map(device.Database, StandInDevice.DiagnosticsOffset, DataTypes.Diagnostics)).ResetCounters.Execute(null);
        }

        [Fact]
        public void PortStatisticsOfTheSelectedPortComeFromTheStandInUntilDisposed()
        {
            DeviceViewModel device = GoOnline(new StandInDeviceDiscoverer("1025"));
            IccOnlineDevice online = device.OnlineDevice;
            var ports = new List<KeyValuePair<string, byte>> { new KeyValuePair<string, byte>("RS485 1", 0), new KeyValuePair<string, byte>("Ethernet 1", 1) };
            var statistics = new PortDiagnosticsViewModel(online, ports, device, "OnlineDevice");
            // Reads the transmit count of port 1, "Ethernet 1" in the list, straight from the
            // management interface.
            Func<uint> counted = () => { online.ManagementInterface.GetPortStatistics(1, out uint tx, out _, out _); return tx; };

            // Selecting a port starts polling its statistics.
            statistics.SelectedPort = 1;
            uint before = counted();
            Assert.True(WaitFor(() => statistics.CountersValid && statistics.TxBytes > before));
            Assert.InRange(statistics.TxBytes, before, counted());

            // A port the device does not have.
            statistics.SelectedPort = 2;
            // Port 2 is not on the device, so polling reports a connection error and the counters
            // are invalid.
            Assert.True(WaitFor(() => statistics.ConnectionError));
            Assert.False(statistics.CountersValid);

            statistics.Dispose();
            // After Dispose, selecting port 0 starts no polling, so the counters stay invalid.
            statistics.SelectedPort = 0;
            Thread.Sleep(300);
            Assert.False(statistics.CountersValid);
        }
    }
}
