namespace WinRTActionProvider.Sensors
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using PelteRex.CommonResources;
    using PelteRex.CommonResources.PNRHelpers;

    using SensorViewer.Common.Enums;
    using SensorViewer.Common.Interfaces;
    using SensorViewer.Common.PropertiesViewModels;
    using WinRTActionProvider.Abstract;

    /// <summary>
    /// The win rt fake sensor.
    /// </summary>
    public class WinRTFakeSensor : WinRTSensor
    {
        /// <summary>
        /// Guards _endEvents and serializes each event-loop iteration, so StopEvent waits until any
        /// record being delivered has been delivered.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Field names line up with the Data array built in GetSensorRecord: random value, poll
        /// count, event count; "FakeRecord1" has no matching data value.
        /// </summary>
        private readonly Metadata _metadata = new Metadata("ActivitySensor", new[] { "RandRecord", "PollCount", "EventCount", "FakeRecord1" });

        private readonly SensorType _sensorType;

        /// <summary>
        /// The tick remainder gives each instance an id suffix from 0 to 9999, so fakes created at
        /// different moments usually show different device ids.
        /// </summary>
        private readonly string _deviceId = "asdaHid_+&Pid_" + (DateTime.Now.Ticks % 10000);

        private double _doubleProperty = 1.5;

        /// <summary>
        /// Initial report interval in milliseconds; the event loop sleeps this long between
        /// records, so 400 gives about two and a half records per second.
        /// </summary>
        private uint _reportInterval = 400;

        /// <summary>
        /// Keys are the sensitivity names a caller may overwrite through SetProperty; an unknown
        /// name is added rather than rejected.
        /// </summary>
        private readonly Dictionary<string, double> _sensitivityValues = new Dictionary<string, double>() { { "sensitivity1", 1 }, { "sensitivity2", 2 }, { "sensitivity3", 3 } };

        private NewSensorDataReceived _dataReceived;

        private int _numberOfPoll;

        private int _numberOfEvent;

        private SensorState _propertySensorState;

        /// <summary>
        /// Read and written only under _lock, so the event loop and StopEvent see the same value.
        /// </summary>
        private bool _endEvents = false;

        /// <summary>
        /// Incremented by StopEvent under _lock; a loop ends once this no longer matches the value
        /// it started with.
        /// </summary>
        private int _stopCount;

        /// <summary>
        /// Flips between two sensor types on every record, so consecutive records carry alternating
        /// strings.
        /// </summary>
        private SensorType _activity;

        /// <summary>
        /// Initializes a new instance of the <see cref="WinRTFakeSensor"/> class.
        /// </summary>
        /// <param name="type"> The type. </param>
        public WinRTFakeSensor(SensorType type)
        {
            this._sensorType = type;
        }

        /// <summary>
        /// Init the sensor with the method 'InitDefault'.
        /// The method will search for a default sensor of type SensorType
        /// and will prepare the sensor for further uses
        /// </summary>
        /// <param name="timeout">
        /// The timeout.
        /// </param>
        /// <param name="newSensorDataHandler">
        /// The data handler
        /// </param>
        /// <returns>
        /// <see cref="Task"/>.
        /// </returns>
        public override Task InitDefault(uint timeout, NewSensorDataReceived newSensorDataHandler)
        {
            this._dataReceived = newSensorDataHandler;
            // Nothing to discover for a fake sensor; an empty task keeps the same awaitable
            // contract as the hardware sensors.
            return new TaskFactory().StartNew(() => { });
        }

        /// <summary>
        /// Gets the sensor type if available
        /// In order for a sensor to be available a call to InitDefault should be used
        /// </summary>
        public override SensorType SensorType
        {
            get
            {
                return this._sensorType;
            }
        }

        /// <summary>
        /// Gets the class properties and arranges it in an array of strings
        /// </summary>
        /// <param name="api">
        /// The api
        /// </param>
        /// <param name="generalSensor">
        /// The general sensor.
        /// </param>
        /// <returns>
        /// The string array of property names and values <see cref="IEnumerable"/>.
        /// </returns>
        public override IEnumerable<PropertyViewModel> GetAllProperties(WinRTSensorDataProvider api, GeneralSensor generalSensor)
        {
            // The minimum interval is shown as a fixed "10" and is not enforced by SetProperty
            // here, unlike the hardware sensors.
            return new List<PropertyViewModel>()
                       {
                           new ReadOnlyPropertyViewModel("MinReportInterval", "10", null),
                           new ReadOnlyPropertyViewModel("DeviceId", this._deviceId, null),
                           new UintPropertyViewModel(ReadWriteSensorProperty.ReportInterval, this._reportInterval, api, generalSensor, null),
                           new EnumPropertyViewModel(ReadWriteSensorProperty.SensorState, this._propertySensorState.ToString(), typeof(SensorState), api, generalSensor, null),
                           new SensitivityPropertyViewModel(this._sensitivityValues.Select(s => new ObservableSensitivityProperty(s.Key, s.Value)).ToList(), api, generalSensor, null),
                           new DoublePropertyViewModel(ReadWriteSensorProperty.DoubleProperty, this._doubleProperty, api, generalSensor, null)
                       };
        }

        /// <summary>
        /// Returns the value of a ReadWriteSensorProperty if it exists
        /// Throws a WinRTApiException with either:
        /// WinRTFailureReason.PROPERTY_NOT_SUPPORTED or
        /// WinRTFailureReason.PROPERTY_NOT_SUPPORTED_VALUE_TYPE
        /// </summary>
        /// <param name="property">
        /// The property.
        /// </param>
        /// <returns>
        /// Object property value of the sensor.
        /// </returns>
        public override object GetProperty(ReadWriteSensorProperty property)
        {
            switch (property)
            {
                case ReadWriteSensorProperty.ReportInterval:
                    return this._reportInterval;
                case ReadWriteSensorProperty.SensorState:
                    return this._propertySensorState;
                case ReadWriteSensorProperty.Sensitivity:
                    // Returns new property objects built from the dictionary, so a caller changing
                    // them does not change the stored values.
                    return this._sensitivityValues.Select(s => new ObservableSensitivityProperty(s.Key, s.Value)).ToList();
                case ReadWriteSensorProperty.DoubleProperty:
                    return this._doubleProperty;

                default:
                    throw new WinRTApiException(WinRTFailureReason.PROPERTY_NOT_SUPPORTED, PropertyNotExistsErrorMessage(property.ToString()));
            }
        }

        /// <summary>
        /// Sets a ReadWriteSensorProperty value, throws a WinRTApiException when:
        /// WinRTFailureReason.PROPERTY_NOT_SUPPORTED or
        /// WinRTFailureReason.PROPERTY_NOT_SUPPORTED_VALUE_TYPE or
        /// WinRTFailureReason.PROPERTY_NOT_SUPPORTED_VALUE_RANGE
        /// </summary>
        /// <param name="property">
        /// The property.
        /// </param>
        /// <param name="value">
        /// The value.
        /// </param>
        public override void SetProperty(ReadWriteSensorProperty property, object value)
        {
            try
            {
                switch (property)
                {
                    case ReadWriteSensorProperty.ReportInterval:                        
                        // Unboxing requires a boxed uint; an int or long box throws
                        // InvalidCastException, which the catch below turns into a
                        // WinRTApiException.
                        this._reportInterval = (uint)value;
                        return;
                    case ReadWriteSensorProperty.SensorState:                        
                        // SensorState arrives as its name, not as the enum value; an unknown name
                        // makes Enum.Parse throw, which is reported as a value-type failure.
                        var newState = (SensorState)Enum.Parse(typeof(SensorState), (string)value);
                        this._propertySensorState = newState;
                        return;
                    case ReadWriteSensorProperty.Sensitivity:                        
                        // A value that is not a sequence of sensitivity properties fails the cast,
                        // and entries applied before a failure stay applied.
                        foreach (var sensitivity in (IEnumerable<ObservableSensitivityProperty>)value)
                        {
                            this._sensitivityValues[sensitivity.Name] = sensitivity.Value;
                        }

                        return;
                    case ReadWriteSensorProperty.DoubleProperty:
                        this._doubleProperty = (double)value;
                        return;
                    default:
                        throw new WinRTApiException(WinRTFailureReason.PROPERTY_NOT_SUPPORTED_VALUE_TYPE, InvalidPropertyValueErrorMessage(property, value));
                }
            }
            catch (WinRTApiException)
            {
                // Rethrown as-is so the failure reason set above is not replaced by the generic
                // wrapper below.
                throw;
            }
            catch (Exception ex)
            {
                throw new WinRTApiException(WinRTFailureReason.PROPERTY_NOT_SUPPORTED_VALUE_TYPE, InvalidPropertyValueErrorMessage(property, value), ex);
            }
        }

        /// <summary>
        /// Get the current reading of the sensor by polling
        /// </summary>
        /// <param name="timeout">
        /// The timeout.
        /// </param>
        /// <returns>
        /// The <see cref="SensorRecord"/>.
        /// </returns>
        protected override SensorRecord Poll(uint timeout)
        {
            // Counts polls so that the second data value of each record shows how many polls have
            // been made.
            this._numberOfPoll++;
            return this.GetSensorRecord();
        }

        /// <summary>
        /// Starts the task that polls the sensor and updates the UI
        /// </summary>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public override bool StartEvent()
        {
            int stopCount;
            lock (this._lock)
            {
                this._endEvents = false;
                stopCount = this._stopCount;
            }

            // One background loop per StartEvent; calling it twice without StopEvent runs two
            // loops that both deliver records.
            System.Threading.Tasks.Task.Factory.StartNew(
                () =>
                    {
                        while (true)
                        {
                            lock (this._lock)
                            {
                                // Checked under the lock before each record, so a StopEvent ends
                                // the loop at its next iteration at the latest.
                                if (this._endEvents || stopCount != this._stopCount)
                                {
                                    break;
                                }

                                this._numberOfEvent++;

                                if (this._dataReceived != null)
                                {
                                    // The handler runs while holding _lock, so a handler that
                                    // calls StopEvent on another thread and waits for it would
                                    // block.
                                    this._dataReceived(this.GetSensorRecord(), null, default(SensorEventType));
                                }
                            }

                            // Sleeps outside the lock so StopEvent is not held up for a whole
                            // interval; a new interval takes effect after the current sleep.
                            System.Threading.Thread.Sleep((int)this._reportInterval);
                        }
                    });

            return true;
        }

        /// <summary>
        /// Stop the task that polls the sensor and updates the UI
        /// </summary>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public override bool StopEvent()
        {
            lock (this._lock)
            {
                this._endEvents = true;
                this._stopCount++;
            }

            return true;
        }

        /// <summary>
        /// Clearing the sensor, by unregister resources and all called events
        /// </summary>
        protected override void Clear()
        {
            this._dataReceived = null;
        }

        private SensorRecord GetSensorRecord()
        {
            // Toggles between the two types; the default value of the field decides which one the
            // first record shows.
            this._activity = this._activity == SensorType.Accelerometer ? SensorType.AmbientLight : SensorType.Accelerometer;

            int rand;
            var date = DateTime.Now;
            // Seeding with the current millisecond gives only 1000 possible seeds, so two records
            // in the same millisecond get the same number.
            rand = new Random(date.Millisecond).Next();

            var sensorRecord = new SensorRecord
                                   {
                                       Data = new double[] { rand, this._numberOfPoll, this._numberOfEvent },
                                       DataString = new[] { this._activity.ToString() },
                                       Metadata = new[] { this._metadata },
                                       Sensor =
                                           new GeneralSensor(this.SensorType, new LUID(), this._deviceId)
                                               {
                                                   Description = "Fake Sensor"
                                               },
                       TimeStamp = DateTime.Now,
                       SystemTimeStamp = DateTime.Now
                                   };
            return sensorRecord;
        }
    }
}
