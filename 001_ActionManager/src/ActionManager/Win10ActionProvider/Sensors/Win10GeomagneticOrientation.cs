/*
 * Exposes a Windows OrientationSensor, read in absolute mode, to the sensor viewer framework as a
 * geomagnetic orientation sensor. Either InitDefault overload stores the data callback and the
 * opened sensor in two protected fields. The property methods and GetSensorRecord all read those
 * fields, and the OrientationSensor and DataReceived overrides hand the same fields to the base
 * class. Every property method throws NotSupportedException until a sensor has been opened.
 * GetSensorRecord packs one reading into a DeviceOrientationSensorRecord holding the quaternion,
 * the rotation matrix and any extra reading properties.
 */
namespace ActionManager.Win10ActionProvider.Sensors
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Threading.Tasks;
    using PelteRex.CommonResources;
    using SensorViewer.Common;
    using SensorViewer.Common.Enums;
    using SensorViewer.Common.PropertiesViewModels;
    using SensorViewer.Common.Utils;
    using global::Win10ActionProvider;
    using static global::Win10ActionProvider.CustomeProperty;
    using Windows.Devices.Enumeration;
    using Windows.Devices.Sensors;
    using Windows.Graphics.Display;
    using WinRTActionProvider;
    using WinRTActionProvider.Abstract;
    using WinRTActionProvider.Sensors;

    /// <summary>
    /// Win10GeomagneticOrientation
    /// </summary>
    internal class Win10GeomagneticOrientation : WinRTOrientationBase
    {
        /// <summary>
        /// SensorType returns this constant, and GetSensorRecord uses it for the record's sensor
        /// identity and metadata name.
        /// </summary>
        private const SensorType SENSOR_TYPE = SensorType.GeomagneticOrientation;

        /// <summary>
        /// These fields are protected, not private, so derived classes can set them. Everything
        /// else in the class reads them.
        /// </summary>
        protected OrientationSensor _sensor;
        protected NewSensorDataReceived _dataReceived;

        /// <inheritdoc />
        public override async Task InitDefault(uint timeout, NewSensorDataReceived newSensorDataHandler)
        {
            // The handler is stored before the sensor lookup, so it stays set even when the lookup
            // fails.
            _dataReceived = newSensorDataHandler;

            // GetDefault is a synchronous call, so it runs on the thread pool to keep the caller
            // unblocked. ConfigureAwait(false) resumes without the captured context. The sensor is
            // requested in absolute reading mode with a power-efficiency goal.
            var sensor = await Task.Run(() => OrientationSensor.GetDefault(SensorReadingType.Absolute, SensorOptimizationGoal.PowerEfficiency)).ConfigureAwait(false);
            _sensor = sensor;

            // GetDefault returns null when no matching sensor exists, and that case is reported as
            // a SENSOR_INIT_FAILED WinRTApiException.
            if (_sensor == null)
            {
                throw new WinRTApiException(WinRTFailureReason.SENSOR_INIT_FAILED, SensorInitFailedError());
            }
        }

        /// <inheritdoc />
        public override bool InitDefault(uint timeout, DeviceInformation sensorDevice, NewSensorDataReceived newSensorDataHandler)
        {
            _dataReceived = newSensorDataHandler;
            // This sensor is opened by a specific device id, so it is marked as one of possibly
            // several instances.
            SupportMultipleInstance = true;

            try
            {
                // Result blocks until the lookup finishes. Any exception, including the
                // AggregateException that Result raises, is rethrown as SENSOR_INIT_FAILED.
                _sensor = this.GetSensorWithTimeout(OrientationSensor.FromIdAsync(sensorDevice.Id), timeout).Result;
            }
            catch (Exception)
            {
                throw new WinRTApiException(WinRTFailureReason.SENSOR_INIT_FAILED, SensorInitFailedError());
            }


            // A lookup that finishes without a sensor is also a failure. The method returns true
            // only when a sensor was opened.
            if (_sensor == null)
            {
                throw new WinRTApiException(WinRTFailureReason.SENSOR_INIT_FAILED, SensorInitFailedError());
            }

            return true;
        }

        /// <inheritdoc />
        public override SensorType SensorType => SENSOR_TYPE;

        /// <summary>
        /// Checks at runtime whether the OrientationSensor type has a ReportLatency property. The
        /// enum member's ToString() is used as the property name, so that name must match the
        /// Windows property.
        /// </summary>
        public bool SupportBatchMode => WinRTApiInformation.IsPropertyPresent("Windows.Devices.Sensors.OrientationSensor", ReadWriteSensorProperty.ReportLatency.ToString());

        /// <inheritdoc />
        public override IEnumerable<PropertyViewModel> GetAllProperties(WinRTSensorDataProvider api, GeneralSensor generalSensor)
        {
            if (_sensor == null) throw new NotSupportedException();

            // Every platform sensor gets these five properties. Each value is supplied as a
            // lambda, so it is read inside the GetSafely helper rather than here.
            var returnValue = new List<PropertyViewModel>
            {
                GetSafelyReadOnlyProperty(ReadOnlySensorProperty.DeviceId, () => _sensor.DeviceId),
                GetSafelyReadOnlyProperty(ReadOnlySensorProperty.ReadingType, () => _sensor.ReadingType.ToString()),
                GetSafelyReadOnlyProperty(ReadOnlySensorProperty.MinimumReportInterval, () => _sensor.MinimumReportInterval.ToString(CultureInfo.InvariantCulture)),
                GetSafelyReadWriteProperty(ReadWriteSensorProperty.ReportInterval, () => _sensor.ReportInterval, api, generalSensor),
                GetSafelyReadWriteProperty(ReadWriteSensorProperty.ReadingTransform, () => _sensor.ReadingTransform.ToString(), api, generalSensor),
            };

            // The batch-related entries, together with SensorReadOnlyProperties, are added only
            // when ReportLatency exists on this platform.
            if (SupportBatchMode)
            {
                if (SensorReadOnlyProperties != null)
                {
                    returnValue.AddRange(SensorReadOnlyProperties);
                }

                returnValue.Add(GetSafelyReadWriteProperty(ReadWriteSensorProperty.ReportLatency, () => _sensor.ReportLatency, api, generalSensor));
                returnValue.Add(GetSafelyReadOnlyProperty(ReadOnlySensorProperty.MaxBatchSize, () => _sensor.MaxBatchSize.ToString(CultureInfo.InvariantCulture)));
            }

            return returnValue;
        }

        /// <inheritdoc />
        public override object GetProperty(ReadWriteSensorProperty property)
        {
            if (_sensor == null) throw new NotSupportedException();

            // Only three properties can be read. ReadingTransform is returned as a string, which
            // is the same form SetProperty parses back.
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
        /// <inheritdoc />
        public override void SetProperty(ReadWriteSensorProperty property, object value)
        {
            if (_sensor == null) throw new NotSupportedException();

            // Any failure other than a WinRTApiException is rewrapped as
            // PROPERTY_NOT_SUPPORTED_VALUE_TYPE, carrying the property, the value and the inner
            // exception.
            try
            {
                switch (property)
                {
                    case ReadWriteSensorProperty.ReadingTransform:
                        // The value must be a string and is parsed case-insensitively, so
                        // "landscape" yields DisplayOrientations.Landscape. A non-string value
                        // fails the cast, and an unknown name fails the parse. Both end in the
                        // wrapper below.
                        var readingTransform = (DisplayOrientations)Enum.Parse(typeof(DisplayOrientations), (String)value, true);
                        _sensor.ReadingTransform = readingTransform;
                        break;
                    case ReadWriteSensorProperty.ReportInterval:
                        // Unboxing needs an exact uint, so a boxed int fails here. Values below
                        // MinimumReportInterval are rejected.
                        var reportInterval = (UInt32)value;
                        if (reportInterval < _sensor.MinimumReportInterval)
                        {
                            throw new Exception();
                        }
                        _sensor.ReportInterval = reportInterval;
                        break;
                    case ReadWriteSensorProperty.ReportLatency:
                        // ReportLatency and MaxBatchSize are looked up by reflection, and the
                        // value is rejected if either is missing.
                        var reportLatencyProp = _sensor.GetType().GetProperty("ReportLatency", BindingFlags.SetProperty | BindingFlags.Public | BindingFlags.Instance);
                        var batchSizeProp = _sensor.GetType().GetProperty("MaxBatchSize", BindingFlags.GetProperty | BindingFlags.Public | BindingFlags.Instance);
                        if (reportLatencyProp != null && batchSizeProp != null)
                        {
                            var reportLatency = (UInt32)value;
                            object maxBatch = batchSizeProp.GetValue(_sensor, null);
                            // Latency may not exceed ReportInterval times MaxBatchSize. For
                            // example, with an interval of 16 and a batch size of 10 the limit is
                            // 160, so 200 is rejected.
                            if (reportLatency > _sensor.ReportInterval * (UInt32)maxBatch)
                            {
                                throw new Exception();
                            }
                            reportLatencyProp.SetValue(_sensor, reportLatency);
                        }
                        else
                        {
                            throw new Exception();
                        }
                        break;
                    default:
                        throw new WinRTApiException(WinRTFailureReason.PROPERTY_NOT_SUPPORTED, PropertyNotExistsErrorMessage(property.ToString()));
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

        /// <summary>
        /// Hands the opened sensor to the base class.
        /// </summary>
        protected override OrientationSensor OrientationSensor => _sensor;

        protected override NewSensorDataReceived DataReceived
        {
            get { return _dataReceived; }
            set { _dataReceived = value; }
        }

        protected override SensorRecord GetSensorRecord(OrientationSensorReading reading)
        {
            // Data is left empty because the orientation values travel separately in the
            // DeviceOrientationSensorRecord.
            var sensorRecord = new SensorRecord()
            {
                Data = new double[0],
                Sensor = new GeneralSensor(SensorType, SensorId, PersistentUniqueId)
                {
                    Description = SensorType.ToString()
                },
                TimeStamp = reading.Timestamp.LocalDateTime,
                SystemTimeStamp = SensorViewerCommonUtils.GetHighPrecisionLocalTime(),
            };
            var dataStringList = new List<String>();
            var dataFieldList = new List<String>();

            // The field names and value strings are appended in step, so DataFields[i] names
            // DataString[i].
            if (SupportCustomProperties)
            {
                var performanceProp = reading.GetType().GetProperty("PerformanceCount", BindingFlags.Public | BindingFlags.Instance);
                if (performanceProp != null)
                {
                    var performanceCount = (TimeSpan?)performanceProp.GetValue(reading, null);
                    if (performanceCount != null)
                    {
                        dataFieldList.Add("PerformanceCount");
                        dataStringList.Add(performanceCount.Value.ToString());
                    }
                }

                var readingListProp = reading.GetType().GetProperty("Properties");
                if (readingListProp != null)
                {
                    // Each custom key is shown under its CustomValueDictionary name when one
                    // exists, and under the raw key otherwise.
                    foreach (var customData in (IReadOnlyDictionary<String, Object>)readingListProp.GetValue(reading, null))
                    {
                        dataFieldList.Add(CustomValueDictionary.ContainsKey(customData.Key)
                            ? CustomValueDictionary[customData.Key]
                            : customData.Key);
                        dataStringList.Add(customData.Value.ToString());
                    }
                }
            }

            sensorRecord.DataString = dataStringList.ToArray();
            // DataFieldUnits gets one entry per field, and every entry is null.
            sensorRecord.Metadata = new[]
            {
                new Metadata(SensorType.ToString(), new string[0])
                {
                    DataFields = dataFieldList.ToArray(),
                    DataFieldUnits = new string[dataFieldList.Count],
                }
            };

            // The quaternion is stored in X, Y, Z, W order.
            var quaternion = new float[]
            {
                reading.Quaternion.X,
                reading.Quaternion.Y,
                reading.Quaternion.Z,
                reading.Quaternion.W,
            };

            // Despite its name, this array holds the nine rotation-matrix entries in row-major
            // order, M11 through M33.
            var yawPitchRoll = new float[]
            {
                reading.RotationMatrix.M11,
                reading.RotationMatrix.M12,
                reading.RotationMatrix.M13,
                reading.RotationMatrix.M21,
                reading.RotationMatrix.M22,
                reading.RotationMatrix.M23,
                reading.RotationMatrix.M31,
                reading.RotationMatrix.M32,
                reading.RotationMatrix.M33,
            };

            return new DeviceOrientationSensorRecord(sensorRecord, quaternion, yawPitchRoll);
        }
    }
}
