/*
 * Wraps a WinRT OrientationSensor, opened either as the default device or by device id, and turns
 * each reading into a DeviceOrientationSensorRecord that carries a quaternion and a 3x3 rotation
 * matrix. Both InitDefault overloads store the data handler and must succeed before the property
 * methods are used, since those throw NotSupportedException while _sensor is null. Changing
 * ReadingType replaces _sensor with a new default sensor for absolute or relative readings. When a
 * handler is registered, events are stopped before the swap and restarted afterward. The
 * OrientationSensor and DataReceived overrides hand _sensor and _dataReceived to members that the
 * base class declares.
 */
using System;
using System;
using System.Collections.Generic;
using Windows.Devices.Enumeration;
using Windows.Devices.Sensors;
using Windows.Graphics.Display;
using WinRTActionProvider.Abstract;
using System.Threading.Tasks;
using SensorViewer.Common.Utils;
using WinRTActionProvider.Sensors;
using System.Reflection;
using System.Linq;
using WinRTActionProvider;
using System.Globalization;
using PelteRex.CommonResources;
using SensorViewer.Common.Enums;
using SensorViewer.Common.PropertiesViewModels;
using Win10ActionProvider;

namespace ActionManager.Win10ActionProvider.Sensors.InheritedFromWin8Sensors
{
    public class Win10OrientationSensor : WinRTOrientationBase
    {
        /// <summary>
        /// The ReadingType setting can swap this instance for another, so read the field again each
        /// time rather than keeping a copy of it.
        /// </summary>
        protected OrientationSensor _sensor;
        /// <summary>
        /// Handler given to InitDefault. When it is non-null, SetProperty stops and restarts events
        /// around a sensor swap.
        /// </summary>
        private NewSensorDataReceived _dataReceived;
        const SensorType SENSOR_TYPE = SensorType.DeviceOrientation;
        /// <summary>
        /// Gets the default orientation sensor on a thread-pool task. It throws SENSOR_INIT_FAILED
        /// when none is returned.
        /// </summary>
        public override async Task InitDefault(uint timeout, NewSensorDataReceived newSensorDataHandler)
        {
            _dataReceived = newSensorDataHandler;
            _sensor = await Task.Run(() => OrientationSensor.GetDefault()).ConfigureAwait(false);
            if (_sensor == null)
                throw new WinRTApiException(WinRTFailureReason.SENSOR_INIT_FAILED, SensorInitFailedError());
        }
        /// <summary>
        /// Opens the sensor with the given device id through GetSensorWithTimeout. Any exception
        /// during the wait or a null result becomes SENSOR_INIT_FAILED, and the object is marked as
        /// supporting multiple instances.
        /// </summary>
        public override bool InitDefault(uint timeout, DeviceInformation sensorDevice, NewSensorDataReceived newSensorDataHandler)
        {
            _dataReceived = newSensorDataHandler;
            SupportMultipleInstance = true;
            try
            {
                _sensor = GetSensorWithTimeout(OrientationSensor.FromIdAsync(sensorDevice.Id), timeout).Result;
            }
            catch (Exception)
            {
                throw new WinRTApiException(WinRTFailureReason.SENSOR_INIT_FAILED, SensorInitFailedError());
            }
            if (_sensor == null)
                throw new WinRTApiException(WinRTFailureReason.SENSOR_INIT_FAILED, SensorInitFailedError());
            return true;
        }
        public override SensorType SensorType { get { return SENSOR_TYPE; } }
        /// <summary>
        /// The WinRT class name is written out because SensorType here is DeviceOrientation, which
        /// is not the name OrientationSensor.
        /// </summary>
        public bool SupportBatchMode { get { return WinRTApiInformation.IsPropertyPresent("Windows.Devices.Sensors.OrientationSensor", "ReportLatency"); } }

