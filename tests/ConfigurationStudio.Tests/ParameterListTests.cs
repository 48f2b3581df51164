/*
 * Tests ParameterListViewModel and ParameterListHandler for product 8451 in four areas: group and
 * priority selection on PriorityDriveParameter rows, monitoring, backup and restore against a
 * StandInDevice attached by a StandInDeviceDiscoverer, and saving and loading values in a text
 * file. A parameter's device address is its number, and each parameter is a two-byte word.
 * Parameter 101 is therefore read and written as two bytes at address 101.
 */
using System;
using System.IO;
using System.Linq;
using ConfigurationStudio.Common.Handlers.OnlineDevice;
using ConfigurationStudio.Stubs;
using ConfigurationStudio.ViewModel;
using SolbeVo;
using Xunit;
using static ConfigurationStudio.ViewModel.ParameterListViewModel;
using static ConfigurationStudio.ViewModel.ParameterListViewModel.PriorityDriveParameter;

namespace ConfigurationStudio.Tests
{
    public class ParameterListTests
    {
        /// <summary>
        /// The stand-in drive as the program attaches it (App.config), whose data are 16-bit words
        /// in its byte order.
        /// </summary>
        private static IccOnlineDevice AttachDrive()
        {
            // StartDiscovery raises DeviceAttached synchronously, so drive is already set when it
            // returns.
            var discoverer = new StandInDeviceDiscoverer("8451");
            IccOnlineDevice drive = null;
            discoverer.DeviceAttached += (sender, e) => drive = (IccOnlineDevice)e.Device;
            discoverer.StartDiscovery();
            return drive;
        }

        private static byte[] Word(IccOnlineDevice drive, uint comNum)
        {
            drive.DataInterface.ReadDeviceData(comNum, 2, out byte[] data);
            return data;
        }

        private static ParameterListViewModel PriorityList()
        {
            var viewModel = new ParameterListViewModel(ParameterOperations.UPDATE, 8451u);
            // Fills the list with rows built by the factory, here PriorityDriveParameter rows.
            ParameterListHandler.LoadParameters(viewModel, () => new PriorityDriveParameter());
            return viewModel;
        }

        [Fact]
        public void GroupSelectionAndPriorityReachTheirParameters()
        {
            var viewModel = PriorityList();
            var monitorGroup = viewModel.ParameterList.Where(p => p.GroupName == "Monitor").Cast<PriorityDriveParameter>().ToList();

            // Of the five rows, the two in Monitor are deselected and three stay selected, so the
            // all-selected flag is mixed (null).
            viewModel.GroupParamsSelected["Monitor"] = false;
            Assert.All(monitorGroup, p => Assert.False(p.Selected));
            Assert.Equal(3, viewModel.NumSelectedParams);
            Assert.Null(viewModel.AllParamsSelected);

            viewModel.GroupParamsPriority["Monitor"] = ScanPriority.CYCLIC_READ;
            Assert.All(monitorGroup, p => Assert.Equal(ScanPriority.CYCLIC_READ, p.Priority));
            Assert.Equal(2, viewModel.NumCyclicReadParams);
            // Both cyclic rows are deselected, so none counts as both selected and cyclic.
            Assert.Equal(0, viewModel.NumSelectedCyclicReadParams);
        }

        [Fact]
        public void AllSetToAPrioritySomeDoNotOfferLeavesThemTheirs()
        {
            var viewModel = PriorityList();

            // Rows that do not offer CYCLIC_READ keep LOW: three rows take CYCLIC_READ and two
            // stay LOW.
            viewModel.AllParamsPriority = ScanPriority.CYCLIC_READ;
            Assert.Equal(new[] { ScanPriority.CYCLIC_READ, ScanPriority.LOW, ScanPriority.LOW, ScanPriority.CYCLIC_READ, ScanPriority.CYCLIC_READ },
                viewModel.ParameterList.Cast<PriorityDriveParameter>().Select(p => p.Priority).ToArray());
            Assert.Equal(3, viewModel.NumCyclicReadParams);
            Assert.Equal(2, viewModel.NumLowPriorityParams);
        }

