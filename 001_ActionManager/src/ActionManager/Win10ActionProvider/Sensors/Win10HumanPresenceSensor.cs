/*
 * Wraps a Windows HumanPresenceSensor for the sensor viewer framework. A sensor is opened by one
 * of the InitDefault overloads. Readings then arrive either by polling through Poll or through the
 * ReadingChanged subscription made by StartEvent, and both paths feed GetSensorRecord. That method
 * turns a reading into a SensorRecord holding the distance, engagement, presence and any extra
 * reading properties. No read-write properties exist, so GetProperty and SetProperty always throw.
 */
using PelteRex.CommonResources;
using SensorViewer.Common;
using SensorViewer.Common.Enums;
using SensorViewer.Common.PropertiesViewModels;
using SensorViewer.Common.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Windows.Devices.Sensors;
using static Win10ActionProvider.CustomeProperty;
using WinRTActionProvider;
using WinRTActionProvider.Abstract;

namespace ActionManager.Win10ActionProvider.Sensors
{
    /// <summary>
    /// Win10HumanPresenceSensor
    /// </summary>
    public class Win10HumanPresenceSensor : WinRTSensor
    {
        #region Const Fields

        private const SensorType SENSOR_TYPE = SensorType.HumanPresence;

        #endregion


        #region Private Fields

        /// <summary>
        /// This field is null until an InitDefault overload succeeds. Poll and Clear use it without
        /// checking, so they throw NullReferenceException before initialisation.
        /// </summary>
        private HumanPresenceSensor _sensor;

        private NewSensorDataReceived _dataReceived;


        /// <summary>
        /// These three names are copied at the start of every record's DataFields, before any
        /// PerformanceCount or custom fields.
        /// </summary>
        private readonly Metadata _metadata = new Metadata(SensorType.HumanPresence.ToString(),
            new[]
            {
                "DistanceInMillimeters",
                "Engagement",
                "Presence",
            });

        #endregion

        #region Public Method

