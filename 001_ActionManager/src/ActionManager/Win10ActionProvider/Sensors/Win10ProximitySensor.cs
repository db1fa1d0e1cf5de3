/*
 * Wraps a Windows proximity sensor. An init path stores the device and the data callback. Readings
 * then come either from Poll, which calls GetCurrentReading, or from the ReadingChanged event, and
 * both routes build the same kind of SensorRecord. The sensor exposes only read-only properties,
 * so GetProperty and SetProperty throw for every input. StartEvent adds the event subscription and
 * Clear removes it.
 */
namespace ActionManager.Win10ActionProvider.Sensors
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Reflection;
    using System.Threading.Tasks;
    using global::Win10ActionProvider;
    using PelteRex.CommonResources;
    using SensorViewer.Common.Enums;
    using SensorViewer.Common.PropertiesViewModels;
    using SensorViewer.Common.Utils;
    using WinRTActionProvider;
    using WinRTActionProvider.Abstract;
    using Windows.Devices.Sensors;


    public class Win10ProximitySensor : WinRTSensor
    {
        /// <summary>
        /// Base field names and units for this sensor; only the names are reused in each record,
        /// whose units array is rebuilt empty.
        /// </summary>
        private readonly Metadata _metadata = new Metadata(SensorType.Proximity.ToString(), new[] { "DistanceInMillimeters", "IsDetected" })
        {
            DataFieldUnits = new[] { "mm", "binary" }
        };

        private const SensorType SENSOR_TYPE = SensorType.Proximity;

        private ProximitySensor _sensor;

        private NewSensorDataReceived _dataReceived;

        #region Override methods

        public override bool InitDefault(uint timeout, Windows.Devices.Enumeration.DeviceInformation sensorDevice, NewSensorDataReceived newSensorDataHandler)
        {
            _dataReceived = newSensorDataHandler;
            // Set only on this init path; the overload that takes a ProximitySensor leaves it
            // untouched.
            SupportMultipleInstance = true;
            try
            {
                // FromId looks the device up synchronously; an exception from it becomes
                // SENSOR_INIT_FAILED, and a null result is checked below.
                _sensor = ProximitySensor.FromId(sensorDevice.Id);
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

        public override SensorType SensorType
        {
            get { return SENSOR_TYPE; }
        }

        public override IEnumerable<PropertyViewModel> GetAllProperties(WinRTSensorDataProvider api, GeneralSensor generalSensor)
        {
            if (_sensor == null)
            {
                throw new NotSupportedException();
            }

            // Min and max range are nullable on the device and show as Unknown when it does not
            // report them.
            List<PropertyViewModel> properties = new List<PropertyViewModel>
            {
                GetSafelyReadOnlyProperty(ReadOnlySensorProperty.DeviceId, () => _sensor.DeviceId),
                GetSafelyReadOnlyProperty(
                    ReadOnlySensorProperty.MinDistanceInMillimeters,
                    () => _sensor.MinDistanceInMillimeters != null ? _sensor.MinDistanceInMillimeters.Value.ToString(CultureInfo.InvariantCulture) : "Unknown"),
                GetSafelyReadOnlyProperty(
                    ReadOnlySensorProperty.MaxDistanceInMillimeters,
                    () => _sensor.MaxDistanceInMillimeters != null ? _sensor.MaxDistanceInMillimeters.Value.ToString(CultureInfo.InvariantCulture) : "Unknown")
            };

            // Unlike the accelerometer, extra read-only properties are appended whenever present,
            // whichever init path was used.
            if (SensorReadOnlyProperties != null)
            {
                properties.AddRange(SensorReadOnlyProperties);
            }

            return properties;
        }

        public override object GetProperty(ReadWriteSensorProperty property)
        {
            // Proximity has no writable properties, so every request fails with
            // PROPERTY_NOT_SUPPORTED, including the ones the accelerometer handles.
            throw new WinRTApiException(WinRTFailureReason.PROPERTY_NOT_SUPPORTED, PropertyNotExistsErrorMessage(property.ToString()));
        }

        public override void SetProperty(ReadWriteSensorProperty property, object value)
        {
            throw new WinRTApiException(WinRTFailureReason.PROPERTY_NOT_SUPPORTED, PropertyNotExistsErrorMessage(property.ToString()));
        }

        protected override SensorRecord Poll(uint timeout)
        {
            // Reads the latest value on demand; a null reading becomes READING_NULL instead of an
            // empty record.
            ProximitySensorReading reading = _sensor.GetCurrentReading();
            if (reading == null)
            {
                throw new WinRTApiException(WinRTFailureReason.READING_NULL, GetReadingNullError());
            }

            return GetSensorRecord(reading);
        }

        public override bool StartEvent()
        {
            if (_sensor == null)
            {
                return false;
            }


            // Calling this twice subscribes twice, and each reading is then delivered twice.
            _sensor.ReadingChanged += ReadingChanged;
            return true;
        }

        protected override void Clear()
        {
            // Removes the handler that StartEvent added; each call removes one subscription.
            _sensor.ReadingChanged -= ReadingChanged;
        }
        #endregion //Override methods

        public override Task InitDefault(uint timeout, NewSensorDataReceived newSensorDataHandler)
        {
            // The default-device path is not offered for this sensor; callers pass a
            // ProximitySensor or a DeviceInformation instead.
            throw new NotSupportedException("Use InitDefault(ProximitySensor)");
        }

        public void InitDefault(ProximitySensor proximitySensor, NewSensorDataReceived newSensorDataHandler)
        {
            // Takes the given sensor as is, with no null check. A null sensor makes later property
            // calls throw NotSupportedException and makes StartEvent return false.
            _sensor = proximitySensor;
            _dataReceived = newSensorDataHandler;
        }

        #region Private methods

        private void ReadingChanged(ProximitySensor sender, ProximitySensorReadingChangedEventArgs e)
        {
            // With no callback set, the reading is dropped. Otherwise the callback gets the
            // record, null and the default SensorEventType.
            if (_dataReceived != null)
            {
                _dataReceived(GetSensorRecord(e.Reading), null, default(SensorEventType));
            }
        }

        protected SensorRecord GetSensorRecord(ProximitySensorReading reading)
        {
            // Data holds one value: the distance in millimetres, or 0 when the device reports
            // none. The DataString set here is replaced near the end of the method.
            SensorRecord record = new SensorRecord
            {
                Data = new[]
                {
                    reading.DistanceInMillimeters != null ? reading.DistanceInMillimeters.GetValueOrDefault() : default(double),
                },

                DataString = new[]
                {
                    reading.IsDetected.ToString()
                },
                Sensor = new GeneralSensor(SensorType, SensorId, PersistentUniqueId)
                {
                    Description = SENSOR_TYPE.ToString(),
                },
                TimeStamp = reading.Timestamp.LocalDateTime,
                SystemTimeStamp = SensorViewerCommonUtils.GetHighPrecisionLocalTime()
            };


            var metadataDataFields = new List<string>();
            var dataString = new List<string>();
            // IsDetected goes first in dataString, matching the IsDetected field that follows
            // DistanceInMillimeters, whose value sits in Data; PerformanceCount and custom values
            // follow.
            dataString.Add(reading.IsDetected.ToString());
            metadataDataFields.AddRange(_metadata.DataFields);

            if (SupportCustomProperties)
            {

                // As with the accelerometer, optional members are found by reflection and skipped
                // when absent or null.
                PropertyInfo timesProperty = reading.GetType().GetProperty("PerformanceCount", BindingFlags.Instance | BindingFlags.Public);
                if (timesProperty != null)
                {
                    var timesPropertyValue = (TimeSpan?)timesProperty.GetValue(reading, null);
                    if (timesPropertyValue.HasValue)
                    {
                        metadataDataFields.Add("PerformanceCount");
                        dataString.Add(timesPropertyValue.Value.ToString());
                    }
                }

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
            record.Metadata = new[] {
                 new Metadata(SensorType.ToString())
                {
                    DataFields = metadataDataFields.ToArray(),
                    DataFieldUnits = new string[metadataDataFields.Count]
                }
            };

            return record;
        }
        #endregion // Private methods
    }
}