        /// <summary>
        /// Uses the same layout as the compass, plus a read-only ReadingType entry. Batch entries
        /// are appended only when SupportBatchMode is true.
        /// </summary>
        public override IEnumerable<SensorViewer.Common.PropertiesViewModels.PropertyViewModel> GetAllProperties(WinRTSensorDataProvider api, GeneralSensor generalSensor)
        {
            if (_sensor == null)
                throw new NotSupportedException();
            List<PropertyViewModel> properties = new List<PropertyViewModel>()
            {
                GetSafelyReadOnlyProperty(ReadOnlySensorProperty.DeviceId, () => _sensor.DeviceId),
                GetSafelyReadOnlyProperty(ReadOnlySensorProperty.ReadingType, () => _sensor.ReadingType.ToString()),
                GetSafelyReadOnlyProperty(ReadOnlySensorProperty.MinimumReportInterval, () => _sensor.MinimumReportInterval.ToString(CultureInfo.InvariantCulture)),
                GetSafelyReadWriteProperty(ReadWriteSensorProperty.ReportInterval, () => (object)_sensor.ReportInterval, api, generalSensor),
                GetSafelyReadWriteProperty(ReadWriteSensorProperty.ReadingTransform, () => _sensor.ReadingTransform.ToString(), api, generalSensor)
            };

            if (SupportBatchMode)
            {
                if (SensorReadOnlyProperties != null)
                    properties.AddRange(SensorReadOnlyProperties);
                properties.Add(GetSafelyReadWriteProperty(ReadWriteSensorProperty.ReportLatency, () => _sensor.ReportLatency, api, generalSensor));
                properties.Add(GetSafelyReadOnlyProperty(ReadOnlySensorProperty.MaxBatchSize, () => _sensor.MaxBatchSize.ToString(CultureInfo.InvariantCulture)));
            }

            return properties;
        }
        /// <summary>
        /// ReadingType and ReadingTransform are returned as enum name strings, the form SetProperty
        /// parses. The interval and latency values are returned as they are, and unknown properties
        /// throw PROPERTY_NOT_SUPPORTED.
        /// </summary>
        public override object GetProperty(ReadWriteSensorProperty property)
        {
            if (_sensor == null)
                throw new NotSupportedException();

            switch (property)
            {
                case ReadWriteSensorProperty.ReadingTransform:
                    return _sensor.ReadingTransform.ToString();
                case ReadWriteSensorProperty.ReportInterval:
                    return _sensor.ReportInterval;
                case ReadWriteSensorProperty.ReadingType:
                    return _sensor.ReadingType.ToString();
                case ReadWriteSensorProperty.ReportLatency:
                    return _sensor.ReportLatency;
                default:
                    throw new WinRTApiException(WinRTFailureReason.PROPERTY_NOT_SUPPORTED, PropertyNotExistsErrorMessage(property.ToString()));
            }
        }
        /// <summary>
        /// Plain exceptions, including failed casts and parses, are wrapped as
        /// PROPERTY_NOT_SUPPORTED_VALUE_TYPE. WinRTApiExceptions raised inside, such as a failed
        /// reading-type swap, pass through unchanged.
        /// </summary>
        public override void SetProperty(ReadWriteSensorProperty property, object value)
        {
            if (_sensor == null)
                throw new NotSupportedException();
            try
            {
                switch (property)
                {
                    case ReadWriteSensorProperty.ReadingTransform:
                        var transform = (DisplayOrientations)Enum.Parse(typeof(DisplayOrientations), (string)value, true);
                        _sensor.ReadingTransform = transform;
                        break;
                    case ReadWriteSensorProperty.ReportInterval:
                        var reportinterval = (uint)value;
                        if (reportinterval < _sensor.MinimumReportInterval)
                            throw new Exception();
                        _sensor.ReportInterval = reportinterval;
                        break;
                    case ReadWriteSensorProperty.ReadingType:
                        // The parse ignores case. Asking for the reading type already in use
                        // returns at once, without touching events or the sensor.
                        var sensorReadingType = (SensorReadingType)Enum.Parse(typeof(SensorReadingType), (string)value, true);
                        if (sensorReadingType == _sensor.ReadingType)
                            return;
                        OrientationSensor newSensor = null;
                        if (_dataReceived != null)
                            StopEvent();
                        try
                        {
                            // Absolute maps to GetDefault and Relative to
                            // GetDefaultForRelativeReadings. Any other parsed value leaves
                            // newSensor null, and a factory that throws is handled the same way.
                            if (sensorReadingType == SensorReadingType.Absolute)
                                newSensor = OrientationSensor.GetDefault();
                            else if (sensorReadingType == SensorReadingType.Relative)
                                newSensor = OrientationSensor.GetDefaultForRelativeReadings();
                        }
                        catch
                        {
                            newSensor = null;
                        }
                        // The old sensor was already detached, so its events are restarted
                        // before the error is thrown; _sensor still holds the old instance.
                        if (newSensor == null)
                        {
                            if (_dataReceived != null)
                                StartEvent();
                            throw new WinRTApiException(WinRTFailureReason.SENSOR_INIT_FAILED, string.Format("{0} property change failed for sensor {1}. Cannot create new sensor instance for {2}.", property,SensorType,sensorReadingType));
                        }
                        // _sensor is replaced only once a new instance exists, and events are then
                        // restarted on the new instance.
                        _sensor = newSensor;
                        if (_dataReceived != null)
                            StartEvent();
                        break;
                    case ReadWriteSensorProperty.ReportLatency:
                        // Latency is capped at ReportInterval times MaxBatchSize, where
                        // MaxBatchSize is found by reflection. With an interval of 20 and a batch
                        // size of 50, a latency of 1000 passes and 1001 is refused. If either
                        // property is missing, the change fails.
                        var reportLatencyProperty = _sensor.GetType().GetProperty("ReportLatency", BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty);
                        var maxBatchSizeProperty = _sensor.GetType().GetProperty("MaxBatchSize", BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty);
                        if (reportLatencyProperty != null && maxBatchSizeProperty != null)
                        {
                            var reportLatency = (uint)value;
                            var batchSize = maxBatchSizeProperty.GetValue(_sensor, null);

                            if (reportLatency > _sensor.ReportInterval * (uint)batchSize)
                                throw new Exception();

                            reportLatencyProperty.SetValue(_sensor, reportLatency);
                        }
                        else
                            throw new Exception();
                        break;
                    default:
                        // An unknown property is reported as PROPERTY_NOT_SUPPORTED, and the first
                        // catch rethrows it unchanged.
                        throw new WinRTApiException(WinRTFailureReason.PROPERTY_NOT_SUPPORTED, PropertyNotExistsErrorMessage(property.ToString()));
                }
            }
            catch(WinRTApiException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new WinRTApiException(WinRTFailureReason.PROPERTY_NOT_SUPPORTED_VALUE_TYPE,InvalidPropertyValueErrorMessage(property,value), ex);
            }
        }
        /// <summary>
        /// The DataReceived setter writes the same field that InitDefault sets and the ReadingType
        /// swap checks.
        /// </summary>
        protected override OrientationSensor OrientationSensor { get { return _sensor; } }
        protected override NewSensorDataReceived DataReceived { get { return _dataReceived; } set { _dataReceived = value; } }

