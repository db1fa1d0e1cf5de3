/*
 * Exposes Windows Runtime sensors through ISensorsApi. Subclasses start one initialization task
 * per supported sensor, and each sensor that opens is numbered within its type, stored in a
 * concurrent registry keyed by its GeneralSensor, and given a view model. Later calls look a
 * sensor up by that key to read or write properties, start or stop streaming, or poll it, while
 * records that sensors push pass through NewSensorDataHandler and come out as SensorDataUpdated or
 * SensorEventReceived. Dispose stops every registered sensor and empties the registry.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PelteRex.CommonResources;
using SensorViewer.Common;
using SensorViewer.Common.Enums;
using SensorViewer.Common.EventArgs;
using SensorViewer.Common.Interfaces;
using SensorViewer.Common.PropertiesViewModels;
using SensorViewer.Common.ViewModels;
using Windows.Graphics.Display;

namespace WinRTActionProvider.Abstract
{
    /// <summary>
    /// Offers the sensors of the Windows Runtime sensor API through ISensorsApi; subclasses say which sensors to
    /// open.
    /// </summary>
    public abstract class WinRTSensorDataProvider : ISensorsApi, IDisposable
    {
        /// <summary>
        /// Timeouts handed to the sensors: INIT_TIMEOUT goes to InitDefault when a sensor is
        /// opened, and POLL_TIMEOUT goes to PollSensor in UpdateSensorData.
        /// </summary>
        private const uint INIT_TIMEOUT = 10000;
        private const uint POLL_TIMEOUT = 1000;

        /// <summary>
        /// Concurrent because the initialization tasks register sensors from their own
        /// continuations; registering an existing key again replaces its sensor.
        /// </summary>
        private readonly ConcurrentDictionary<GeneralSensor, WinRTSensor> _sensors = new ConcurrentDictionary<GeneralSensor, WinRTSensor>();
        /// <summary>
        /// Holds the last id given out for each sensor type; it is a plain Dictionary, so every
        /// access goes through the lock in GetNewSensorId.
        /// </summary>
        private readonly Dictionary<SensorType, uint> _lastSensorIds = new Dictionary<SensorType, uint>();

        /// <summary>
        /// Starts initializing every sensor this provider supports; each reports itself through newSensorEvent.
        /// </summary>
        protected abstract Task[] InitializeListOfSupportedSensors(Action<GeneralSensorAsyncInitResult> newSensorEvent);

        /// <summary>
        /// Opens the default sensor and reports it, or its failure, through newSensorEvent.
        /// </summary>
        protected async Task InitializeSensor(WinRTSensor sensor, Action<GeneralSensorAsyncInitResult> newSensorEvent)
        {
            // Built before the sensor is opened, so a failure can still be reported against a
            // named sensor; it gets its id only later.
            var generalSensor = new GeneralSensor(sensor.SensorType) { FriendlyName = sensor.SensorType.ToString(), Description = sensor.SensorType.ToString() };
            try
            {
                await sensor.InitDefault(INIT_TIMEOUT, NewSensorDataHandler).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // A sensor that fails to open gets no id and is not registered.
                newSensorEvent(new GeneralSensorAsyncInitResult(new SensorInitializationException(generalSensor, null, ex)));
                return;
            }

            // Ids are taken only after a successful open, so failures leave no gaps in the
            // numbering.
            sensor.SensorId = GetNewSensorId(sensor);
            generalSensor.SensorID = sensor.SensorId;
            newSensorEvent(new GeneralSensorAsyncInitResult(new KeyValuePair<GeneralSensor, WinRTSensor>(generalSensor, sensor)));
        }

        /// <summary>
        /// Numbers the sensors of each type from 0.
        /// </summary>
        protected uint GetNewSensorId(WinRTSensor sensor)
        {
            lock (_lastSensorIds)
            {
                uint id;
                // The first call for a type finds no entry, leaves id at 0 and stores and returns
                // 0; the next call finds 0, increments it and stores and returns 1, then 2, and so
                // on.
                _lastSensorIds[sensor.SensorType] = _lastSensorIds.TryGetValue(sensor.SensorType, out id) ? ++id : id;
                return id;
            }
        }

        /// <summary>
        /// Passes a sensor's record on: a shake as SensorEventReceived, anything else as SensorDataUpdated.
        /// </summary>
        protected void NewSensorDataHandler(SensorRecord record, GeneralSensor sensor, SensorEventType eventType)
        {
            GeneralSensor generalSensor = sensor ?? record.Sensor;
            // Swaps in the registered key that equals the incoming sensor, so subscribers get the
            // same GeneralSensor instance that the registry holds; a sensor that is not registered
            // passes through unchanged.
            generalSensor = _sensors.Keys.FirstOrDefault(registered => registered.Equals(generalSensor)) ?? generalSensor;
            if (eventType == SensorEventType.SHAKE)
            {
                // Only SHAKE becomes an event; the event type's name serves as its label and
                // Guid.Empty is passed as its GUID.
                SensorEventReceived?.Invoke(this, new SensorEventArgs(generalSensor, eventType.ToString(), record, Guid.Empty));
            }
            else
            {
                SensorDataUpdated?.Invoke(this, new SensorDataEventArgs(generalSensor, record));
            }
        }

        /// <summary>
        /// The view model of a read-write property: ReadingTransform as DisplayOrientations, the others as uint.
        /// </summary>
        public virtual PropertyViewModel GetCorrespondingReadWriteProperty(ReadWriteSensorProperty propertyType, object value, GeneralSensor generalSensor, Exception ex = null)
        {
            if (propertyType == ReadWriteSensorProperty.ReadingTransform)
            {
                // The value must be a string here and a uint below, or the cast throws
                // InvalidCastException; GetSafelyReadWriteProperty in WinRTSensor turns that into
                // a read-only property carrying the error.
                return new EnumPropertyViewModel(propertyType, (string)value, typeof(DisplayOrientations), this, generalSensor, ex);
            }
            return new UintPropertyViewModel(propertyType, (uint)value, this, generalSensor, ex);
        }

        /// <summary>
        /// Reports each sensor as it is opened and calls initializationCompleted when all are; returns the number
        /// of sensor initializations started.
        /// </summary>
        public Task<int> GetAsyncAllSensors(Action<ISensorsApi, SensorViewModelAsyncInitResult> sensorCreated, Action initializationCompleted, CancellationToken cancellationToken)
        {
            // Each initialization result, success or error, goes through OnSensorInitialized as it
            // arrives.
            Task[] initializations = InitializeListOfSupportedSensors(result => OnSensorInitialized(result, sensorCreated, cancellationToken));
            // Not awaited: the continuation runs once every task has finished, faulted ones
            // included, and it skips the completion callback after cancellation.
            Task.WhenAll(initializations).ContinueWith(task =>
            {
                if (!cancellationToken.IsCancellationRequested && initializationCompleted != null)
                {
                    initializationCompleted();
                }
            });
            // Returns at once with the number of initializations started, whether or not any
            // sensor has opened yet.
            return Task.FromResult(initializations.Length);
        }

        private void OnSensorInitialized(GeneralSensorAsyncInitResult result, Action<ISensorsApi, SensorViewModelAsyncInitResult> sensorCreated, CancellationToken cancellationToken)
        {
            // Results that arrive after cancellation are dropped, so those sensors are never
            // registered or reported.
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }
            if (result.InitStatus == AsyncSensorInitStatus.Error)
            {
                sensorCreated?.Invoke(this, new SensorViewModelAsyncInitResult(result.Error));
                return;
            }

            // The sensor is registered before its view model is built, so a sensor whose view
            // model fails still stays in the registry.
            _sensors[result.SensorInitData.Key] = result.SensorInitData.Value;
            // With no callback, the sensor is registered without being reported.
            if (sensorCreated == null)
            {
                return;
            }
            ISensorViewModel viewModel;
            try
            {
                viewModel = CreateViewModel(result.SensorInitData.Key, result.SensorInitData.Value);
            }
            catch (Exception ex)
            {
                sensorCreated(this, new SensorViewModelAsyncInitResult(new SensorInitializationException(result.SensorInitData.Key, null, ex)));
                return;
            }
            sensorCreated(this, new SensorViewModelAsyncInitResult(viewModel));
        }

        private ISensorViewModel CreateViewModel(GeneralSensor generalSensor, WinRTSensor sensor)
        {
            return new SensorViewModel(this, generalSensor, sensor.GetAllProperties(this, generalSensor), GetSensorStatus(generalSensor));
        }

        private WinRTSensor GetSensor(GeneralSensor generalSensor)
        {
            WinRTSensor sensor;
            // A sensor that is not registered, including one that failed or arrived after
            // cancellation, makes each per-sensor call below throw ArgumentException.
            if (!_sensors.TryGetValue(generalSensor, out sensor))
            {
                throw new ArgumentException("No such sensor: " + generalSensor, "generalSensor");
            }
            return sensor;
        }

        public IEnumerable<ISensorViewModel> GetAllSensors()
        {
            // Builds new view models on every call instead of reusing the ones passed to
            // sensorCreated.
            return _sensors.Select(pair => CreateViewModel(pair.Key, pair.Value)).ToList();
        }

        public object GetProperty(GeneralSensor generalSensor, ReadWriteSensorProperty propertyType)
        {
            return GetSensor(generalSensor).GetProperty(propertyType);
        }

        public void SetProperty(GeneralSensor generalSensor, ReadWriteSensorProperty propertyType, object newValue)
        {
            GetSensor(generalSensor).SetProperty(propertyType, newValue);
        }

        public void StartSensorStreaming(GeneralSensor generalSensor)
        {
            GetSensor(generalSensor).StartEvent();
        }

        public void StopSensorStreaming(GeneralSensor generalSensor)
        {
            GetSensor(generalSensor).StopEvent();
        }

        /// <summary>
        /// Polls the sensor; a sensor that answers through its data handler instead returns no record here.
        /// </summary>
        public void UpdateSensorData(GeneralSensor generalSensor)
        {
            SensorRecord record = GetSensor(generalSensor).PollSensor(POLL_TIMEOUT);
            if (record != null)
            {
                SensorDataUpdated?.Invoke(this, new SensorDataEventArgs(generalSensor, record));
            }
        }

        /// <summary>
        /// The Windows Runtime sensor API reports no sensor state.
        /// </summary>
        public SensorState? GetSensorStatus(GeneralSensor generalSensor)
        {
            return null;
        }

        public event EventHandler<SensorDataEventArgs> SensorDataUpdated;
        public event EventHandler<SensorAddedEventArgs> SensorAdded;
        public event EventHandler<SensorEventArgs> SensorEventReceived;
        public event EventHandler<SensorStateChangedEventArgs> SensorStateChanged;
        public event EventHandler<SensorLeaveEventArgs> SensorLeave;
        public event EventHandler SpecialEvents;

        public void Dispose()
        {
            // Stops each sensor's events through StopEvent before emptying the registry; after
            // that, per-sensor calls throw ArgumentException.
            foreach (WinRTSensor sensor in _sensors.Values)
            {
                sensor.StopEvent();
            }
            _sensors.Clear();
        }
    }
}
