/*
 * Wraps a WinRT Compass, opened by device id, so the viewer can read and change its settings and
 * receive its readings. InitDefault opens the device and stores the data handler. The property
 * methods read and change settings on the opened sensor, and GetSensorRecord turns each reading
 * into a SensorRecord. All property methods need InitDefault to have set _sensor first, and they
 * throw NotSupportedException while it is null. The batch settings ReportLatency and MaxBatchSize
 * are offered only when the platform reports ReportLatency on the Compass type, and extra reading
 * fields are added only when SupportCustomProperties is set.
 */
using System;
using System.Collections.Generic;
using PelteRex.CommonResources;
using SensorViewer.Common.Enums;
using SensorViewer.Common.PropertiesViewModels;
using SensorViewer.Common.Utils;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Windows.Devices.Enumeration;
using Windows.Devices.Sensors;
using Windows.Graphics.Display;
using WinRTActionProvider;
using Windows.Graphics.Display;
using WinRTActionProvider.Abstract;
using WinRTActionProvider.Sensors;
using Win10ActionProvider;

namespace ActionManager.Win10ActionProvider.Sensors.InheritedFromWin8Sensors
{
    public class Win10Compass : WinRTCompass
    {
        const SensorType SENSOR_TYPE = SensorType.Compass;

        /// <summary>
        /// Names and units of the three heading fields. GetSensorRecord copies these names as the
        /// first data fields of every record.
        /// </summary>
        private readonly Metadata _metadata =
            new Metadata(SENSOR_TYPE.ToString(), new[] {"HeadingMagneticNorth", "HeadingTrueNorth", "HeadingAccuracy"})
            {
                DataFieldUnits =
                    new[]
                    {
                        "degree",
                        "degree",
                        "degree"
                    }
            };

        /// <summary>
        /// Opens the compass whose id is sensorDevice.Id, waiting through GetSensorWithTimeout and
        /// blocking on Result. Any exception from the wait and a null sensor both become a
        /// SENSOR_INIT_FAILED WinRTApiException, so a true return means _sensor is set.
        /// </summary>
        public override bool InitDefault(uint timeout, DeviceInformation sensorDevice, NewSensorDataReceived newSensorDataHandler)
        {
            _dataReceived = newSensorDataHandler;
            SupportMultipleInstance = true;
            try
            {
                _sensor = GetSensorWithTimeout(Compass.FromIdAsync(sensorDevice.Id), timeout).Result;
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
        /// The WinRT type name is built from the enum name, so SensorType.Compass gives
        /// Windows.Devices.Sensors.Compass.
        /// </summary>
        public bool SupportBatchMode { get { return WinRTApiInformation.IsPropertyPresent("Windows.Devices.Sensors."+SensorType.ToString(), "ReportLatency"); } }

        /// <summary>
        /// Builds the property list shown for this sensor. The getters are passed as lambdas to the
        /// GetSafely helpers, not read here. ReportLatency and MaxBatchSize are appended only when
        /// SupportBatchMode is true, after any SensorReadOnlyProperties.
        /// </summary>
        public override IEnumerable<SensorViewer.Common.PropertiesViewModels.PropertyViewModel> GetAllProperties(WinRTSensorDataProvider api, GeneralSensor generalSensor)
        {
            if (_sensor == null)
                throw new NotSupportedException();
            List<PropertyViewModel> properties = new List<PropertyViewModel>()
            {
                GetSafelyReadOnlyProperty(ReadOnlySensorProperty.DeviceId, () => _sensor.DeviceId),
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
        /// ReadingTransform comes back as its enum name string, which is the form SetProperty
        /// parses. Any other property not listed throws PROPERTY_NOT_SUPPORTED.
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
                case ReadWriteSensorProperty.ReportLatency:
                    return _sensor.ReportLatency;
                default:
                    throw new WinRTApiException(WinRTFailureReason.PROPERTY_NOT_SUPPORTED, PropertyNotExistsErrorMessage(property.ToString()));
            }
        }
        /// <summary>
        /// Each failure inside the switch is turned into a PROPERTY_NOT_SUPPORTED_VALUE_TYPE
        /// WinRTApiException by the second catch. That covers a wrong value type in a cast, an
        /// unknown enum name, and a rule broken and thrown as a plain Exception.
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
                        // The value must be a string, and parsing ignores case, so "landscape" and
                        // "Landscape" give the same DisplayOrientations value.
                        var transform = (DisplayOrientations)Enum.Parse(typeof(DisplayOrientations), (string)value, true);
                        _sensor.ReadingTransform = transform;
                        break;
                    case ReadWriteSensorProperty.ReportInterval:
                        var reportinterval = (uint)value;
                        // An interval below the device minimum is refused. With a minimum of 16, a
                        // value of 10 fails and 16 is accepted.
                        if (reportinterval < _sensor.MinimumReportInterval)
                            throw new Exception();
                        _sensor.ReportInterval = reportinterval;
                        break;
                    case ReadWriteSensorProperty.ReportLatency:
                        // ReportLatency and MaxBatchSize are looked up by reflection. If either
                        // one is missing, the change fails.
                        var reportLatencyProperty = _sensor.GetType().GetProperty("ReportLatency", BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty);
                        var maxBatchSizeProperty = _sensor.GetType().GetProperty("MaxBatchSize", BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty);
                        if (reportLatencyProperty != null && maxBatchSizeProperty != null)
                        {
                            var reportLatency = (uint)value;
                            var batchSize = maxBatchSizeProperty.GetValue(_sensor, null);

                            // Latency may not exceed the interval times the batch size. With
                            // ReportInterval 16 and MaxBatchSize 100 the limit is 1600, so 2000 is
                            // refused.
                            if (reportLatency > _sensor.ReportInterval * (uint)batchSize)
                                throw new Exception();

                            reportLatencyProperty.SetValue(_sensor, reportLatency);
                        }
                        else
                            throw new Exception();
                        break;
                    default:
                        throw new WinRTApiException(WinRTFailureReason.PROPERTY_NOT_SUPPORTED_VALUE_TYPE, InvalidPropertyValueErrorMessage(property, value));
                }
            }
            catch (WinRTApiException)
            {
                // Errors that are already WinRTApiExceptions, such as the default case, pass
                // through without being wrapped again.
                throw;
            }
            catch (Exception ex)
            {
                throw new WinRTApiException(WinRTFailureReason.PROPERTY_NOT_SUPPORTED_VALUE_TYPE, InvalidPropertyValueErrorMessage(property, value), ex);
            }
        }

