/*
 * Captures text lines from a serial port, shows them colour-coded in a FlowDocument, counts them
 * by kind, and saves the raw capture as text or converts it to a pcap file. Connect starts a
 * BackgroundWorker that reads lines and appends each to a delete-on-close temporary file under
 * _captureStreamLock. It also queues each formatted paragraph for a 50 ms timer to pass to the UI
 * thread. Disconnect only clears IsConnected, which ends the read loop. Saves run on worker
 * threads after the capture stops and read the shared file from its start. WMI supplies the port
 * list, which device messages refresh.
 */
using ConfigurationStudio.Messaging;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml;


namespace ConfigurationStudio.ViewModel
{
    /// <summary>
    /// Every dialog request and result message goes out through Messenger.Default with
    /// typeof(SerialCaptureViewModel) as the token, so only receivers registered with that token
    /// see them.
    /// </summary>
    public class SerialCaptureViewModel : ViewModelBase
    {
        /// <summary>
        /// ConvertToPcap writes these fields one by one in declaration order, making a 24-byte
        /// global pcap header whose network field starts at byte 20. BinaryWriter writes
        /// little-endian, and readers detect that byte order from the magic number.
        /// </summary>
        private class PCAPHeader
        {
            public readonly uint magic_number = 0xA1B2C3D4;
            public readonly ushort version_major = 2;
            public readonly ushort version_minor = 4;
            public readonly int thiszone = 0;
            public readonly uint sigfigs = 0;
            /// <summary>
            /// The maximum packet length declared to readers of the file.
            /// </summary>
            public readonly uint snaplen = 516;
            /// <summary>
            /// Starts as the user link type. ConvertToPcap may later overwrite the value already
            /// written in the file, not this field, with the MS/TP link type after it inspects the
            /// first frames.
            /// </summary>
            public uint network = LINKTYPE_USER0;
        }

        /// <summary>
        /// Per-record header written before each packet's bytes. TryConvertLine fills in the
        /// rollover-adjusted timestamp and sets both lengths to the data byte count.
        /// </summary>
        private class PCAPRecordHeader
        {
            public uint ts_sec;       /* timestamp seconds */
            public uint ts_usec;      /* timestamp microseconds */
            public uint incl_len;     /* number of octets of packet saved in file */
            public uint orig_len;     /* actual length of packet */
        }

        private const string SAVE_TEXT_FILTER = "Text Document (*.txt)|*.txt";
        private const string SAVE_PCAP_FILTER = "Wireshark Capture File (*.pcap)|*.pcap";

        /// <summary>
        /// Serves as both the serial read timeout and the period of the timer that moves queued
        /// paragraphs to the display, so the view is updated at most every 50 ms.
        /// </summary>
        private const int CAPTURE_UI_MAX_UPDATE_MS = 50;
        /// <summary>
        /// Upper bound on paragraphs kept in CaptureDocument. Older ones are dropped from the view,
        /// while the capture file keeps every line.
        /// </summary>
        private const int MAX_DISPLAY_LINES = 500;
        /// <summary>
        /// Added to the running timestamp offsets each time a record's seconds value drops below
        /// the previous one. See TryConvertLine for the arithmetic.
        /// </summary>
        private const uint SEC_TIMESTAMP_ROLLOVER = 71;
        private const uint US_TIMESTAMP_ROLLOVER = 582789;

        /// <summary>
        /// pcap link-type values for the header's network field.
        /// </summary>
        private const byte LINKTYPE_USER0 = 147;
        private const byte LINKTYPE_BACNET_MS_TP = 165;

        /// <summary>
        /// Temporary file holding every received line as text. It is created on the first line of a
        /// capture, opened delete-on-close, and removed when ExecuteClearLog or the finalizer
        /// disposes it. The capture worker writes it while save workers and the UI thread read or
        /// dispose it, so all access goes through _captureStreamLock.
        /// </summary>
        private FileStream _captureStream = null;
        private readonly object _captureStreamLock = new object();

        /// <summary>
        /// Set when the serial port opens and reset by ExecuteClearLog. Status measures elapsed
        /// time from it.
        /// </summary>
        private DateTime? _connectionStarted = null;

        /// <summary>
        /// Rollover state shared by TryConvertLine calls: the last raw seconds value and the
        /// offsets added to later timestamps. ConvertToPcap resets all three before each pass over
        /// the file.
        /// </summary>
        private uint _lastSecTimestamp = 0;
        private uint _secTimestampOffset = 0;
        private uint _usTimestampOffset = 0;

        private string _selectedComPort;
        private bool _isConnected;
        private bool _isBusy;
        private bool _isDisplayPaused;

        private int _packetCount;
        private int _txCount;
        private int _rxCount;
        private int _errCount;

        /// <summary>
        /// The bound display. It is changed only on the UI thread, by the dispatcher action queued
        /// from the capture timer and by ExecuteClearLog.
        /// </summary>
        public FlowDocument CaptureDocument { get; private set; }

        /// <summary>
        /// Set when the first paragraph of a capture is shown. Cleared by a successful save or by
        /// clearing the log.
        /// </summary>
        public bool HasUnsavedCapture { get; private set; }

        /// <summary>
        /// Each entry pairs a display name (Item1) with the WMI DeviceID (Item2). SelectedComPort
        /// holds an Item2 value, which is passed to SerialPort as the port name.
        /// </summary>
        public ObservableCollection<Tuple<string, string>> AvailableComPorts { get; private set; }

