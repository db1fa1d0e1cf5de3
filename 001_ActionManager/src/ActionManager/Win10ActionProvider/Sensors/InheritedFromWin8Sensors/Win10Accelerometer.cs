/*
 * Wraps a Windows accelerometer for the sensor viewer. One of two init paths gets the device and
 * stores the data callback. After that, property reads and writes go straight to the held
 * Accelerometer, and each reading becomes a SensorRecord with the three axes plus any optional
 * extras found at runtime. Every property method needs a successful init first and throws
 * NotSupportedException while _sensor is null. Init failures, rejected values and unknown
 * properties all surface as WinRTApiException with a failure reason. The device and callback are
 * exposed to the base class through the AccelerometerSensor and DataReceived overrides.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Threading.Tasks;
using PelteRex.CommonResources;
using SensorViewer.Common.Enums;
using SensorViewer.Common.PropertiesViewModels;
using SensorViewer.Common.Utils;
using Win10ActionProvider;
using WinRTActionProvider;
using WinRTActionProvider.Abstract;
using WinRTActionProvider.Sensors;
using Windows.Devices.Sensors;
using Windows.Graphics.Display;


namespace ActionManager.Win10ActionProvider.Sensors.InheritedFromWin8Sensors
{
    /// <summary>
    /// Win10 provider <see cref="Accelerometer"/> implementation for Win10 usage
    /// </summary>
    public class Win10Accelerometer : WinRTAccelerometerBase
    {
        private const SensorType SENSOR_TYPE = SensorType.Accelerometer;

      

        /// <summary>
        /// sensor instance
        /// </summary>
        protected Accelerometer _sensor;

        /// <summary>
        /// Callback to invoke when new data is available
        /// </summary>
        protected NewSensorDataReceived _dataReceived;


        #region Override methods and properties

        /// <summary>
        /// Init default Win10 Accelerometer sensor
        /// </summary>
        /// <param name="timeout">init timeout</param>
        /// <param name="newSensorDataHandler">new sensor data event</param>
        /// <returns>succeed or not</returns>
        public override async Task InitDefault(uint timeout, NewSensorDataReceived newSensorDataHandler)
        {
            // The handler is stored before the device is looked up, so it stays set even when no
            // accelerometer is found and the method throws.
            _dataReceived = newSensorDataHandler;

            // GetDefault runs on a thread-pool thread, and ConfigureAwait(false) lets the rest of
            // the method resume on any thread rather than on the caller's context.
            _sensor = await Task.Run(() => Accelerometer.GetDefault()).ConfigureAwait(false);

            // A null result means the system has no default accelerometer; it becomes a
            // SENSOR_INIT_FAILED exception rather than a silent null.
            if (_sensor == null)
            {
                throw new WinRTApiException(WinRTFailureReason.SENSOR_INIT_FAILED, SensorInitFailedError());
            }
        }

        /// <summary>
        /// Init specific Win10 Accelerometer sensor instance
        /// </summary>
        /// <param name="timeout">init timeout</param>
        /// <param name="sensorDevice">specific sensor device</param>
        /// <param name="newSensorDataHandler">new sensor data event</param>
        /// <returns>succeed or not</returns>
        public override bool InitDefault(uint timeout, Windows.Devices.Enumeration.DeviceInformation sensorDevice, NewSensorDataReceived newSensorDataHandler)
        {
            _dataReceived = newSensorDataHandler;
            // Marks this instance as bound to a specific device, which makes GetAllProperties
            // append SensorReadOnlyProperties.
            SupportMultipleInstance = true;
            try
            {
                // Passes timeout to GetSensorWithTimeout and blocks on Result; any exception on
                // the way, including one wrapped by Result, is reported as SENSOR_INIT_FAILED.
                _sensor = GetSensorWithTimeout(Accelerometer.FromIdAsync(sensorDevice.Id), timeout).Result;
            }
            catch (Exception)
            {
                throw new WinRTApiException(WinRTFailureReason.SENSOR_INIT_FAILED, SensorInitFailedError());
            }

            // A lookup that completes without an exception can still yield null, so that case is
            // checked apart from the catch above.
            if (_sensor == null)
            {
                throw new WinRTApiException(WinRTFailureReason.SENSOR_INIT_FAILED, SensorInitFailedError());
            }
            return true;
        }

        /// <summary>
        /// Gets sensor type
        /// </summary>
        public override SensorType SensorType
        {
            get { return SENSOR_TYPE; }
        }

        /// <summary>
        /// Gets whether the sensor supports batch modes.
        /// </summary>
        public bool SupportBatchMode
        {
            // Checks the Accelerometer type at runtime for a ReportLatency property, the batching
            // setting, instead of assuming it exists on every system.
            get { return global::Win10ActionProvider.WinRTApiInformation.IsPropertyPresent("Windows.Devices.Sensors.Accelerometer", "ReportLatency"); }
        }

        /// <summary>
        /// Get sensor all properties
        /// </summary>
        /// <param name="api">sensor data provider</param>
        /// <param name="generalSensor">general sensor</param>
        /// <returns>property view model list</returns>
        public override IEnumerable<PropertyViewModel> GetAllProperties(WinRTSensorDataProvider api, GeneralSensor generalSensor)
        {
            if (_sensor == null)
            {
                throw new NotSupportedException();
            }

            // Numbers are formatted with the invariant culture so they do not vary by locale.
            // ReadingTransform is listed as its enum name, the same text form that SetProperty
            // parses back.
            var properties = new List<PropertyViewModel>
            {
                GetSafelyReadOnlyProperty(ReadOnlySensorProperty.DeviceId, () => _sensor.DeviceId),
                GetSafelyReadOnlyProperty(ReadOnlySensorProperty.MaxBatchSize, () => _sensor.MaxBatchSize.ToString(CultureInfo.InvariantCulture)),
                GetSafelyReadOnlyProperty(ReadOnlySensorProperty.MinimumReportInterval, () => _sensor.MinimumReportInterval.ToString(CultureInfo.InvariantCulture)),
                GetSafelyReadWriteProperty(ReadWriteSensorProperty.ReportInterval, () => _sensor.ReportInterval, api, generalSensor),
                GetSafelyReadWriteProperty(ReadWriteSensorProperty.ReportLatency, () => _sensor.ReportLatency, api, generalSensor),
                GetSafelyReadWriteProperty(ReadWriteSensorProperty.ReadingTransform, () => _sensor.ReadingTransform.ToString(), api, generalSensor)
            };

            // Extra read-only properties are added only for device-specific instances; after the
            // default-device init they are left out even when present.
            if (SupportMultipleInstance && SensorReadOnlyProperties != null)
            {
                properties.AddRange(SensorReadOnlyProperties);
            }

            return properties;
        }

        /// <summary>
        /// Gets one sensor property
        /// </summary>
        /// <param name="property">property enumeration</param>
        /// <returns>specific property value</returns>
        public override object GetProperty(ReadWriteSensorProperty property)
        {
            if (_sensor == null)
            {
                throw new NotSupportedException();
            }

            // Only the three writable properties can be read here; ReadingTransform comes back as
            // text, while the two intervals come back as raw uint milliseconds.
            switch (property)
            {
                case ReadWriteSensorProperty.ReadingTransform:
                    return _sensor.ReadingTransform.ToString();
                case ReadWriteSensorProperty.ReportInterval:
                    return _sensor.ReportInterval;
                case ReadWriteSensorProperty.ReportLatency:
                    return _sensor.ReportLatency;
                default:
                    throw new WinRTApiException(WinRTFailureReason.PROPERTY_NOT_SUPPORTED, PropertyNotExistsErrorMessage(property.ToString()));
            }
        }

        /// <summary>
        /// Set value to spectific sensor property
        /// </summary>
        /// <param name="property">writable property</param>
        /// <param name="value">value need be set</param>
        public override void SetProperty(ReadWriteSensorProperty property, object value)
        {
            if (_sensor == null)
            {
                throw new NotSupportedException();
            }

            // Any failure inside the switch, including a bad cast of value, becomes
            // PROPERTY_NOT_SUPPORTED_VALUE_TYPE with the original kept as the inner exception.
            try
            {
                switch (property)
                {
                    case ReadWriteSensorProperty.ReadingTransform:
                        // value must be a string naming a DisplayOrientations member, matched
                        // case-insensitively, so "landscape" works. A non-string throws
                        // InvalidCastException and an unknown name throws ArgumentException, and
                        // both are wrapped below.
                        var valueToSet = (DisplayOrientations)Enum.Parse(typeof(DisplayOrientations), (string)value, true);
                        _sensor.ReadingTransform = valueToSet;
                        break;
                    case ReadWriteSensorProperty.ReportInterval:
                        // Unboxing needs exactly a boxed uint, so a boxed int such as 50 throws
                        // InvalidCastException even though the number fits. With
                        // MinimumReportInterval 16, a value of 10 is rejected and 16 is accepted.
                        uint interval = (uint)value;
                        if (interval < _sensor.MinimumReportInterval)
                        {
                            throw new Exception();
                        }

                        _sensor.ReportInterval = interval;
                        break;
                    case ReadWriteSensorProperty.ReportLatency:
                        uint latency = (uint)value;
                        // Latency is capped at what one full batch covers. With ReportInterval 20
                        // and MaxBatchSize 50 the limit is 1000, so 1200 is rejected; when
                        // MaxBatchSize is 0, any latency above 0 is rejected.
                        if (latency > (_sensor.ReportInterval * _sensor.MaxBatchSize))
                        {
                            throw new Exception();
                        }

                        _sensor.ReportLatency = latency;
                        break;
                    default:
                        throw new WinRTApiException(WinRTFailureReason.PROPERTY_NOT_SUPPORTED_VALUE_TYPE, InvalidPropertyValueErrorMessage(property, value));
                }
            }
            catch (WinRTApiException)
            {
                // Lets the WinRTApiException from the default case pass unchanged, since the
                // general catch below would otherwise wrap it a second time.
                throw;
            }
            catch (Exception ex)
            {
                throw new WinRTApiException(WinRTFailureReason.PROPERTY_NOT_SUPPORTED_VALUE_TYPE, InvalidPropertyValueErrorMessage(property, value), ex);
            }
        }

        /// <summary>
        /// Gets accelerometer sensor
        /// </summary>
        protected override Accelerometer AccelerometerSensor
        {
            get { return _sensor; }
        }

        /// <summary>
        /// Gets callback to invoke when new data is available
        /// </summary>
        protected override NewSensorDataReceived DataReceived
        {
            get
            {
                return this._dataReceived;
            }
            set
            {
                this._dataReceived = value;
            }
        }

        /// <summary>
        /// Gets Sensorrecord
        /// </summary>
        /// <param name="reading">sensor reading</param>
        /// <returns>sensor record</returns>
        protected override SensorRecord GetSensorRecord(AccelerometerReading reading)
        {
            // Data holds the three axes in X, Y, Z order, in g as the device reports them.
            // TimeStamp is the device timestamp in local time, while SystemTimeStamp is the host
            // clock when the record is built.
            var record = new SensorRecord
            {
                Data = new[]
                {
                    reading.AccelerationX,
                    reading.AccelerationY,
                    reading.AccelerationZ
                },

                Sensor = new GeneralSensor(SensorType, SensorId, PersistentUniqueId)
                {
                    Description = SensorType.ToString(),
                },

                TimeStamp = reading.Timestamp.LocalDateTime,
                SystemTimeStamp = SensorViewerCommonUtils.GetHighPrecisionLocalTime()
            };



            // metadataDataFields starts with the base metadata fields and grows with each extra.
            // dataString holds only the extras, so the first extra value pairs with the first
            // field after the base ones.
            var metadataDataFields = new List<string>();
            var dataString = new List<string>();
            metadataDataFields.AddRange(this.GetMetadata().DataFields);

            //add custom properties
            if (this.SupportCustomProperties)
            {

                // Looked up by reflection so the code still works where the reading type lacks
                // PerformanceCount; a missing property gives null and is skipped, as is a null
                // value.
                PropertyInfo timesProperty = reading.GetType().GetProperty("PerformanceCount", BindingFlags.Instance | BindingFlags.Public);
                if (timesProperty != null)
                {
                    var timesPropertyValue = (TimeSpan?)timesProperty.GetValue(reading, null);
                    if (timesPropertyValue != null)
                    {
                        metadataDataFields.Add("PerformanceCount");
                        dataString.Add(timesPropertyValue.Value.ToString());
                    }
                }


                // Properties is optional in the same way. Each key appears under its display name
                // from CustomValueDictionary when one is mapped, otherwise under the raw key, and
                // its value is stored as text.
                PropertyInfo propertiesProperty = reading.GetType().GetProperty("Properties");
                if (propertiesProperty != null)
                {
                    var propertiesPropertyValue = (IReadOnlyDictionary<string, object>)propertiesProperty.GetValue(reading, null);

                    foreach (var keyValuePair in propertiesPropertyValue)
                    {
                        metadataDataFields.Add(CustomeProperty.CustomValueDictionary.ContainsKey(keyValuePair.Key) ? CustomeProperty.CustomValueDictionary[keyValuePair.Key] : keyValuePair.Key);
                        dataString.Add(keyValuePair.Value.ToString());
                    }
                }

            }
           
            record.DataString = dataString.ToArray();
            // Metadata is rebuilt for each record so it lists the extras actually found;
            // DataFieldUnits is a new array of nulls with one slot per field.
            record.Metadata = new[] {
                 new Metadata(SensorType.ToString())
                {
                    DataFields = metadataDataFields.ToArray(),
                    DataFieldUnits = new string[metadataDataFields.Count]
                }
            };

            return record;
        }
        #endregion  //Override methods and properties
    }
}
