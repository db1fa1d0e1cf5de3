/*
 * Wraps the Windows altimeter as a WinRTSensor. InitDefault binds the default device and stores
 * the data callback, after which GetAllProperties, GetProperty and SetProperty read and change its
 * report settings. Readings reach callers in two ways: by Poll on demand, or, after StartEvent,
 * through ReadingChanged, which pushes each new reading to the stored callback until Clear
 * unsubscribes. Both paths build the record in GetSensorRecord, which pairs the altitude change
 * with any extra fields the reading exposes. The property methods throw NotSupportedException if
 * InitDefault found no device.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using PelteRex.CommonResources;
using PelteRex.CommonResources.PNRHelpers;
using SensorViewer.Common;
using SensorViewer.Common.Enums;
using SensorViewer.Common.PropertiesViewModels;
using SensorViewer.Common.Utils;
using WinRTActionProvider;
using WinRTActionProvider.Abstract;
using Windows.Devices.Sensors;
using Win10ActionProvider;

namespace ActionManager.Win10ActionProvider.Sensors
{
    public class Win10Altimeter : WinRTSensor
    {
        private const SensorType SENSOR_TYPE = SensorType.Altimeter;

        private Altimeter _sensor;

        /// <summary>
        /// Callback given to InitDefault. ReadingChanged forwards each event record to it and skips
        /// the call while it is null.
        /// </summary>
        private NewSensorDataReceived _dataReceived;

        /// <summary>
        /// Base field list and unit for this sensor. GetSensorRecord copies only the field names,
        /// so every record's field list starts with Altitude.
        /// </summary>
        private readonly Metadata _metadata = new Metadata(SensorType.Altimeter.ToString(), new[] { "Altitude" }) { DataFieldUnits = new[] { "meters" } };

        public override async Task InitDefault(uint timeout, NewSensorDataReceived newSensorDataHandler)
        {
            // The callback is stored before the device lookup, so it is kept even when the lookup
            // fails and the method throws.
            _dataReceived = newSensorDataHandler;

            // GetDefault runs on a thread-pool thread, and ConfigureAwait(false) lets the rest of
            // the method continue on any thread rather than the caller's context.
            Altimeter altimeter = await Task.Run(() => Altimeter.GetDefault()).ConfigureAwait(false);
            _sensor = altimeter;

            // A null result means no default altimeter was found. It is reported as a sensor-init
            // failure instead of leaving a null sensor for later calls.
            if (_sensor == null)
            {
                throw new WinRTApiException(WinRTFailureReason.SENSOR_INIT_FAILED, SensorInitFailedError());
            }
        }

        public override SensorType SensorType
        {
            get { return SensorType.Altimeter; }
        }

        public bool SupportBatchMode
        {
            // Checked at run time against the platform metadata: SensorType.ToString() yields
            // Altimeter, so the query asks whether Windows.Devices.Sensors.Altimeter has a
            // ReportLatency property.
            get { return WinRTApiInformation.IsPropertyPresent("Windows.Devices.Sensors." + SensorType, "ReportLatency"); }
        }

        public override IEnumerable<PropertyViewModel> GetAllProperties(WinRTSensorDataProvider api, GeneralSensor generalSensor)
        {
            if (_sensor == null)
            {
                throw new NotSupportedException();
            }

            // Also fills the caller's GeneralSensor with identity values derived from the device
            // id. It sets PersistentUniqueId too, which GetSensorRecord later stamps on each
            // record.
            generalSensor.DeviceId = _sensor.DeviceId;
            var devicePathMatch = SensorDeviceSelector.DeviceIdRegex.Match(_sensor.DeviceId);
            // Group 2 of the device-id match is taken as the instance id and must parse as a Guid
            // below. For a 36-character Guid text, removing the four dashes leaves 32 hex digits,
            // and the first 16 form the LUID.
            var sensorInstanceId = devicePathMatch.Groups[2].Value.ToUpper();
            var hex = sensorInstanceId.Replace("-", "").Substring(0, 16);
            generalSensor.LocalLUID = new LUID(hex);
            generalSensor.SensorGuid = PersistentUniqueId = new Guid(sensorInstanceId);
            generalSensor.MinReportInterval = _sensor.MinimumReportInterval.ToString(System.Globalization.CultureInfo.InvariantCulture);

            // Getters are passed as lambdas so the helper reads each value itself rather than
            // receiving a value already read here.
            var props = new List<PropertyViewModel>
            {
                GetSafelyReadOnlyProperty(ReadOnlySensorProperty.DeviceId, () => _sensor.DeviceId),
                GetSafelyReadOnlyProperty(ReadOnlySensorProperty.MinimumReportInterval, () => _sensor.MinimumReportInterval.ToString(System.Globalization.CultureInfo.InvariantCulture)), 
                GetSafelyReadWriteProperty(ReadWriteSensorProperty.ReportInterval, () => _sensor.ReportInterval, api, generalSensor),
            };

            // Latency and batch size are listed only when the platform exposes batching.
            if (SupportBatchMode)
            {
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

            // Only ReportInterval and ReportLatency are readable here. Any other property becomes
            // a PROPERTY_NOT_SUPPORTED error.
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
            // Every failure inside this block ends up as a WinRTApiException with
            // PROPERTY_NOT_SUPPORTED_VALUE_TYPE, including an InvalidCastException when value is
            // not a boxed uint (a boxed int also fails). Existing WinRTApiExceptions pass through
            // unchanged.
            try
            {
                switch (property)
                {
                    case ReadWriteSensorProperty.ReportInterval:
                        var interval = (uint) value;
                        // Intervals below the device minimum are rejected: with a minimum of 16, a
                        // request of 10 fails and 16 is accepted.
                        if (interval < _sensor.MinimumReportInterval)
                        {
                            throw new Exception();
                        }
                        _sensor.ReportInterval = interval;
                        break;
                    case ReadWriteSensorProperty.ReportLatency:
                        // ReportLatency and MaxBatchSize are looked up by reflection, and if
                        // either is absent on the runtime type the request is rejected.
                        var latencyProp = _sensor.GetType().GetProperty("ReportLatency",
                               BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty);
                        var sizeProp = _sensor.GetType().GetProperty("MaxBatchSize",
                               BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty);
                        if (latencyProp != null && sizeProp != null)
                        {
                            var latency = (uint)value;
                            var size = sizeProp.GetValue(_sensor, null);
                            // Latency may not exceed the current interval times the batch size:
                            // with an interval of 100 and a batch size of 10, 1000 is accepted and
                            // 1001 is rejected.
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
            // Reads the latest reading synchronously. A null reading becomes a READING_NULL error
            // rather than an empty record.
            AltimeterReading reading = _sensor.GetCurrentReading();
            if (reading == null)
            {
                throw new WinRTApiException(WinRTFailureReason.READING_NULL, GetReadingNullError());
            }

            return GetSensorRecord(reading);
        }

        public override bool StartEvent()
        {
            // Requires InitDefault to have set _sensor. Each call adds one more subscription, and
            // each Clear removes one.
            Altimeter sensor = _sensor;
            sensor.ReadingChanged += ReadingChanged;
            return true;
        }

        protected override void Clear()
        {
            _sensor.ReadingChanged -= ReadingChanged;
        }

        private void ReadingChanged(object sender, AltimeterReadingChangedEventArgs e)
        {
            if (_dataReceived != null)
            {
                // Event records go out with a null second argument and the default
                // SensorEventType.
                _dataReceived(GetSensorRecord(e.Reading), null, default(SensorEventType));
            }
        }

        private SensorRecord GetSensorRecord(AltimeterReading reading)
        {
            // Data holds only the altitude change. TimeStamp comes from the reading, and
            // SystemTimeStamp comes from the local clock when the record is built.
            var ret = new SensorRecord
            {
                Data = new double[] { reading.AltitudeChangeInMeters },
                Sensor = new GeneralSensor(SensorType, SensorId, PersistentUniqueId)
                {
                    Description = SensorType.Altimeter.ToString()
                },
                TimeStamp = reading.Timestamp.LocalDateTime,
                SystemTimeStamp = SensorViewerCommonUtils.GetHighPrecisionLocalTime()
            };

            // dataFields begins with the base fields while dataString holds only the extras, so
            // dataFields[i] for i of 1 or more matches dataString[i - 1].
            var dataFields = new List<string>();
            var dataString = new List<string>();

            dataFields.AddRange(_metadata.DataFields);

            // Extra fields are found by reflection, so a runtime reading type without
            // PerformanceCount or Properties simply adds nothing.
            if (SupportCustomProperties)
            {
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
                        // Keys found in CustomValueDictionary are replaced by their mapped display
                        // name, and other keys are kept as they are.
                        dataFields.Add(global::Win10ActionProvider.CustomeProperty.CustomValueDictionary.ContainsKey(customProp.Key) ? global::Win10ActionProvider.CustomeProperty.CustomValueDictionary[customProp.Key] : customProp.Key);
                        dataString.Add(customProp.Value.ToString());
                    }
                }
            }

            ret.DataString = dataString.ToArray();
            // The empty field list given to the constructor is replaced with the combined list,
            // and the units array is sized to match but its entries stay null.
            ret.Metadata = new[] { new Metadata(SensorType.Altimeter.ToString(), new string[0]) { DataFields = dataFields.ToArray(), DataFieldUnits = new string[dataFields.Count] } };
            return ret;
        }
    }
}