        public string SelectedComPort
        {
            get
            {
                return _selectedComPort;
            }

            set
            {
                // A change re-evaluates Connect, which needs a non-empty port.
                if (value != _selectedComPort)
                {
                    _selectedComPort = value;

                    RaisePropertyChanged("SelectedComPort");

                    (Connect as RelayCommand).RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Also acts as the run flag of the capture loop, which keeps reading only while this is
        /// true, so ExecuteDisconnect stops a capture just by setting it false. Each change
        /// refreshes Status and every command whose availability depends on it.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return _isConnected;
            }

            private set
            {
                if (value != _isConnected)
                {
                    _isConnected = value;

                    RaisePropertyChanged("IsConnected");
                    RaisePropertyChanged("Status");

                    (SavePcap as RelayCommand).RaiseCanExecuteChanged();
                    (SaveText as RelayCommand).RaiseCanExecuteChanged();
                    (Connect as RelayCommand).RaiseCanExecuteChanged();
                    (Disconnect as RelayCommand).RaiseCanExecuteChanged();
                    (PauseDisplay as RelayCommand).RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// True while a save worker is running. Each save callback sets it and its completion
        /// handler clears it.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }

            private set
            {
                if (value != _isBusy)
                {
                    _isBusy = value;

                    RaisePropertyChanged("IsBusy");
                }
            }
        }

        /// <summary>
        /// When true, received lines are still counted and written to the capture file but are not
        /// queued for display. Nothing is buffered to show after unpausing.
        /// </summary>
        public bool IsDisplayPaused
        {
            get
            {
                return _isDisplayPaused;
            }

            set
            {
                if (value != _isDisplayPaused)
                {
                    _isDisplayPaused = value;

                    RaisePropertyChanged("IsDisplayPaused");
                }
            }
        }

        /// <summary>
        /// Uses IsConnected plus, once a capture has started, the time since _connectionStarted.
        /// One day, two hours, three minutes and four seconds gives "Connected (1.02:03:04)". Five
        /// minutes gives "Connected (00:05:00)", because the day part is left out under a day.
        /// </summary>
        public string Status
        {
            get
            {
                string status = IsConnected ? "Connected" : "Disconnected";

                if (_connectionStarted.HasValue)
                {
                    TimeSpan? connectionTimeSpan = DateTime.Now - _connectionStarted;

                    if (connectionTimeSpan.HasValue)
                    {
                        if (connectionTimeSpan.Value.Days > 0)
                        {
                            status = string.Format("{0} ({1:d\\.hh\\:mm\\:ss})", status, connectionTimeSpan.Value);
                        }
                        else
                        {
                            status = string.Format("{0} ({1:hh\\:mm\\:ss})", status, connectionTimeSpan.Value);
                        }
                    }
                }

                return status;
            }
        }

        /// <summary>
        /// Raises all three percentages because each one divides by this count. There is no
        /// equality check, so every assignment notifies.
        /// </summary>
        public int PacketCount
        {
            get
            {
                return _packetCount;
            }

            private set
            {
                _packetCount = value;

                RaisePropertyChanged("PacketCount");
                RaisePropertyChanged("TxPercentage");
                RaisePropertyChanged("RxPercentage");
                RaisePropertyChanged("ErrPercentage");
            }
        }

        public int TxCount
        {
            get
            {
                return _txCount;
            }

            private set
            {
                _txCount = value;

                RaisePropertyChanged("TxCount");
                RaisePropertyChanged("TxPercentage");
            }
        }

        public int RxCount
        {
            get
            {
                return _rxCount;
            }

            private set
            {
                _rxCount = value;

                RaisePropertyChanged("RxCount");
                RaisePropertyChanged("RxPercentage");
            }
        }

        public int ErrCount
        {
            get
            {
                return _errCount;
            }

            private set
            {
                _errCount = value;

                RaisePropertyChanged("ErrCount");
                RaisePropertyChanged("ErrPercentage");
            }
        }

        /// <summary>
        /// 3 TX lines out of 12 packets gives 25.0, and zero packets gives 0 rather than dividing
        /// by zero. ProcessLine counts an "ERR:" line only as an error even when it starts with TX
        /// or RX, so the three percentages sum to at most 100, with other lines making up the rest.
        /// </summary>
        public float TxPercentage
        {
            get
            {
                if (PacketCount > 0)
                {
                    return ((float) TxCount / (float) PacketCount) * 100.0f;
                }

                return 0.0f;
            }
        }

        public float RxPercentage
        {
            get
            {
                if (PacketCount > 0)
                {
                    return ((float) RxCount / (float) PacketCount) * 100.0f;
                }

                return 0.0f;
            }
        }

        public float ErrPercentage
        {
            get
            {
                if (PacketCount > 0)
                {
                    return ((float) ErrCount / (float) PacketCount) * 100.0f;
                }

                return 0.0f;
            }
        }

        public ICommand SavePcap { get; private set; }
        public ICommand SaveText { get; private set; }
        public ICommand ClearLog { get; private set; }
        public ICommand Connect { get; private set; }
        public ICommand Disconnect { get; private set; }
        public ICommand PauseDisplay { get; private set; }
        public ICommand RefreshAvailableComPorts { get; private set; }

        public SerialCaptureViewModel()
        {
            CaptureDocument = new FlowDocument();

            HasUnsavedCapture = false;

            AvailableComPorts = new ObservableCollection<Tuple<string, string>>();

            SelectedComPort = null;
            IsConnected = false;
            IsBusy = false;
            IsDisplayPaused = false;

            PacketCount = 0;
            TxCount = 0;
            RxCount = 0;
            ErrCount = 0;

            // Both saves share CanExecuteSave. RefreshAvailableComPorts has no can-execute check.
            SavePcap = new RelayCommand(ExecuteSavePcap, CanExecuteSave);
            SaveText = new RelayCommand(ExecuteSaveText, CanExecuteSave);
            ClearLog = new RelayCommand(ExecuteClearLog, CanExecuteClearLog);
            Connect = new RelayCommand(ExecuteConnect, CanExecuteConnect);
            Disconnect = new RelayCommand(ExecuteDisconnect, CanExecuteDisconnect);
            PauseDisplay = new RelayCommand(ExecutePauseDisplay, CanExecutePauseDisplay);
            RefreshAvailableComPorts = new RelayCommand(ExecuteRefreshAvailableComPorts);

            // Listens for device notifications so the port list follows devices being plugged in
            // and removed. The finalizer unregisters.
            Messenger.Default.Register<NotificationMessage<DeviceViewModel>>(this, HandleDeviceNotificationMessage);
        }

        /// <summary>
        /// Disposing the capture stream here also deletes the temporary file, because it was opened
        /// delete-on-close.
        /// </summary>
        ~SerialCaptureViewModel()
        {
            lock (_captureStreamLock)
            {
                if (_captureStream != null)
                {
                    _captureStream.Dispose();
                    _captureStream = null;
                }
            }

            Messenger.Default.Unregister(this);
        }

        /// <summary>
        /// Needs captured lines, an existing capture file and a stopped capture, so no line is
        /// appended while a save reads the file.
        /// </summary>
        private bool CanExecuteSave()
        {
            return ((PacketCount > 0) && (_captureStream != null) && !IsConnected);
        }

        /// <summary>
        /// Unlike saving, clearing is allowed during a capture. The worker then creates a new file
        /// on the next line it receives.
        /// </summary>
        private bool CanExecuteClearLog()
        {
            return ((PacketCount > 0) && (_captureStream != null));
        }

        private bool CanExecuteConnect()
        {
            return !string.IsNullOrEmpty(SelectedComPort) && !IsConnected;
        }

        private bool CanExecuteDisconnect()
        {
            return IsConnected;
        }

        private bool CanExecutePauseDisplay()
        {
            return IsConnected;
        }

        /// <summary>
        /// Asks, through Messenger, for a save dialog whose default name is the selected port's
        /// display name plus ".pcap". The answer arrives in SavePcapDialogMessageCallback. If the
        /// selected port is no longer listed, selectedCom is null and the name is just ".pcap".
        /// </summary>
        private void ExecuteSavePcap()
        {
            Tuple<string, string> selectedCom = AvailableComPorts.FirstOrDefault(item => (item.Item2 == SelectedComPort));

            FileDialogMessage fileDialogMsg = new FileDialogMessage(this, FileDialogMessage.FileDialogTypes.SaveFileDialog, SavePcapDialogMessageCallback)
            {
                FileName = string.Format("{0}.pcap", selectedCom?.Item1),
                Filter = SAVE_PCAP_FILTER
            };

            Messenger.Default.Send(fileDialogMsg, typeof(SerialCaptureViewModel));
        }

        /// <summary>
        /// Works like ExecuteSavePcap with a .txt name and filter, and the answer arrives in
        /// SaveTextDialogMessageCallback.
        /// </summary>
        private void ExecuteSaveText()
        {
            Tuple<string, string> selectedCom = AvailableComPorts.FirstOrDefault(item => (item.Item2 == SelectedComPort));

            FileDialogMessage fileDialogMsg = new FileDialogMessage(this, FileDialogMessage.FileDialogTypes.SaveFileDialog, SaveTextDialogMessageCallback)
            {
                FileName = string.Format("{0}.txt", selectedCom?.Item1),
                Filter = SAVE_TEXT_FILTER
            };

            Messenger.Default.Send(fileDialogMsg, typeof(SerialCaptureViewModel));
        }

        /// <summary>
        /// Resets the display, the capture file and the counters. During a capture the elapsed time
        /// restarts from now; otherwise it is cleared so Status shows no time.
        /// </summary>
        private void ExecuteClearLog()
        {
            CaptureDocument.Blocks.Clear();

            // The lock keeps the disposal from racing the capture worker appending to this stream
            // or a save worker copying it.
            lock (_captureStreamLock)
            {
                if (_captureStream != null)
                {
                    _captureStream.Dispose();
                    _captureStream = null;
                }
            }

            HasUnsavedCapture = false;

            PacketCount = 0;
            TxCount = 0;
            RxCount = 0;
            ErrCount = 0;

            if (IsConnected)
            {
                _connectionStarted = DateTime.Now;
            }
            else
            {
                _connectionStarted = null;
            }

            RaisePropertyChanged("Status");
        }

        /// <summary>
        /// Starts a capture on a BackgroundWorker. The worker opens the port and starts a
        /// one-second timer that refreshes Status and a 50 ms timer that moves queued paragraphs to
        /// the UI thread. It then reads lines until IsConnected turns false or the port closes.
        /// Each line goes first to the capture file, then through ProcessLine, then, unless the
        /// display is paused, into the queue. The completion handler runs once the loop ends or
        /// throws.
        /// </summary>
        private void ExecuteConnect()
        {
            if (!string.IsNullOrEmpty(SelectedComPort) && !IsConnected)
            {
                BackgroundWorker worker = new BackgroundWorker();

                worker.DoWork += (object sender, DoWorkEventArgs workArgs) =>
                {
                    BackgroundWorker bw = sender as BackgroundWorker;

                    SerialPort serialPort = null;
                    Timer connectionTimeSpanTimer = null;
                    System.Threading.Timer paragraphTimer = null;

                    // linesLock guards the list shared by the read loop and the paragraph timer.
                    // timerDone tells that timer to dispose itself, because the finally block
                    // below does not dispose it.
                    object linesLock = new object();
                    bool timerDone = false;

                    // Nothing below changes this, so a failure reaches the completion handler only
                    // as an exception in workArgs.Error.
                    workArgs.Result = true;

                    try
                    {
                        try
                        {
                            // The settings are fixed: 9600 baud, no parity, 8 data bits and one
                            // stop bit. Lines end in CR LF, a read waits at most 50 ms before
                            // throwing TimeoutException (which the loop ignores), and DTR is
                            // raised on open.
                            serialPort = new SerialPort(SelectedComPort, 9600, Parity.None, 8, StopBits.One);

                            serialPort.NewLine = "\r\n";
                            serialPort.ReadTimeout = CAPTURE_UI_MAX_UPDATE_MS;
                            serialPort.DtrEnable = true;

                            serialPort.Open();
                        }
                        catch
                        {
                            // Any failure to build or open the port becomes this one message,
                            // which the completion handler shows.
                            throw new Exception("Could not open the COM port");
                        }

                        // Set only once the port is open. ExecuteConnect cleared the log while
                        // IsConnected was still false, so until this point no elapsed time is
                        // shown.
                        _connectionStarted = DateTime.Now;

                        // Fires at once and then every second so the elapsed time in Status keeps
                        // advancing. It raises PropertyChanged from a thread-pool thread.
                        connectionTimeSpanTimer = new Timer(delegate (object target)
                        {
                            // Update the status
                            RaisePropertyChanged("Status");
                        }, null, 0, 1000);

                        // Paragraphs are built on the worker thread, and WPF objects can only be
                        // used on the thread that created them. So each paragraph travels as XAML
                        // in a MemoryStream and is rebuilt on the UI thread. Every 50 ms this
                        // timer takes the queued streams under linesLock, posts them to the
                        // dispatcher and starts a fresh list.
                        List<MemoryStream> lines = new List<MemoryStream>();
                        paragraphTimer = new Timer(delegate (object target)
                        {
                            bool lockTaken = false;
                            Action<List<MemoryStream>> invokeLinesAction = null;

                            try
                            {
                                Monitor.Enter(linesLock, ref lockTaken);

                                if (lines.Count > 0)
                                {
                                    // The current list is passed as the BeginInvoke argument
                                    // before lines is reassigned. The posted action therefore
                                    // keeps the old list, while the read loop's captured variable
                                    // points at the new one.
                                    Application.Current.Dispatcher.BeginInvoke(invokeLinesAction = (List<MemoryStream> paragraphLines) =>
                                    {
                                        if (paragraphLines != null)
                                        {
                                            foreach (MemoryStream stream in paragraphLines)
                                            {
                                                // XamlWriter left the position at the end of what it
                                                // wrote, so the stream is rewound before loading.
                                                stream.Position = 0;

                                                Paragraph paragraph = XamlReader.Load(new XmlTextReader(stream)) as Paragraph;

                                                if (paragraph != null)
                                                {
                                                    CaptureDocument.Blocks.Add(paragraph);
                                                }

                                                // Past 500 paragraphs the oldest is removed, keeping
                                                // the view at 500; the capture file is unaffected.
                                                if (CaptureDocument.Blocks.Count > MAX_DISPLAY_LINES)
                                                {
                                                    CaptureDocument.Blocks.Remove(CaptureDocument.Blocks.FirstBlock);
                                                }

                                                // Update the interface if this is the first data added, otherwise it will be out-of-sync
                                                if (CaptureDocument.Blocks.Count == 1)
                                                {
                                                    HasUnsavedCapture = true;

                                                    (ClearLog as RelayCommand).RaiseCanExecuteChanged();
                                                }
                                            }
                                        }
                                    }, lines);

                                    lines = new List<MemoryStream>();
                                }
                            }
                            finally
                            {
                                if (lockTaken)
                                {
                                    Monitor.Exit(linesLock);
                                }
                            }

                            // After the worker's finally block sets timerDone, the next tick still
                            // flushes any queued paragraphs before disposing the timer, so the
                            // last lines reach the display.
                            if (timerDone && (paragraphTimer != null))
                            {
                                paragraphTimer.Dispose();
                            }
                        }, null, CAPTURE_UI_MAX_UPDATE_MS, CAPTURE_UI_MAX_UPDATE_MS);

                        // Ends when ExecuteDisconnect or a port refresh sets IsConnected false, or
                        // when the port closes.
                        while ((bw != null) && (serialPort != null) && serialPort.IsOpen && IsConnected)
                        {
                            try
                            {
                                // Polls the receive buffer and sleeps 10 ms when it is empty, so
                                // an idle capture notices a disconnect within about 10 ms.
                                // ReadLine gives up after the 50 ms read timeout.
                                if (serialPort.BytesToRead > 0)
                                {
                                    string line = serialPort.ReadLine();

                                    // Log the line to a file
                                    lock (_captureStreamLock)
                                    {
                                        // Created lazily on the first line, so a capture that
                                        // receives nothing leaves _captureStream null and the save
                                        // commands stay disabled. The file lives in the temp
                                        // folder, is marked temporary, is opened exclusively with
                                        // a 128 KB buffer, and is deleted on dispose.
                                        if (_captureStream == null)
                                        {
                                            // Create the file stream
                                            string filePath = Path.GetTempFileName();

                                            File.SetAttributes(filePath, FileAttributes.Temporary);
                                            _captureStream = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite, FileShare.None, 1024 * 128, FileOptions.DeleteOnClose);
                                        }

                                        // Flushed but not disposed, because disposing a
                                        // StreamWriter also closes the stream it wraps. WriteLine
                                        // ends each line with the platform newline, CR LF on
                                        // Windows, which ConvertToPcap's readers use as the
                                        // delimiter.
                                        var streamWriter = new StreamWriter(_captureStream);
                                        streamWriter.WriteLine(line);
                                        streamWriter.Flush();
                                    }

                                    // Counters are updated here, before the pause check, so lines
                                    // are counted even while the display is paused.
                                    Paragraph paragraph = ProcessLine(line, true);

                                    // While paused, a line is logged and counted but not queued.
                                    if ((paragraph != null) && !IsDisplayPaused)
                                    {
                                        MemoryStream stream = new MemoryStream();

                                        // Turns the worker-thread paragraph into XAML that the UI
                                        // thread can rebuild.
                                        XamlWriter.Save(paragraph, new XmlTextWriter(stream, null));

                                        lock (linesLock)
                                        {
                                            lines.Add(stream);
                                        }
                                    }
                                }
                                else
                                {
                                    Thread.Sleep(10);
                                }
                            }
                            catch (TimeoutException)
                            {
                                // A TimeoutException is thrown if a response line is not detected in time
                            }
                        }
                    }
                    finally
                    {
                        // Tells the paragraph timer to flush and dispose itself on its next tick.
                        timerDone = true;

                        if (connectionTimeSpanTimer != null)
                        {
                            connectionTimeSpanTimer.Dispose();
                        }

                        // Close can throw IOException when the device has disappeared. Dispose
                        // runs either way.
                        if (serialPort != null)
                        {
                            try
                            {
                                serialPort.Close();
                            }
                            catch (IOException)
                            {
                                // IOException occurs when the particular serial port has already been closed
                            }

                            serialPort.Dispose();
                        }
                    }
                };

                // Runs through the synchronization context of the thread that called
                // RunWorkerAsync. It clears IsConnected, which matters when the loop ended by an
                // exception or a closed port rather than by Disconnect. Result is read only when
                // Error is null, because reading Result from a failed worker throws.
                worker.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs workArgs) =>
                {
                    bool result = false;

                    IsConnected = false;

                    if (workArgs != null)
                    {
                        if ((workArgs.Error == null) && (workArgs.Result != null))
                        {
                            result = (bool) workArgs.Result;
                        }

                        if (workArgs.Error != null)
                        {
                            DialogMessage errorMsg = new DialogMessage("An error occurred while capturing:\n\n" + workArgs.Error.Message, null)
                            {
                                Caption = Utilities.GetApplicationTitle(),
                                Icon = MessageBoxImage.Error
                            };

                            Messenger.Default.Send(errorMsg, typeof(SerialCaptureViewModel));
                        }
                        else if (!result)
                        {
                            DialogMessage errorMsg = new DialogMessage("An error occurred while capturing.", null)
                            {
                                Caption = Utilities.GetApplicationTitle(),
                                Icon = MessageBoxImage.Error
                            };

                            Messenger.Default.Send(errorMsg, typeof(SerialCaptureViewModel));
                        }
                    }
                };

                // Clear the current log
                ExecuteClearLog();

                // Now try to connect
                IsConnected = true;

                // ExecuteClearLog runs while IsConnected is still false, so it also clears
                // _connectionStarted. IsConnected must be true before the worker starts, because
                // the read loop exits at once when it is false.
                worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Only lowers flags. The worker sees IsConnected false at its next loop check, closes the
        /// port and then runs its completion handler. Unpausing makes the next capture start with
        /// the display live.
        /// </summary>
        private void ExecuteDisconnect()
        {
            IsConnected = false;
            IsDisplayPaused = false;
        }

        private void ExecutePauseDisplay()
        {
            IsDisplayPaused = !IsDisplayPaused;
        }

        /// <summary>
        /// Rebuilds the port list from a WMI query of serial ports, keeping only USB devices with
        /// one vendor id. If the selection is gone afterwards, the capture is stopped and the first
        /// listed port is selected. With no ports, the capture is stopped and the selection
        /// cleared. A WMI error is swallowed, leaving whatever entries were already added.
        /// </summary>
        private void ExecuteRefreshAvailableComPorts()
        {
            string currentCom = SelectedComPort;

            AvailableComPorts.Clear();

            SelectedComPort = currentCom;

            try
            {
                // The searcher, its results and each object hold native resources, so all are
                // disposed after use.
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_SerialPort"))
                using (ManagementObjectCollection serialPorts = searcher.Get())
                foreach (ManagementObject queryObj in serialPorts)
                {
                    string deviceName = null;
                    string pnpDeviceId = queryObj["PNPDeviceID"] as string;

                    // Only entries whose PNP device id starts with "USB\VID_" followed by this
                    // four-digit hex vendor id are listed. All other serial ports are skipped.
                    if ((pnpDeviceId != null) && pnpDeviceId.StartsWith(string.Format("USB\\VID_{0:X4}", 0x1EAD)))
                    {
                        deviceName = queryObj["Name"] as string;


                        // The product identification number (PID) can identify many different device
                        // types. Known ones get a friendlier name, followed by the device id.
                        uint deviceType = 0;
                        bool appendDeviceId = false;

                        // Reads the four hex characters after "PID_". An id such as PID_ABCD
                        // parses to 0xABCD, which is not in the table, so the WMI name is kept
                        // without the device id.
                        if (uint.TryParse(pnpDeviceId.Substring(pnpDeviceId.IndexOf("PID_") + 4, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out deviceType))
                        {
                            appendDeviceId = true;

                            switch (deviceType)
                            {
                                case 0x0301: { deviceName = "DNET-1000"; break; }
                                case 0x0601: { deviceName = "ECAT-1000"; break; }
                                case 0x0401: { deviceName = "ETH-1000"; break; }
                                case 0x0201: { deviceName = "PBDP-1000"; break; }
                                case 0x0101: { deviceName = "XLTR-1000"; break; }

                                case 0x2101: { deviceName = "PicoPort"; break; }
                                case 0x2102: { deviceName = "Mirius"; break; }
                                case 0x2103: { deviceName = "A8NXLT"; break; }
                                case 0x2104: { deviceName = "BRS-485"; break; }
                                case 0x2105: { deviceName = "G500XLT"; break; }
                                case 0x2106: { deviceName = "XLTmicro"; break; }
                                default: { appendDeviceId = false; break; }
                            }
                        }

                        // A known id becomes the fixed name followed by the DeviceID in
                        // parentheses; a DeviceID of COM3 appends " (COM3)". Unknown and
                        // unparsable ids keep the WMI Name unchanged.
                        if (appendDeviceId)
                        {
                            deviceName = string.Format("{0} ({1})", deviceName, queryObj["DeviceID"]);
                        }

                        // Item2 is the DeviceID, which ExecuteConnect uses as the port name.
                        AvailableComPorts.Add(new Tuple<string, string>(deviceName, queryObj["DeviceID"] as string));
                    }

                    queryObj.Dispose();
                }
            }
            catch
            {
            }


            // Keeps the current selection only if it is still listed. Otherwise any running
            // capture is stopped and the first port selected. With no matching devices, the
            // capture is stopped and the selection cleared, which disables Connect.
            if (AvailableComPorts.Count > 0)
            {
                if ((SelectedComPort == null) || (AvailableComPorts.FirstOrDefault(selection => SelectedComPort == selection.Item2) == null))
                {
                    ExecuteDisconnect();
                    SelectedComPort = AvailableComPorts.FirstOrDefault().Item2;
                }
            }
            else
            {
                ExecuteDisconnect();
                SelectedComPort = null;
            }
        }

        /// <summary>
        /// Runs after the view's save dialog. On OK, it converts the capture to pcap on a worker
        /// and sets IsBusy until the worker finishes. The worker's result is a bool for success or
        /// failure, or a warning string meaning the file was written but some lines were skipped or
        /// sniffer errors were found.
        /// </summary>
        private void SavePcapDialogMessageCallback(bool? result, string filePath)
        {
            if (result.HasValue && result.Value)
            {
                BackgroundWorker worker = new BackgroundWorker();

                worker.DoWork += (object obj, DoWorkEventArgs workArgs) =>
                {
                    string warningMsg;
                    string path = workArgs.Argument as string;

                    workArgs.Result = ConvertToPcap(path, out warningMsg);

                    // A string result replaces the bool, and the completion handler treats it as a
                    // success with a warning.
                    if (warningMsg != null)
                    {
                        workArgs.Result = warningMsg;
                    }
                };

                worker.RunWorkerCompleted += (object obj, RunWorkerCompletedEventArgs workArgs) =>
                {
                    DialogMessage dialogMsg;
                    string warningMsg = null;
                    bool saveSuccessful = false;

                    IsBusy = false;

                    if (workArgs != null)
                    {
                        if ((workArgs.Error == null) && (workArgs.Result != null))
                        {
                            if (workArgs.Result is string)
                            {
                                warningMsg = workArgs.Result as string;
                                saveSuccessful = true;
                            }
                            else if (workArgs.Result is bool)
                            {
                                saveSuccessful = (bool) workArgs.Result;
                            }
                        }

                        if (saveSuccessful && (workArgs.Error == null))
                        {
                            if (warningMsg != null)
                            {
                                dialogMsg = new DialogMessage(warningMsg, null)
                                {
                                    Caption = Utilities.GetApplicationTitle(),
                                    Icon = MessageBoxImage.Warning
                                };

                                Messenger.Default.Send(dialogMsg, typeof(SerialCaptureViewModel));
                            }
                            else
                            {
                                dialogMsg = new DialogMessage("The file was saved successfully.", null)
                                {
                                    Caption = Utilities.GetApplicationTitle(),
                                    Icon = MessageBoxImage.Information
                                };

                                Messenger.Default.Send(dialogMsg, typeof(SerialCaptureViewModel));
                            }

                            // Set on any success, including a save that produced a warning.
                            HasUnsavedCapture = false;
                        }
                        else if (workArgs.Error != null)
                        {
                            dialogMsg = new DialogMessage("An error occurred while saving the file:\n\n" + workArgs.Error.Message, null)
                            {
                                Caption = Utilities.GetApplicationTitle(),
                                Icon = MessageBoxImage.Error
                            };

                            Messenger.Default.Send(dialogMsg, typeof(SerialCaptureViewModel));
                        }
                        else
                        {
                            dialogMsg = new DialogMessage("An error occurred while saving the file.", null)
                            {
                                Caption = Utilities.GetApplicationTitle(),
                                Icon = MessageBoxImage.Error
                            };

                            Messenger.Default.Send(dialogMsg, typeof(SerialCaptureViewModel));
                        }
                    }
                };

                worker.RunWorkerAsync(filePath);

                // The completion handler that clears IsBusy is posted back to this thread, so it
                // cannot run before this assignment.
                IsBusy = true;
            }
        }

        /// <summary>
        /// Copies the capture file byte for byte to the chosen path on a worker. Exceptions inside
        /// the copy are caught and turned into false, so the completion handler shows the generic
        /// error rather than an exception message.
        /// </summary>
        private void SaveTextDialogMessageCallback(bool? result, string filePath)
        {
            if (result.HasValue && result.Value)
            {
                BackgroundWorker worker = new BackgroundWorker();

                worker.DoWork += (object obj, DoWorkEventArgs workArgs) =>
                {
                    bool saveSuccessful = false;
                    string path = workArgs.Argument as string;

                    try
                    {
                        // Copy the captured text to the file
                        lock (_captureStreamLock)
                        {
                            if ((_captureStream != null) && !string.IsNullOrEmpty(path))
                            {
                                // The capture worker leaves the position at the end, so it is
                                // rewound here. Holding the lock for the whole copy keeps
                                // ExecuteClearLog from disposing the stream mid-copy.
                                _captureStream.Position = 0;

                                // FileMode.Create overwrites an existing file at the chosen path.
                                using (FileStream fileStream = new FileStream(path, FileMode.Create, FileAccess.Write))
                                {
                                    _captureStream.CopyTo(fileStream);
                                }

                                saveSuccessful = true;
                            }
                        }
                    }
                    catch
                    {
                        saveSuccessful = false;
                    }

                    workArgs.Result = saveSuccessful;
                };

                worker.RunWorkerCompleted += (object obj, RunWorkerCompletedEventArgs workArgs) =>
                {
                    DialogMessage dialogMsg;
                    bool saveSuccessful = false;

                    IsBusy = false;

                    if (workArgs != null)
                    {
                        if ((workArgs.Error == null) && (workArgs.Result != null))
                        {
                            saveSuccessful = (bool) workArgs.Result;
                        }

                        if (saveSuccessful && (workArgs.Error == null))
                        {
                            dialogMsg = new DialogMessage("The file was saved successfully.", null)
                            {
                                Caption = Utilities.GetApplicationTitle(),
                                Icon = MessageBoxImage.Information
                            };

                            Messenger.Default.Send(dialogMsg, typeof(SerialCaptureViewModel));

                            HasUnsavedCapture = false;
                        }
                        else if (workArgs.Error != null)
                        {
                            dialogMsg = new DialogMessage("An error occurred while saving the file:\n\n" + workArgs.Error.Message, null)
                            {
                                Caption = Utilities.GetApplicationTitle(),
                                Icon = MessageBoxImage.Error
                            };

                            Messenger.Default.Send(dialogMsg, typeof(SerialCaptureViewModel));
                        }
                        else
                        {
                            dialogMsg = new DialogMessage("An error occurred while saving the file.", null)
                            {
                                Caption = Utilities.GetApplicationTitle(),
                                Icon = MessageBoxImage.Error
                            };

                            Messenger.Default.Send(dialogMsg, typeof(SerialCaptureViewModel));
                        }
                    }
                };

                worker.RunWorkerAsync(filePath);

                IsBusy = true;
            }
        }

        /// <summary>
        /// Only the two device notifications trigger a refresh. Other notifications, and messages
        /// without content, are ignored.
        /// </summary>
        private void HandleDeviceNotificationMessage(NotificationMessage<DeviceViewModel> msg)
        {
            if ((msg != null) && (msg.Content != null))
            {
                if ((msg.Notification == "Device Connected") || (msg.Notification == "Device Disconnected"))
                {
                    ExecuteRefreshAvailableComPorts();
                }
            }
        }

        /// <summary>
        /// Turns one raw line into a display paragraph and, when updateCounters is set, counts it.
        /// A line that is empty before or after stripping returns null and is not counted. Lines
        /// containing "ERR:" are white on red and count as errors even when they start with RX or
        /// TX. Otherwise RX lines are red and TX lines blue, and other lines are plain but still
        /// counted as packets.
        /// </summary>
        private Paragraph ProcessLine(string line, bool updateCounters)
        {
            Paragraph paragraph = null;

            if (!string.IsNullOrEmpty(line))
            {
                // Removes every character outside printable ASCII (space through tilde), including
                // tabs and any leftover CR.
                line = Regex.Replace(line, @"[^\u0020-\u007E]", string.Empty);

                if (!string.IsNullOrEmpty(line))
                {
                    paragraph = new Paragraph();

                    bool isRx = line.StartsWith("RX");
                    bool isTx = line.StartsWith("TX");
                    bool isErr = line.Contains("ERR:");

                    // The index just past the first colon, or 0 when there is no colon. For "RX [
                    // 12.345678]: 55 FF" the bold part is "RX [  12.345678]:" and " 55 FF" stays
                    // regular.
                    int timeIndex = line.IndexOf(':') + 1;

                    if ((isRx || isTx) && (timeIndex > 0))
                    {
                        paragraph.Inlines.Add(new Bold(new Run(line.Substring(0, timeIndex))));
                        paragraph.Inlines.Add(line.Substring(timeIndex));
                    }
                    else
                    {
                        paragraph.Inlines.Add(line);
                    }

                    if (updateCounters)
                    {
                        PacketCount += 1;
                    }

                    if (isErr)
                    {
                        paragraph.Background = Brushes.Red;
                        paragraph.Foreground = Brushes.White;

                        if (updateCounters)
                        {
                            ErrCount += 1;
                        }
                    }
                    else if (isRx)
                    {
                        paragraph.Foreground = Brushes.Red;

                        if (updateCounters)
                        {
                            RxCount += 1;
                        }
                    }
                    else if (isTx)
                    {
                        paragraph.Foreground = Brushes.Blue;

                        if (updateCounters)
                        {
                            TxCount += 1;
                        }
                    }
                }
            }

            return paragraph;
        }

        /// <summary>
        /// Writes the pcap file in two passes over the capture file while holding
        /// _captureStreamLock. The first pass parses up to ten RX/TX lines without "ERR:" as hex
        /// data; if any fails, every packet is written as ASCII text instead. The second pass
        /// writes a record for each line that converts. Returns false only on an exception, and
        /// warningMsg reports skipped lines or sniffer error lines. With no capture file or an
        /// empty path nothing is written and true is returned.
        /// </summary>
        private bool ConvertToPcap(string filePath, out string warningMsg)
        {
            PCAPHeader pcapHeader = new PCAPHeader();
            PCAPRecordHeader pcapRecordHeader;

            byte[] dataBytes = null;

            bool parsingErrors = false;
            bool snifferErrors = false;
            bool useAsciiMode = false;
            bool successful = true;
            bool firstFrame = true;

            warningMsg = null;

            try
            {
                // Create the binary file
                lock (_captureStreamLock)
                {
                    if ((_captureStream != null) && !string.IsNullOrEmpty(filePath))
                    {
                        // The header is magic number, major and minor version, zone, accuracy,
                        // snapshot length and link type, each written little-endian by
                        // BinaryWriter. The UTF8 encoding affects only string writes, and no
                        // strings are written.
                        using (BinaryWriter binaryWriter = new BinaryWriter(new FileStream(filePath, FileMode.Create, FileAccess.Write), Encoding.UTF8))
                        {
                            // Write the pcap file header
                            binaryWriter.Write(pcapHeader.magic_number);
                            binaryWriter.Write(pcapHeader.version_major);
                            binaryWriter.Write(pcapHeader.version_minor);
                            binaryWriter.Write(pcapHeader.thiszone);
                            binaryWriter.Write(pcapHeader.sigfigs);
                            binaryWriter.Write(pcapHeader.snaplen);
                            binaryWriter.Write(pcapHeader.network);


                            // Execute a preliminary pass over the first packets to see if their data can be parsed
                            // as hex bytes. If not, the packets are written in ASCII mode.
                            _captureStream.Position = 0;

                            Utilities.DelimitedStreamReader streamReader = new Utilities.DelimitedStreamReader(_captureStream) { NewLine = "\r\n" };
                            string line;

                            // TryConvertLine changes the rollover state while parsing, so it is
                            // reset before each pass to start both passes from the same point.
                            _lastSecTimestamp = 0;
                            _secTimestampOffset = 0;
                            _usTimestampOffset = 0;

                            // index counts only RX/TX lines that parsed, so the pass ends after
                            // ten good packets, at the first bad one, or at end of file. ERR
                            // lines, empty lines and other text are skipped without counting.
                            for (int index = 0; ((index < 10) && ((line = streamReader.ReadLine()) != null)); )
                            {
                                if (!string.IsNullOrEmpty(line) && !line.Contains("ERR:"))
                                {
                                    if (line.StartsWith("TX") || line.StartsWith("RX"))
                                    {
                                        // Attempt to parse the line
                                        if (!TryConvertLine(line, out pcapRecordHeader, out dataBytes))
                                        {
                                            useAsciiMode = true;
                                            break;
                                        }

                                        ++index;
                                    }
                                }
                            }

                            // Perform the conversion
                            _captureStream.Position = 0;

                            streamReader = new Utilities.DelimitedStreamReader(_captureStream) { NewLine = "\r\n" };

                            _lastSecTimestamp = 0;
                            _secTimestampOffset = 0;
                            _usTimestampOffset = 0;

                            // Counts leading frames that did not start like MS/TP. Once it reaches
                            // three, no later frame is checked.
                            int frameIndex = 0;

                            while ((line = streamReader.ReadLine()) != null)
                            {
                                // A line containing "ERR:" is not written; it only triggers the
                                // sniffer-errors warning.
                                if (line.Contains("ERR:"))
                                {
                                    snifferErrors = true;
                                }
                                else
                                {
                                    // The next character after the delimiter may not be "T" or "R", in which case this is a
                                    // single line that contains multiple delimiters.
                                    int nextCharacter = streamReader.Peek();

                                    // Folds continuation lines into the current record. While the
                                    // next line starts with something other than 'R' or 'T', that
                                    // line is appended with its CR LF restored, so "TX [...]: AB"
                                    // followed by "CD" becomes one record text. Peek returns a
                                    // negative value at end of stream, which ends the loop.
                                    while ((nextCharacter >= 0) && ((char) nextCharacter != 'R') && ((char) nextCharacter != 'T'))
                                    {
                                        line += (streamReader.NewLine + streamReader.ReadLine());
                                        nextCharacter = streamReader.Peek();
                                    }

                                    // Attempt to parse the line
                                    if (TryConvertLine(line, out pcapRecordHeader, out dataBytes, useAsciiMode) && (dataBytes != null))
                                    {
                                        // Write the converted packet
                                        binaryWriter.Write(pcapRecordHeader.ts_sec);
                                        binaryWriter.Write(pcapRecordHeader.ts_usec);
                                        binaryWriter.Write(pcapRecordHeader.incl_len);
                                        binaryWriter.Write(pcapRecordHeader.orig_len);

                                        for (int index2 = 0; index2 < dataBytes.Length; ++index2)
                                        {
                                            binaryWriter.Write(dataBytes[index2]);
                                        }

                                        // Update the binary writer header for the first frame, as we don't know the frame type of the
                                        // first frame until we parse the first packet
                                        if (firstFrame)
                                        {
                                            // If one of the first three written frames starts with
                                            // 0x55 0xFF, the network field is switched to the
                                            // MS/TP link type. For example, frames starting 0x01,
                                            // 0x01, then 0x55 0xFF cause the switch. If the first
                                            // three all start otherwise, frameIndex reaches 3 and
                                            // the check stops.
                                            if ((dataBytes.Length >= 2) && (dataBytes[0] == 0x55) && (dataBytes[1] == 0xFF))
                                            {
                                                // Change the header type from USER_0 (147) to BACnet MS/TP (165)
                                                binaryWriter.Seek(20, SeekOrigin.Begin);
                                                // Writes a single byte over the low byte of the
                                                // little-endian network field. 147 and 165 both fit
                                                // in it, and the other three bytes stay zero.
                                                // Seeking back to the end lets the next record
                                                // append.
                                                binaryWriter.Write(LINKTYPE_BACNET_MS_TP);
                                                binaryWriter.Seek(0, SeekOrigin.End);

                                                firstFrame = false;
                                            }
                                            else
                                            {
                                                if (++frameIndex >= 3)
                                                {
                                                    firstFrame = false;
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A line that fails to convert is skipped, and only the
                                        // warning reports it.
                                        parsingErrors = true;
                                    }
                                }
                            }
                        }

                        // These warnings do not change the result; conversion still returns true.
                        if (parsingErrors && snifferErrors)
                        {
                            warningMsg = "The file was saved succesfully, but parsing and sniffer errors were encountered.";
                        }
                        else if (parsingErrors)
                        {
                            warningMsg = "The file was saved succesfully, but parsing errors were encountered.";
                        }
                        else if (snifferErrors)
                        {
                            warningMsg = "The file was saved succesfully, but sniffer errors were detected.";
                        }
                    }
                }
            }
            catch (Exception)
            {
                // An exception, such as failing to create the output file, makes the save fail.
                // Any partly written file is left in place.
                successful = false;
            }

            return successful;
        }

        /// <summary>
        /// Parses one "RX [  sec.usec]: data" line into a record header and data bytes. Returns
        /// false when the prefix does not match, a timestamp part is not a number, or a hex token
        /// is not a byte. The shared rollover state is updated for every line whose prefix matches,
        /// so lines must be passed in file order.
        /// </summary>
        private bool TryConvertLine(string line, out PCAPRecordHeader recordHeader, out byte[] dataBytes, bool useAsciiMode = false)
        {
            bool result = false;

            recordHeader = new PCAPRecordHeader();

            dataBytes = null;

            // Accepts "RX" or "TX", a space and "[", then spaces or digits, any single character
            // (normally the dot), digits, and finally "]: ".
            if (Regex.IsMatch(line, @"^[RT]X \[[\s\d]*.[\d]*\]: "))
            {
                // recordHeaderEnd is the index of the last character before ']'.
                // recordHeaderDelimit is the index just after the first '.'.
                int recordHeaderStart = line.IndexOf('[') + 1;
                int recordHeaderEnd = line.IndexOf(']') - 1;
                int recordHeaderDelimit = line.IndexOf('.') + 1;

                // The seconds are the text between '[' and '.', the microseconds the digits
                // between '.' and ']'. For "RX [  12.345678]: ", secString is "  12" and usString
                // is "345678".
                string secString = line.Substring(recordHeaderStart, recordHeaderDelimit - 1 - recordHeaderStart);
                string usString = line.Substring(recordHeaderDelimit, recordHeaderEnd - recordHeaderDelimit + 1);

                bool parsingErrors = false;

                // Attempt to parse
                if (!uint.TryParse(secString, out recordHeader.ts_sec)) { parsingErrors = true; }
                if (!uint.TryParse(usString, out recordHeader.ts_usec)) { parsingErrors = true; }

                // Convert timestamps to Epoch time
                if (recordHeader.ts_sec < _lastSecTimestamp)
                {
                    // Seconds going backwards are treated as a rollover, and 71 s plus 582789 µs
                    // is added to every later timestamp, with microsecond overflow moved into the
                    // seconds. A second rollover makes the µs offset 1165578, normalised to 1 s
                    // and 165578 µs, for 143 s and 165578 µs in total.
                    _secTimestampOffset += SEC_TIMESTAMP_ROLLOVER;
                    _usTimestampOffset += US_TIMESTAMP_ROLLOVER;

                    if (_usTimestampOffset >= 1000000)
                    {
                        _secTimestampOffset += _usTimestampOffset / 1000000;
                        _usTimestampOffset %= 1000000;
                    }
                }

                // Holds the raw seconds value, not the offset one, so the next comparison uses raw
                // values.
                _lastSecTimestamp = recordHeader.ts_sec;

                // With one rollover applied, a raw 2.500000 becomes 73 s and 1082789 µs here,
                // which the carry below turns into 74 s and 82789 µs.
                recordHeader.ts_sec += _secTimestampOffset;
                recordHeader.ts_usec += _usTimestampOffset;

                // The microseconds carry into the seconds, as the offsets do above.
                recordHeader.ts_sec += recordHeader.ts_usec / 1000000;
                recordHeader.ts_usec %= 1000000;

                // Parse the data bytes from the line
                string dataBytesString = line.Substring(line.IndexOf(": ") + 2);

                if (!parsingErrors)
                {
                    // ASCII mode keeps the text after ": " byte for byte, spaces included.
                    // Characters outside ASCII become '?'.
                    if (useAsciiMode)
                    {
                        dataBytes = Encoding.ASCII.GetBytes(dataBytesString);

                        recordHeader.incl_len = (uint) dataBytes.Length;
                        recordHeader.orig_len = (uint) dataBytes.Length;
                    }
                    else
                    {
                        // In hex mode, "55 FF 01" gives bytes 0x55, 0xFF and 0x01 with both
                        // lengths 3. Tokens are split on single spaces, so two adjacent spaces
                        // make an empty token that fails the parse, as does any token whose value
                        // exceeds 0xFF.
                        dataBytesString = dataBytesString.Trim();
                        string[] dataTokens = dataBytesString.Split(' ');

                        if (dataTokens != null)
                        {
                            recordHeader.incl_len = (uint) dataTokens.Length;
                            recordHeader.orig_len = (uint) dataTokens.Length;
                            dataBytes = new byte[dataTokens.Length];

                            parsingErrors = false;

                            for (int index = 0; index < dataTokens.Length; ++index)
                            {
                                if (!byte.TryParse(dataTokens[index], NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out dataBytes[index]))
                                {
                                    parsingErrors = true;

                                    break;
                                }
                            }
                        }
                    }
                }

                if (!parsingErrors)
                {
                    result = true;
                }
            }

            return result;
        }
    }
}
