/*
 * Wraps the Windows7.Sensors library in one process-wide instance, created lazily, that discovers
 * sensors, streams their readings and serves one-off reads, interval and sensitivity calls for
 * callers that only hold a GeneralSensor. Discovery runs through GetAllSensors, GetAllSensorsAsync
 * or the SensorEnter callback, and all three call InitializeSensor, which stores each library
 * Sensor with an InternalSensorWrapper in one static ConcurrentDictionary. Every per-sensor public
 * method first maps the GeneralSensor back to that pair through GetWrapperForGeneralSensor, so a
 * sensor must be discovered before it can be used. Library callbacks subscribed by
 * StartSensorStreaming turn each SensorDataReport into a SensorRecord through
 * ConvertDataReportToRecord and UpdateRecord, then raise this class's own events. Each wrapper's
 * SensorLock makes report reads wait out or skip a stop or a disconnect of the same sensor.
 */
using PelteRex.CommonResources;
using SensorViewer.Common;
using SensorViewer.Common.EventArgs;
using SensorViewer.Common.Interfaces;
using SensorViewer.Common.SensorValue;
using SensorViewer.Common.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Windows7.Sensors;
using Windows7.Sensors.Sensors.Orientation;

namespace Win7SensorApi
{
    /// <summary>
    /// A class to wrap up windows 7 sensor api
    /// </summary>
    public class Win7ApiHelper
    {
        // ReSharper disable InconsistentNaming
        private const string SENSOR_DATA_TYPE_QUATERNION_FIELD = "SENSOR_DATA_TYPE_QUATERNION";
        /// <summary>
        /// Both constant names are compared with the resolved field name in UpdateRecord's binary
        /// branch, so that a byte array of exactly 16 bytes (4 floats) or 36 bytes (9 floats) under
        /// these names is sent to the orientation lists and not shown as text.
        /// </summary>
        private const string SENSOR_DATA_TYPE_ROTATION_MATRIX_FIELD = "SENSOR_DATA_TYPE_ROTATION_MATRIX";

        // Should only store available sensors.
        private static readonly ConcurrentDictionary<Sensor, InternalSensorWrapper> _availableSensors = new ConcurrentDictionary<Sensor, InternalSensorWrapper>();
        /// <summary>
        /// The true argument makes the Lazy thread-safe, so the factory runs at most once even when
        /// several threads read Instance at the same moment, and the constructor's subscription to
        /// SensorEnter happens only once.
        /// </summary>
        private static readonly Lazy<Win7ApiHelper> _instance = new Lazy<Win7ApiHelper>(() => new Win7ApiHelper(), true);

        #region Constructors

        /// <summary>
        /// A private constructor leaves Instance as the only way to get an object, which keeps
        /// SensorEnter from being subscribed more than once.
        /// </summary>
        private Win7ApiHelper()
        {
            // SensorEnter is a static event, so from here on the library holds a reference to the
            // singleton for as long as the handler stays attached, and the shown code never
            // removes it.
            SensorManager.SensorEnter += SensorEnter; 
        }
        #endregion Constructors

        #region Events

        /// <summary>
        /// Raised from OnDataUpdated on the thread the library uses for the callback, and only for
        /// sensors that are still in the dictionary when the data arrives.
        /// </summary>
        public event EventHandler<SensorDataEventArgs> SensorDataUpdated;
        /// <summary>
        /// Raised only from SensorEnter, for sensors that show up after startup; GetAllSensors and
        /// GetAllSensorsAsync report through their return value or callbacks and never raise it.
        /// </summary>
        public event EventHandler<Win7SensorAddedEventArgs> SensorAdded;
        /// <summary>
        /// Raised from OnEventReceived; its arguments carry the event Guid, a readable name looked
        /// up on the sensor or "Unknown", and a record that is null when the event has no data
        /// report.
        /// </summary>
        public event EventHandler<SensorEventArgs> SensorEventReceived;
        /// <summary>
        /// Raised from OnStateChanged after the new state has been stored on the wrapper; the
        /// wrapper is updated even when nobody is subscribed.
        /// </summary>
        public event EventHandler<SensorStateChangedEventArgs> SensorStateChanged;
        /// <summary>
        /// Raised from OnSensorLeave only after the sensor has been disposed and removed from the
        /// dictionary, so handlers can no longer use the GeneralSensor they receive with the
        /// per-sensor methods.
        /// </summary>
        public event EventHandler<SensorLeaveEventArgs> SensorLeave;
        #endregion Events

        #region Public Methods and Operators

        /// <summary>
        /// The only entry point; the first read builds the instance and subscribes to SensorEnter.
        /// </summary>
        public static Win7ApiHelper Instance
        {
            // Value blocks concurrent first readers until the one instance exists, then hands the
            // same object to all of them.
            get { return _instance.Value; }
        }

        /// <summary>
        /// Initializes all sensors in the device and returns the available ones
        /// </summary>
        /// <returns> </returns>
        public IEnumerable<SensorInitData> GetAllSensors()
        {
            // Clearing first makes the returned list reflect only this enumeration, but it also
            // drops sensors stored by earlier calls or by SensorEnter, and
            // GetWrapperForGeneralSensor then throws for those GeneralSensor objects until they
            // are stored again.
            _availableSensors.Clear();
            // Sensors are initialized concurrently, which is why the shared store is a
            // ConcurrentDictionary; the order in which wrappers are added is not fixed.
            Parallel.ForEach(SensorManager.GetAllSensors(), sensor =>
            {
                try
                {
                    // With checkIfExists false, InitializeSensor builds a new wrapper each time
                    // instead of reusing a stored one.
                    InitializeSensor(sensor, false);
                }
                catch (Exception)
                {
                    // Any failure for any sensor fails the whole call. Parallel.ForEach collects
                    // the thrown exceptions into an AggregateException, and each inner one carries
                    // only this message, with no inner exception holding the original cause.
                    throw new Exception("Sensor is not added.");
                }
            });

            // ToList takes a snapshot, so the returned sequence does not change when SensorEnter,
            // OnSensorLeave or a later discovery call changes the dictionary afterwards.
            return
                _availableSensors.Where(kvp => kvp.Value != null)
                    .Select(kvp => new SensorInitData(kvp.Value.GeneralSensor, ConvertSensorFieldsToInterface(kvp.Value.SensorFields)))
                    .ToList();
        }

