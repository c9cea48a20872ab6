using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;

namespace CTManagerModule
{
    /// <summary>
    /// The CSV logging session. The manager feeds the streamed Logging bytes of each sample into LoggingCollection (with
    /// LoggingInterval 0) or LatestLoggingSample (sampled every LoggingInterval ms); while logging, each sample becomes
    /// one row: its sample number (initial_stamp_counter onwards), its time and one column per enabled LoggingOptions
    /// entry. With LogWithEvent the session waits for the Events module's logging event (StartLoggingWithEvent).
    /// </summary>
    public class LoggingModel : INotifyPropertyChanged
    {
        public static LoggingModel logModel = new LoggingModel();

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private bool _dologging;
        private bool _logwithstreaming;
        private bool _logwithevent;
        private string _loggingeventname;
        private string _startloggingbuttoncontent = "Start Logging";
        private bool _startloggingbuttonenabled;
        private bool _stoploggingbuttonenabled;
        private bool _logginggroupspanelenabled = true;
        private bool _tplogginggroupspanelenabled = true;
        private bool _selectallcheckenabled = true;
        private bool _outputsettingsenabled;
        // Kept as the enum's number, so that the session itself needs no WPF assembly.
        private int _eventloggingvisibility = (int)Visibility.Collapsed;
        private ObservableCollection<bool> _tploggroups = new ObservableCollection<bool>();

        private readonly object sessionLock = new object();
        private CancellationTokenSource stopWriting;
        private Task writer;
        private Timer intervalTimer;
        private bool isWaitingForEvent;

        /// <summary>/IC/Modules/Logging: its groups hold the options.</summary>
        public XmlNode LoggingNode { get; set; }
        /// <summary>/IC/Modules/Trackpad, when the trackpad's channels can be logged.</summary>
        public XmlNode TPNode { get; set; }
        public ObservableCollection<SingleLogOptionModel> LoggingOptions { get; set; } = new ObservableCollection<SingleLogOptionModel>();

        public ObservableCollection<bool> TPLogGroups
        {
            get { return _tploggroups; }
            set { _tploggroups = value; OnPropertyChanged(nameof(TPLogGroups)); }
        }

        /// <summary>
        /// The trackpad column of each TPLogGroups entry, in the same order: its label and the trackpad's decoded value,
        /// read as the row is written. LoggingView builds them with the trackpad's checkboxes.
        /// </summary>
        public List<(string Label, Func<object> Value)> TPLogColumns { get; set; } = new List<(string Label, Func<object> Value)>();

        /// <summary>The streamed Logging bytes of each sample, while logging every sample.</summary>
        public BlockingCollection<List<byte>> LoggingCollection { get; } = new BlockingCollection<List<byte>>();
        /// <summary>The newest streamed Logging bytes, while logging every LoggingInterval ms.</summary>
        public List<byte> LatestLoggingSample { get; set; }
        /// <summary>0: every streamed sample is logged; otherwise the newest sample every LoggingInterval ms.</summary>
        public int LoggingInterval { get; set; }
        /// <summary>The manager's sample counter at the first logged sample; the Sample column counts on from it.</summary>
        public int initial_stamp_counter { get; set; }
        public string FileName { get; set; }

        /// <summary>Set while samples are to be logged; the manager then feeds them.</summary>
        public bool DoLogging
        {
            get { return _dologging; }
            set { _dologging = value; OnPropertyChanged(nameof(DoLogging)); }
        }

        public bool LogWithStreaming
        {
            get { return _logwithstreaming; }
            set { _logwithstreaming = value; OnPropertyChanged(nameof(LogWithStreaming)); }
        }

        public bool LogWithEvent
        {
            get { return _logwithevent; }
            set { _logwithevent = value; OnPropertyChanged(nameof(LogWithEvent)); }
        }

        public string LoggingEventName
        {
            get { return _loggingeventname; }
            set { _loggingeventname = value; OnPropertyChanged(nameof(LoggingEventName)); }
        }

        public string StartLoggingButtonContent
        {
            get { return _startloggingbuttoncontent; }
            set { _startloggingbuttoncontent = value; OnPropertyChanged(nameof(StartLoggingButtonContent)); }
        }

        public bool StartLoggingButtonEnabled
        {
            get { return _startloggingbuttonenabled; }
            set { _startloggingbuttonenabled = value; OnPropertyChanged(nameof(StartLoggingButtonEnabled)); }
        }

        public bool StopLoggingButtonEnabled
        {
            get { return _stoploggingbuttonenabled; }
            set { _stoploggingbuttonenabled = value; OnPropertyChanged(nameof(StopLoggingButtonEnabled)); }
        }

        public bool LoggingGroupsPanelEnabled
        {
            get { return _logginggroupspanelenabled; }
            set { _logginggroupspanelenabled = value; OnPropertyChanged(nameof(LoggingGroupsPanelEnabled)); }
        }

        public bool TPLoggingGroupsPanelEnabled
        {
            get { return _tplogginggroupspanelenabled; }
            set { _tplogginggroupspanelenabled = value; OnPropertyChanged(nameof(TPLoggingGroupsPanelEnabled)); }
        }

        public bool SelectAllCheckEnabled
        {
            get { return _selectallcheckenabled; }
            set { _selectallcheckenabled = value; OnPropertyChanged(nameof(SelectAllCheckEnabled)); }
        }

        public bool OutputSettingsEnabled
        {
            get { return _outputsettingsenabled; }
            set { _outputsettingsenabled = value; OnPropertyChanged(nameof(OutputSettingsEnabled)); }
        }