        /// <summary>
        /// Data holds the magnetic and true-north headings, and a missing true-north heading is
        /// stored as 0. Accuracy goes into DataString as text, while the field names start with all
        /// three names from _metadata.
        /// </summary>
        protected override SensorRecord GetSensorRecord(CompassReading reading)
        {      
            var headingAccuracy = reading.HeadingAccuracy;
            var headingMagneticNarth = reading.HeadingMagneticNorth;
            var headingTrueNorth = reading.HeadingTrueNorth ?? 0;

            var sensorRecord = new SensorRecord
            {
                Data = new[] { headingMagneticNarth, headingTrueNorth },
                Sensor = new GeneralSensor(SensorType, SensorId, base.PersistentUniqueId) { Description = SENSOR_TYPE.ToString() },
                TimeStamp = reading.Timestamp.LocalDateTime,
                SystemTimeStamp = SensorViewerCommonUtils.GetHighPrecisionLocalTime()
            };

            var dataFields = new List<string>();
            var dataString = new List<string>();
            dataFields.AddRange(_metadata.DataFields);
            dataString.Add(headingAccuracy.ToString());

            // PerformanceCount and the reading's Properties dictionary are found by reflection, so
            // readings without them add nothing. Each value found adds a name to dataFields and
            // its text to dataString together.
            if (SupportCustomProperties)
            {
                PropertyInfo performanceCountProperty 
                    = reading.GetType().GetProperty("PerformanceCount", BindingFlags.Instance | BindingFlags.Public);
                if (performanceCountProperty != null)
                {
                    TimeSpan? performanceCount
                        = (TimeSpan?)performanceCountProperty.GetValue(reading, null);
                    if (performanceCount != null)
                    {
                        dataFields.Add("PerformanceCount");
                        dataString.Add(performanceCount.Value.ToString());
                    }
                }

                PropertyInfo customProperty
                    = reading.GetType().GetProperty("Properties");
                if (customProperty != null)
                {
                    foreach (var sensorPropertyKeyValue in
                        (IReadOnlyDictionary<string, object>)customProperty.GetValue(reading, null))
                    {
                        // Keys found in CustomeProperty.CustomValueDictionary are shown by their
                        // mapped name, and other keys are used as they are.
                        dataFields.Add(CustomeProperty.CustomValueDictionary.ContainsKey(sensorPropertyKeyValue.Key)?
                            CustomeProperty.CustomValueDictionary[sensorPropertyKeyValue.Key] : 
                            sensorPropertyKeyValue.Key);
                        dataString.Add(sensorPropertyKeyValue.Value.ToString());
                    }
                }
            }

            sensorRecord.DataString = dataString.ToArray();
            // Metadata is rebuilt for each reading from the collected names, with a units array of
            // the same length whose entries are null.
            sensorRecord.Metadata = new Metadata[] { new Metadata(SENSOR_TYPE.ToString(), new string[0]) 
                        {DataFields = dataFields.ToArray(), DataFieldUnits = new string[dataFields.Count]}};
            return sensorRecord;
        }
    }

}