        [Fact]
        public void MonitorReadsVisibleRowsAndWritesEditedValues()
        {
            var drive = AttachDrive();
            var viewModel = new ParameterListHandler().CreateViewModel(drive.ProductId, ParameterOperations.MONITOR);
            var rows = viewModel.ParameterList.Cast<MonitorDriveParameter>().ToList();
            // 300 is 0x012C, written low byte first.
            drive.DataInterface.WriteDeviceData(101, 2, new byte[] { 0x2C, 0x01 });     // Output Frequency = 300
            drive.DataInterface.WriteDeviceData(2, 2, new byte[] { 9, 0 });             // Acceleration Time, not visible

            // Before MonitorSyncParams is set, a poll leaves the status IDLE.
            ParameterListHandler.PollMonitor(drive, viewModel);
            Assert.Equal(MonitorOnlineStatuses.IDLE, viewModel.MonitorOnlineStatus);

            // Only rows 0 and 3 are visible. Row 0's edit of 7 is written to address 1 and its
            // dirty flag is cleared, row 3 reads 300, and row 1 stays 0 although the drive holds
            // 9.
            viewModel.MonitorSyncParams = new[] { rows[0], rows[3] }.ToList();
            rows[0].Value = 7;
            ParameterListHandler.PollMonitor(drive, viewModel);
            Assert.Equal(new byte[] { 7, 0 }, Word(drive, 1));
            Assert.False(rows[0].IsValueDirty);
            Assert.Equal(300u, rows[3].Value);
            Assert.Equal(0u, rows[1].Value);
            Assert.Equal(MonitorOnlineStatuses.CONNECTED, viewModel.MonitorOnlineStatus);
        }

        [Fact]
        public void BackupThenRestoreWritesOnlyWritableParameters()
        {
            var drive = AttachDrive();
            var handler = new ParameterListHandler();
            // 0x0105, low byte first.
            drive.DataInterface.WriteDeviceData(1, 2, new byte[] { 0x05, 0x01 });       // Frequency Command
            drive.DataInterface.WriteDeviceData(101, 2, new byte[] { 9, 0 });           // Output Frequency, read only

            // Backup keeps the values by parameter name in handler.Values.
            Assert.True(handler.Backup(drive, handler.CreateViewModel(drive.ProductId, ParameterOperations.BACKUP)));
            Assert.Equal(0x0105u, handler.Values["P01"]);
            drive.DataInterface.WriteDeviceData(1, 2, new byte[2]);
            drive.DataInterface.WriteDeviceData(101, 2, new byte[2]);
            // Both words were zeroed before the restore: Frequency Command gets 0x0105 back, while
            // the read-only Output Frequency stays zero.
            Assert.True(handler.Restore(drive, handler.CreateViewModel(drive.ProductId, ParameterOperations.RESTORE)));
            Assert.Equal(new byte[] { 0x05, 0x01 }, Word(drive, 1));
            Assert.Equal(new byte[2], Word(drive, 101));
        }

        [Fact]
        public void SavedValuesLoadBackAndAWrongFileLoadsNothing()
        {
            var handler = new ParameterListHandler();
            var list = handler.CreateViewModel(8451u, ParameterOperations.UPDATE);
            // Sets the first value row, which is saved under the name P01.
            list.ParameterList.OfType<ValueDriveParameter>().First().Value = 300;
            string path = Path.GetTempFileName();

            Assert.True(handler.Save(path, list));
            var loaded = new ParameterListHandler();
            Assert.True(loaded.Load(path));
            Assert.Equal(300u, loaded.Values["P01"]);

            // A line without a comma, after a good line.
            File.WriteAllLines(path, new[] { "P02,7", "P01 300" });
            // The second line has no comma, so the load fails, and P02 from the good first line is
            // not kept either.
            Assert.False(loaded.Load(path));
            Assert.Equal(0u, loaded.Values["P02"]);
            File.Delete(path);
            // A directory path cannot be saved to, and Save returns false.
            Assert.False(handler.Save(Path.GetTempPath(), list));
        }
    }
}