        public Visibility EventLoggingVisibility
        {
            get { return (Visibility)_eventloggingvisibility; }
            set { _eventloggingvisibility = (int)value; OnPropertyChanged(nameof(EventLoggingVisibility)); }
        }

        /// <summary>Whether a session is writing FileName.</summary>
        public bool IsSessionRunning => writer != null;

        /// <summary>
        /// Starts logging to FileName, or, with LogWithEvent, waits for the logging event: until then no sample is
        /// taken.
        /// </summary>
        public void StartLogging()
        {
            StartLoggingButtonEnabled = false;
            StopLoggingButtonEnabled = true;
            LoggingGroupsPanelEnabled = false;
            TPLoggingGroupsPanelEnabled = false;
            SelectAllCheckEnabled = false;
            if (LogWithEvent)
            {
                isWaitingForEvent = true;
                DoLogging = false;
                StartLoggingButtonContent = "Waiting for " + (LoggingEventName ?? "event") + "...";
                return;
            }
            BeginSession();
        }

        /// <summary>The Events module saw the logging event: the waiting (or prepared) session starts.</summary>
        public void StartLoggingWithEvent()
        {
            if (IsSessionRunning || !LogWithEvent || string.IsNullOrEmpty(FileName))
            {
                return;
            }
            if (!isWaitingForEvent)
            {
                StartLoggingButtonEnabled = false;
                StopLoggingButtonEnabled = true;
                LoggingGroupsPanelEnabled = false;
                TPLoggingGroupsPanelEnabled = false;
                SelectAllCheckEnabled = false;
            }
            BeginSession();
        }

        private void BeginSession()
        {
            lock (sessionLock)
            {
                if (writer != null)
                {
                    return;
                }
                isWaitingForEvent = false;
                // Samples queued before the session belong to no row of it.
                while (LoggingCollection.TryTake(out _)) { }
                List<SingleLogOptionModel> columns = LoggingOptions.Where(o => o.IsEnabled).ToList();
                List<(string Label, Func<object> Value)> tpColumns = TPLogColumns.Where((c, i) => i < TPLogGroups.Count && TPLogGroups[i]).ToList();
                StreamWriter file;
                try
                {
                    string folder = Path.GetDirectoryName(Path.GetFullPath(FileName));
                    Directory.CreateDirectory(folder);
                    file = new StreamWriter(FileName, false);
                    file.WriteLine(string.Join(",", new[] { "Sample", "Time" }.Concat(columns.Select(c => c.Label)).Concat(tpColumns.Select(c => c.Label))));
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
                {
                    DoLogging = false;
                    ResetButtons();
                    ReportFailure("Logging could not open " + FileName + ": " + ex.Message);
                    return;
                }
                stopWriting = new CancellationTokenSource();
                CancellationToken token = stopWriting.Token;
                int row = 0;
                Action<List<byte>> writeRow = sample =>
                {
                    file.WriteLine(string.Join(",", new[] { (initial_stamp_counter + row).ToString(CultureInfo.InvariantCulture),
                                                            DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) }
                                                    .Concat(columns.Select(c => c.CalculateValue(sample)))
                                                    .Concat(tpColumns.Select(c => TrackpadValue(c.Value)))));
                    row++;
                };
                writer = Task.Run(() =>
                {
                    try
                    {
                        try
                        {
                            foreach (List<byte> sample in LoggingCollection.GetConsumingEnumerable(token))
                            {
                                writeRow(sample);
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            // Stopped: the samples already fed are still written.
                            while (LoggingCollection.TryTake(out List<byte> sample))
                            {
                                writeRow(sample);
                            }
                        }
                    }
                    finally
                    {
                        file.Dispose();
                    }
                });
                if (LoggingInterval > 0)
                {
                    intervalTimer = new Timer(_ =>
                    {
                        List<byte> latest = LatestLoggingSample;
                        if (latest != null && DoLogging)
                        {
                            LoggingCollection.Add(latest);
                        }
                    }, null, LoggingInterval, LoggingInterval);
                }
                DoLogging = true;
                StartLoggingButtonContent = "Logging...";
            }
        }

        /// <summary>Ends the session: samples already fed are written, then the file is closed.</summary>
        public async Task StopLogging()
        {
            Task finished;
            lock (sessionLock)
            {
                DoLogging = false;
                isWaitingForEvent = false;
                intervalTimer?.Dispose();
                intervalTimer = null;
                stopWriting?.Cancel();
                finished = writer;
                writer = null;
            }
            if (finished != null)
            {
                await finished;
            }
            ResetButtons();
        }

        private void ResetButtons()
        {
            StartLoggingButtonContent = "Start Logging";
            StartLoggingButtonEnabled = true;
            StopLoggingButtonEnabled = false;
            LoggingGroupsPanelEnabled = true;
            TPLoggingGroupsPanelEnabled = true;
            SelectAllCheckEnabled = true;
        }

        /// <summary>
        /// A trackpad column's value; the trackpad redraws its model on the UI thread meanwhile, so a value that it is
        /// rebuilding (fingers or cells after a settings change) is left empty in this row.
        /// </summary>
        private static string TrackpadValue(Func<object> value)
        {
            try
            {
                return Convert.ToString(value(), CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is ArgumentException || ex is KeyNotFoundException || ex is InvalidOperationException)
            {
                return "";
            }
        }

        private static void ReportFailure(string text)
        {
            CommonModule.MessageClass.PublishMessage(text, System.Windows.Media.Brushes.Red);
        }
    }
}