        /// <summary>
        /// Data stays empty because orientation values travel as a quaternion and a rotation
        /// matrix. DataString holds only the optional values collected below, so with
        /// SupportCustomProperties off, both the names and the strings are empty.
        /// </summary>
        protected override SensorRecord GetSensorRecord(OrientationSensorReading reading)
        {
            var sensorRecord = new SensorRecord
            {
                Data = new double[0],
                Sensor = new GeneralSensor(SensorType, SensorId, base.PersistentUniqueId) { Description = SensorType.ToString() },
                TimeStamp = reading.Timestamp.LocalDateTime,
                SystemTimeStamp = SensorViewerCommonUtils.GetHighPrecisionLocalTime()
            };

            List<string> dataFields = new List<string>();
            List<string> dataString = new List<string>();

            // PerformanceCount and the reading's Properties dictionary are found by reflection.
            // Each value found adds a name and its text together, so dataFields and dataString
            // stay the same length.
            if (SupportCustomProperties)
            {
                PropertyInfo performanceCountProperty = reading.GetType().GetProperty("PerformanceCount", BindingFlags.Instance | BindingFlags.Public);
                if (performanceCountProperty != null)
                {
                    TimeSpan? performanceCount = (TimeSpan?)performanceCountProperty.GetValue(reading, null);
                    if (performanceCount != null)
                    {
                        dataFields.Add("PerformanceCount");
                        dataString.Add(performanceCount.Value.ToString());
                    }
                }

                PropertyInfo customProperty = reading.GetType().GetProperty("Properties");
                if (customProperty != null)
                {
                    foreach (var sensorPropertyKeyValue in
                        (IReadOnlyDictionary<string, object>)customProperty.GetValue(reading, null))
                    {
                        // Keys found in CustomeProperty.CustomValueDictionary are shown by their
                        // mapped name, and other keys are used as they are.
                        dataFields.Add(CustomeProperty.CustomValueDictionary.ContainsKey(sensorPropertyKeyValue.Key) ?
                            CustomeProperty.CustomValueDictionary[sensorPropertyKeyValue.Key] :
                            sensorPropertyKeyValue.Key);
                        dataString.Add(sensorPropertyKeyValue.Value.ToString());
                    }
                }
            }

            sensorRecord.DataString = dataString.ToArray();
           
            // Metadata is built from the collected names, with a units array of matching length
            // whose entries are null.
            sensorRecord.Metadata = new Metadata[] { new Metadata(SensorType.ToString(), new string[0])
                        {DataFields = dataFields.ToArray(), DataFieldUnits = new string[dataFields.Count]}};

            // The quaternion is packed in X, Y, Z, W order.
            var quaternion = new float[] 
                { reading.Quaternion.X, reading.Quaternion.Y, reading.Quaternion.Z, reading.Quaternion.W };
            // The rotation matrix is flattened row by row into nine values, M11 first and M33
            // last.
            var rotationMatrix = new float[] 
                {reading.RotationMatrix.M11, reading.RotationMatrix.M12, reading.RotationMatrix.M13,
                    reading.RotationMatrix.M21, reading.RotationMatrix.M22, reading.RotationMatrix.M23, 
                    reading.RotationMatrix.M31, reading.RotationMatrix.M32, reading.RotationMatrix.M33};

            return new DeviceOrientationSensorRecord(sensorRecord, quaternion, rotationMatrix);
        }
    }
}
