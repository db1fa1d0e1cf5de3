/*
 * Exposes a Windows barometer as a WinRTSensor. It binds either to the default device or, through
 * the second InitDefault overload, to a specific device id with multiple-instance support switched
 * on. After initialization, GetAllProperties, GetProperty and SetProperty read and adjust report
 * interval and latency on the held device. Readings flow out through Poll, or, after StartEvent,
 * through ReadingChanged, which pushes each one to the callback stored at init until Clear
 * detaches it. GetSensorRecord turns each reading into a record holding station pressure plus any
 * extra reported fields.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using PelteRex.CommonResources;
using SensorViewer.Common;
using SensorViewer.Common.Enums;
using SensorViewer.Common.PropertiesViewModels;
using SensorViewer.Common.Utils;
using WinRTActionProvider;
using WinRTActionProvider.Abstract;
using Windows.Devices.Enumeration;
using Windows.Devices.Sensors;
using Win10ActionProvider;

namespace ActionManager.Win10ActionProvider.Sensors
{
    public class Win10Barometer : WinRTSensor
    {
        private const SensorType SENSOR_TYPE = SensorType.Barometer;

        private Barometer _sensor;

        /// <summary>
        /// Set by either InitDefault overload. Event records are dropped while it is null.
        /// </summary>
        private NewSensorDataReceived _dataReceived;

        /// <summary>
        /// Base field and unit. Records reuse only the field name, so StationPressure is always the
        /// first field.
        /// </summary>
        private readonly Metadata _metadata = new Metadata(SensorType.Barometer.ToString(), new[] { "StationPressure" }) { DataFieldUnits = new[] { "hectopascal" } };

        public override async Task InitDefault(uint timeout, NewSensorDataReceived newSensorDataHandler)
        {
            _dataReceived = newSensorDataHandler;

            // The default lookup runs on a thread-pool thread, and ConfigureAwait(false) means the
            // method does not return to the caller's context.
            Barometer barometer = await Task.Run(() => Barometer.GetDefault()).ConfigureAwait(false);
            _sensor = barometer;

            if (_sensor == null)
            {
                throw new WinRTApiException(WinRTFailureReason.SENSOR_INIT_FAILED, SensorInitFailedError());
            }
        }

        public override bool InitDefault(uint timeout, DeviceInformation sensorDevice, NewSensorDataReceived newSensorDataHandler)
        {
            _dataReceived = newSensorDataHandler;
            // Marks this instance as one of possibly several barometers before the lookup, so the
            // flag stays set even if the lookup throws.
            SupportMultipleInstance = true;

            try
            {
                // Blocks on Result until the helper's task completes. Any exception from it,
                // whatever its cause, is rethrown below as a sensor-init failure without the
                // original as inner exception.
                _sensor = GetSensorWithTimeout(Barometer.FromIdAsync(sensorDevice.Id), timeout).Result;
            }
            catch (Exception)
            {
                throw new WinRTApiException(WinRTFailureReason.SENSOR_INIT_FAILED, SensorInitFailedError());
            }

            // A device id that resolves to no barometer also counts as an init failure, so the
            // method returns true only with a sensor in hand.
            if (_sensor == null)
            {
                throw new WinRTApiException(WinRTFailureReason.SENSOR_INIT_FAILED, SensorInitFailedError());
            }

            return true;
        }

        public override SensorType SensorType
        {
            get { return SensorType.Barometer; }
        }

        public bool SupportBatchMode
        {
            // Asks the platform whether Windows.Devices.Sensors.Barometer, a name built from
            // SensorType.ToString(), has a ReportLatency property.
            get { return WinRTApiInformation.IsPropertyPresent("Windows.Devices.Sensors." + SensorType, "ReportLatency"); }
        }

        public override IEnumerable<PropertyViewModel> GetAllProperties(WinRTSensorDataProvider api, GeneralSensor generalSensor)
        {
            if (_sensor == null)
            {
                throw new NotSupportedException();
            }

            // The lambdas let the helpers do the reads themselves.
            var props = new List<PropertyViewModel>
            {
                GetSafelyReadOnlyProperty(ReadOnlySensorProperty.DeviceId, () => _sensor.DeviceId),
                GetSafelyReadOnlyProperty(ReadOnlySensorProperty.MinimumReportInterval, () => _sensor.MinimumReportInterval.ToString(System.Globalization.CultureInfo.InvariantCulture)),
                GetSafelyReadWriteProperty(ReadWriteSensorProperty.ReportInterval, () => _sensor.ReportInterval, api, generalSensor),
            };

            if (SupportBatchMode)
            {
                // When batching is available, any read-only properties the base class holds are
                // inserted before latency and batch size. A null collection is skipped.
                if (SensorReadOnlyProperties != null)
                {
                    props.AddRange(SensorReadOnlyProperties);
                } 
                props.Add(GetSafelyReadWriteProperty(ReadWriteSensorProperty.ReportLatency, () => _sensor.ReportLatency, api, generalSensor));
                props.Add(GetSafelyReadOnlyProperty(ReadOnlySensorProperty.MaxBatchSize, () => _sensor.MaxBatchSize.ToString(System.Globalization.CultureInfo.InvariantCulture)));
            }

            return props;
        }

        public override object GetProperty(ReadWriteSensorProperty property)
        {
            if (_sensor == null)
            {
                throw new NotSupportedException();
            }

            // Only interval and latency can be read here; other properties throw
            // PROPERTY_NOT_SUPPORTED.
            switch (property)
            {
                case ReadWriteSensorProperty.ReportInterval:
                    return _sensor.ReportInterval;
                case ReadWriteSensorProperty.ReportLatency:
                    return _sensor.ReportLatency;
                default:
                    throw new WinRTApiException(WinRTFailureReason.PROPERTY_NOT_SUPPORTED, PropertyNotExistsErrorMessage(property.ToString()));
            }
        }

        public override void SetProperty(ReadWriteSensorProperty property, object value)
        {
            if (_sensor == null)
            {
                throw new NotSupportedException();
            }
            // Failures that are not WinRTApiException, such as a value that is not a boxed uint,
            // are wrapped as PROPERTY_NOT_SUPPORTED_VALUE_TYPE with the cause kept as the inner
            // exception.
            try
            {
                switch (property)
                {
                    case ReadWriteSensorProperty.ReportInterval:
                        var interval = (uint)value;
                        // Rejects intervals under the device minimum: a minimum of 50 turns away
                        // 40 but accepts 50.
                        if (interval < _sensor.MinimumReportInterval)
                        {
                            throw new Exception();
                        }
                        _sensor.ReportInterval = interval;
                        break;
                    case ReadWriteSensorProperty.ReportLatency:
                        var latencyProp = _sensor.GetType().GetProperty("ReportLatency",
                               BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty);
                        var sizeProp = _sensor.GetType().GetProperty("MaxBatchSize",
                               BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty);
                        // Both properties must exist on the runtime type, otherwise the request
                        // fails.
                        if (latencyProp != null && sizeProp != null)
                        {
                            var latency = (uint)value;
                            var size = sizeProp.GetValue(_sensor, null);
                            // The upper bound is interval times batch size: an interval of 200 and
                            // a batch size of 5 allow a latency of at most 1000.
                            if (latency > _sensor.ReportInterval * (uint)size)
                            {
                                throw new Exception();
                            }
                            latencyProp.SetValue(_sensor, latency);
                        }
                        else
                        {
                            throw new Exception();
                        }
                        break;
                    default:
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
            // A null current reading is reported as READING_NULL.
            BarometerReading reading = _sensor.GetCurrentReading();
            if (reading == null)
            {
                throw new WinRTApiException(WinRTFailureReason.READING_NULL, GetReadingNullError());
            }

            return GetSensorRecord(reading);
        }

        public override bool StartEvent()
        {
            // Needs a sensor from InitDefault. Repeated calls stack subscriptions, and each Clear
            // removes one.
            Barometer sensor = _sensor;
            sensor.ReadingChanged += ReadingChanged;
            return true;
        }

        protected override void Clear()
        {
            _sensor.ReadingChanged -= ReadingChanged;
        }

        private void ReadingChanged(object sender, BarometerReadingChangedEventArgs e)
        {
            if (_dataReceived != null)
            {
                // The second argument is null and the event type is its default.
                _dataReceived(GetSensorRecord(e.Reading), null, default(SensorEventType));
            }
        }

        private SensorRecord GetSensorRecord(BarometerReading reading)
        {
            // Pressure in hectopascals is the only numeric value. The reading supplies TimeStamp,
            // and the local clock supplies SystemTimeStamp.
            var ret = new SensorRecord
            {
                Data = new double[] { reading.StationPressureInHectopascals },
                Sensor = new GeneralSensor(SensorType, SensorId, PersistentUniqueId)
                {
                    Description = SensorType.Barometer.ToString()
                },
                TimeStamp = reading.Timestamp.LocalDateTime,
                SystemTimeStamp = SensorViewerCommonUtils.GetHighPrecisionLocalTime()
            };

            // Field names run base-first while values hold only the extras. With PerformanceCount
            // and one custom property, the fields are StationPressure, PerformanceCount and the
            // key, and DataString holds two entries.
            var dataFields = new List<string>();
            var dataString = new List<string>();

            dataFields.AddRange(_metadata.DataFields);

            if (SupportCustomProperties)
            {
                // PerformanceCount is added only when the property exists and holds a value.
                var prop = reading.GetType().GetProperty("PerformanceCount", BindingFlags.Public | BindingFlags.Instance);
                if (prop != null)
                {
                    var performanceCount = (TimeSpan?)prop.GetValue(reading, null);
                    if (performanceCount != null)
                    {
                        dataFields.Add("PerformanceCount");
                        dataString.Add(performanceCount.Value.ToString());
                    }
                }

                var customPropertyInfo = reading.GetType().GetProperty("Properties");
                if (customPropertyInfo != null)
                {
                    var customProperties = (IReadOnlyDictionary<string, object>)customPropertyInfo.GetValue(reading, null);
                    foreach (var customProp in customProperties)
                    {
                        // Known keys are shown by their mapped name from CustomValueDictionary.
                        dataFields.Add(global::Win10ActionProvider.CustomeProperty.CustomValueDictionary.ContainsKey(customProp.Key) ? global::Win10ActionProvider.CustomeProperty.CustomValueDictionary[customProp.Key] : customProp.Key);
                        dataString.Add(customProp.Value.ToString());
                    }
                }
            }

            ret.DataString = dataString.ToArray();
            // The returned metadata carries the combined field list and a units array of the same
            // length whose entries are null.
            ret.Metadata = new[] { new Metadata(SensorType.Barometer.ToString(), new string[0]) { DataFields = dataFields.ToArray(), DataFieldUnits = new string[dataFields.Count] } };
            return ret;
        }
    }
}
