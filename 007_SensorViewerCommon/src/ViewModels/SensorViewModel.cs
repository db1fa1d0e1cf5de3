/*
 * View model for one sensor. It receives records through SensorDataUpdated, counts them for an
 * events-per-second figure, and turns the latest record into named AxisViewModel rows on a 100 ms
 * timer that runs only while the sensor is selected. Polling, streaming and manual refresh go
 * through ISensorsApi on background tasks, and polling and streaming each have their own lock, so
 * overlapping requests are skipped rather than queued. Read-write properties live in an
 * ObservableCollection that is created and changed on the UI context, and the interval property
 * joins it only while polling is on. Serialize and Deserialize save and restore selection,
 * polling, streaming, property values, hidden axes and plot settings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;
using PelteRex;
using PelteRex.CommonResources;
using SensorViewer.Common.Configs;
using SensorViewer.Common.Enums;
using SensorViewer.Common.EventArgs;
using SensorViewer.Common.Interfaces;
using SensorViewer.Common.PropertiesViewModels;
using SensorViewer.Common.Utils;
using Timer = System.Timers.Timer;
using WpfResources;
using WpfResources.Utils;
using ExceptionEventArgs = SensorViewer.Common.EventArgs.ExceptionEventArgs;

namespace SensorViewer.Common.ViewModels
{
    public class SensorViewModel : BaseViewModel, ISensorViewModel
    {
        /// <summary>
        /// Runs RefreshData(false) every 500 ms once polling is started; the interval property view
        /// model below is built around this timer.
        /// </summary>
        private readonly Timer _pollingTimer = new Timer { Interval = 500 };
        /// <summary>
        /// Two 500 ms buckets: index 0 counts records in the current window and index 1 holds the
        /// previous window's count, which RefreshTimerElapsed adds into a one-second figure.
        /// </summary>
        private readonly List<int> _counters = new List<int> { 0, 0 };
        private readonly Timer _refreshCounterTimer = new Timer { Interval = 500 };
        private readonly ISensorsApi _api;
        private RelayCommand _popupCommand;
        /// <summary>
        /// Snapshot list exposed through DataValues, replaced only when a new axis appears;
        /// _dataValues is the name-keyed lookup that is updated in place.
        /// </summary>
        private IEnumerable<AxisViewModel> _dataValuesList = new List<AxisViewModel>();
        private readonly IDictionary<string, AxisViewModel> _dataValues = new Dictionary<string, AxisViewModel>();
        /// <summary>
        /// Applies the latest stored record to the axis rows; it is enabled only while IsSelected
        /// is true.
        /// </summary>
        private readonly Timer _refreshValuesTimer = new Timer { Interval = 100 };
        private AsyncRelayCommand _refreshCommand;
        private RelayCommand _minimizeCommand;
        /// <summary>
        /// Lower-cased names of axes that a loaded config marked hidden but that have not appeared
        /// yet; AddAxisViewModel consumes an entry when its axis arrives.
        /// </summary>
        private readonly List<string> _knownDisabledAxes = new List<string>();
        private bool _isSelected;
        private bool _isStreamingEnabled;
        private bool _isStreamingChangeIsInProgress;
        private bool _isPollingEnabled;
        private readonly object _observableCollectionLock = new object();
        /// <summary>
        /// Set once any record has a repeated field name; from then on every repeated name is
        /// looked up with its occurrence suffix.
        /// </summary>
        private bool _multipleAxisNames;
        private bool _isConsoleLogWithSensorEvents;

        private readonly object _pollingLock = new object();
        private readonly object _streamingLock = new object();
        private int _eventsPerSecond;
        /// <summary>
        /// Latest record not yet shown. Newer records overwrite it, so each tick of the value timer
        /// shows only the most recent one.
        /// </summary>
        private SensorRecord _sensorRecordToUpdate;

        private readonly IntervalPropertyViewModel _intervalPropertyViewModel;
        private ObservableCollection<ReadWritePropertyViewModel> _readWriteProperties;
        private PlotViewModel _plotViewModel;

        private SensorState? _sensorState;
        private bool _isChartExpanded;
        private bool _isWritePropertyPopupOpened;

        public event EventHandler<ExceptionEventArgs> ErrorEvent;

        public SensorViewModel(ISensorsApi sensorApi, GeneralSensor generalSensor, IEnumerable<PropertyViewModel> properties, SensorState? sensorState)
        {
            GeneralSensor = generalSensor;
            _api = sensorApi;
            _pollingTimer.Elapsed += PollingTimerElapsed;
            SensorState = sensorState;
            PlotViewModel = new PlotViewModel();

            _refreshCounterTimer.Elapsed += RefreshTimerElapsed;
            _refreshCounterTimer.Start();

            // Receives the polling timer itself and 500, the same value as that timer's starting
            // interval; it is not in ReadWriteProperties until polling is enabled.
            _intervalPropertyViewModel = new IntervalPropertyViewModel(ReadWriteSensorProperty.PollingInterval, 500, _pollingTimer, null);

            // The sequence is materialised once because it is filtered twice below.
            var propertyList = properties as IList<PropertyViewModel> ?? properties.ToList();
            ReadOnlyProperties = propertyList.OfType<ReadOnlyPropertyViewModel>().OrderBy(p=> p.Name).ToList();
            _refreshValuesTimer.Elapsed += RefreshTimerTick;

            //initialization is done on the UI thread because this class
            //is not created in main application thread
            GlobalSynchronizationContext.InterfaceSynchronizationContext.Send(o =>
            {
                ReadWriteProperties = propertyList.OfType<ReadWritePropertyViewModel>().ToObservableCollection();

                // The sort is set on the default collection view, so items appear by Name without
                // reordering the collection itself.
                var readWritePropertiesView = CollectionViewSource.GetDefaultView(ReadWriteProperties);
                readWritePropertiesView.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            }, null);
        }
        #region Data updating
        private void RefreshTimerTick(object sender, System.EventArgs e)
        {
            // No record arrived since the last tick, so the shown values stay as they are.
            if (_sensorRecordToUpdate == null)
                return;

            var sensorData = _sensorRecordToUpdate;
            // Cleared so the same record is not applied twice.
            _sensorRecordToUpdate = null;
            bool newAxisAdded = false;
            // Only the first metadata entry names the fields.
            var metadata = sensorData.Metadata[0];
            double[] d = sensorData.Data;
            int fieldIndex = 0;
            // Every axis is blanked first, so a field missing from this record shows empty rather
            // than a stale value.
            foreach (var axis in _dataValues.Values)
            {
                axis.Value = string.Empty;
            }
            if (d != null)
            {
                // Numeric values map to DataFields by position; fieldIndex keeps its value
                // afterwards so string values continue where the numbers ended.
                for (; fieldIndex < d.Length; fieldIndex++)
                {
                    var field = metadata.DataFields[fieldIndex];
                    var fieldUnit = metadata.DataFieldUnits[fieldIndex];

                    // With DataFields [X, X, Y] and the flag set, index 0 looks up X0, index 1
                    // looks up X1, and Y stays Y.
                    if (_multipleAxisNames && (metadata.DataFields.Count(f => f.Equals(field)) > 1))
                        field += CalculateOccurenceInArray(fieldIndex, metadata.DataFields, field).ToString();

                    AxisViewModel axis;
                    if (_dataValues.TryGetValue(field, out axis))
                    {
                        axis.Value = d[fieldIndex].ToString(CultureInfo.InvariantCulture); //just data update
                    }
                    else
                    {
                        // The first time a repeated name is seen, the flag is set and the suffix
                        // appended, so the first X is stored as X0 and matches later lookups.
                        if (metadata.DataFields.Count(f => f.Equals(field)) > 1)
                        {
                            _multipleAxisNames = true;
                            field += CalculateOccurenceInArray(fieldIndex, metadata.DataFields, field).ToString();
                        }

                        // Formatted with the invariant culture, so the decimal separator does not
                        // depend on the user's locale.
                        AddAxisViewModel(new AxisViewModel(field, d[fieldIndex].ToString(CultureInfo.InvariantCulture), fieldUnit));
                        newAxisAdded = true;
                    }
                }
            }

            if (sensorData.DataString != null)
            {
                foreach (var data in sensorData.DataString)
                {
                    // String values take the names that follow the numeric ones, e.g. after 3
                    // numbers the first string uses DataFields[3].
                    var field = metadata.DataFields[fieldIndex];
                    var fieldUnit = metadata.DataFieldUnits[fieldIndex];

                    if (_multipleAxisNames && (metadata.DataFields.Count(f => f.Equals(field)) > 1))
                        field += CalculateOccurenceInArray(fieldIndex, metadata.DataFields, field).ToString();

                    AxisViewModel axis;
                    if (_dataValues.TryGetValue(field, out axis))
                    {
                        axis.Value = data; //just data update
                    }
                    else
                    {
                        if (metadata.DataFields.Count(f => f.Equals(field)) > 1)
                        {
                            _multipleAxisNames = true;
                            field += CalculateOccurenceInArray(fieldIndex, metadata.DataFields, field).ToString();
                        }

                        AddAxisViewModel(new AxisViewModel(field, data, fieldUnit));
                        newAxisAdded = true;
                    }
                    fieldIndex++;
                }
            }

            if (newAxisAdded)
            {
                // A new list is assigned so bindings see a changed property; plain value updates
                // do not rebuild it.
                DataValues = _dataValues.Values.ToList();
            }
        }

        /// <summary>
        /// Counts the entries before index i that equal name, e.g. [X, Y, X] with i = 2 gives 1, so
        /// the second X becomes X1.
        /// </summary>
        private static int CalculateOccurenceInArray(int i, string[] dataFields, string name)
        {
            int result = 0;
            for (int j = 0; j < i; j++)
            {
                if (dataFields[j].Equals(name))
                    result++;
            }
            return result;
        }

        private void AddAxisViewModel(AxisViewModel axis)
        {
            axis.PropertyChanged += AxisPropertyChanged;
            // Hidden-axis names are stored lower-cased, so this match ignores case; the entry is
            // removed once it has been applied.
            var name = axis.Name.ToLower();
            if (_knownDisabledAxes.Contains(name))
            {
                axis.IsShownOnGridView = false;
                _knownDisabledAxes.Remove(name);
            }
            // Keyed by the original-case name, which may carry an occurrence suffix; callers get
            // here only after the lookup missed.
            _dataValues.Add(axis.Name, axis);
        }

        private void AxisPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Hiding or showing an axis changes the filtered grid list, so its binding is told to
            // read it again.
            if(e.PropertyName == "IsShownOnGridView")
            {
                RaisePropertyChanged("GridFilteredDataValues");
            }
        }

        private void RefreshTimerElapsed(object sender, System.EventArgs e)
        {
            // Sum of the current and previous 500 ms windows, e.g. 30 + 28 gives 58; the windows
            // then shift and the current one restarts at 0.
            EventsPerSecond = _counters[0] + _counters[1];
            _counters[1] = _counters[0];
            _counters[0] = 0;

            string stringLog = string.Empty;

            if (IsConsoleLogWithSensorEvents)
            {
                stringLog = $"Timestamp:{DateTime.UtcNow}, SensorName:{SensorName} ,Events:{EventsPerSecond}";

                if (GeneralSensor.LocalLUID != null)
                    stringLog += $", LUID:{GeneralSensor.LocalLUID}";

                // A line is written only when at least one event arrived in the last second.
                if (EventsPerSecond != 0)
                    Console.WriteLine(stringLog);
            }
        }
        #endregion

        private void PollingTimerElapsed(object sender, System.EventArgs e)
        {
            RefreshData(false);
        }

        #region Properties
        public GeneralSensor GeneralSensor { get; private set; }
        public ObservableCollection<ReadWritePropertyViewModel> ReadWriteProperties
        {
            get { return _readWriteProperties; }
            private set
            {
                _readWriteProperties = value;

                // avoid the error  "'ForEach<>(MoveNext()) failed because the collection has been modified" at SensorsListViewModel.MaintainSelection() method
                BindingOperations.EnableCollectionSynchronization(_readWriteProperties, _observableCollectionLock); 
            }
        }

        public IEnumerable<ReadOnlyPropertyViewModel> ReadOnlyProperties { get; private set; }
        public IEnumerable<AxisViewModel> DataValues
        {
            get { return _dataValuesList; }
            set
            {
                _dataValuesList = value;
                RaisePropertyChanged("DataValues");
                RaisePropertyChanged("GridFilteredDataValues");
            }
        }

        public IEnumerable<AxisViewModel> GridFilteredDataValues
        {
            // Evaluated on every read, so it follows the current IsShownOnGridView flags.
            get { return DataValues.Where(a => a.IsShownOnGridView); }
        }

        public PlotViewModel PlotViewModel
        {
            get { return _plotViewModel; }
            set
            {
                _plotViewModel = value;
                RaisePropertyChanged("PlotViewModel");
            }
        }
        public string SensorName
        {
            get { return GeneralSensor.FriendlyName; }
        }

        public bool IsConsoleLogWithSensorEvents
        {
            get { return _isConsoleLogWithSensorEvents; }
            set { _isConsoleLogWithSensorEvents = value; }
        }

        public bool IsStreamingCanBeChanged
        {
            // False while a streaming start or stop runs on its background task.
            get { return !IsStreamingChangeIsInProgress; }
        }

        private bool IsStreamingChangeIsInProgress
        {
            get { return _isStreamingChangeIsInProgress; }
            set
            {
                _isStreamingChangeIsInProgress = value;
                RaisePropertyChanged("IsStreamingCanBeChanged");
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value)
                    return;

                _isSelected = value;
                if (value)
                {
                    // forcePoll true reads data now even with polling off, so a newly selected
                    // sensor shows current values.
                    RefreshData(true);
                }
                PlotViewModel.IsChartVisible = IsChartVisible; //if plot is minimized stop drawing

                _refreshValuesTimer.Enabled = _isSelected;

                RaisePropertyChanged("IsSelected");
            }
        }

        public bool IsPollingEnabled
        {
            get { return _isPollingEnabled; }
            set
            {
                if (_isPollingEnabled == value)
                    return;

                _isPollingEnabled = value;
                if (_isPollingEnabled)
                {
                    // Send waits until the interval property is in the list before the timer
                    // starts; disabling uses Post, which queues the removal without waiting.
                    GlobalSynchronizationContext.InterfaceSynchronizationContext.Send(o => ReadWriteProperties.Add(_intervalPropertyViewModel), null);
                    _pollingTimer.Start();
                    // The sensor status is read once when polling starts.
                    SensorState = _api.GetSensorStatus(GeneralSensor);
                }
                else
                {
                    _pollingTimer.Stop();
                    GlobalSynchronizationContext.InterfaceSynchronizationContext.Post(o => ReadWriteProperties.Remove(_intervalPropertyViewModel), null);
                }

                RaisePropertyChanged("IsPollingEnabled");
            }
        }

        public bool IsStreamingEnabled
        {
            get { return _isStreamingEnabled; }
            set
            {
                SetSensorStreamingEnablement(value);
            }
        }

        public bool IsPollingFunctionEnabled
        {
            // Read from the IsEnablePoll app setting on every get: a missing key gives false, text
            // that is not a boolean throws, and the setter ignores assignments.
            get { return Convert.ToBoolean(System.Configuration.ConfigurationManager.AppSettings["IsEnablePoll"]); }
            set
            {
            }
        }

        private void SetSensorStreamingEnablement(bool value)
        {
            // The whole change runs on a background task, so the setter returns before the sensor
            // API is called.
            Task.Factory.StartNew(() =>
            {
                // If another change holds the lock, this request is dropped, not queued.
                if (!Monitor.TryEnter(_streamingLock))
                    return;

                IsStreamingChangeIsInProgress = true;
                try
                {
                    // When the state already matches, the finally block still raises the change,
                    // clears the in-progress flag and releases the lock.
                    if (_isStreamingEnabled == value)
                        return;

                    // The field is set before the API call so the UI shows the requested state; on
                    // failure the catch restores the previous one.
                    _isStreamingEnabled = value;
                    RaisePropertyChanged("IsStreamingEnabled");
                    if (value)
                    {
                        _api.StartSensorStreaming(GeneralSensor);
                        SensorState = _api.GetSensorStatus(GeneralSensor);
                    }
                    else
                    {
                        _api.StopSensorStreaming(GeneralSensor);
                    }
                }
                catch (Exception)
                {
                    _isStreamingEnabled = !value;
                }
                finally
                {
                    // Raised again so bindings pick up the final value, including one restored by
                    // the catch.
                    RaisePropertyChanged("IsStreamingEnabled");
                    IsStreamingChangeIsInProgress = false;
                    Monitor.Exit(_streamingLock);
                }
            });
        }

        public void SensorDataUpdated(SensorRecord sensorRecord)
        {
            // Counted for EventsPerSecond; the record is kept only until the next value-timer
            // tick, while the plot receives every record.
            _counters[0]++;
            _sensorRecordToUpdate = sensorRecord;
            PlotViewModel.SensorDataUpdated(sensorRecord);
        }

        public int EventsPerSecond
        {
            get { return _eventsPerSecond; }
            set
            {
                _eventsPerSecond = value;
                RaisePropertyChanged("EventsPerSecond");
            }
        }

        public SensorState? SensorState
        {
            get { return _sensorState; }
            set
            {
                _sensorState = value;
                RaisePropertyChanged("SensorState");
            }
        }

        public AsyncRelayCommand RefreshCommand
        {
            // Created on first use with no predicate, so the command can always run.
            get { return _refreshCommand ?? (_refreshCommand = new AsyncRelayCommand(Refresh)); }
        }

        public RelayCommand MinimizeCommand
        {
            get
            {
                return _minimizeCommand ?? (_minimizeCommand = new RelayCommand(o => IsSelected = false));
            }
        }

        public bool IsChartExpanded
        {
            get { return _isChartExpanded; }
            set
            {
                if (_isChartExpanded == value)
                    return;

                _isChartExpanded = value;
                PlotViewModel.IsChartVisible = IsChartVisible;
                RaisePropertyChanged("IsChartExpanded");
            }
        }
        private bool IsChartVisible
        {
            // The chart draws only while the sensor is selected and the chart is expanded.
            get { return IsSelected && IsChartExpanded; }
        }
        #endregion

        public RelayCommand PopupCommand
        {
            get
            {
                return _popupCommand ?? (_popupCommand = new RelayCommand(o =>
                {
                    IsWritePropertyPopupOpened = true;
                }));
            }
        }

        public bool IsWritePropertyPopupOpened
        {
            get { return _isWritePropertyPopupOpened; }
            set
            {
                _isWritePropertyPopupOpened = value;
                RaisePropertyChanged("IsWritePropertyPopupOpened");
            }
        }

        private Task RefreshData(bool forcePoll)
        {
            return Task.Run(() =>
            {
                // If a read is already running, this one is skipped and the returned task
                // completes at once.
                if (!Monitor.TryEnter(_pollingLock))
                {
                    return;
                }
                try
                {
                    // Timer ticks pass false and stop here once polling is off; selection and the
                    // refresh command pass true.
                    if (!forcePoll && !IsPollingEnabled)
                        return;

                    _api.UpdateSensorData(GeneralSensor);
                }
                catch (Exception ex)
                {
                    // A failure during polling switches polling off and appends a note to the
                    // message, keeping the original exception as the inner one.
                    if (IsPollingEnabled)
                    {
                        IsPollingEnabled = false;
                        ex = new Exception(ex.Message + " Polling stopped.", ex);
                    }

                    if (ErrorEvent != null)
                        ErrorEvent(this, new ExceptionEventArgs(ex, GeneralSensor, "Read data"));
                }
                finally
                {
                    Monitor.Exit(_pollingLock);
                }
            });
        }

        private async Task Refresh(object obj)
        {
            // A parameter that is not a boxed SensorRefreshType becomes the enum's default value.
            SensorRefreshType refreshType = (obj as SensorRefreshType?).GetValueOrDefault();

            // ConfigureAwait(false) lets the rest run off the UI context, including the status
            // read and the property refreshes.
            await RefreshData(true).ConfigureAwait(false);
            SensorState = _api.GetSensorStatus(GeneralSensor);

            // Only DataAndReadWriteProperties goes on to refresh each read-write property.
            if (!refreshType.Equals(SensorRefreshType.DataAndReadWriteProperties))
                return;

            foreach (ReadWritePropertyViewModel readWriteProperty in ReadWriteProperties)
            {
                // Each property is refreshed on its own, so one failure is reported and the rest
                // still run.
                try
                {
                    readWriteProperty.Refresh();
                }
                catch (Exception ex)
                {
                    if (ErrorEvent != null)
                        ErrorEvent(this, new ExceptionEventArgs(ex, GeneralSensor, "Refresh property" + readWriteProperty.PropertyType));
                }
            }
        }

        #region  Interfaces implementation
        public Config Serialize()
        {
            var config = new SensorConfig();
            config.IsPolling = IsPollingEnabled;
            config.IsSelected = IsSelected;
            config.IsStreaming = IsStreamingEnabled;
            config.UniqueId = GeneralSensor.UniqueID;
            config.Name = GeneralSensor.FriendlyName;
            // The interval property is saved even while polling is off and it is not in
            // ReadWriteProperties; Union drops duplicates.
            config.Properties = ReadWriteProperties.Select(rw => rw.Serialize()).Union(new[] { _intervalPropertyViewModel.Serialize() }).Cast<PropertyConfig>().ToList();
            // Names still waiting in _knownDisabledAxes are included, so hidden axes that have not
            // appeared this session are kept.
            config.DisabledAxes = DataValues.Where(a => !a.IsShownOnGridView).Select(a => a.Name).Union(_knownDisabledAxes).ToList();
            config.Luid = GeneralSensor.LocalLUID;
            config.DeviceId = GeneralSensor.DeviceId;
            config.PUID = GeneralSensor.SensorGuid;
            config.MinReportInterval = GeneralSensor.MinReportInterval;
            config.Plot = (PlotConfig)PlotViewModel.Serialize();
            return config;
        }

        public void Deserialize(Config config)
        {
            var cfg = config as SensorConfig;
            if (cfg == null)
                return;

            // Saved properties are matched by PropertyType; those with no match are ignored.
            foreach (var propertyConfig in cfg.Properties)
            {
                var propertyToConfigure = ReadWriteProperties.FirstOrDefault(prop => prop.PropertyType == propertyConfig.PropertyType);
                if(propertyToConfigure!=null)
                    propertyToConfigure.Deserialize(propertyConfig);
            }
            
            _intervalPropertyViewModel.Deserialize(cfg.Properties.FirstOrDefault(prop => prop.PropertyType == _intervalPropertyViewModel.PropertyType));
            // Selection, polling and streaming are applied in this order; streaming changes on a
            // background task and may finish after this method returns.
            IsSelected = cfg.IsSelected;

            IsPollingEnabled = cfg.IsPolling;

            IsStreamingEnabled = cfg.IsStreaming;

            _knownDisabledAxes.Clear();

            // All axes are shown first, so only the names in this config end up hidden.
            foreach (var axis in DataValues)
            {
                axis.IsShownOnGridView = true;
            }
            foreach (var disabledAxis in cfg.DisabledAxes)
            {
                AxisViewModel value;
                if (_dataValues.TryGetValue(disabledAxis, out value))
                {
                    value.IsShownOnGridView = false;
                }
                else
                {
                    // The lookup above is exact-case; names not found are remembered lower-cased
                    // and hidden when AddAxisViewModel first adds that axis.
                    _knownDisabledAxes.Add(disabledAxis.ToLower());
                }
            }

            PlotViewModel.Deserialize(cfg.Plot);
        }

        public void Dispose()
        {
            // Turning these off disables the value timer, stops the polling timer and requests a
            // streaming stop, which runs on a background task and may still be running after the
            // timers below are disposed.
            IsSelected = false;
            IsPollingEnabled = false;
            IsStreamingEnabled = false;

            _refreshCounterTimer.Dispose();
            _pollingTimer.Dispose();
            _refreshValuesTimer.Dispose();
            PlotViewModel.Dispose();
        }

        #endregion
    }
}
