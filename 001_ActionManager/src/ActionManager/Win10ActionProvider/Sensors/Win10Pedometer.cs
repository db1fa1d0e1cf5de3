/*
 * Wraps a WinRT Pedometer so the program can open it, read and set its report interval, poll it or
 * receive step readings as events, each converted into a SensorRecord. An InitDefault overload
 * must run first to store the data callback and the sensor. Poll returns an AggregateSensorRecord
 * with one record per step kind currently reported, all sharing one host timestamp. Each
 * ReadingChanged event yields a single record. GetSensorRecord puts the step count and duration in
 * Data, and the step kind plus any extra reading properties in DataString.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Windows.Devices.Sensors;
using Win10ActionProvider;
using WinRTActionProvider;
using WinRTActionProvider.Abstract;
using SensorViewer.Common.Enums;
using PelteRex.CommonResources;
using SensorViewer.Common.PropertiesViewModels;
using SensorViewer.Common.Utils;

namespace ActionManager.Win10ActionProvider.Sensors
{
    /// <summary>
    ///     Intermediary class between the Win10 Pedometer WinRT API and the C# code.
    /// </summary>
    [SuppressMessage("ReSharper", "ExceptionNotDocumentedOptional")]
    [SuppressMessage("ReSharper", "ExceptionNotThrown")]
    public class Win10Pedometer : WinRTSensor
    {
        private const SensorType SENSOR_TYPE = SensorType.Pedometer;
        /// <summary>
        /// The names follow Data first (steps, then duration), then DataString (step kind). No
        /// units are given.
        /// </summary>
        private readonly Metadata _metadata = new Metadata(SensorType.Pedometer.ToString(), new string[] { "CumulativeSteps", "CumulativeStepsDuration", "StepKind" });

        /// <summary>
        ///     Gets the underlying Classic WinRT API sensor object.
        /// </summary>
        private Pedometer _sensor;

        /// <summary>
        ///     Delegate to call when new sensor reading is received from the underlying API.
        /// </summary>
        private NewSensorDataReceived _dataReceived;

        /// <summary>
        ///     Creates a default Win10 pedometer instance.
        /// </summary>
        /// <param name="timeout">Timeout to respect initiating the concrete sensor.</param>
        /// <param name="newSensorDataHandler">Delegate to call by the concrete sensor when new reading is received.</param>
        public override async Task InitDefault(uint timeout, NewSensorDataReceived newSensorDataHandler)
        {
            _dataReceived = newSensorDataHandler;
            // Exceptions from GetSensorWithTimeout reach the caller as they are; only a null
            // sensor becomes SENSOR_INIT_FAILED.
            _sensor = await GetSensorWithTimeout(Pedometer.GetDefaultAsync(), timeout).ConfigureAwait(false);
            if (_sensor == null)
            {
                throw new WinRTApiException(WinRTFailureReason.SENSOR_INIT_FAILED, SensorInitFailedError());
            }
        }

        /// <summary>
        /// Blocks on .Result until the sensor is opened. Any failure, or a null sensor, ends in
        /// SENSOR_INIT_FAILED without an inner exception, and SupportMultipleInstance stays true
        /// even then.
        /// </summary>
        public override bool InitDefault(uint timeout, DeviceInformation sensorDevice, NewSensorDataReceived newSensorDataHandler)
        {
            _dataReceived = newSensorDataHandler;
            SupportMultipleInstance = true;
            try
            {
                _sensor = GetSensorWithTimeout(Pedometer.FromIdAsync(sensorDevice.Id), timeout).Result;
            }
            catch (Exception)
            {
                throw new WinRTApiException(WinRTFailureReason.SENSOR_INIT_FAILED, SensorInitFailedError());
            }
            if (_sensor == null)
            {
                throw new WinRTApiException(WinRTFailureReason.SENSOR_INIT_FAILED, SensorInitFailedError());
            }

            return true;
        }

        /// <summary>
        ///     Gets the type of the abstract sensor that matches the Win10 sensor type.
        /// </summary>
        public override SensorType SensorType
        {
            get
            {
                return SENSOR_TYPE;
            }
        }

        /// <summary>
        ///     Gets a value indicating whether the sensor supports on-demand polling.
        /// </summary>
        public override bool IsPollingEnable
        {
            get
            {
                // Reported as true for every pedometer, so callers may use Poll on any instance.
                return true;
            }
        }

        #region Polling and Events

        public override IEnumerable<PropertyViewModel> GetAllProperties(WinRTSensorDataProvider api, GeneralSensor generalSensor)
        {
            if (_sensor == null)
            {
                throw new NotSupportedException();
            }

            // Power use and minimum interval are shown as invariant-culture text. Only
            // ReportInterval is editable.
            var properties = new List<PropertyViewModel>
                                 {
                                     GetSafelyReadOnlyProperty(ReadOnlySensorProperty.DeviceId, () => _sensor.DeviceId),
                                     GetSafelyReadOnlyProperty(ReadOnlySensorProperty.PowerInMilliwatts, () => _sensor.PowerInMilliwatts.ToString(CultureInfo.InvariantCulture)),
                                     GetSafelyReadOnlyProperty(ReadOnlySensorProperty.MinimumReportInterval, () => _sensor.MinimumReportInterval.ToString(CultureInfo.InvariantCulture)),
                                     GetSafelyReadWriteProperty(ReadWriteSensorProperty.ReportInterval, () => _sensor.ReportInterval, api, generalSensor)
                                 };
            // The base class's read-only properties are appended whenever they exist, with no
            // batching check.
            if (SensorReadOnlyProperties != null)
            {
                properties.AddRange(SensorReadOnlyProperties);
            }

            return properties;
        }

        public override object GetProperty(ReadWriteSensorProperty property)
        {
            if (_sensor == null)
            {
                throw new NotSupportedException();
            }

            // ReportInterval is the only readable setting; anything else raises
            // PROPERTY_NOT_SUPPORTED.
            if (property == ReadWriteSensorProperty.ReportInterval)
            {
                return _sensor.ReportInterval;
            }

            throw new WinRTApiException(WinRTFailureReason.PROPERTY_NOT_SUPPORTED, PropertyNotExistsErrorMessage(property.ToString()));
        }

        public override void SetProperty(ReadWriteSensorProperty property, object value)
        {
            if (_sensor == null)
            {
                throw new NotSupportedException();
            }
            try
            {
                // The value must be a boxed uint at or above MinimumReportInterval; e.g. with a
                // minimum of 1000, a value of 500 is rejected. Cast and range failures are wrapped
                // below, while the WinRTApiException for other properties passes through
                // unchanged.
                if (property == ReadWriteSensorProperty.ReportInterval)
                {
                    var interval = (uint)value;
                    if (interval < _sensor.MinimumReportInterval)
                    {
                        throw new Exception();
                    }

                    _sensor.ReportInterval = interval;
                }
                else
                {
                    throw new WinRTApiException(WinRTFailureReason.PROPERTY_NOT_SUPPORTED_VALUE_TYPE, InvalidPropertyValueErrorMessage(property, value));
                }
            }
            catch (WinRTApiException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new WinRTApiException(WinRTFailureReason.PROPERTY_NOT_SUPPORTED_VALUE_TYPE, InvalidPropertyValueErrorMessage(property, value), ex);
            }
        }

        protected override SensorRecord Poll(uint timeout)
        {
            // The dictionary holds one reading per step kind. A null dictionary raises
            // READING_NULL and an empty one raises READING_EMPTY, so an aggregate is never built
            // from zero readings.
            IReadOnlyDictionary<PedometerStepKind, PedometerReading> readings = _sensor.GetCurrentReadings();
            if (readings == null)
            {
                throw new WinRTApiException(WinRTFailureReason.READING_NULL, GetReadingNullError());
            }

            if (readings.Any() == false)
            {
                throw new WinRTApiException(WinRTFailureReason.READING_EMPTY, GetReadingEmptyError());
            }

            // One host time is taken before conversion and passed to every record. For example,
            // with Walking and Running entries, both records carry the same SystemTimeStamp.
            DateTime systemTimeSTamp = SensorViewerCommonUtils.GetHighPrecisionLocalTime();
            return new AggregateSensorRecord(readings.Select(keyValuePair => GetSensorRecord(keyValuePair.Value, systemTimeSTamp)));
        }

        public override bool StartEvent()
        {
            if (_sensor == null)
            {
                return false;
            }

            // No handler is detached first, so each call adds one more subscription.
            _sensor.ReadingChanged += ReadingChanged;

            return true;
        }

        protected override void Clear()
        {
            _sensor.ReadingChanged -= ReadingChanged;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Each event reading becomes a single record that reads its own host time. Nothing is sent
        /// when no callback was stored.
        /// </summary>
        private void ReadingChanged(object sender, PedometerReadingChangedEventArgs e)
        {
            if (_dataReceived != null)
            {
                _dataReceived(GetSensorRecord(e.Reading), null, SensorEventType.Data);
            }
        }

        /// <summary>
        /// Data holds the cumulative step count and the duration in milliseconds, e.g. 1.5 s
        /// becomes 1500. Poll supplies systemTimeStamp; when it is null, as it is from the event
        /// handler, the host clock is read here.
        /// </summary>
        private SensorRecord GetSensorRecord(PedometerReading reading, DateTime? systemTimeStamp = null)
        {
            var sensorRecord = new SensorRecord
            {
                Data = new[]
                       {
                           reading.CumulativeSteps,
                           reading.CumulativeStepsDuration.TotalMilliseconds
                       },
                DataString = new[] { reading.StepKind.ToString() },
                Sensor = new GeneralSensor(SensorType, SensorId, PersistentUniqueId) { Description = SensorType.Pedometer.ToString() },
                TimeStamp = reading.Timestamp.LocalDateTime,
                SystemTimeStamp = systemTimeStamp ?? SensorViewerCommonUtils.GetHighPrecisionLocalTime()
            };
            var dataFields = new List<string>();
            // The values list starts with the step kind. At the end it replaces the DataString set
            // above with that same first entry plus any extras.
            var dataFieldsValues = new List<string> { reading.StepKind.ToString() };
            dataFields.AddRange(_metadata.DataFields);

            // PerformanceCount and the Properties dictionary are found by reflection and appended
            // only when the base class enables custom properties. Keys known to
            // CustomeProperty.CustomValueDictionary are renamed.
            if (SupportCustomProperties)
            {
                PropertyInfo performanceCountProperty = reading.GetType().GetProperty("PerformanceCount", BindingFlags.Public | BindingFlags.Instance);
                if (performanceCountProperty != null)
                {
                    var performanceCount = (TimeSpan?)performanceCountProperty.GetValue(reading, null);
                    if (performanceCount != null)
                    {
                        dataFields.Add("PerformanceCount");
                        dataFieldsValues.Add(performanceCount.Value.ToString());
                    }
                }

                PropertyInfo customPropertiesPropertyInfo = reading.GetType().GetProperty("Properties");
                if (customPropertiesPropertyInfo != null)
                {
                    var customProperties = (IReadOnlyDictionary<string, object>)customPropertiesPropertyInfo.GetValue(reading, null);
                    foreach (KeyValuePair<string, object> customProperty in customProperties)
                    {
                        dataFields.Add(CustomeProperty.CustomValueDictionary.ContainsKey(customProperty.Key) ? CustomeProperty.CustomValueDictionary[customProperty.Key] : customProperty.Key);
                        dataFieldsValues.Add(customProperty.Value.ToString());
                    }
                }
            }

            sensorRecord.DataString = dataFieldsValues.ToArray();
            // The metadata is named from the SensorType property and gets one null unit slot per
            // field.
            sensorRecord.Metadata = new[]
            {
                new Metadata(SensorType.ToString(), new string[] { }) { DataFields = dataFields.ToArray(), DataFieldUnits = new string[dataFields.Count] }
            };

            return sensorRecord;
        }

        #endregion
    }
}
