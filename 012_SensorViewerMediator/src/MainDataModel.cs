/*
 * Owns the active sensor API and the observable collection of sensor view models, and logs what
 * the API reports. ReloadApi disposes the old API and its sensors, creates the API for the
 * requested type, hooks its events and starts asynchronous sensor discovery, with progress tracked
 * in two counters and IsInitializationInProgress. Sensor view models come from the discovery
 * callback or the SensorAdded event; each gets its stored settings from ConfigDataModel before it
 * joins Sensors, and SensorLeave removes it. Additions and removals from API callbacks go through
 * the interface synchronization context and take _sensorsLock, because lookups run on other
 * threads. Subclasses supply SaveLog, which receives every message prefixed with the API type.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PelteRex.CommonResources;
using SensorViewer.Common;
using SensorViewer.Common.Configs;
using SensorViewer.Common.Enums;
using SensorViewer.Common.EventArgs;
using static SensorViewer.Common.GlobalSynchronizationContext;
using SensorViewer.Common.Interfaces;
using SensorViewer.Common.Utils;
using SensorViewer.Common.ViewModels;
using WpfResources.Utils;

namespace SensorViewer.Mediator
{
    public abstract class MainDataModel : BaseViewModel, IDisposable
    {

        private ISensorsApi _api;
        /// <summary>
        /// Set to None by ClearApi and to the requested type by CreateNewApi. Its description
        /// appears in brackets at the start of each log message.
        /// </summary>
        protected ApiType _currentApiType;

        /// <summary>
        /// Token source for the current discovery run. It is replaced by each GetSensorsAsync call
        /// and cancelled when ClearApi stops a run early.
        /// </summary>
        private CancellationTokenSource _cancelInitialization;

        private bool _isInitializationInProgress;

        private int _countOfAllPossibleSensors;
        private int _countOfLoadedSensors;
        public event EventHandler InitializationCompleted;

        /// <summary>
        /// Taken around every read and change of Sensors in this class, since API events look
        /// sensors up from threads other than the interface thread.
        /// </summary>
        private readonly object _sensorsLock = new object();
        protected MainDataModel()
        {
            Sensors = new ObservableCollection<ISensorViewModel>();
        }

        public void PrintLog(string message, MessageType messageType)
        {
            // The bracketed API description is joined to the message with no space, so "Sensor
            // removed" becomes "[description]Sensor removed".
            message = "[" + _currentApiType.GetDescriptionOrDefault() + "]" + message;
            SaveLog(message, messageType);
        }


        public SettingsDataModel SettingsDataModel
        {
            get;
            protected set;
        }

        public ObservableCollection<ISensorViewModel> Sensors
        {
            get;
            private set;
        }


        public int CountOfAllPossibleSensors
        {
            get { return _countOfAllPossibleSensors; }
            set
            {
                _countOfAllPossibleSensors = value; 
                RaisePropertyChanged("CountOfAllPossibleSensors");
            }
        }

        public int CountOfLoadedSensors
        {
            get { return _countOfLoadedSensors; }
            set
            {
                _countOfLoadedSensors = value; 
                RaisePropertyChanged("CountOfLoadedSensors");
            }
        }

        /// <summary>
        /// Increments atomically because NewSensorInitialized increments on the callback's own
        /// thread for errors and on the interface context for successes.
        /// </summary>
        private void IncrementCountOfLoadedSensors()
        {
            Interlocked.Increment(ref _countOfLoadedSensors);
            RaisePropertyChanged("CountOfLoadedSensors");
        }
        public bool IsInitializationInProgress
        {
            get
            {
                return _isInitializationInProgress;
            }
            set
            {
                _isInitializationInProgress = value;
                RaisePropertyChanged("IsInitializationInProgress");
            }
        }

        public bool IsConsoleLogWithSensorEvents
        {
            get;
            set;
        }
        
        public async Task ReloadApi(ApiType apiType)
        {
            // ClearApi runs outside the try, so an exception from it reaches the caller instead of
            // being logged.
            await ClearApi();
            try
            {
                await CreateNewApi(apiType);
                SettingsDataModel.LastMessage = "Loading sensors";
                // The progress starts at 0 of 1 until GetSensorsAsync stores the total returned by
                // the API.
                CountOfAllPossibleSensors = 1;
                CountOfLoadedSensors = 0;
                // Stays true until InitCompleted runs, either from the API's completion callback
                // or from ClearApi stopping the run.
                IsInitializationInProgress = true;
                await GetSensorsAsync();
            }

            catch (AggregateException aggregateException)
            {
                PrintLog(string.Format("Errors occured: \n{0}", string.Join("\n", aggregateException.InnerExceptions)), MessageType.Error);
            }
            catch (Exception exception)
            {
                PrintLog("Error occured while loading API: " + exception.Message, MessageType.Error);
            }
        }

        private async Task GetSensorsAsync()
        {
            // The previous token source is disposed before a new one is made. The API gets
            // NewSensorInitialized for each sensor and a callback that ends the run as successful.
            if (_cancelInitialization != null)
                _cancelInitialization.Dispose();
            _cancelInitialization = new CancellationTokenSource();
            CountOfAllPossibleSensors = await _api.GetAsyncAllSensors(NewSensorInitialized, () => InitCompleted(true), _cancelInitialization.Token);
        }

        protected void SensorOnErrorEvent(object sender, ExceptionEventArgs exceptionEventArgs)
        {
            PrintLog(string.Format("Error occured while performing action {0} for sensor: {1}. Message: {2}\n", exceptionEventArgs.Action, exceptionEventArgs.GeneralSensor.FriendlyName, exceptionEventArgs.Exception.Message), MessageType.Error); 
        }

        public DataLogger CreateDataLogger(string logPath, TimestampType loggingTimestampType)
        {
            // The logger receives the API current at the time of this call.
            return new DataLogger(_api, logPath, loggingTimestampType);
        }

        private async Task ClearApi()
        {
            // Does nothing when no API exists. Otherwise a running discovery is stopped and
            // cancelled first, and events are unhooked so the old API no longer reaches this
            // model.
            if (_api == null)
                return;
            SettingsDataModel.LastMessage = "Clearing old api";
            if (IsInitializationInProgress)
            {
                InitCompleted(false);
                
            }
            RemoveApiEvents();
            _currentApiType = ApiType.None;
            // The copy lets the collection be cleared under the lock at once, while disposal runs
            // later on a thread-pool thread. Each sensor is unhooked and disposed, then the API; a
            // failure is logged and the remaining items are still disposed.
            var sensorsCopy = Sensors.ToList();
            lock(_sensorsLock)
            {
                Sensors.Clear();
            }
            await Task.Run(() =>
            {
                foreach (var sensor in sensorsCopy)
                {
                    try
                    {
                        sensor.ErrorEvent -= SensorOnErrorEvent;
                        sensor.Dispose();
                    }
                    catch (Exception exception)
                    {
                        PrintLog(exception.Message, MessageType.Error);
                    }
                }
                try
                {
                    _api.Dispose();
                }
                catch (Exception exception)
                {
                    PrintLog(exception.Message, MessageType.Error);
                }
            }).ConfigureAwait(false);
        }

        private async Task CreateNewApi(ApiType apiType)
        {
            SettingsDataModel.LastMessage = "Creating new api";
            await Task.Run(() =>
            {
                // The type is recorded before the switch, so for an unsupported type it keeps that
                // value while the exception is thrown.
                _currentApiType = apiType;
                switch (apiType)
                {
                    case ApiType.Windows7:
                        _api = new Win7SensorApi.SensorApiWin7Adapter();
                        break;
                    case ApiType.Windows8:
                        _api = new WinRTActionProvider.Win8SensorDataProvider();
                        break;
                    case ApiType.Windows10:
                        _api = new Win10ActionProvider.Win10SensorDataProvider();
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("apiType", apiType, null);
                }
                // Events are hooked right after creation, before ReloadApi starts discovery.
                SetUpApiEvents();
            });
        }

        private void SetUpApiEvents()
        {
            _api.SensorDataUpdated += SensorDataUpdated;
            _api.SensorAdded += ApiOnSensorAdded;
            _api.SensorEventReceived += ApiOnSensorEventReceived;
            _api.SensorLeave += ApiOnSensorLeave;
            _api.SensorStateChanged += ApiOnSensorStateChanged;
            _api.SpecialEvents += ApiOnSpecialEvents;
        }
        /// <summary>
        /// Detaches the same six handlers that SetUpApiEvents attaches, so a disposed API can no
        /// longer call into this model.
        /// </summary>
        private void RemoveApiEvents()
        {
            _api.SensorDataUpdated -= SensorDataUpdated;
            _api.SensorAdded -= ApiOnSensorAdded;
            _api.SensorEventReceived -= ApiOnSensorEventReceived;
            _api.SensorLeave -= ApiOnSensorLeave;
            _api.SensorStateChanged -= ApiOnSensorStateChanged;
            _api.SpecialEvents -= ApiOnSpecialEvents;
        }

        /// <summary>
        /// The first view model of an equal GeneralSensor, or null. Looked up under the lock because
        /// API events arrive on other threads while the collection changes.
        /// </summary>
        private ISensorViewModel FindSensorViewModel(GeneralSensor generalSensor)
        {
            lock (_sensorsLock)
            {
                return Sensors.FirstOrDefault(f => f.GeneralSensor.Equals(generalSensor));
            }
        }

        private void SensorDataUpdated(object sender, SensorDataEventArgs e)
        {
            // Data for a sensor not yet in Sensors is dropped. The console-logging flag is pushed
            // to the view model only when it differs from this model's value.
            ISensorViewModel sensorViewModel = FindSensorViewModel(e.GeneralSensor);
            if(sensorViewModel != null)
            {
                if(sensorViewModel.IsConsoleLogWithSensorEvents!=IsConsoleLogWithSensorEvents)
                {
                    sensorViewModel.IsConsoleLogWithSensorEvents = IsConsoleLogWithSensorEvents;
                }
                sensorViewModel.SensorDataUpdated(e.SensorRecord);
            }
   
        }

        private void ApiOnSpecialEvents(object sender, System.EventArgs eventArgs)
        {
            // Each argument type is checked independently, so arguments matching several types are
            // logged once for each match, and other event types are ignored.
            SensorInitializationErrorEventArgs sensorInitializationMessage = eventArgs as SensorInitializationErrorEventArgs;
            if (sensorInitializationMessage != null)
            {
                PrintLog(string.Format("Error occured while initializing sensor {0}: {1}\n", sensorInitializationMessage.SensorType, sensorInitializationMessage.Exception.Message), MessageType.Error);
            }
            ExceptionEventArgs sensorPerformActionException = eventArgs as ExceptionEventArgs;
            if (sensorPerformActionException != null)
            {
                PrintLog(string.Format("Error occured while performing action {0} for sensor: {1}. Message: {2}.\n", sensorPerformActionException.Action, sensorPerformActionException.GeneralSensor.FriendlyName, sensorPerformActionException.Exception.Message), MessageType.Error);
            }
            

            SensorLoggingEventArgs loggerEventArgs = eventArgs as SensorLoggingEventArgs;
            if (loggerEventArgs!=null)
            {
                PrintLog(loggerEventArgs.Message, loggerEventArgs.MessageType);
            }
        }

        private void ApiOnSensorStateChanged(Object sender, SensorStateChangedEventArgs e)
        {
            ISensorViewModel sensorViewModel = FindSensorViewModel(e.GeneralSensor);
            
            if (sensorViewModel != null)
            {
                // The previous state is read before it is overwritten, so the log shows the old
                // and the new state.
                var lastState = sensorViewModel.SensorState;
                sensorViewModel.SensorState = e.SensorState;
                PrintLog("Sensor " + e.GeneralSensor.FriendlyName + " changed it's state from " + lastState.ToString() + " to " + e.SensorState.ToString(), MessageType.Normal);
            }
            else
            {
                PrintLog("Sensor state changed event came, but no sensor with name " + e.GeneralSensor.FriendlyName + " has been found.", MessageType.Normal);
            }

        }
            

        private void ApiOnSensorLeave(object sender, SensorLeaveEventArgs e)
        {
            ISensorViewModel sensorViewModel = FindSensorViewModel(e.GeneralSensor);
            
            if (sensorViewModel != null)
            {
                // The view model is disposed at once on the calling thread, while its removal from
                // Sensors is posted to the interface context and happens later.
                sensorViewModel.Dispose();
                InterfaceSynchronizationContext.Post(o =>
                {
                    lock (_sensorsLock)
                    {
                        Sensors.Remove(sensorViewModel);
                    }
                }, null);

                PrintLog("Sensor removed. Sensor name: " + e.GeneralSensor.FriendlyName, MessageType.Warning);
            }
        }

        private void ApiOnSensorEventReceived(Object sender, SensorEventArgs e)
        {
            PrintLog("New sensor event. Sensor name: " + e.GeneralSensor.FriendlyName + ". Sensor event: " + e.EventFriendlyName, MessageType.Normal);
        }

        private void ApiOnSensorAdded(Object sender, SensorAddedEventArgs e)
        {
            // The view model is built, hooked and given its stored config on the interface
            // context. Post does not wait for this, so the log line below may be written before
            // the sensor appears in Sensors.
            InterfaceSynchronizationContext.Post(o =>
            {
                var sensorViewModel = new SensorViewModel(_api, e.GeneralSensor, e.PropertyList, e.SensorState);
                sensorViewModel.ErrorEvent += SensorOnErrorEvent;
                SettingsDataModel.ConfigDataModel.UpdateSensorViewModel(sensorViewModel);
                lock (_sensorsLock)
                {
                    this.Sensors.Add(sensorViewModel);
                }
            }, null);

            PrintLog("New sensor added. Sensor name: " + e.GeneralSensor.FriendlyName, MessageType.Success);
        }

        private void InitCompleted(bool isSuccessfull)
        {
            // Both counters return to zero either way. Success raises InitializationCompleted;
            // failure, as used by ClearApi, cancels the token passed to GetAsyncAllSensors.
            CountOfLoadedSensors = 0;
            CountOfAllPossibleSensors = 0;
            if (isSuccessfull)
            {
                PrintLog("Initialization ended", MessageType.Success);
                OnInitializationCompleted();
            }   
            else
            {
                _cancelInitialization.Cancel();
                PrintLog("Initialization stopped", MessageType.Warning);
            }
            IsInitializationInProgress = false;
        }

        private void NewSensorInitialized(ISensorsApi sender, SensorViewModelAsyncInitResult obj)
        {
            // Callbacks from an API other than the current one are ignored, so a run belonging to
            // a cleared API cannot add sensors.
            if (sender != _api)
                return;
            if (obj.InitStatus == AsyncSensorInitStatus.Error)
            {
                if (obj.Error.GeneralSensor == null)
                {
                    PrintLog(obj.Error.InnerException.Message, MessageType.Error);
                }
                else
                {
                    PrintLog(string.Format("Error occured while initializing sensor {0}. Reason: {1}\n", obj.Error.GeneralSensor.FriendlyName, obj.Error.InnerException.Message), MessageType.Error);
                }

                // The loaded counter only moves for results flagged
                // IsSensorCountedInProgressMesure. An error result and a result with
                // SensorInitData are handled independently.
                if (obj.IsSensorCountedInProgressMesure)
                    IncrementCountOfLoadedSensors();
            }
            if (obj.SensorInitData!=null)
            {
                PrintLog(string.Format("Sensor {0} successfull initialized\n", obj.SensorInitData.SensorName), MessageType.Success);
                obj.SensorInitData.ErrorEvent += SensorOnErrorEvent;
                SettingsDataModel.ConfigDataModel.UpdateSensorViewModel(obj.SensorInitData);
                // Send waits until the interface context has added the sensor and updated the
                // counter.
                InterfaceSynchronizationContext.Send(o =>
                {
                    lock (_sensorsLock)
                    {
                        Sensors.Add(obj.SensorInitData);
                    }
                    
                    if (obj.IsSensorCountedInProgressMesure)
                        IncrementCountOfLoadedSensors();
                }, null);
            }
        }

        public void Dispose()
        {
            // The global CSV logger is cleared first. The method then blocks until ClearApi has
            // disposed the old sensors and the API, and only after that disposes the token source.
            CsvLogger.DataLogger = null;
            ClearApi().Wait();
            if(_cancelInitialization!=null)
                _cancelInitialization.Dispose();
        }
        protected virtual void OnInitializationCompleted()
        {
            EventHandler handler = InitializationCompleted;
            // The event is raised with null event args.
            if (handler != null) handler(this, null);
        }

        /// <summary>
        /// Receives each message after PrintLog has added the API prefix.
        /// </summary>
        protected abstract void SaveLog(string message, MessageType messageType);
        protected abstract bool IfAsyncGettingSensors { get; }
    }


}
