using GalaSoft.MvvmLight;
using SolbeVo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.ComponentModel;

namespace ConfigurationStudio.ViewModel
{
    /// <summary>
    /// Class that can be used to show the incoming/outgoing data on the management interface of the selected device
    /// </summary>
    internal class PortDiagnosticsViewModel : ViewModelBase, IDisposable
    {
        private IccOnlineDevice _device = null;
        private ObservableObject _onlineDeviceParentObj = null;
        private string _onlineDeviceProperty = null;
        private Thread _updateThread = null;

        /// <summary>
        /// The list of ports which can be used as source for the binding
        /// </summary>
        public List<KeyValuePair<string, byte>> PortList { get; private set; }

        private object _lockObj = new object();

        private byte _selectedPort = 0;
        /// <summary>
        /// The port where the data is shown for.
        /// The value is set either by the UI or within the constructor to the first available port for the given device.
        /// The port counter information is updated in asynchronous manner within the following getter
        /// </summary>
        public byte SelectedPort
        {
            get
            {
                return this._selectedPort;
            }
            set
            {
                if (value != this._selectedPort)
                {
                    lock (this._lockObj)
                    {
                        this._selectedPort = value;

                        // Cleared under the same lock that the poller holds while committing
                        // results. A query that was already running for the previous port can
                        // therefore never set the flag back to true.
                        this.CountersValid = false;
                    }

                    this.RaisePropertyChanged("SelectedPort");
                }
            }
        }

        private uint _txBytes = 0;
        /// <summary>
        /// Number of bytes sent to the target device, counted in *user interface* bytes, so the complete framing data isn't used
        /// </summary>
        public uint TxBytes {
            get
            {
                return this._txBytes;
            }
            private set
            {
                if (value != this._txBytes)
                {
                    this._txBytes = value;
                    this.RaisePropertyChanged("TxBytes");
                }
            }
        }

        private uint _rxBytes = 0;
        /// <summary>
        /// Number of bytes received from the target device. Only the data is counted, framing data is ignored
        /// </summary>
        public uint RxBytes {
            get
            {
                return _rxBytes;
            }
            private set
            {
                if (value != this._rxBytes)
                {
                    this._rxBytes = value;
                    this.RaisePropertyChanged("RxBytes");
                }
            }
        }

        private uint _errBytes = 0;
        /// <summary>
        /// Number of invalid bytes received from the target device.
        /// </summary>
        public uint ErrBytes {
            get
            {
                return _errBytes;
            }
            private set
            {
                if (value != this._errBytes)
                {
                    this._errBytes = value;
                    this.RaisePropertyChanged("ErrBytes");
                }
            }
        }

        private bool _connectionError = false;
        /// <summary>
        /// An error occured during the information query of the attached device
        /// </summary>
        public bool ConnectionError {
            get
            {
                return _connectionError;
            }
            private set
            {
                if (value != this._connectionError)
                {
                    this._connectionError = value;
                    this.RaisePropertyChanged("ConnectionError");
                }
            }
        }

        private bool _countersValid = false;
        /// <summary>
        /// Flag if the 3 counters are valid or not. The counters are query in asynchronous manner and are invalidated each time a new port is selected. 
        /// </summary>
        public bool CountersValid
        {
            get
            {
                return this._countersValid;
            }
            private set
            {
                if (value != this._countersValid)
                {
                    this._countersValid = value;
                    this.RaisePropertyChanged("CountersValid");
                }
            }
        }

        #region Constructors

        /// <summary>
        /// Construct an object of this class
        /// </summary>
        /// <param name="device">The device object which should be queried</param>
        /// <param name="portList">List of ports to select from</param>
        public PortDiagnosticsViewModel(IccOnlineDevice device, List<KeyValuePair<string, byte>> portList)
        {
            // The list must be non-empty because the first entry becomes the initial port.
            if (device == null || portList == null || portList.Count == 0)
            {
                throw new ArgumentException();
            }

            this._device = device;
            this._onlineDeviceParentObj = null;
            this._onlineDeviceProperty = null;
            this.PortList = portList;

            // Set before the thread starts, so the first poll already queries a listed port.
            this.SelectedPort = this.PortList.First().Value;
            this.TxBytes = 0;
            this.RxBytes = 0;
            this.ErrBytes = 0;
            this.ConnectionError = false;
            this.CountersValid = false;

            this._updateThread = new Thread(this.UpdatePortStatistics);
            // A background thread does not keep the process alive on exit.
            this._updateThread.IsBackground = true;
            this._updateThread.Start();
        }