        /// <summary>
        /// Returns as soon as the sensor list is known. The per-sensor work goes on in the
        /// background, and its results arrive through sensorCreated, once per sensor unless the run
        /// is cancelled or the callback throws, and then through initCompleted, all on thread-pool
        /// threads.
        /// </summary>
        public async Task<int> GetAllSensorsAsync(Action<Win7AsyncSensorInitResult> sensorCreated, Action initCompleted, CancellationToken cancellationToken)
        {
            // Same reset as in GetAllSensors: handles from earlier discovery stop resolving until
            // their sensors are initialized again.
            _availableSensors.Clear();

            // Only the enumeration is awaited. A token that is already cancelled stops Task.Run
            // from starting and the await throws OperationCanceledException; a cancellation that
            // comes after it has started does not interrupt SensorManager.GetAllSensors.
            var sensors = await Task.Run(() => SensorManager.GetAllSensors(), cancellationToken);

            // This task is started but not awaited or stored. Exceptions thrown inside it,
            // cancellation included, end that task and never reach the caller of
            // GetAllSensorsAsync, and initCompleted is then not called.
            Task.Factory.StartNew(
                () =>
                {
                    // Stops before any sensor is touched if cancellation was requested while the
                    // list was being read.
                    cancellationToken.ThrowIfCancellationRequested();

                    // Only the actual API or initialization calls, which is the bottleneck, are happening on GetAllSensorsAsync
                    // The rest, such as state changed in the device and sending it outside, is done in parallel
                    Parallel.ForEach(sensors, new ParallelOptions { CancellationToken = cancellationToken }, sensor =>
                    {
                        // Checked again for each sensor, because the ParallelOptions token only
                        // stops new items from being scheduled and does not halt an item that has
                        // already started.
                        cancellationToken.ThrowIfCancellationRequested();

                        // Declared outside the try so the catch can assign the fallback wrapper to
                        // the same variable.
                        InternalSensorWrapper sensorWrapper;

                        try
                        {
                            // A full initialization; when it throws, the catch below tries the
                            // lighter fallback for the same sensor.
                            sensorWrapper = InitializeSensor(sensor, checkIfExists: false);

                            // Checked after initialization so a cancelled run does not report the
                            // sensor, although its wrapper has already been stored in the
                            // dictionary by then.
                            cancellationToken.ThrowIfCancellationRequested();
                            
                            // Inform sensor's status - Initialized
                            if (sensorCreated != null)
                            {
                                // Runs on a worker thread and may run at the same time for several
                                // sensors, so the callback must handle concurrent calls and move
                                // UI work to the right thread itself. An exception from the
                                // callback is caught by the general catch below, which then tries
                                // the fallback and calls sensorCreated a second time for the same
                                // sensor.
                                sensorCreated(
                                    new Win7AsyncSensorInitResult(
                                        new SensorInitData(sensorWrapper.GeneralSensor, ConvertSensorFieldsToInterface(sensorWrapper.SensorFields))));
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            // Cancellation is passed on untouched so that it is not mistaken for
                            // an initialization failure and no fallback is tried.
                            throw;
                        }
                        catch (Exception exc)
                        {
                            // For any other failure, cancellation is checked before the fallback
                            // is tried, and the fallback wrapper then stands in for the sensor. It
                            // is stored only if the dictionary does not already hold this sensor,
                            // for example when the failure came from the callback after
                            // InitializeSensor had added it.
                            cancellationToken.ThrowIfCancellationRequested();

                            // Try to initialize a fallback sensor to be displayed at the UI
                            sensorWrapper = TryInitializeFallbackSensor(sensor);

                            // Checked again so a cancellation that arrives during the fallback
                            // attempt suppresses the report.
                            cancellationToken.ThrowIfCancellationRequested();

                            // Inform sensor's status - Initialized, but with error
                            if (sensorCreated != null)
                            { 
                                // The fallback worked, so the result carries both the usable
                                // sensor data and a SensorInitializationException that keeps the
                                // original failure as its inner exception.
                                if (sensorWrapper != null)
                                {
                                    // The sensor has been created, but without full sensitivities capabilities
                                    sensorCreated(
                                        new Win7AsyncSensorInitResult(
                                            new SensorInitData(sensorWrapper.GeneralSensor, ConvertSensorFieldsToInterface(sensorWrapper.SensorFields)),
                                            new SensorInitializationException(sensorWrapper.GeneralSensor, innerException: exc)));
                                }
                                else
                                { 
                                    // The fallback also failed. Nothing was added for this sensor
                                    // by the fallback, and the result carries only the exception,
                                    // with no SensorInitData.
                                    sensorCreated(new Win7AsyncSensorInitResult(
                                        new SensorInitializationException(
                                            innerException: exc)));
                                }
                            }
                        }
                    });

                    // Reached only after every item has finished or been skipped; a cancellation
                    // at this point skips initCompleted.
                    cancellationToken.ThrowIfCancellationRequested();

                    // Inform that the async loop has ended
                    if (initCompleted != null)
                    {
                        // Called once, after all sensors have been handled, including those that
                        // produced error results.
                        initCompleted();
                    }
                }, cancellationToken);

            // The count is taken from the enumerated array, so it includes sensors that fail to
            // initialize. Callers can compare it with the number of sensorCreated calls to tell
            // when every sensor has been reported.
            return sensors.Length;
        }

        /// <summary>
        /// Throws InvalidOperationException through GetWrapperForGeneralSensor when the sensor has
        /// not been discovered or has already left.
        /// </summary>
        public void StartSensorStreaming(GeneralSensor generalSensor)
        {
            // Lookup first, so the Sensor returned is the instance stored by discovery, not one
            // found anew.
            var sensorAndWrapperPair = GetWrapperForGeneralSensor(generalSensor);

            // Key is the library Sensor; the wrapper in Value is not needed to start streaming.
            var sensor = sensorAndWrapperPair.Key;

            // Any state other than Ready makes the call return quietly; no handlers are attached
            // and the caller gets no sign that streaming did not start.
            if (sensor.State != Windows7.Sensors.SensorState.Ready)
            {
                // Sensor is in used by other application.
                return;
            }

            // Event delivery is switched on before the handlers are attached.
            sensor.EnableEvents();

            // Readings then arrive through OnDataUpdated and are raised again as
            // SensorDataUpdated.
            sensor.DataUpdated += OnDataUpdated;
            // Sensor events arrive through OnEventReceived and are raised again as
            // SensorEventReceived.
            sensor.EventReceived += OnEventReceived;
            // State changes go through OnStateChanged, which also updates the wrapper's stored
            // state.
            sensor.StateChanged += OnStateChanged;
            // DisableEvents removes the other three handlers but not this one, so after
            // StopSensorStreaming a disconnect is still handled and the sensor is still disposed
            // and removed.
            sensor.SensorLeave += OnSensorLeave;
        }

        /// <summary>
        /// Unlike the other per-sensor methods, this one tolerates a sensor that is not in the
        /// dictionary and then does nothing.
        /// </summary>
        public void StopSensorStreaming(GeneralSensor generalSensor)
        {
            KeyValuePair<Sensor, InternalSensorWrapper> sensorAndWrapperPair;

            try
            {
                // In the shown code the lookup throws only when no stored wrapper matches, for
                // example after OnSensorLeave has removed the sensor or a new discovery call has
                // cleared the dictionary.
                sensorAndWrapperPair = GetWrapperForGeneralSensor(generalSensor);
            }
            catch
            {
                // The sensor was already disconnected or something that prevent it from continue working
                return;
            }

            // Only the library Sensor is needed to detach handlers; the wrapper's job here is to
            // supply the lock.
            var sensor = sensorAndWrapperPair.Key;

            // Taking the same lock as ReadReport and OnSensorLeave means a ReadReport started
            // meanwhile returns null instead of reading while events are being switched off.
            lock (sensorAndWrapperPair.Value.SensorLock)
            {
                // true also calls the sensor's own DisableEvents; OnSensorLeave passes false
                // because it disposes the sensor straight afterwards.
                DisableEvents(sensor, true);
            }
        }

        /// <summary>
        /// Reads the wrapper's ReportInterval; an unknown sensor throws InvalidOperationException
        /// from the lookup.
        /// </summary>
        public uint GetReportInterval(GeneralSensor generalSensor)
        {
            return GetWrapperForGeneralSensor(generalSensor).Value.ReportInterval;
        }

        /// <summary>
        /// Writes the wrapper's ReportInterval and leaves to the wrapper whatever is then sent to
        /// the device.
        /// </summary>
        public void SetReportInterval(GeneralSensor generalSensor, uint value)
        {
            GetWrapperForGeneralSensor(generalSensor).Value.ReportInterval = value;
        }

        /// <summary>
        /// Read live from the library Sensor, not from the state OnStateChanged stores on the
        /// wrapper, so the two can differ until the next state callback.
        /// </summary>
        public Windows7.Sensors.SensorState GetState(GeneralSensor generalSensor)
        {
            return GetWrapperForGeneralSensor(generalSensor).Key.State;
        }

        /// <summary>
        /// The wrapper's GetUpdatedSensitivity supplies the value.
        /// </summary>
        public ISensorValue<object> GetSensitivity(GeneralSensor generalSensor)
        {
            return GetWrapperForGeneralSensor(generalSensor).Value.GetUpdatedSensitivity();
        }

        /// <summary>
        /// Converts the generic keys into the library's own field type before anything is passed to
        /// the wrapper.
        /// </summary>
        public void SetSensitivity(GeneralSensor generalSensor, IDictionary<ISensorDataField, object> valuesMap)
        {
            // The lookup comes first, so an unknown sensor fails before any key is checked.
            var generalSensorMatchWrapper = GetWrapperForGeneralSensor(generalSensor);

            // The new map is built in full before the wrapper is called, so one bad key stops the
            // whole update and no field is changed partway.
            var castedValuesMap = new Dictionary<Win7SensorDataField, object>();
            foreach (var valuePair in valuesMap)
            {
                // Keys of any other ISensorDataField type give null from the as cast and end the
                // update.
                var dataField = valuePair.Key as Win7SensorDataField;
                if (dataField == null)
                {
                    // The message names the type the keys must have.
                    throw new InvalidCastException(string.Format("The key for set sensitivity in Win7Api must be from type {0}.", typeof(Win7SensorDataField)));
                }
                castedValuesMap.Add(dataField, valuePair.Value);
            }

            // Only reached when every key has passed the type check.
            generalSensorMatchWrapper.Value.SetSensitivity(castedValuesMap);
        }

        /// <summary>
        /// A polled read outside the event stream. It returns null instead of waiting while a stop,
        /// a disconnect or another ReadReport of the same sensor holds the lock.
        /// </summary>
        public SensorRecord ReadReport(GeneralSensor generalSensor)
        {
            // Throws InvalidOperationException if the sensor was never discovered or has been
            // removed.
            var generalSensorMatchWrapper = GetWrapperForGeneralSensor(generalSensor);

            // TryEnter with no timeout does not wait. If another thread holds the lock, for
            // example OnSensorLeave disposing the sensor, null is returned at once; two concurrent
            // reads of one sensor can therefore give one record and one null.
            if (!Monitor.TryEnter(generalSensorMatchWrapper.Value.SensorLock))
            {
                // The event of disconnecting the sensor was already requested.
                return null;
            }

            SensorDataReport dataReport;
            // GetDataReport runs under the lock so OnSensorLeave cannot dispose the sensor during
            // the read.
            try
            {
                dataReport = generalSensorMatchWrapper.Key.GetDataReport();
            }
            finally
            {
                // Released in finally so a failing GetDataReport does not leave the sensor locked,
                // which would make every later ReadReport return null.
                Monitor.Exit(generalSensorMatchWrapper.Value.SensorLock);
            }

            // The conversion runs after the lock is released and works on the report that was
            // already fetched.
            return ConvertDataReportToRecord(generalSensorMatchWrapper.Value.GeneralSensor, generalSensorMatchWrapper.Key, dataReport);
        }

        #endregion Public Methods and Operators

        #region Methods

        /// <param name="disableEventSink">
        /// True if we want to reset the sensor event sink interface instead of simply reading it.
        /// </param>
        private void DisableEvents(Sensor sensor, bool disableEventSink)
        {
            // Removes the three handlers that StartSensorStreaming attached; the SensorLeave
            // handler stays, so disconnects are still seen.
            sensor.DataUpdated -= OnDataUpdated;
            sensor.EventReceived -= OnEventReceived;
            sensor.StateChanged -= OnStateChanged;
            // Only StopSensorStreaming asks for the sensor's own event sink to be switched off;
            // OnSensorLeave passes false because it disposes the sensor next.
            if (disableEventSink)
            {
                sensor.DisableEvents();
            }
        }

        /// <summary>
        /// Generic so that each callback can pass its own event field. It returns null, meaning the
        /// callback should be ignored, when nobody is subscribed or when the sensor is not in the
        /// dictionary, for example after a disconnect or a new discovery call.
        /// </summary>
        private static GeneralSensor ValidateSensorEvent<T>(EventHandler<T> sensorEvent, Sensor sensor)
        {
            // Filled by TryGetValue only when the sensor is still stored.
            InternalSensorWrapper wrapper;
            // check whether this sensor type support data update event;
            if (sensorEvent == null || !_availableSensors.TryGetValue(sensor, out wrapper))
            {
                // A null result spares the callback the work of converting a report that nobody
                // would receive.
                return null;
            }

            // The GeneralSensor is what the class's events carry, so callers never see the library
            // Sensor.
            return wrapper.GeneralSensor;
        }

        /// <summary>
        /// When a sensor event occurs, the sensor passes its source, a GUID indicating the event type, and the data
        /// associated with the event to an event sink.
        /// The event sink is processed on a thread created by the sensor API.
        /// </summary>
        /// <param name="sensor"></param>
        /// <param name="eventID"></param>
        /// <param name="dataReport"></param>
        private void OnEventReceived(Sensor sensor, Guid eventID, SensorDataReport dataReport)
        {
            // Ends early when SensorEventReceived has no subscribers or the sensor is unknown,
            // before any conversion work.
            var generalSensor = ValidateSensorEvent(SensorEventReceived, sensor);
            if (generalSensor == null)
            {
                return;
            }

            // Some events arrive without a report; the record then stays null and subscribers must
            // allow for that.
            SensorRecord record = null;
            if (dataReport != null)
            {
                // The same conversion used for streamed data and ReadReport, so event records have
                // the same layout.
                record = ConvertDataReportToRecord(generalSensor, sensor, dataReport);
            }

            // Stays the name when the event Guid is not among the sensor's known Guids.
            string eventName = "Unknown";

            // We have to invoke this call because sometimes the Guid association to the names is created too late after application initialization 
            sensor.InitializeGuidMap(sensor);

            // Relies on sensor.Guids being a List<SensorGuid>, because of the cast. FindIndex
            // returns the first matching entry or -1.
            int indexOfSensorGuid = ((List<SensorGuid>)sensor.Guids).FindIndex(guid => guid.Guid == eventID);
            // A negative index means no match and leaves the name "Unknown".
            if (indexOfSensorGuid >= 0)
            {
                // The second cast reads the same list again to take the name at the found index.
                eventName = ((List<SensorGuid>)sensor.Guids)[indexOfSensorGuid].Name;
            }

            // Subscribers were checked in ValidateSensorEvent, so the event is invoked directly
            // here.
            SensorEventReceived(
                this,
                new SensorEventArgs(
                    generalSensor,
                    eventName,
                    record,
                    eventID));
        }

        /// <summary>
        /// When sensor data is update, system will raise OnDataUpdated Event
        /// </summary>
        /// <param name="sensor"></param>
        /// <param name="dataReport"></param>
        private void OnDataUpdated(Sensor sensor, SensorDataReport dataReport)
        {
            // The same early exit as in OnEventReceived, applied to SensorDataUpdated subscribers
            // and to sensors that have been removed.
            var generalSensorMatchKey = ValidateSensorEvent(SensorDataUpdated, sensor);
            if (generalSensorMatchKey == null)
            {
                return;
            }

            // Converted for each callback; the record's Sensor is the GeneralSensor found above.
            var channelData = ConvertDataReportToRecord(generalSensorMatchKey, sensor, dataReport);
            if (channelData == null)
            {
                //The data does not match the expected data.
                return;
            }

            // The record's Sensor property is used for the arguments, and it holds the same
            // GeneralSensor returned by ValidateSensorEvent.
            SensorDataUpdated(this, new SensorDataEventArgs(channelData.Sensor, channelData));
        }

        /// <summary>
        /// Called when the Sensor State Changed.
        /// </summary>
        /// <param name="sensor"></param>
        /// <param name="state"></param>
        private void OnStateChanged(Sensor sensor, Windows7.Sensors.SensorState state)
        {
            // Looked up directly rather than through ValidateSensorEvent, because the wrapper's
            // state must be updated even when SensorStateChanged has no subscribers.
            InternalSensorWrapper wrapper;
            // check whether this sensor type support data update event;
            if (!_availableSensors.TryGetValue(sensor, out wrapper))
            {
                return;
            }

            // Maps the library state onto the application's SensorState type, which is the type
            // the wrapper stores and the event carries.
            var sensorState = Win7SensorApiUtils.ConvertSensorState(state);

            // Stored before the subscriber check, so the wrapper stays current without listeners.
            wrapper.SetSensorState(sensorState);

            // No subscribers means nothing more to do once the state is stored.
            if (SensorStateChanged == null)
            {
                return;
            }

            // Carries the converted state, not the library value.
            SensorStateChanged(this, new SensorStateChangedEventArgs(wrapper.GeneralSensor, sensorState));
        }

        /// <summary>
        /// Callback when a sensor is disconnected
        /// </summary>
        /// <param name="sensor"></param>
        /// <param name="sensorid"></param>
        private void OnSensorLeave(Sensor sensor, Guid sensorid)
        {
            // Runs on a library thread when a sensor disconnects; unknown sensors are ignored, so
            // a second leave for the same sensor does nothing.
            InternalSensorWrapper wrapper;
            // check whether this sensor type support data update event;
            if (!_availableSensors.TryGetValue(sensor, out wrapper))
            {
                // A sensor that is no longer stored has already been cleaned up or was never
                // discovered.
                return;
            }

            // need to lock to be sure the sensor isn't being used while disconnected.
            lock (wrapper.SensorLock)
            {
                // Handlers are detached first, inside the lock, so no data callback reaches a
                // sensor that is being disposed; the event sink is left alone because Dispose
                // follows.
                DisableEvents(sensor, false);
                // Disposing under the lock keeps ReadReport and StopSensorStreaming from using the
                // sensor at the same time; a ReadReport that arrives now returns null.
                sensor.Dispose();

                // Removed last, still inside the lock. After this GetWrapperForGeneralSensor
                // throws for the sensor, so StopSensorStreaming returns quietly and the other
                // per-sensor methods throw InvalidOperationException.
                _availableSensors.TryRemove(sensor, out wrapper);
            }

            // The event is raised after the lock is released, so slow handlers do not hold up
            // other work on this sensor.
            if (SensorLeave != null)
            {
                // Uses the wrapper read before removal to get the GeneralSensor that callers know.
                SensorLeave(this, new SensorLeaveEventArgs(wrapper.GeneralSensor));
            }
        }

        /// <summary>
        /// Shared by ReadReport, OnDataUpdated and OnEventReceived. It builds a SensorRecord with
        /// two timestamps, has UpdateRecord fill the data, and upgrades the result to a
        /// DeviceOrientationSensorRecord when orientation data is present.
        /// </summary>
        private static SensorRecord ConvertDataReportToRecord(GeneralSensor generalSensor, Sensor sensor, SensorDataReport dataReport)
        {
            DateTime timeStamp;
            // If the conversion of the sensor's own timestamp throws, TimeStamp becomes
            // DateTime.MinValue instead of the record being dropped, so consumers should read
            // MinValue as "time unknown".
            try
            {
                // Caution: convert critical data from ticks to time format like below
                timeStamp = dataReport.Timestamp.ToLocalTime();
            }
            catch (Exception)
            {
                // sometimes the conversion throws exception, in this situation, 
                // the dataStamp is set to DateTime.MinValue (e.g. in the first minute of 1601/1/1).
                timeStamp = DateTime.MinValue;
            }

            // SystemTimeStamp is the host's own high-precision local time at conversion, kept next
            // to the sensor time so the two clocks can be compared.
            var record = new SensorRecord
            {
                Sensor = generalSensor,
                TimeStamp = timeStamp,
                SystemTimeStamp = SensorViewerCommonUtils.GetHighPrecisionLocalTime()
            };

            // Filled by UpdateRecord only from binary fields of the exact orientation sizes, and
            // left empty otherwise.
            List<float> quaternionOrientationSensor, rotationMatrixOrientationSensor;

            // Fills Metadata, Data and DataString on the record and collects any quaternion and
            // rotation matrix floats.
            UpdateRecord(record, sensor, dataReport, generalSensor, out quaternionOrientationSensor, out rotationMatrixOrientationSensor);

            // If data for one of the OrientationSensor's records isn't available, then do not publish neither of them (Could be that it is a regular DeviceOrientationSensor, which we don't care for)
            // Also, NEVER set as a SensorRecord (MUST be set as DeviceOrientationSensorRecord) !
            var orientationSensor = dataReport as DeviceOrientationReport;

            // A report of the library's orientation type takes precedence: its own arrays are used
            // and whatever UpdateRecord parsed is ignored.
            if (orientationSensor != null)
            {
                // The plain record is passed to the orientation record's constructor together with
                // the report's quaternion and matrix arrays.
                record = new DeviceOrientationSensorRecord(record, orientationSensor.QuaternionAsArray, orientationSensor.RotationMatrixAsArray);
            }
            else if (quaternionOrientationSensor.Count == 4 && rotationMatrixOrientationSensor.Count == 9)
            {
                // Otherwise both parsed parts must be complete. A 16-byte quaternion gives 4
                // floats and a 36-byte matrix 9, so the record is upgraded; with only the
                // quaternion (4 and 0) it stays a plain SensorRecord, and those four floats appear
                // nowhere in it, because UpdateRecord keeps them out of DataString.
                record = new DeviceOrientationSensorRecord(record, quaternionOrientationSensor, rotationMatrixOrientationSensor);
            }

            // Never null in the shown paths: either the plain record or its orientation upgrade.
            return record;
        }

        /// <summary>
        /// Reads a byte array as consecutive 4-byte floats. Lengths that are not a multiple of 4
        /// give null; an empty array gives an empty float array, which the caller later joins into
        /// an empty string.
        /// </summary>
        private static float[] GetFloatArrayFromByteArray(byte[] byteArray)
        {
            // 10 bytes, for example, gives null, and the caller then shows the raw bytes.
            if (byteArray.Length%4 != 0)
            {
                return null;
            }

            // 36 bytes give 9 slots and 16 bytes give 4, the two sizes the orientation handling
            // accepts.
            var result = new float[byteArray.Length/4];

            int byteArrayCounter = 0;
            int floatArrayCounter = 0;
            // The byte index moves 4 at a time and the float index 1, so byte 8 fills float 2.
            while (byteArrayCounter < byteArray.Length)
            {
                result[floatArrayCounter] = GetFloatFromByteArray(byteArray, byteArrayCounter);

                byteArrayCounter += 4;
                floatArrayCounter++;
            }

            return result;
        }

        private static float GetFloatFromByteArray(byte[] byteArray, int startIndex)
        {
            // BitConverter uses the machine's byte order, so the bytes must arrive in the host's
            // order for the floats to be right.
            return BitConverter.ToSingle(byteArray, startIndex);
        }

        /// <summary>
        /// Fills one record from a report, keeping four lists. metaData holds names for the numbers
        /// in dataList; vendorData holds names for the strings in readableDataList. At the end the
        /// names are joined, metaData first, so a generic sensor with X=1.5, Y=2 and a text field
        /// Z="abc" gives names [X, Y, Z], Data [1.5, 2] and DataString ["abc"]. For sensors whose
        /// LUID string starts with 0016, 0308, 0227, 0228, 0229, 0277 or 0278, numbers are named
        /// and, where packed, split into bytes or 16-bit halves.
        /// </summary>
        private static void UpdateRecord(
            SensorRecord sensorRecord,
            Sensor sensor,
            SensorDataReport customDataReport,
            GeneralSensor generalSensor,
            out List<float> quaternionOrientationSensor, out List<float> rotationMatrixOrientationSensor)
        {
            // Both out lists are created before the try, so they are assigned and empty even when
            // reading the fields throws.
            quaternionOrientationSensor = new List<float>();
            rotationMatrixOrientationSensor = new List<float>();

            // Names for the numeric values in dataList, and the only list that the catch handlers
            // replace with an error line.
            var metaData = new List<string>();
            // Names paired by position with readableDataList.
            var vendorData = new List<string>();
            // Becomes the record's Data; only the generic numeric branch and the error handlers
            // add to it.
            var dataList = new List<double>();
            // Becomes the record's DataString; every entry added here is paired with a name in
            // vendorData.
            var readableDataList = new List<string>();

            // One try covers the whole loop, so a failure partway keeps what was already added to
            // vendorData and readableDataList.
            try
            {
                // Reading the fields can throw the COM, access and argument exceptions handled
                // below.
                foreach (var dataFieldAndValue in customDataReport.GetDataFieldsAsIDictionary())
                {
                    // Find relevant sensor key inside it's corresponding sensor static data
                    SensorPropertyKey matchingSensorKey = SensorValuesStorage.SensorKeys.FirstOrDefault(spk => spk.PropertyKey.m_guid == dataFieldAndValue.Key.m_guid && spk.PropertyKey.m_pid == dataFieldAndValue.Key.m_pid);
                    // A key known to SensorValuesStorage gives its stored name, otherwise the
                    // sensor's friendly string. Every branch below compares this string with exact
                    // names such as "SENSOR_DATA_TYPE_CUSTOM_VALUE1", so decoding depends on the
                    // key resolving to exactly that text.
                    string propertyKeyAsString = matchingSensorKey != null ? matchingSensorKey.Name : dataFieldAndValue.Key.ToFriendlyString(sensor); // If key is available, use its name, else use friendly name from sensor

                    // For some reason, we also get sensor types here (which are long type).
                    // It seems for the moment that this only happens with the Light sensor.
                    // If more sensors are found later that behave this way, we could filter this out.
                    double dataAsDouble;
                    // Worked out beforehand because a byte array's ToString gives its type name,
                    // which fails the number parse, so arrays reach the binary branch.
                    var dataAsBinary = dataFieldAndValue.Value as byte[];

                    // Any value whose text parses as a double counts as numeric, including a
                    // string such as "12". Booleans, dates and other text fail and go to the last
                    // branch.
                    if (dataFieldAndValue.Value != null && Double.TryParse(dataFieldAndValue.Value.ToString(), out dataAsDouble))
                    {
                        // The first four characters of the LUID text choose the decoding. A LUID
                        // text shorter than four characters makes Substring throw
                        // ArgumentOutOfRangeException, which the ArgumentException handler below
                        // turns into an "ARGUMENT ERROR" line.
                        if (generalSensor.LocalLUID.ToString().Substring(0, 4) == "0016")
                        {
                            // For prefix 0016 the first two custom values are shown as plain
                            // numbers under new names.
                            if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE1")
                            {
                                vendorData.Add("heart_rate");
                                readableDataList.Add((dataAsDouble).ToString());
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE2")
                            {
                                vendorData.Add("respiration_rate");
                                readableDataList.Add((dataAsDouble).ToString());
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE3") // flag
                            {
                                // Read as a signed byte: a value of 128 or more becomes "-"
                                // followed by 256 minus the value. So 200 gives "-56", 255 gives
                                // "-1" and 127 stays "127".
                                vendorData.Add("flag");
                                string temp_datasting = "";
                                if (dataAsDouble >= 128)
                                {
                                    // Appending to an empty string gives the same text as plain
                                    // assignment.
                                    temp_datasting += "-" + (255 - dataAsDouble + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting = dataAsDouble.ToString();
                                }
                                // The flag's text goes to the readable list, never to dataList.
                                readableDataList.Add(temp_datasting);
                            }
                            else
                            {
                                // Any other field of this sensor keeps its resolved name and is
                                // shown as a number in text form.
                                vendorData.Add(propertyKeyAsString);
                                readableDataList.Add((dataAsDouble).ToString());
                            }
                        }
                        else if (generalSensor.LocalLUID.ToString().Substring(0, 4) == "0308")
                        {
                            // For prefix 0308 each custom value is one field with no bit
                            // unpacking; only VALUE2 and VALUE12 are read as signed.
                            if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE1")
                            {
                                vendorData.Add("mode");
                                readableDataList.Add((dataAsDouble).ToString());
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE2")
                            {
                                // validity_flag uses the same signed-byte rule, so 254 gives "-2".
                                vendorData.Add("validity_flag");
                                string temp_datasting = "";
                                if (dataAsDouble >= 128)
                                {
                                    temp_datasting += "-" + (255 - dataAsDouble + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting = dataAsDouble.ToString();
                                }
                                readableDataList.Add(temp_datasting);
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE3")
                            {
                                // VALUE3 to VALUE11 and VALUE13 to VALUE14 are shown as the plain
                                // number under a new name.
                                vendorData.Add("capability");
                                readableDataList.Add((dataAsDouble).ToString());
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE4")
                            {
                                vendorData.Add("scene_illum");
                                readableDataList.Add((dataAsDouble).ToString());
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE5")
                            {
                                vendorData.Add("face_num");
                                readableDataList.Add((dataAsDouble).ToString());
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE6")
                            {
                                vendorData.Add("face_id");
                                readableDataList.Add((dataAsDouble).ToString());
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE7")
                            {
                                vendorData.Add("face_detection_confidence");
                                readableDataList.Add((dataAsDouble).ToString());
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE8")
                            {
                                vendorData.Add("bb_x");
                                readableDataList.Add((dataAsDouble).ToString());
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE9")
                            {
                                vendorData.Add("bb_y");
                                readableDataList.Add((dataAsDouble).ToString());
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE10")
                            {
                                vendorData.Add("bb_w");
                                readableDataList.Add((dataAsDouble).ToString());
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE11")
                            {
                                vendorData.Add("bb_h");
                                readableDataList.Add((dataAsDouble).ToString());
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE12")
                            {
                                // face_angle_yaw is read as a signed 16-bit value: 32768 or more
                                // becomes "-" followed by 65536 minus the value. So 65535 gives
                                // "-1" and 40000 gives "-25536".
                                vendorData.Add("face_angle_yaw");
                                string temp_datasting = "";
                                if (dataAsDouble >= 32768)
                                {
                                    temp_datasting += "-" + (65535 - dataAsDouble + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting = dataAsDouble.ToString();
                                }
                                readableDataList.Add(temp_datasting);
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE13")
                            {
                                vendorData.Add("face_angle_yaw_confidence");
                                readableDataList.Add((dataAsDouble).ToString());
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE14")
                            {
                                vendorData.Add("face_distance");
                                readableDataList.Add((dataAsDouble).ToString());
                            }
                            else
                            {
                                // Unlisted fields of this sensor are shown under their resolved
                                // name.
                                vendorData.Add(propertyKeyAsString);
                                readableDataList.Add((dataAsDouble).ToString());
                            }
                        }
                        else if (generalSensor.LocalLUID.ToString().Substring(0, 4) == "0227")
                        {
                            // For prefix 0227, VALUE1 packs four bytes from the low end:
                            // Capability, a signed validity_flag, mode and face_num. For example
                            // 33816065 (0x0203FE01) gives Capability 1, validity_flag "-2" (0xFE
                            // is 254), mode 3 and face_num 2.
                            if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE1")
                            {
                                // The cast drops any fraction; doubles outside 0 to 4294967295
                                // have no defined result when converted to uint in an unchecked
                                // context.
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("Capability");
                                readableDataList.Add(((temp_full_vaule) & 0x000000ff).ToString());
                                vendorData.Add("validity_flag");
                                // The second byte is moved down by 8 so the signed-byte rule can
                                // be applied to a value from 0 to 255.
                                var temp_vaule = (ushort)((temp_full_vaule & 0x0000ff00) >> 8);
                                string temp_datasting = "";
                                if (temp_vaule >= 128)
                                {
                                    temp_datasting += "-" + (255 - temp_vaule + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting = temp_vaule.ToString();
                                }
                                readableDataList.Add(temp_datasting);
                                vendorData.Add("mode");
                                // Bits 16 to 23 give mode as an unsigned number.
                                readableDataList.Add((((temp_full_vaule) & 0x00ff0000) >> 16).ToString());
                                vendorData.Add("face_num");
                                // The top byte is face_num, unsigned.
                                readableDataList.Add((((temp_full_vaule) & 0xff000000) >> 24).ToString());
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE2")
                            {
                                // VALUE2 packs the first face: id in byte 0, detection confidence
                                // in byte 1 and distance in the high 16 bits, all unsigned. For
                                // example 13130243 (0x00C85A03) gives id 3, confidence 90 and
                                // distance 200.
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("face_id_1st");
                                readableDataList.Add(((temp_full_vaule) & 0x000000ff).ToString());
                                vendorData.Add("face_detection_confidence_1st");
                                readableDataList.Add((((temp_full_vaule) & 0x0000ff00) >> 8).ToString());
                                vendorData.Add("face_distance_1st");
                                readableDataList.Add((((temp_full_vaule) & 0xffff0000) >> 16).ToString());
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE3")
                            {
                                // VALUE3 splits into bb_x_1st from the low 16 bits and bb_y_1st
                                // from the high 16 bits, both unsigned.
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("bb_x_1st");
                                readableDataList.Add(((temp_full_vaule) & 0x0000ffff).ToString());
                                vendorData.Add("bb_y_1st");
                                readableDataList.Add((((temp_full_vaule) & 0xffff0000) >> 16).ToString());
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE4")
                            {
                                // VALUE4 gives width and height the same way as VALUE3 gives x and
                                // y.
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("bb_w_1st");
                                readableDataList.Add(((temp_full_vaule) & 0x0000ffff).ToString());
                                vendorData.Add("bb_h_1st");
                                readableDataList.Add((((temp_full_vaule) & 0xffff0000) >> 16).ToString());
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE5")
                            {
                                // VALUE5 packs three signed angles: yaw in the low 16 bits, pitch
                                // in byte 2 and roll in byte 3. For example 0xFF05FFF6 gives yaw
                                // "-10", pitch "5" and roll "-1".
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("face_angle_yaw_1st");
                                var temp_vaule = (ushort)((temp_full_vaule) & 0x0000ffff);
                                string temp_datasting = "";
                                if (temp_vaule >= 32768)
                                {
                                    temp_datasting += "-" + (65535 - temp_vaule + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting = temp_vaule.ToString();
                                }
                                readableDataList.Add(temp_datasting);
                                vendorData.Add("face_angle_pitch_1st");
                                // Bits 16 to 23, moved down, are read with the 8-bit rule, not the
                                // 16-bit one.
                                var temp_vaule1 = (ushort)((temp_full_vaule & 0x00ff0000) >> 16);
                                string temp_datasting1 = "";
                                if (temp_vaule1 >= 128)
                                {
                                    temp_datasting1 += "-" + (255 - temp_vaule1 + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting1 = temp_vaule1.ToString();
                                }
                                readableDataList.Add(temp_datasting1);
                                vendorData.Add("face_angle_roll_1st");
                                // The top byte is roll, also an 8-bit signed value.
                                var temp_vaule2 = (ushort)((temp_full_vaule & 0xff000000) >> 24);
                                string temp_datasting2 = "";
                                if (temp_vaule2 >= 128)
                                {
                                    temp_datasting2 += "-" + (255 - temp_vaule2 + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting2 = temp_vaule2.ToString();
                                }
                                readableDataList.Add(temp_datasting2);
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE6")
                            {
                                // From here the VALUE2 to VALUE5 layout repeats for later faces:
                                // VALUE6 to VALUE9 for the 2nd, VALUE10 to VALUE13 for the 3rd,
                                // VALUE14 to VALUE17 for the 4th and VALUE18 to VALUE21 for the
                                // 5th.
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("face_id_2nd");
                                readableDataList.Add(((temp_full_vaule) & 0x000000ff).ToString());
                                vendorData.Add("face_detection_confidence_2nd");
                                readableDataList.Add((((temp_full_vaule) & 0x0000ff00) >> 8).ToString());
                                vendorData.Add("face_distance_2nd");
                                readableDataList.Add((((temp_full_vaule) & 0xffff0000) >> 16).ToString());
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE7")
                            {
                                // Same unsigned x and y split as VALUE3, for the 2nd face.
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("bb_x_2nd");
                                readableDataList.Add(((temp_full_vaule) & 0x0000ffff).ToString());
                                vendorData.Add("bb_y_2nd");
                                readableDataList.Add((((temp_full_vaule) & 0xffff0000) >> 16).ToString());
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE8")
                            {
                                // Same width and height split as VALUE4, for the 2nd face.
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("bb_w_2nd");
                                readableDataList.Add(((temp_full_vaule) & 0x0000ffff).ToString());
                                vendorData.Add("bb_h_2nd");
                                readableDataList.Add((((temp_full_vaule) & 0xffff0000) >> 16).ToString());
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE9")
                            {
                                // Same three signed angles as VALUE5, for the 2nd face.
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("face_angle_yaw_2nd");
                                var temp_vaule = (ushort)((temp_full_vaule) & 0x0000ffff);
                                string temp_datasting = "";
                                if (temp_vaule >= 32768)
                                {
                                    temp_datasting += "-" + (65535 - temp_vaule + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting = temp_vaule.ToString();
                                }
                                readableDataList.Add(temp_datasting);
                                vendorData.Add("face_angle_pitch_2nd");
                                var temp_vaule1 = (ushort)((temp_full_vaule & 0x00ff0000) >> 16);
                                string temp_datasting1 = "";
                                if (temp_vaule1 >= 128)
                                {
                                    temp_datasting1 += "-" + (255 - temp_vaule1 + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting1 = temp_vaule1.ToString();
                                }
                                readableDataList.Add(temp_datasting1);
                                vendorData.Add("face_angle_roll_2nd");
                                var temp_vaule2 = (ushort)((temp_full_vaule & 0xff000000) >> 24);
                                string temp_datasting2 = "";
                                if (temp_vaule2 >= 128)
                                {
                                    temp_datasting2 += "-" + (255 - temp_vaule2 + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting2 = temp_vaule2.ToString();
                                }
                                readableDataList.Add(temp_datasting2);
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE10")
                            {
                                // Id, confidence and distance of the 3rd face, laid out as in
                                // VALUE2.
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("face_id_3rd");
                                readableDataList.Add(((temp_full_vaule) & 0x000000ff).ToString());
                                vendorData.Add("face_detection_confidence_3rd");
                                readableDataList.Add((((temp_full_vaule) & 0x0000ff00) >> 8).ToString());
                                vendorData.Add("face_distance_3rd");
                                readableDataList.Add((((temp_full_vaule) & 0xffff0000) >> 16).ToString());
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE11")
                            {
                                // Box position of the 3rd face, low and high 16 bits.
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("bb_x_3rd");
                                readableDataList.Add(((temp_full_vaule) & 0x0000ffff).ToString());
                                vendorData.Add("bb_y_3rd");
                                readableDataList.Add((((temp_full_vaule) & 0xffff0000) >> 16).ToString());
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE12")
                            {
                                // Box size of the 3rd face, low and high 16 bits.
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("bb_w_3rd");
                                readableDataList.Add(((temp_full_vaule) & 0x0000ffff).ToString());
                                vendorData.Add("bb_h_3rd");
                                readableDataList.Add((((temp_full_vaule) & 0xffff0000) >> 16).ToString());
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE13")
                            {
                                // Angles of the 3rd face: 16-bit signed yaw, then two signed
                                // bytes.
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("face_angle_yaw_3rd");
                                var temp_vaule = (ushort)((temp_full_vaule) & 0x0000ffff);
                                string temp_datasting = "";
                                if (temp_vaule >= 32768)
                                {
                                    temp_datasting += "-" + (65535 - temp_vaule + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting = temp_vaule.ToString();
                                }
                                readableDataList.Add(temp_datasting);
                                vendorData.Add("face_angle_pitch_3rd");
                                var temp_vaule1 = (ushort)((temp_full_vaule & 0x00ff0000) >> 16);
                                string temp_datasting1 = "";
                                if (temp_vaule1 >= 128)
                                {
                                    temp_datasting1 += "-" + (255 - temp_vaule1 + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting1 = temp_vaule1.ToString();
                                }
                                readableDataList.Add(temp_datasting1);
                                vendorData.Add("face_angle_roll_3rd");
                                var temp_vaule2 = (ushort)((temp_full_vaule & 0xff000000) >> 24);
                                string temp_datasting2 = "";
                                if (temp_vaule2 >= 128)
                                {
                                    temp_datasting2 += "-" + (255 - temp_vaule2 + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting2 = temp_vaule2.ToString();
                                }
                                readableDataList.Add(temp_datasting2);
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE14")
                            {
                                // Id, confidence and distance of the 4th face.
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("face_id_4th");
                                readableDataList.Add(((temp_full_vaule) & 0x000000ff).ToString());
                                vendorData.Add("face_detection_confidence_4th");
                                readableDataList.Add((((temp_full_vaule) & 0x0000ff00) >> 8).ToString());
                                vendorData.Add("face_distance_4th");
                                readableDataList.Add((((temp_full_vaule) & 0xffff0000) >> 16).ToString());
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE15")
                            {
                                // Box position of the 4th face.
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("bb_x_4th");
                                readableDataList.Add(((temp_full_vaule) & 0x0000ffff).ToString());
                                vendorData.Add("bb_y_4th");
                                readableDataList.Add((((temp_full_vaule) & 0xffff0000) >> 16).ToString());
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE16")
                            {
                                // Box size of the 4th face.
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("bb_w_4th");
                                readableDataList.Add(((temp_full_vaule) & 0x0000ffff).ToString());
                                vendorData.Add("bb_h_4th");
                                readableDataList.Add((((temp_full_vaule) & 0xffff0000) >> 16).ToString());
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE17")
                            {
                                // Angles of the 4th face, decoded as for the first.
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("face_angle_yaw_4th");
                                var temp_vaule = (ushort)((temp_full_vaule) & 0x0000ffff);
                                string temp_datasting = "";
                                if (temp_vaule >= 32768)
                                {
                                    temp_datasting += "-" + (65535 - temp_vaule + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting = temp_vaule.ToString();
                                }
                                readableDataList.Add(temp_datasting);
                                vendorData.Add("face_angle_pitch_4th");
                                var temp_vaule1 = (ushort)((temp_full_vaule & 0x00ff0000) >> 16);
                                string temp_datasting1 = "";
                                if (temp_vaule1 >= 128)
                                {
                                    temp_datasting1 += "-" + (255 - temp_vaule1 + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting1 = temp_vaule1.ToString();
                                }
                                readableDataList.Add(temp_datasting1);
                                vendorData.Add("face_angle_roll_4th");
                                var temp_vaule2 = (ushort)((temp_full_vaule & 0xff000000) >> 24);
                                string temp_datasting2 = "";
                                if (temp_vaule2 >= 128)
                                {
                                    temp_datasting2 += "-" + (255 - temp_vaule2 + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting2 = temp_vaule2.ToString();
                                }
                                readableDataList.Add(temp_datasting2);
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE18")
                            {
                                // Id, confidence and distance of the 5th face, the last group this
                                // prefix decodes.
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("face_id_5th");
                                readableDataList.Add(((temp_full_vaule) & 0x000000ff).ToString());
                                vendorData.Add("face_detection_confidence_5th");
                                readableDataList.Add((((temp_full_vaule) & 0x0000ff00) >> 8).ToString());
                                vendorData.Add("face_distance_5th");
                                readableDataList.Add((((temp_full_vaule) & 0xffff0000) >> 16).ToString());
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE19")
                            {
                                // Box position of the 5th face.
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("bb_x_5th");
                                readableDataList.Add(((temp_full_vaule) & 0x0000ffff).ToString());
                                vendorData.Add("bb_y_5th");
                                readableDataList.Add((((temp_full_vaule) & 0xffff0000) >> 16).ToString());
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE20")
                            {
                                // Box size of the 5th face.
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("bb_w_5th");
                                readableDataList.Add(((temp_full_vaule) & 0x0000ffff).ToString());
                                vendorData.Add("bb_h_5th");
                                readableDataList.Add((((temp_full_vaule) & 0xffff0000) >> 16).ToString());
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE21")
                            {
                                // Angles of the 5th face; custom values past VALUE21 fall through
                                // to the generic case below.
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("face_angle_yaw_5th");
                                var temp_vaule = (ushort)((temp_full_vaule) & 0x0000ffff);
                                string temp_datasting = "";
                                if (temp_vaule >= 32768)
                                {
                                    temp_datasting += "-" + (65535 - temp_vaule + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting = temp_vaule.ToString();
                                }
                                readableDataList.Add(temp_datasting);
                                vendorData.Add("face_angle_pitch_5th");
                                var temp_vaule1 = (ushort)((temp_full_vaule & 0x00ff0000) >> 16);
                                string temp_datasting1 = "";
                                if (temp_vaule1 >= 128)
                                {
                                    temp_datasting1 += "-" + (255 - temp_vaule1 + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting1 = temp_vaule1.ToString();
                                }
                                readableDataList.Add(temp_datasting1);
                                vendorData.Add("face_angle_roll_5th");
                                var temp_vaule2 = (ushort)((temp_full_vaule & 0xff000000) >> 24);
                                string temp_datasting2 = "";
                                if (temp_vaule2 >= 128)
                                {
                                    temp_datasting2 += "-" + (255 - temp_vaule2 + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting2 = temp_vaule2.ToString();
                                }
                                readableDataList.Add(temp_datasting2);
                            }
                            else
                            {
                                // Unlisted fields of prefix 0227 are shown as the plain number.
                                vendorData.Add(propertyKeyAsString);
                                readableDataList.Add((dataAsDouble).ToString());
                            }
                        }
                        else if (generalSensor.LocalLUID.ToString().Substring(0, 4) == "0228")
                        {
                            // For prefix 0228, VALUE1 uses a different byte order from 0227: mode,
                            // a signed valid_flag, capability and human_face_num, from the low
                            // byte up.
                            if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE1")
                            {
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("mode");
                                readableDataList.Add(((temp_full_vaule) & 0x000000ff).ToString());
                                vendorData.Add("valid_flag");
                                // Kept as uint with no ushort cast; the compare and subtraction
                                // give the same text, so 0xFF gives "-1".
                                var temp_vaule = (temp_full_vaule & 0x0000ff00) >> 8;
                                string temp_datasting = "";
                                if (temp_vaule >= 128)
                                {
                                    temp_datasting += "-" + (255 - temp_vaule + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting = temp_vaule.ToString();
                                }
                                readableDataList.Add(temp_datasting);
                                vendorData.Add("capability");
                                readableDataList.Add((((temp_full_vaule) & 0x00ff0000) >> 16).ToString());
                                vendorData.Add("human_face_num");
                                readableDataList.Add((((temp_full_vaule) & 0xff000000) >> 24).ToString());
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE2")
                            {
                                // VALUE2 is shown whole, as one unsigned number.
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("reserved");
                                readableDataList.Add((temp_full_vaule).ToString());
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE3")
                            {
                                // VALUE3 packs the three face ids in bytes 0 to 2 and the first id
                                // confidence in byte 3, all unsigned.
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("human_face_id_1st");
                                readableDataList.Add(((temp_full_vaule) & 0x000000ff).ToString());
                                vendorData.Add("human_face_id_2nd");
                                readableDataList.Add((((temp_full_vaule) & 0x0000ff00) >> 8).ToString());
                                vendorData.Add("human_face_id_3rd");
                                readableDataList.Add((((temp_full_vaule) & 0x00ff0000) >> 16).ToString());
                                vendorData.Add("human_face_id_confidence_1st");
                                readableDataList.Add((((temp_full_vaule) & 0xff000000) >> 24).ToString());
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE4")
                            {
                                // VALUE4 holds the 2nd and 3rd confidences in its low bytes and a
                                // signed 16-bit human_face_bbx_1st in its high half, so one face's
                                // fields are spread across several values.
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("human_face_id_confidence_2nd");
                                readableDataList.Add(((temp_full_vaule) & 0x000000ff).ToString());
                                vendorData.Add("human_face_id_confidence_3rd");
                                readableDataList.Add((((temp_full_vaule) & 0x0000ff00) >> 8).ToString());
                                vendorData.Add("human_face_bbx_1st");
                                var temp_vaule = (ushort)((temp_full_vaule & 0xffff0000) >> 16);
                                string temp_datasting = "";
                                if (temp_vaule >= 32768)
                                {
                                    temp_datasting += "-" + (65535 - temp_vaule + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting = temp_vaule.ToString();
                                }
                                readableDataList.Add(temp_datasting);
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE5")
                            {
                                // VALUE5 to VALUE9 each hold two signed 16-bit halves that
                                // continue the sequence bbx_2nd, bbx_3rd, bby_1st to bby_3rd,
                                // bbw_1st to bbw_3rd, bbh_1st and bbh_2nd in that order.
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("human_face_bbx_2nd");
                                var temp_vaule = (ushort)((temp_full_vaule) & 0x0000ffff);
                                string temp_datasting = "";
                                if (temp_vaule >= 32768)
                                {
                                    temp_datasting += "-" + (65535 - temp_vaule + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting = temp_vaule.ToString();
                                }
                                readableDataList.Add(temp_datasting);
                                vendorData.Add("human_face_bbx_3rd");
                                var temp_vaule1 = (ushort)((temp_full_vaule & 0xffff0000) >> 16);
                                string temp_datasting1 = "";
                                if (temp_vaule1 >= 32768)
                                {
                                    temp_datasting1 += "-" + (65535 - temp_vaule1 + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting1 = temp_vaule1.ToString();
                                }
                                readableDataList.Add(temp_datasting1);
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE6")
                            {
                                // VALUE6 holds bby of the 1st and 2nd faces, both signed.
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("human_face_bby_1st");
                                var temp_vaule = (ushort)((temp_full_vaule) & 0x0000ffff);
                                string temp_datasting = "";
                                if (temp_vaule >= 32768)
                                {
                                    temp_datasting += "-" + (65535 - temp_vaule + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting = temp_vaule.ToString();
                                }
                                readableDataList.Add(temp_datasting);
                                vendorData.Add("human_face_bby_2nd");
                                var temp_vaule1 = (ushort)((temp_full_vaule & 0xffff0000) >> 16);
                                string temp_datasting1 = "";
                                if (temp_vaule1 >= 32768)
                                {
                                    temp_datasting1 += "-" + (65535 - temp_vaule1 + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting1 = temp_vaule1.ToString();
                                }
                                readableDataList.Add(temp_datasting1);
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE7")
                            {
                                // VALUE7 pairs bby of the 3rd face with bbw of the 1st.
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("human_face_bby_3rd");
                                var temp_vaule = (ushort)((temp_full_vaule) & 0x0000ffff);
                                string temp_datasting = "";
                                if (temp_vaule >= 32768)
                                {
                                    temp_datasting += "-" + (65535 - temp_vaule + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting = temp_vaule.ToString();
                                }
                                readableDataList.Add(temp_datasting);
                                vendorData.Add("human_face_bbw_1st");
                                var temp_vaule1 = (ushort)((temp_full_vaule & 0xffff0000) >> 16);
                                string temp_datasting1 = "";
                                if (temp_vaule1 >= 32768)
                                {
                                    temp_datasting1 += "-" + (65535 - temp_vaule1 + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting1 = temp_vaule1.ToString();
                                }
                                readableDataList.Add(temp_datasting1);
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE8")
                            {
                                // VALUE8 holds bbw of the 2nd and 3rd faces.
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("human_face_bbw_2nd");
                                var temp_vaule = (ushort)((temp_full_vaule) & 0x0000ffff);
                                string temp_datasting = "";
                                if (temp_vaule >= 32768)
                                {
                                    temp_datasting += "-" + (65535 - temp_vaule + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting = temp_vaule.ToString();
                                }
                                readableDataList.Add(temp_datasting);
                                vendorData.Add("human_face_bbw_3rd");
                                var temp_vaule1 = (ushort)((temp_full_vaule & 0xffff0000) >> 16);
                                string temp_datasting1 = "";
                                if (temp_vaule1 >= 32768)
                                {
                                    temp_datasting1 += "-" + (65535 - temp_vaule1 + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting1 = temp_vaule1.ToString();
                                }
                                readableDataList.Add(temp_datasting1);
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE9")
                            {
                                // VALUE9 holds bbh of the 1st and 2nd faces.
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("human_face_bbh_1st");
                                var temp_vaule = (ushort)((temp_full_vaule) & 0x0000ffff);
                                string temp_datasting = "";
                                if (temp_vaule >= 32768)
                                {
                                    temp_datasting += "-" + (65535 - temp_vaule + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting = temp_vaule.ToString();
                                }
                                readableDataList.Add(temp_datasting);
                                vendorData.Add("human_face_bbh_2nd");
                                var temp_vaule1 = (ushort)((temp_full_vaule & 0xffff0000) >> 16);
                                string temp_datasting1 = "";
                                if (temp_vaule1 >= 32768)
                                {
                                    temp_datasting1 += "-" + (65535 - temp_vaule1 + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting1 = temp_vaule1.ToString();
                                }
                                readableDataList.Add(temp_datasting1);
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE10")
                            {
                                // VALUE10 ends the sequence: its low half is read as signed under
                                // the name face_bbh_3rd, and its high half is shown unsigned as
                                // reserved.
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("face_bbh_3rd");
                                var temp_vaule = (ushort)((temp_full_vaule) & 0x0000ffff);
                                string temp_datasting = "";
                                if (temp_vaule >= 32768)
                                {
                                    temp_datasting += "-" + (65535 - temp_vaule + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting = temp_vaule.ToString();
                                }
                                readableDataList.Add(temp_datasting);
                                vendorData.Add("reserved");
                                readableDataList.Add((((temp_full_vaule) & 0xffff0000) >> 16).ToString());
                            }
                            else
                            {
                                // Unlisted fields of prefix 0228 are shown as the plain number.
                                vendorData.Add(propertyKeyAsString);
                                readableDataList.Add((dataAsDouble).ToString());
                            }
                        }
                        else if (generalSensor.LocalLUID.ToString().Substring(0, 4) == "0229")
                        {
                            // For prefix 0229 the two custom values are whole numbers read with
                            // the signed-byte rule, so 255 gives "-1" and 1 gives "1".
                            if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE1")
                            {
                                vendorData.Add("enroll_flag");
                                string temp_datasting = "";
                                if (dataAsDouble >= 128)
                                {
                                    temp_datasting += "-" + (255 - dataAsDouble + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting = dataAsDouble.ToString();
                                }
                                readableDataList.Add(temp_datasting);
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE2")
                            {
                                // delete_flag follows the same rule as enroll_flag.
                                vendorData.Add("delete_flag");
                                string temp_datasting = "";
                                if (dataAsDouble >= 128)
                                {
                                    temp_datasting += "-" + (255 - dataAsDouble + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting = dataAsDouble.ToString();
                                }
                                readableDataList.Add(temp_datasting);
                            }
                            else
                            {
                                // Unlisted fields of prefix 0229 are shown as the plain number.
                                vendorData.Add(propertyKeyAsString);
                                readableDataList.Add((dataAsDouble).ToString());
                            }
                        }
                        else if (generalSensor.LocalLUID.ToString().Substring(0, 4) == "0277")
                        {
                            // For prefix 0277, VALUE1 uses the 0227 byte positions under other
                            // names: capability, a signed flag, reserved and human_num.
                            if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE1")
                            {
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("capability");
                                readableDataList.Add(((temp_full_vaule) & 0x000000ff).ToString());
                                vendorData.Add("flag");
                                var temp_vaule = (ushort)((temp_full_vaule & 0x0000ff00) >> 8);
                                string temp_datasting = "";
                                if (temp_vaule >= 128)
                                {
                                    temp_datasting += "-" + (255 - temp_vaule + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting = temp_vaule.ToString();
                                }
                                readableDataList.Add(temp_datasting);
                                vendorData.Add("reserved");
                                readableDataList.Add((((temp_full_vaule) & 0x00ff0000) >> 16).ToString());
                                vendorData.Add("human_num");
                                readableDataList.Add((((temp_full_vaule) & 0xff000000) >> 24).ToString());
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE2")
                            {
                                // VALUE2 packs presence, its confidence and an unsigned 16-bit
                                // distance for the 1st person.
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("presence_1st");
                                readableDataList.Add(((temp_full_vaule) & 0x000000ff).ToString());
                                vendorData.Add("presence_confidence_1st");
                                readableDataList.Add((((temp_full_vaule) & 0x0000ff00) >> 8).ToString());
                                vendorData.Add("distance_1st");
                                readableDataList.Add((((temp_full_vaule) & 0xffff0000) >> 16).ToString());
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE3")
                            {
                                // VALUE3 has a signed 16-bit angle in its low half, then face
                                // orientation and its confidence as unsigned bytes.
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("angle_1st");
                                var temp_vaule = (ushort)((temp_full_vaule) & 0x0000ffff);
                                string temp_datasting = "";
                                if (temp_vaule >= 32768)
                                {
                                    temp_datasting += "-" + (65535 - temp_vaule + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting = temp_vaule.ToString();
                                }
                                readableDataList.Add(temp_datasting);
                                vendorData.Add("face_orientation_1st");
                                readableDataList.Add((((temp_full_vaule) & 0x00ff0000) >> 16).ToString());
                                vendorData.Add("face_orientation_confidence_1st");
                                readableDataList.Add((((temp_full_vaule) & 0xff000000) >> 24).ToString());
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE4")
                            {
                                // VALUE4 holds the face box x and y, both read as signed 16-bit.
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("face_bbx_1st");
                                var temp_vaule = (ushort)((temp_full_vaule) & 0x0000ffff);
                                string temp_datasting = "";
                                if (temp_vaule >= 32768)
                                {
                                    temp_datasting += "-" + (65535 - temp_vaule + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting = temp_vaule.ToString();
                                }
                                readableDataList.Add(temp_datasting);
                                vendorData.Add("face_bby_1st");
                                var temp_vaule1 = (ushort)((temp_full_vaule & 0xffff0000) >> 16);
                                string temp_datasting1 = "";
                                if (temp_vaule1 >= 32768)
                                {
                                    temp_datasting1 += "-" + (65535 - temp_vaule1 + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting1 = temp_vaule1.ToString();
                                }
                                readableDataList.Add(temp_datasting1);
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE5")
                            {
                                // VALUE5 holds the face box width and height, both read as signed
                                // 16-bit.
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("face_bbw_1st");
                                var temp_vaule = (ushort)((temp_full_vaule) & 0x0000ffff);
                                string temp_datasting = "";
                                if (temp_vaule >= 32768)
                                {
                                    temp_datasting += "-" + (65535 - temp_vaule + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting = temp_vaule.ToString();
                                }
                                readableDataList.Add(temp_datasting);
                                vendorData.Add("face_bbh_1st");
                                var temp_vaule1 = (ushort)((temp_full_vaule & 0xffff0000) >> 16);
                                string temp_datasting1 = "";
                                if (temp_vaule1 >= 32768)
                                {
                                    temp_datasting1 += "-" + (65535 - temp_vaule1 + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting1 = temp_vaule1.ToString();
                                }
                                readableDataList.Add(temp_datasting1);
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE6")
                            {
                                // VALUE6 packs face id, id confidence, gaze and gaze confidence,
                                // one unsigned byte each.
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("face_id_1st");
                                readableDataList.Add(((temp_full_vaule) & 0x000000ff).ToString());
                                vendorData.Add("face_id_confidence_1st");
                                readableDataList.Add((((temp_full_vaule) & 0x0000ff00) >> 8).ToString());
                                vendorData.Add("gaze_1st");
                                readableDataList.Add((((temp_full_vaule) & 0x00ff0000) >> 16).ToString());
                                vendorData.Add("gaze_confidence_1st");
                                readableDataList.Add((((temp_full_vaule) & 0xff000000) >> 24).ToString());
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE7")
                            {
                                // VALUE7 is shown whole as reserved_1st.
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("reserved_1st");
                                readableDataList.Add((temp_full_vaule).ToString());
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE8")
                            {
                                // The six-value block VALUE2 to VALUE7 repeats for the 2nd person
                                // in VALUE8 to VALUE13 and for the 3rd in VALUE14 to VALUE19.
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("presence_2nd");
                                readableDataList.Add(((temp_full_vaule) & 0x000000ff).ToString());
                                vendorData.Add("presence_confidence_2nd");
                                readableDataList.Add((((temp_full_vaule) & 0x0000ff00) >> 8).ToString());
                                vendorData.Add("distance_2nd");
                                readableDataList.Add((((temp_full_vaule) & 0xffff0000) >> 16).ToString());
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE9")
                            {
                                // Signed angle and orientation bytes for the 2nd person, as in
                                // VALUE3.
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("angle_2nd");
                                var temp_vaule = (ushort)((temp_full_vaule) & 0x0000ffff);
                                string temp_datasting = "";
                                if (temp_vaule >= 32768)
                                {
                                    temp_datasting += "-" + (65535 - temp_vaule + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting = temp_vaule.ToString();
                                }
                                readableDataList.Add(temp_datasting);
                                vendorData.Add("face_orientation_2nd");
                                readableDataList.Add((((temp_full_vaule) & 0x00ff0000) >> 16).ToString());
                                vendorData.Add("face_orientation_confidence_2nd");
                                readableDataList.Add((((temp_full_vaule) & 0xff000000) >> 24).ToString());
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE10")
                            {
                                // Face box position for the 2nd person, as in VALUE4.
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("face_bbx_2nd");
                                var temp_vaule = (ushort)((temp_full_vaule) & 0x0000ffff);
                                string temp_datasting = "";
                                if (temp_vaule >= 32768)
                                {
                                    temp_datasting += "-" + (65535 - temp_vaule + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting = temp_vaule.ToString();
                                }
                                readableDataList.Add(temp_datasting);
                                vendorData.Add("face_bby_2nd");
                                var temp_vaule1 = (ushort)((temp_full_vaule & 0xffff0000) >> 16);
                                string temp_datasting1 = "";
                                if (temp_vaule1 >= 32768)
                                {
                                    temp_datasting1 += "-" + (65535 - temp_vaule1 + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting1 = temp_vaule1.ToString();
                                }
                                readableDataList.Add(temp_datasting1);
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE11")
                            {
                                // Face box size for the 2nd person, as in VALUE5.
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("face_bbw_2nd");
                                var temp_vaule = (ushort)((temp_full_vaule) & 0x0000ffff);
                                string temp_datasting = "";
                                if (temp_vaule >= 32768)
                                {
                                    temp_datasting += "-" + (65535 - temp_vaule + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting = temp_vaule.ToString();
                                }
                                readableDataList.Add(temp_datasting);
                                vendorData.Add("face_bbh_2nd");
                                var temp_vaule1 = (ushort)((temp_full_vaule & 0xffff0000) >> 16);
                                string temp_datasting1 = "";
                                if (temp_vaule1 >= 32768)
                                {
                                    temp_datasting1 += "-" + (65535 - temp_vaule1 + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting1 = temp_vaule1.ToString();
                                }
                                readableDataList.Add(temp_datasting1);
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE12")
                            {
                                // Id and gaze bytes for the 2nd person, as in VALUE6.
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("face_id_2nd");
                                readableDataList.Add(((temp_full_vaule) & 0x000000ff).ToString());
                                vendorData.Add("face_id_confidence_2nd");
                                readableDataList.Add((((temp_full_vaule) & 0x0000ff00) >> 8).ToString());
                                vendorData.Add("gaze_2nd");
                                readableDataList.Add((((temp_full_vaule) & 0x00ff0000) >> 16).ToString());
                                vendorData.Add("gaze_confidence_2nd");
                                readableDataList.Add((((temp_full_vaule) & 0xff000000) >> 24).ToString());
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE13")
                            {
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("reserved_2nd");
                                readableDataList.Add((temp_full_vaule).ToString());
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE14")
                            {
                                // Presence, confidence and distance for the 3rd person.
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("presence_3rd");
                                readableDataList.Add(((temp_full_vaule) & 0x000000ff).ToString());
                                vendorData.Add("presence_confidence_3rd");
                                readableDataList.Add((((temp_full_vaule) & 0x0000ff00) >> 8).ToString());
                                vendorData.Add("distance_3rd");
                                readableDataList.Add((((temp_full_vaule) & 0xffff0000) >> 16).ToString());
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE15")
                            {
                                // Signed angle and orientation bytes for the 3rd person.
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("angle_3rd");
                                var temp_vaule = (ushort)((temp_full_vaule) & 0x0000ffff);
                                string temp_datasting = "";
                                if (temp_vaule >= 32768)
                                {
                                    temp_datasting += "-" + (65535 - temp_vaule + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting = temp_vaule.ToString();
                                }
                                readableDataList.Add(temp_datasting);
                                vendorData.Add("face_orientation_3rd");
                                readableDataList.Add((((temp_full_vaule) & 0x00ff0000) >> 16).ToString());
                                vendorData.Add("face_orientation_confidence_3rd");
                                readableDataList.Add((((temp_full_vaule) & 0xff000000) >> 24).ToString());
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE16")
                            {
                                // Face box position for the 3rd person.
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("face_bbx_3rd");
                                var temp_vaule = (ushort)((temp_full_vaule) & 0x0000ffff);
                                string temp_datasting = "";
                                if (temp_vaule >= 32768)
                                {
                                    temp_datasting += "-" + (65535 - temp_vaule + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting = temp_vaule.ToString();
                                }
                                readableDataList.Add(temp_datasting);
                                vendorData.Add("face_bby_3rd");
                                var temp_vaule1 = (ushort)((temp_full_vaule & 0xffff0000) >> 16);
                                string temp_datasting1 = "";
                                if (temp_vaule1 >= 32768)
                                {
                                    temp_datasting1 += "-" + (65535 - temp_vaule1 + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting1 = temp_vaule1.ToString();
                                }
                                readableDataList.Add(temp_datasting1);
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE17")
                            {
                                // Face box size for the 3rd person.
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("face_bbw_3rd");
                                var temp_vaule = (ushort)((temp_full_vaule) & 0x0000ffff);
                                string temp_datasting = "";
                                if (temp_vaule >= 32768)
                                {
                                    temp_datasting += "-" + (65535 - temp_vaule + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting = temp_vaule.ToString();
                                }
                                readableDataList.Add(temp_datasting);
                                vendorData.Add("face_bbh_3rd");
                                var temp_vaule1 = (ushort)((temp_full_vaule & 0xffff0000) >> 16);
                                string temp_datasting1 = "";
                                if (temp_vaule1 >= 32768)
                                {
                                    temp_datasting1 += "-" + (65535 - temp_vaule1 + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting1 = temp_vaule1.ToString();
                                }
                                readableDataList.Add(temp_datasting1);
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE18")
                            {
                                // Id and gaze bytes for the 3rd person.
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("face_id_3rd");
                                readableDataList.Add(((temp_full_vaule) & 0x000000ff).ToString());
                                vendorData.Add("face_id_confidence_3rd");
                                readableDataList.Add((((temp_full_vaule) & 0x0000ff00) >> 8).ToString());
                                vendorData.Add("gaze_3rd");
                                readableDataList.Add((((temp_full_vaule) & 0x00ff0000) >> 16).ToString());
                                vendorData.Add("gaze_confidence_3rd");
                                readableDataList.Add((((temp_full_vaule) & 0xff000000) >> 24).ToString());
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE19")
                            {
                                // The last decoded value for this prefix; higher custom values are
                                // shown plainly.
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("reserved_3rd");
                                readableDataList.Add((temp_full_vaule).ToString());
                            }
                            else
                            {
                                vendorData.Add(propertyKeyAsString);
                                readableDataList.Add((dataAsDouble).ToString());
                            }
                        }
                        else if (generalSensor.LocalLUID.ToString().Substring(0, 4) == "0278")
                        {
                            // For prefix 0278, VALUE1 has the same layout and names as for 0277.
                            if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE1")
                            {
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("capability");
                                readableDataList.Add(((temp_full_vaule) & 0x000000ff).ToString());
                                vendorData.Add("flag");
                                var temp_vaule = (ushort)((temp_full_vaule & 0x0000ff00) >> 8);
                                string temp_datasting = "";
                                if (temp_vaule >= 128)
                                {
                                    temp_datasting += "-" + (255 - temp_vaule + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting = temp_vaule.ToString();
                                }
                                readableDataList.Add(temp_datasting);
                                vendorData.Add("reserved");
                                readableDataList.Add((((temp_full_vaule) & 0x00ff0000) >> 16).ToString());
                                vendorData.Add("human_num");
                                readableDataList.Add((((temp_full_vaule) & 0xff000000) >> 24).ToString());
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE2")
                            {
                                // VALUE2 holds id in byte 0, a 16-bit distance in bits 8 to 23 and
                                // direction in byte 3, all unsigned. For example 167900162
                                // (0x0A01F402) gives id 2, distance 500 and direction 10.
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("id_1st");
                                readableDataList.Add(((temp_full_vaule) & 0x000000ff).ToString());
                                vendorData.Add("distance_1st");
                                readableDataList.Add((((temp_full_vaule) & 0x00ffff00) >> 8).ToString());
                                vendorData.Add("direction_1st");
                                readableDataList.Add((((temp_full_vaule) & 0xff000000) >> 24).ToString());
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE3")
                            {
                                // VALUE3 holds azimuth and velocity, each read as a signed 16-bit
                                // half.
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("azimuth_1st");
                                var temp_vaule = (ushort)((temp_full_vaule) & 0x0000ffff);
                                string temp_datasting = "";
                                if (temp_vaule >= 32768)
                                {
                                    temp_datasting += "-" + (65535 - temp_vaule + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting = temp_vaule.ToString();
                                }
                                readableDataList.Add(temp_datasting);
                                vendorData.Add("velocity_1st");
                                var temp_vaule1 = (ushort)((temp_full_vaule & 0xffff0000) >> 16);
                                string temp_datasting1 = "";
                                if (temp_vaule1 >= 32768)
                                {
                                    temp_datasting1 += "-" + (65535 - temp_vaule1 + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting1 = temp_vaule1.ToString();
                                }
                                readableDataList.Add(temp_datasting1);
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE4")
                            {
                                // VALUE4 is shown whole as reserved_1st.
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("reserved_1st");
                                readableDataList.Add((temp_full_vaule).ToString());
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE5")
                            {
                                // The three-value block VALUE2 to VALUE4 repeats for the 2nd to
                                // 5th targets: VALUE5 to VALUE7, VALUE8 to VALUE10, VALUE11 to
                                // VALUE13 and VALUE14 to VALUE16.
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("id_2nd");
                                readableDataList.Add(((temp_full_vaule) & 0x000000ff).ToString());
                                vendorData.Add("distance_2nd");
                                readableDataList.Add((((temp_full_vaule) & 0x00ffff00) >> 8).ToString());
                                vendorData.Add("direction_2nd");
                                readableDataList.Add((((temp_full_vaule) & 0xff000000) >> 24).ToString());
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE6")
                            {
                                // Signed azimuth and velocity for the 2nd target.
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("azimuth_2nd");
                                var temp_vaule = (ushort)((temp_full_vaule) & 0x0000ffff);
                                string temp_datasting = "";
                                if (temp_vaule >= 32768)
                                {
                                    temp_datasting += "-" + (65535 - temp_vaule + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting = temp_vaule.ToString();
                                }
                                readableDataList.Add(temp_datasting);
                                vendorData.Add("velocity_2nd");
                                var temp_vaule1 = (ushort)((temp_full_vaule & 0xffff0000) >> 16);
                                string temp_datasting1 = "";
                                if (temp_vaule1 >= 32768)
                                {
                                    temp_datasting1 += "-" + (65535 - temp_vaule1 + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting1 = temp_vaule1.ToString();
                                }
                                readableDataList.Add(temp_datasting1);
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE7")
                            {
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("reserved_2nd");
                                readableDataList.Add((temp_full_vaule).ToString());
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE8")
                            {
                                // Id, distance and direction for the 3rd target.
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("id_3rd");
                                readableDataList.Add(((temp_full_vaule) & 0x000000ff).ToString());
                                vendorData.Add("distance_3rd");
                                readableDataList.Add((((temp_full_vaule) & 0x00ffff00) >> 8).ToString());
                                vendorData.Add("direction_3rd");
                                readableDataList.Add((((temp_full_vaule) & 0xff000000) >> 24).ToString());
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE9")
                            {
                                // Signed azimuth and velocity for the 3rd target.
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("azimuth_3rd");
                                var temp_vaule = (ushort)((temp_full_vaule) & 0x0000ffff);
                                string temp_datasting = "";
                                if (temp_vaule >= 32768)
                                {
                                    temp_datasting += "-" + (65535 - temp_vaule + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting = temp_vaule.ToString();
                                }
                                readableDataList.Add(temp_datasting);
                                vendorData.Add("velocity_3rd");
                                var temp_vaule1 = (ushort)((temp_full_vaule & 0xffff0000) >> 16);
                                string temp_datasting1 = "";
                                if (temp_vaule1 >= 32768)
                                {
                                    temp_datasting1 += "-" + (65535 - temp_vaule1 + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting1 = temp_vaule1.ToString();
                                }
                                readableDataList.Add(temp_datasting1);
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE10")
                            {
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("reserved_3rd");
                                readableDataList.Add((temp_full_vaule).ToString());
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE11")
                            {
                                // Id, distance and direction for the 4th target.
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("id_4th");
                                readableDataList.Add(((temp_full_vaule) & 0x000000ff).ToString());
                                vendorData.Add("distance_4th");
                                readableDataList.Add((((temp_full_vaule) & 0x00ffff00) >> 8).ToString());
                                vendorData.Add("direction_4th");
                                readableDataList.Add((((temp_full_vaule) & 0xff000000) >> 24).ToString());
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE12")
                            {
                                // Signed azimuth and velocity for the 4th target.
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("azimuth_4th");
                                var temp_vaule = (ushort)((temp_full_vaule) & 0x0000ffff);
                                string temp_datasting = "";
                                if (temp_vaule >= 32768)
                                {
                                    temp_datasting += "-" + (65535 - temp_vaule + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting = temp_vaule.ToString();
                                }
                                readableDataList.Add(temp_datasting);
                                vendorData.Add("velocity_4th");
                                var temp_vaule1 = (ushort)((temp_full_vaule & 0xffff0000) >> 16);
                                string temp_datasting1 = "";
                                if (temp_vaule1 >= 32768)
                                {
                                    temp_datasting1 += "-" + (65535 - temp_vaule1 + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting1 = temp_vaule1.ToString();
                                }
                                readableDataList.Add(temp_datasting1);
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE13")
                            {
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("reserved_4th");
                                readableDataList.Add((temp_full_vaule).ToString());
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE14")
                            {
                                // Id, distance and direction for the 5th target.
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("id_5th");
                                readableDataList.Add(((temp_full_vaule) & 0x000000ff).ToString());
                                vendorData.Add("distance_5th");
                                readableDataList.Add((((temp_full_vaule) & 0x00ffff00) >> 8).ToString());
                                vendorData.Add("direction_5th");
                                readableDataList.Add((((temp_full_vaule) & 0xff000000) >> 24).ToString());
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE15")
                            {
                                // Signed azimuth and velocity for the 5th target.
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("azimuth_5th");
                                var temp_vaule = (ushort)((temp_full_vaule) & 0x0000ffff);
                                string temp_datasting = "";
                                if (temp_vaule >= 32768)
                                {
                                    temp_datasting += "-" + (65535 - temp_vaule + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting = temp_vaule.ToString();
                                }
                                readableDataList.Add(temp_datasting);
                                vendorData.Add("velocity_5th");
                                var temp_vaule1 = (ushort)((temp_full_vaule & 0xffff0000) >> 16);
                                string temp_datasting1 = "";
                                if (temp_vaule1 >= 32768)
                                {
                                    temp_datasting1 += "-" + (65535 - temp_vaule1 + 1).ToString();
                                }
                                else
                                {
                                    temp_datasting1 = temp_vaule1.ToString();
                                }
                                readableDataList.Add(temp_datasting1);
                            }
                            else if (propertyKeyAsString == "SENSOR_DATA_TYPE_CUSTOM_VALUE16")
                            {
                                // The last decoded value for this prefix.
                                var temp_full_vaule = (uint)dataAsDouble;
                                vendorData.Add("reserved_5th");
                                readableDataList.Add((temp_full_vaule).ToString());
                            }
                            else
                            {
                                // Unlisted fields of prefix 0278 are shown as the plain number.
                                vendorData.Add(propertyKeyAsString);
                                readableDataList.Add((dataAsDouble).ToString());
                            }
                        }
                        else
                        {
                            // Sensors without a listed prefix keep numeric fields as real numbers;
                            // this is the only branch that puts sensor values into Data.
                            metaData.Add(propertyKeyAsString);
                            dataList.Add(dataAsDouble);
                        }
                    }
                    else if (dataAsBinary != null)
                    {
                        // Binary fields are read as 4-byte floats; a length that is not a multiple
                        // of 4 gives null.
                        float[] value = GetFloatArrayFromByteArray(dataAsBinary);

                        // Only a field with the quaternion name and exactly 4 floats counts; the
                        // wrong size falls through and is shown as text instead.
                        if (propertyKeyAsString == SENSOR_DATA_TYPE_QUATERNION_FIELD && value != null && value.Length == 4)
                        {
                            // Collected for ConvertDataReportToRecord and kept out of the readable
                            // lists.
                            quaternionOrientationSensor.AddRange(value);
                        }
                        else if (propertyKeyAsString == SENSOR_DATA_TYPE_ROTATION_MATRIX_FIELD && value != null && value.Length == 9)
                        {
                            // A rotation matrix needs exactly 9 floats, that is 36 bytes.
                            rotationMatrixOrientationSensor.AddRange(value);
                        }
                        else
                        {
                            //Data types that are not decoded specifically become readble.
                            vendorData.Add(propertyKeyAsString);
                            // The floats are joined with single spaces. For example, 16 bytes
                            // become four numbers, such as "1 0 0 0". Other byte counts are shown as raw bytes.
                            readableDataList.Add(value != null ? string.Join(" ", value) : BitConverter.ToString(dataAsBinary)); // It can be broken into an array, but it is not crucial at this point.
                        }
                    }
                    else
                    {
                        // Reached for values that are neither numeric text nor byte arrays, or for
                        // null.
                        string stringValue;
                        if (dataFieldAndValue.Value == null)
                        {
                            // A null value still gets an entry, an empty string, so names and
                            // values stay paired by position.
                            stringValue = string.Empty;
                        }
                        else
                        {
                            // Only keys known to SensorValuesStorage with a FILETIME type are
                            // formatted as dates; this relies on such values arriving as a boxed
                            // DateTime, because the cast throws otherwise.
                            if (matchingSensorKey != null && matchingSensorKey.Vartype == VarEnum.VT_FILETIME) // Format DateTime object to human-readable values
                            {
                                stringValue = ((DateTime) dataFieldAndValue.Value).ToString(System.Globalization.CultureInfo.CurrentCulture);
                            }
                            else
                            {
                                // Anything else is shown through its own ToString.
                                stringValue = dataFieldAndValue.Value.ToString();
                            }
                        }

                        // Added in the same order as the value so the two lists stay aligned.
                        vendorData.Add(propertyKeyAsString);
                        readableDataList.Add(stringValue);
                    }
                }
            }
            catch (COMException exc) // triggered on getting data fields 
            {
                // One specific COM error code is labelled ACCESS DENIED and every other COM error
                // NO DATA ERROR.
                if (exc.ErrorCode == -2147024664)
                {
                    // Clearing drops any numeric names collected before the failure, so the error
                    // line becomes the first name in the Metadata.
                    metaData.Clear();
                    metaData.Add(string.Format("ACCESS DENIED:{0}", exc.Message));
                }
                else
                {
                    metaData.Clear();
                    metaData.Add(string.Format("NO DATA ERROR:{0}", exc.Message));
                }
                // NaN stands in for the value that could not be read, giving the error name a
                // matching Data entry.
                dataList.Add(double.NaN);
            }
            catch (UnauthorizedAccessException exc) 
            {
                // Handled like the access-denied COM case.
                metaData.Clear();
                metaData.Add(string.Format("ACCESS DENIED:{0}", exc.Message));
                dataList.Add(double.NaN);
            }
            catch (ArgumentException exc) // In SENSOR_STATE
            {
                // Also catches ArgumentOutOfRangeException, since it derives from
                // ArgumentException, such as a LUID text too short for Substring.
                metaData.Clear();
                metaData.Add(string.Format("ARGUMENT ERROR:{0}", exc.Message));
                dataList.Add(double.NaN);
            }

            // Numeric names come first, then the text field names, matching the split between Data
            // and DataString.
            metaData.AddRange(vendorData);
            // One Metadata entry per record, labelled with the sensor type's text.
            var info = new Metadata(generalSensor.SensorType.ToString(), metaData.ToArray());

            //assemble all information and will return
            sensorRecord.Metadata = new[] { info };

            // Can be empty when the sensor has only decoded or text fields and nothing failed.
            sensorRecord.Data = dataList.ToArray();
            // Same length as the vendor-name part of the Metadata.
            sensorRecord.DataString = readableDataList.ToArray();
        }

        /// <summary>
        /// Called when a Sensor is connected
        /// </summary>
        /// <param name="sensor"></param>
        /// <param name="state"></param>
        private void SensorEnter(Sensor sensor, Windows7.Sensors.SensorState state)
        {
            // Runs on the library's thread when a sensor appears after startup; it initializes the
            // sensor and raises SensorAdded.
            try
            {
                // checkIfExists false builds a new wrapper. If the sensor is already stored,
                // TryAdd keeps the old one, and the new wrapper is used only for this event.
                var internalWrapper = InitializeSensor(sensor, checkIfExists: false);

                // Looks for the state property among the wrapper's fields; FirstOrDefault on a
                // dictionary returns a pair with a null Key when there is none.
                var sensorStatusProperty =
                    internalWrapper.SensorFields.FirstOrDefault(pr => pr.Key.PropertyKey == SensorPropertyKeys.SENSOR_PROPERTY_STATE);

                // Stays null when the state cannot be read from the fields, and SensorAdded then
                // carries no state.
                PelteRex.CommonResources.SensorState? sensorState = null;
                // A null Key means no state field was found.
                if (sensorStatusProperty.Key != null)
                {
                    var sensorPrimitiveValue = sensorStatusProperty.Value as SensorPrimitiveValue;
                    // Only a SensorPrimitiveValue gives a state; other value types leave it null.
                    if (sensorPrimitiveValue != null)
                        sensorState = (PelteRex.CommonResources.SensorState)sensorPrimitiveValue.Value;
                }

                // need to filter out fallback created sensors, on the occurrence of SensorEnter.
                if (internalWrapper.GeneralSensor != null && SensorAdded != null)
                {
                    // Raised only when the wrapper has a GeneralSensor and someone is subscribed.
                    SensorAdded(this, new Win7SensorAddedEventArgs(internalWrapper.GeneralSensor, ConvertSensorFieldsToInterface(internalWrapper.SensorFields), sensorState));
                }
            }
            catch (Exception)
            {
                // Any failure is raised again as a plain exception on the library's callback
                // thread, with no inner exception holding the cause.
                throw new Exception("sensor enter error.");
            }
        }

        /// <summary>
        /// A linear search over all stored pairs using GeneralSensor.Equals, so the cost grows with
        /// the number of sensors.
        /// </summary>
        private static KeyValuePair<Sensor, InternalSensorWrapper> GetWrapperForGeneralSensor(GeneralSensor generalSensor)
        {
            // Entries with a null wrapper are skipped before Equals is called.
            var matchingKeyValuePair =
                _availableSensors.FirstOrDefault(dictData => dictData.Value != null && dictData.Value.GeneralSensor.Equals(generalSensor));

            // A default pair from FirstOrDefault has a null Key, which means no match.
            if (matchingKeyValuePair.Key == null)
            {
                // Thrown for sensors never discovered and also for ones removed by a disconnect or
                // a later discovery call.
                throw new InvalidOperationException("API sensor instance never requested. Use GetAllSensors or GetSensorsByType method");
            }
            // Returns the stored Sensor and wrapper together so callers can use either one.
            return matchingKeyValuePair;
        }

        /// <summary>
        /// Calls the sensor's DisableEvents before anything else, so a sensor that is initialized
        /// again stops delivering library events until StartSensorStreaming runs. TryAdd keeps an
        /// existing entry for the same Sensor, so on a duplicate the new wrapper is returned but
        /// not stored.
        /// </summary>
        private static InternalSensorWrapper InitializeSensor(Sensor sensor, bool checkIfExists)
        {
	            // Make sure events are disabled
	            sensor.DisableEvents();
	
	            // see wether to check if sensor aleady exists or not.
	            InternalSensorWrapper internalWrapper = null;
	            // Every caller in this code passes false, so a stored wrapper is never reused and
	            // a new one is built each time.
	            if (checkIfExists)
	            {
	                // When the flag is set, a stored wrapper is returned and no new one is built.
	                _availableSensors.TryGetValue(sensor, out internalWrapper);
	            }
	
	            // If checkIfExists == false OR sensor doesn't exist, create a new one
	            if (internalWrapper != null) return internalWrapper;
	
	            // If the sensor isn't initialized yet, then do it now...
	            internalWrapper = new InternalSensorWrapper(sensor);
	
	            // Add the sensor to the list of available sensors
	            _availableSensors.TryAdd(sensor, internalWrapper);
	
	            // Return the inited wrapper
	            return internalWrapper;
	    }

        /// <summary>
        /// Tries to safely initialize a mock sensor that will be used to display a sensor with initialization error
        /// </summary>
        private static InternalSensorWrapper TryInitializeFallbackSensor(Sensor sensor)
        {
            // Builds the wrapper without the DisableEvents step that InitializeSensor performs
            // first.
            InternalSensorWrapper internalWrapper;

            // A second attempt with the same constructor can succeed when the first failure came
            // from elsewhere, such as the DisableEvents call or the sensorCreated callback.
            try
            {
                // Only the basic properties are needed to initialize the sensor. Many sensitivities may not have been checked
                internalWrapper = new InternalSensorWrapper(sensor);
            }
            catch
            {
                // The fallback was not successful
                return null;
            }

            // Add the sensor to the list of available sensors
            _availableSensors.TryAdd(sensor, internalWrapper);

            // Return the initialized wrapper
            return internalWrapper;
        }

        /// <summary>
        /// Converts the dictionary of sensor fields in Win7Api-specific key types to a generic dictionary
        /// </summary>
        /// <param name="sensorFields">Sensor fields in Win7Api-specific key types</param>
        private static IDictionary<ISensorDataField, ISensorValue<object>> ConvertSensorFieldsToInterface(IDictionary<Win7SensorDataField, ISensorValue<object>> sensorFields)
        { 
            // Builds a new dictionary on each call with the keys upcast to the interface; a null
            // argument makes ToDictionary throw ArgumentNullException.
            return sensorFields.ToDictionary(sensorField => (ISensorDataField)sensorField.Key, sensorField => sensorField.Value);
        }
        #endregion Methods
    }
}