        /// <inheritdoc />
        public override async Task InitDefault(uint timeout, NewSensorDataReceived newSensorDataHandler)
        {
            _dataReceived = newSensorDataHandler;

            // GetDefaultAsync runs through GetSensorWithTimeout, and a null result is thrown as
            // SENSOR_INIT_FAILED.
            var sensor = await GetSensorWithTimeout(HumanPresenceSensor.GetDefaultAsync(), timeout).ConfigureAwait(false);
            _sensor = sensor;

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
                // Opens the human presence sensor of the device passed in, blocking on Result until
                // it arrives or the timeout ends.
                _sensor = GetSensorWithTimeout(HumanPresenceSensor.FromIdAsync(sensorDevice.Id), timeout).Result;
                if (_sensor != null)
                {
                    // The opened sensor's device id is written to the console as a trace.
                    Console.WriteLine("DeviceId: {0}", _sensor.DeviceId);
                }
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


        /// <inheritdoc />
        public override IEnumerable<PropertyViewModel> GetAllProperties(WinRTSensorDataProvider api, GeneralSensor generalSensor)
        {
            if (_sensor == null) throw new NotSupportedException();
            
            // The minimum and maximum distances are nullable and are shown as "Unknown" when the
            // sensor reports none.
            var returnValue = new List<PropertyViewModel>
            {
                GetSafelyReadOnlyProperty(ReadOnlySensorProperty.DeviceId, () => _sensor.DeviceId),
                GetSafelyReadOnlyProperty(ReadOnlySensorProperty.MinDetectableDistanceInMillimeters, () => _sensor.MinDetectableDistanceInMillimeters.HasValue ? _sensor.MinDetectableDistanceInMillimeters.Value.ToString(CultureInfo.InvariantCulture) : "Unknown"),
                GetSafelyReadOnlyProperty(ReadOnlySensorProperty.MaxDetectableDistanceInMillimeters, () =>
                    _sensor.MaxDetectableDistanceInMillimeters.HasValue ? _sensor.MaxDetectableDistanceInMillimeters.Value.ToString(CultureInfo.InvariantCulture) : "Unknown"),
            };

            // SensorReadOnlyProperties is appended whenever it is non-null, unlike in
            // batch-dependent sensors.
            if (SensorReadOnlyProperties != null)
            {
                returnValue.AddRange(SensorReadOnlyProperties);
            }

            return returnValue;
        }

        /// <inheritdoc />
        public override object GetProperty(ReadWriteSensorProperty property)
        {
            // There is no readable property, so every request fails, even before initialisation.
            throw new WinRTApiException(WinRTFailureReason.PROPERTY_NOT_SUPPORTED, PropertyNotExistsErrorMessage(property.ToString()));
        }

        /// <inheritdoc />
        public override void SetProperty(ReadWriteSensorProperty property, object value)
        {
            throw new WinRTApiException(WinRTFailureReason.PROPERTY_NOT_SUPPORTED, PropertyNotExistsErrorMessage(property.ToString()));
        }

        /// <inheritdoc />
        protected override SensorRecord Poll(uint timeout)
        {
            // Takes one synchronous reading. The timeout is not used here, and a null reading is
            // thrown as READING_NULL.
            var reading = _sensor.GetCurrentReading();
            if (reading == null)
            {
                throw new WinRTApiException(WinRTFailureReason.READING_NULL, GetReadingNullError());
            }

            return GetSensorRecord(reading);
        }

        /// <inheritdoc />
        public override bool StartEvent()
        {
            // Returns false when no sensor is open. Each call adds another subscription, and Clear
            // removes only one, so repeated calls produce repeated callbacks.
            if (_sensor == null) return false;
            _sensor.ReadingChanged += ReadingChanged;
            return true;
        }

        /// <inheritdoc />
        protected override void Clear()
        {
            _sensor.ReadingChanged -= ReadingChanged;
        }

        /// <summary>
        /// initial sensor used by derived class
        /// </summary>
        /// <param name="humanPresenceSensor"></param>
        /// <param name="newSensorDataHandler"></param>
        public void InitDefault(HumanPresenceSensor humanPresenceSensor, NewSensorDataReceived newSensorDataHandler)
        {
            // Adopts a sensor that is already open. Unlike the other overloads, it does no null
            // check and does not set SupportMultipleInstance.
            _sensor = humanPresenceSensor;
            _dataReceived = newSensorDataHandler;
        }
        #endregion

        #region EventHandlers

        private void ReadingChanged(HumanPresenceSensor sender, HumanPresenceSensorReadingChangedEventArgs e)
        {
            // When no handler was supplied the reading is dropped. Otherwise the record is passed
            // on as a Data event with a null second argument.
            _dataReceived?.Invoke(GetSensorRecord(e.Reading), null, SensorEventType.Data);
        }

        #endregion

        #region Helper

        /// <summary>
        /// get sensor data
        /// </summary>
        /// <param name="reading"></param>
        /// <returns></returns>
        protected SensorRecord GetSensorRecord(HumanPresenceSensorReading reading)
        {
            // Data holds only the distance, and it becomes 0 when the sensor reports none. The
            // DataString set here is replaced further down.
            var result = new SensorRecord
            {
                Data = new double[]
                {
                    reading.DistanceInMillimeters ?? 0,
                },
                DataString = new[]
                {
                    reading.Engagement.ToString(),
                    reading.Presence.ToString(),
                },
                Sensor = new GeneralSensor(SensorType, SensorId, PersistentUniqueId)
                {
                    Description = SensorType.HumanPresence.ToString()
                },
                TimeStamp = reading.Timestamp.LocalDateTime,
                SystemTimeStamp = SensorViewerCommonUtils.GetHighPrecisionLocalTime()
            };
            var dataStrings = new List<String>();
            var dataFields = new List<String>();

            // Engagement and Presence are the first two value strings, and any PerformanceCount
            // and custom values follow them.
            dataStrings.Add(reading.Engagement.ToString());
            dataStrings.Add(reading.Presence.ToString());

            dataFields.AddRange(_metadata.DataFields);

            // PerformanceCount and Properties are read by reflection, so readings without them are
            // skipped without error.
            if (SupportCustomProperties)
            {
                var performanceProperty = reading.GetType().GetProperty("PerformanceCount", BindingFlags.Public | BindingFlags.Instance);
                if (performanceProperty != null)
                {
                    var performanceCount = (TimeSpan?)performanceProperty.GetValue(reading, null);
                    if (performanceCount != null)
                    {
                        dataFields.Add("PerformanceCount");
                        dataStrings.Add(performanceCount.Value.ToString());
                    }
                }

                var customProperties = reading.GetType().GetProperty("Properties");
                if (customProperties != null)
                {
                    foreach (var customData in (IReadOnlyDictionary<String, Object>)customProperties.GetValue(reading, null))
                    {
                        // Each custom key is shown under its CustomValueDictionary name when one
                        // exists, and under the raw key otherwise.
                        dataFields.Add(CustomValueDictionary.ContainsKey(customData.Key)
                            ? CustomValueDictionary[customData.Key]
                            : customData.Key);
                        dataStrings.Add(customData.Value.ToString());
                    }
                }
            }

            result.DataString = dataStrings.ToArray();
            // DataFieldUnits gets one entry per field, and every entry is null.
            result.Metadata = new[]
            {
                new Metadata(SensorType.ToString(), new string[0])
                {
                    DataFields = dataFields.ToArray(),
                    DataFieldUnits = new string[dataFields.Count]
                }
            };

            return result;
        }
        #endregion
    }
}