        /// <summary>
        /// Construct an object of this class which will use an IccOnlineDevice object which is a property within another class which supports the INotifyPropertyChanged interface
        /// This way it ensures that the current instance of the property is used for queries not the instance which was there upon construction
        /// </summary>
        public PortDiagnosticsViewModel(IccOnlineDevice device, List<KeyValuePair<string ,byte>> portList, ObservableObject obj, string onlineDeviceProperty) :
            this(device, portList)
        {
            if (obj == null || string.IsNullOrEmpty(onlineDeviceProperty))
            {
                throw new ArgumentException();
            }

            // These are set only after the base constructor has already started polling. Until the
            // handler below is attached, the poller uses the device passed in.
            this._onlineDeviceParentObj = obj;
            this._onlineDeviceProperty = onlineDeviceProperty;

            if (this._onlineDeviceParentObj != null)
            {
                this._onlineDeviceParentObj.PropertyChanged += new PropertyChangedEventHandler(this.HandleOnlineDeviceChanged);
            }
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~PortDiagnosticsViewModel()
        {
            this.Dispose();
        }

        /// <summary>
        /// Same as destructor
        /// </summary>
        public void Dispose()
        {
            this._updateThread = null;

            if (this._onlineDeviceParentObj != null)
            {
                // A newly created delegate still removes the earlier subscription, because
                // delegate equality compares the target and the method.
                this._onlineDeviceParentObj.PropertyChanged -= new PropertyChangedEventHandler(this.HandleOnlineDeviceChanged);
            }

            // Prevents the finalizer from running Dispose a second time.
            GC.SuppressFinalize(this);
        }
        #endregion


        #region Event handler

        /// <summary>
        /// React when the online device was changed within the parent instance
        /// </summary>
        private void HandleOnlineDeviceChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender != null && e != null && e.PropertyName == this._onlineDeviceProperty)
            {
                // The current value is read from the parent by property name. If it is null or not
                // an IccOnlineDevice, _device becomes null and the next poll reports
                // ConnectionError.
                this._device = sender.GetType().GetProperty(this._onlineDeviceProperty).GetValue(sender, null) as IccOnlineDevice;
            }
        }
        #endregion

        private void UpdatePortStatistics()
        {
            // Dispose sets _updateThread to null, which ends this loop after at most one more pass
            // and sleep. Assigning any other thread here would also stop it.
            while (Thread.CurrentThread.Equals(this._updateThread))
            {
                if (this._device != null && this._device.IsOnline)
                {
                    try
                    {
                        byte selectedPort;
                        uint txByte;
                        uint rxByte;
                        uint errByte;

                        lock (this._lockObj)
                        {
                            // Snapshot of the port, so that the query and the later staleness
                            // check use the same value.
                            selectedPort = this.SelectedPort;
                        }

                        if (this._device.ManagementInterface.GetPortStatistics(selectedPort, out txByte, out rxByte, out errByte))
                        {
                            this.ConnectionError = false;
                            // The port comparison and the counter commit must run under the lock
                            // together. Otherwise a port change could land between them and show
                            // the old port's counts as valid for the new one.
                            lock (this._lockObj)
                            {
                                // check if there was a port change between this call and the query results.
                                // because then the old data would be shown for the new port
                                if (selectedPort == this.SelectedPort)
                                {
                                    this.TxBytes = txByte;
                                    this.RxBytes = rxByte;
                                    this.ErrBytes = errByte;
                                    this.CountersValid = true;
                                }
                            }
                        }
                        else
                        {
                            // A failed query leaves the last counters and CountersValid unchanged
                            // and only raises the error flag.
                            this.ConnectionError = true;
                        }
                    }
                    catch
                    {
                        // Every exception is swallowed here. An unhandled one would end the thread
                        // and stop all further updates.
                        this.ConnectionError = true;
                    }
                }
                else
                {
                    this.ConnectionError = true;
                }

                // Polls about ten times per second. The sleep also runs after failures, so an
                // offline device is not queried in a tight loop.
                Thread.Sleep(100);
            }

            // Reports the final state when polling stops, in case the device went away.
            if (this._device == null || !this._device.IsOnline)
            {
                this.ConnectionError = true;
            }
        }
    }
}
