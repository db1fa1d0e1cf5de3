/*
 * Wraps a WinRT Magnetometer so the rest of the program can open it, read and change its settings,
 * poll it or receive its readings as events, each turned into a SensorRecord. One of the
 * InitDefault overloads must run first, because it stores both the data callback and the sensor.
 * The property, polling and event-start methods check that a sensor was stored before they use it.
 * Readings from Poll and from the ReadingChanged event both pass through GetSensorRecord. It puts
 * the three field components in Data, and the accuracy plus any extra reading properties in
 * DataString, with matching per-record metadata.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Windows.Devices.Sensors;
using Windows.Graphics.Display;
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
    ///     Intermediary class between the Win10 magnetometer WinRT API and the C# code.
    /// </summary>
    [SuppressMessage("ReSharper", "ExceptionNotDocumentedOptional")]
    [SuppressMessage("ReSharper", "ExceptionNotThrown")]
    public class Win10Magnetometer : WinRTSensor
    {
        private const SensorType SENSOR_TYPE = SensorType.Magnometer;
        /// <summary>
        /// The four names describe a record in order: the three numeric Data entries, then the
        /// accuracy, which GetSensorRecord puts first in DataString. Only the three numeric fields
        /// are given units.
        /// </summary>
        private readonly Metadata _metadata = new Metadata(SensorType.Magnometer.ToString(), new string[] { "MagneticFieldX", "MagneticFieldY", "MagneticFieldZ", "DirectionalAccuracy" }) { DataFieldUnits = new string[] { "microTesla", "microTesla", "microTesla" } };

        /// <summary>
        ///     Gets the underlying Classic WinRT API sensor object.
        /// </summary>
        private Magnetometer _sensor;

        /// <summary>
        ///     Delegate to call when new sensor reading is received from the underlying API.
        /// </summary>
        private NewSensorDataReceived _dataReceived;

        /// <summary>
        /// Magnetometer.GetDefault is synchronous, so it runs on a thread-pool task that is
        /// awaited. A null result, meaning no default sensor, becomes a SENSOR_INIT_FAILED
        /// exception. The callback is stored before the lookup, so it stays set even when the
        /// lookup fails.
        /// </summary>
        public override async Task InitDefault(uint timeout, NewSensorDataReceived newSensorDataHandler)
        {
            _dataReceived = newSensorDataHandler;
            _sensor = await Task.Run(() => Magnetometer.GetDefault())
                .ConfigureAwait(false);
            if (_sensor == null)
            {
                throw new WinRTApiException(WinRTFailureReason.SENSOR_INIT_FAILED, SensorInitFailedError());
            }
        }

        /// <summary>
        /// Opens the magnetometer with the given device Id, blocking on .Result until
        /// GetSensorWithTimeout finishes. Any exception from that wait, and a null sensor, both
        /// become a SENSOR_INIT_FAILED WinRTApiException without an inner exception. Otherwise it
        /// returns true. SupportMultipleInstance is set before the attempt, so it stays true even
        /// when opening fails.
        /// </summary>
        public override bool InitDefault(uint timeout, DeviceInformation sensorDevice, NewSensorDataReceived newSensorDataHandler)
        {
            _dataReceived = newSensorDataHandler;
            SupportMultipleInstance = true;
            try
            {
                _sensor = GetSensorWithTimeout(Magnetometer.FromIdAsync(sensorDevice.Id), timeout).Result;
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
        ///     Gets a value indicating whether the magnetometer further supports batching mode.
        /// </summary>
        public bool SupportBatchMode
        {
            get
            {
                // True only when the running Windows exposes ReportLatency on Magnetometer.
                // GetAllProperties uses it to decide whether the batching entries are listed.
                return WinRTApiInformation.IsPropertyPresent("Windows.Devices.Sensors.Magnetometer", "ReportLatency");
            }
        }

        #region Polling and Events

        public override IEnumerable<PropertyViewModel> GetAllProperties(WinRTSensorDataProvider api, GeneralSensor generalSensor)
        {
            if (_sensor == null)
            {
                throw new NotSupportedException();
            }

            // These four entries are listed for every magnetometer. The minimum interval is
            // formatted with the invariant culture, so its text does not depend on the user's
            // locale.
            var properties = new List<PropertyViewModel>
                                 {
                                     GetSafelyReadOnlyProperty(ReadOnlySensorProperty.DeviceId, () => _sensor.DeviceId),
                                     GetSafelyReadOnlyProperty(ReadOnlySensorProperty.MinimumReportInterval, () => _sensor.MinimumReportInterval.ToString(CultureInfo.InvariantCulture)),
                                     GetSafelyReadWriteProperty(ReadWriteSensorProperty.ReportInterval, ()=> _sensor.ReportInterval, api, generalSensor),
                                     GetSafelyReadWriteProperty(ReadWriteSensorProperty.ReadingTransform, () => _sensor.ReadingTransform.ToString(), api, generalSensor)
                                 };
            // The base class's SensorReadOnlyProperties, ReportLatency and MaxBatchSize are added
            // only when batching is supported, so without it the list has exactly the four entries
            // above.
            if (SupportBatchMode)
            {
                if (SensorReadOnlyProperties != null)
                {
                    properties.AddRange(SensorReadOnlyProperties);
                }

                properties.Add(GetSafelyReadWriteProperty(ReadWriteSensorProperty.ReportLatency, () => _sensor.ReportLatency, api, generalSensor));
                properties.Add(GetSafelyReadOnlyProperty(ReadOnlySensorProperty.MaxBatchSize, () => _sensor.MaxBatchSize.ToString(CultureInfo.InvariantCulture)));
            }

            return properties;
        }

        public override object GetProperty(ReadWriteSensorProperty property)
        {
            if (_sensor == null)
            {
                throw new NotSupportedException();
            }

            // ReadingTransform comes back as the enum name text, the same form SetProperty parses,
            // while ReportInterval and ReportLatency come back unconverted. Any other property
            // raises PROPERTY_NOT_SUPPORTED.
            switch (property)
            {
                case ReadWriteSensorProperty.ReadingTransform:
                    {
                        return _sensor.ReadingTransform.ToString();
                    }

                case ReadWriteSensorProperty.ReportInterval:
                    {
                        return _sensor.ReportInterval;
                    }

                case ReadWriteSensorProperty.ReportLatency:
                    {
                        return _sensor.ReportLatency;
                    }

                default:
                    {
                        throw new WinRTApiException(WinRTFailureReason.PROPERTY_NOT_SUPPORTED, PropertyNotExistsErrorMessage(property.ToString()));
                    }
            }
        }

        public override void SetProperty(ReadWriteSensorProperty property, object value)
        {
            if (_sensor == null)
            {
                throw new NotSupportedException();
            }
            // A failure inside the switch that is not already a WinRTApiException, such as a
            // failed cast or one of the bare exceptions for out-of-range values, is wrapped below
            // as PROPERTY_NOT_SUPPORTED_VALUE_TYPE. The original exception is kept as the inner
            // exception.
            try
            {
                switch (property)
                {
                    case ReadWriteSensorProperty.ReadingTransform:
                        {
                            // The value must be a string, and parsing ignores case, so "landscape"
                            // and "Landscape" both give DisplayOrientations.Landscape.
                            var orientation = (DisplayOrientations)Enum.Parse(typeof(DisplayOrientations), (string)value, true);
                            _sensor.ReadingTransform = orientation;
                            break;
                        }

                    case ReadWriteSensorProperty.ReportInterval:
                        {
                            // The unboxing cast needs a boxed uint exactly; a boxed int fails the
                            // cast and is reported as an invalid value. Intervals below
                            // MinimumReportInterval are rejected, e.g. 10 when the minimum is 16.
                            var interval = (uint)value;
                            if (interval < _sensor.MinimumReportInterval)
                            {
                                throw new Exception();
                            }

                            _sensor.ReportInterval = interval;
                            break;
                        }

                    case ReadWriteSensorProperty.ReportLatency:
                        {
                            // Both members are looked up by reflection on the runtime type. If
                            // either is missing, the request is rejected.
                            var propertyReportLatency = _sensor.GetType()
                                .GetProperty("ReportLatency", BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty);
                            var propertyMaxBatchSize = _sensor.GetType().GetProperty("MaxBatchSize", BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty);

                            if (propertyReportLatency != null && propertyMaxBatchSize != null)
                            {
                                var latency = (uint)value;
                                var maxBatchSize = propertyMaxBatchSize.GetValue(_sensor, null);
                                // The latency may not exceed the time a full batch covers. With
                                // ReportInterval 50 and MaxBatchSize 10, a latency of 500 is
                                // accepted and 501 is rejected.
                                if (latency > _sensor.ReportInterval * (uint)maxBatchSize)
                                {
                                    throw new Exception();
                                }

                                propertyReportLatency.SetValue(_sensor, latency);
                            }
                            else
                            {
                                throw new Exception();
                            }

                            break;
                        }

                    default:
                        {
                            throw new WinRTApiException(WinRTFailureReason.PROPERTY_NOT_SUPPORTED_VALUE_TYPE, InvalidPropertyValueErrorMessage(property, value));
                        }
                }
            }
            catch (WinRTApiException)
            {
                // Exceptions that are already classified, like the one from the default case, pass
                // through unchanged, so they are not wrapped a second time.
                throw;
            }
            catch (Exception ex)
            {
                throw new WinRTApiException(WinRTFailureReason.PROPERTY_NOT_SUPPORTED_VALUE_TYPE, InvalidPropertyValueErrorMessage(property, value), ex);
            }
        }

        protected override SensorRecord Poll(uint timeout)
        {
            if (_sensor == null)
            {
                throw new NotSupportedException();
            }
            // A null current reading becomes a READING_NULL exception rather than an empty record.
            MagnetometerReading reading = _sensor.GetCurrentReading();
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
                // Returns false without subscribing when no sensor was opened.
                return false;
            }

            // A handler attached by an earlier call is removed first, so every reading is
            // delivered once.
            _sensor.ReadingChanged -= ReadingChanged;
            _sensor.ReadingChanged += ReadingChanged;

            return true;
        }

        /// <summary>
        /// Detaches the event handler, so no more readings are forwarded.
        /// </summary>
        protected override void Clear()
        {
            _sensor.ReadingChanged -= ReadingChanged;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Converts the reading and passes it to the stored callback, with null as the second
        /// argument. When no callback was given, the reading is dropped.
        /// </summary>
        private void ReadingChanged(object sender, MagnetometerReadingChangedEventArgs e)
        {
            if (_dataReceived != null)
            {
                _dataReceived(GetSensorRecord(e.Reading), null, SensorEventType.Data);
            }
        }

        /// <summary>
        /// Data holds only the three field components. The DataFields list names the Data entries
        /// first and the DataString entries after them. For example, fields [X, Y, Z,
        /// DirectionalAccuracy, PerformanceCount] go with Data [x, y, z] and DataString [accuracy,
        /// count].
        /// </summary>
        private SensorRecord GetSensorRecord(MagnetometerReading reading)
        {
            MagnetometerAccuracy accuracy = reading.DirectionalAccuracy;
            double magneticFieldX = reading.MagneticFieldX;
            double magneticFieldY = reading.MagneticFieldY;
            double magneticFieldZ = reading.MagneticFieldZ;

            // TimeStamp is the sensor's own reading time converted to local time; SystemTimeStamp
            // is the host clock when the record is built.
            var sensorRecord = new SensorRecord
            {
                Data = new[] { magneticFieldX, magneticFieldY, magneticFieldZ },
                Sensor = new GeneralSensor(SensorType, SensorId, PersistentUniqueId) { Description = SensorType.Magnometer.ToString() },
                TimeStamp = reading.Timestamp.LocalDateTime,
                SystemTimeStamp = SensorViewerCommonUtils.GetHighPrecisionLocalTime()
            };
            var dataFields = new List<string>();
            var dataFieldsValues = new List<string>();
            dataFields.AddRange(_metadata.DataFields);
            dataFieldsValues.Add(accuracy.ToString());

            // The extra entries are appended only when the base class enables custom properties.
            // They are found by reflection, so a reading type without PerformanceCount or
            // Properties adds nothing.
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
                        // Keys found in CustomeProperty.CustomValueDictionary are replaced by the
                        // name stored there; other keys are kept as they are. Each value is stored
                        // as its ToString text.
                        dataFields.Add(CustomeProperty.CustomValueDictionary.ContainsKey(customProperty.Key) ? CustomeProperty.CustomValueDictionary[customProperty.Key] : customProperty.Key);
                        dataFieldsValues.Add(customProperty.Value.ToString());
                    }
                }
            }

            sensorRecord.DataString = dataFieldsValues.ToArray();
            // Each record carries its own metadata, built from the names gathered above. Its units
            // array has one null slot per field, so the units in _metadata are not copied into the
            // record.
            sensorRecord.Metadata = new[]
            {
                new Metadata(SensorType.Magnometer.ToString(), new string[] { })
                {
                    DataFields = dataFields.ToArray(),
                    DataFieldUnits = new string[dataFields.Count]
                }
            };

            return sensorRecord;
        }

        #endregion
    }
}
