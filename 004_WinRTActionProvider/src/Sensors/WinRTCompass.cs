/*
 * Wraps the WinRT compass as a sensor that reports magnetic and true north headings in degrees.
 * InitDefault stores the data callback and obtains the default compass; every other member first
 * requires that compass. Readings reach callers either by Poll or, after StartEvent, through
 * ReadingChanged. Both paths go through GetSensorRecord, so polled and pushed records have the
 * same shape. Only ReportInterval can be read or written as a property.
 */
using System.Collections.Generic;
using PelteRex.CommonResources;
using SensorViewer.Common.Enums;
using SensorViewer.Common.PropertiesViewModels;
using SensorViewer.Common.Utils;
using WinRTActionProvider.Abstract;
using Windows.Devices.Sensors;
using Exception = System.Exception;

namespace WinRTActionProvider.Sensors
{
    public class WinRTCompass : WinRTSensor
    {
        /// <summary>
        /// This one Metadata instance is attached to every record the compass produces, so changing
        /// its fields through any record changes it for all of them.
        /// </summary>
        private readonly Metadata _metadata = new Metadata(SensorType.Compass.ToString(), new string[] { "HeadingMagneticNorth", "HeadingTrueNorth" })
        {
            DataFieldUnits = new string[] { "degree", "degree" }
        };

        private const SensorType SENSOR_TYPE = SensorType.Compass;
        protected Compass _sensor;
        protected NewSensorDataReceived _dataReceived;
        #region Implementation of WinRTSensor

        /// <summary>
        /// The handler is stored before the lookup, so it stays set even when initialization then
        /// fails. The timeout argument is not used.
        /// </summary>
        public override async System.Threading.Tasks.Task InitDefault(uint timeout, NewSensorDataReceived newSensorDataHandler)
        {
            _dataReceived = newSensorDataHandler;
            // GetDefault runs on a thread-pool thread, and ConfigureAwait(false) lets the null
            // check continue without returning to the caller's context.
            _sensor = await System.Threading.Tasks.Task.Run(() => Compass.GetDefault()).ConfigureAwait(false);
            if (_sensor == null)
            {
                throw new WinRTApiException(WinRTFailureReason.SENSOR_INIT_FAILED, SensorInitFailedError());
            }
        }

        public override SensorType SensorType
        {
            get { return SensorType.Compass; }
        }

        /// <summary>
        /// Get all properties from the sensor
        /// </summary>
        /// <param name="api">The sensor provider that inits this sensor</param>
        /// <param name="generalSensor">The initial general sensor</param>
        /// <returns>List of properties</returns>
        public override IEnumerable<PropertyViewModel> GetAllProperties(WinRTSensorDataProvider api, GeneralSensor generalSensor)
        {
            if (_sensor == null)
            {
                throw new System.NotSupportedException();
            }
            // The values are passed as lambdas, so the helpers decide when, and whether, the
            // sensor is read.
            return new List<PropertyViewModel>()
                   {
                       GetSafelyReadOnlyProperty(ReadOnlySensorProperty.MinimumReportInterval,
                                                        () => _sensor.MinimumReportInterval.ToString()),
                       GetSafelyReadWriteProperty(ReadWriteSensorProperty.ReportInterval, 
                                                        () => _sensor.ReportInterval,
                                                        api, generalSensor)
                   };
        }

        /// <summary>
        /// Get the value of the property
        /// </summary>
        /// <param name="property">The property to get the value of</param>
        /// <returns>The value of the property</returns>
        public override object GetProperty(ReadWriteSensorProperty property)
        {
            if (_sensor == null)
            {
                throw new System.NotSupportedException();
            }

            // Every other property gets PROPERTY_NOT_SUPPORTED.
            if (property == ReadWriteSensorProperty.ReportInterval)
            {
                return _sensor.ReportInterval;
            }
            throw new WinRTApiException(WinRTFailureReason.PROPERTY_NOT_SUPPORTED, PropertyNotExistsErrorMessage(property.ToString()));
        }

        /// <summary>
        /// Set the value of a property
        /// </summary>
        /// <param name="property">The property to set the value of</param>
        /// <param name="value">The value to set</param>
        public override void SetProperty(ReadWriteSensorProperty property, object value)
        {
            if (_sensor == null)
            {
                throw new System.NotSupportedException();
            }
            // Any failure, whether a bad cast, a value below the minimum or a setter error,
            // becomes PROPERTY_NOT_SUPPORTED_VALUE_TYPE with the cause attached as the inner
            // exception.
            try
            {
                if (property == ReadWriteSensorProperty.ReportInterval)
                {
                    // Unboxing needs a boxed uint. Example: with MinimumReportInterval 16, the
                    // value 20u is applied; 10u is rejected on the next line; a boxed int 20 or
                    // null fails here. All three failures are wrapped by the catch below.
                    uint reportingInterval = (uint)value;
                    if (reportingInterval < _sensor.MinimumReportInterval)
                    {
                        throw new Exception(); // to be caught right away
                    }
                    _sensor.ReportInterval = reportingInterval;
                }
                else
                {
                    throw new WinRTApiException(WinRTFailureReason.PROPERTY_NOT_SUPPORTED_VALUE_TYPE, InvalidPropertyValueErrorMessage(property, value));
                }
            }
            catch (WinRTApiException)
            {
                // A WinRTApiException, such as the one thrown for an unsupported property, passes
                // through unchanged instead of being wrapped a second time.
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
                throw new System.NotSupportedException();
            }

            CompassReading reading = _sensor.GetCurrentReading();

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

            // Like the accelerometer, a second call without Clear would attach the handler again.
            _sensor.ReadingChanged += ReadingChanged;
            return true;
        }

        /// <summary>
        /// Detaches the handler, so no more readings are forwarded.
        /// </summary>
        protected override void Clear()
        {
            _sensor.ReadingChanged -= ReadingChanged;
        }

        void ReadingChanged(object sender, CompassReadingChangedEventArgs e)
        {
            if (_dataReceived != null)
            {
                _dataReceived(GetSensorRecord(e.Reading));
            }
        }

        protected virtual SensorRecord GetSensorRecord(CompassReading reading)
        {
            double headingMagneticNorth = reading.HeadingMagneticNorth;
            // A missing true-north heading becomes 0, which cannot be told apart from a real
            // heading of 0 degrees.
            double headingTrueNorth = reading.HeadingTrueNorth.GetValueOrDefault();

            SensorRecord toReturn = new SensorRecord();
            // The order must match the field names in _metadata.
            toReturn.Data = new double[] { headingMagneticNorth, headingTrueNorth };
            toReturn.Metadata = new Metadata[] { _metadata };
            toReturn.Sensor = new GeneralSensor(SensorType, SensorId)
            {
                Description = SensorType.Compass.ToString()
            };
            toReturn.TimeStamp = reading.Timestamp.LocalDateTime;
            toReturn.SystemTimeStamp = SensorViewerCommonUtils.GetHighPrecisionLocalTime();
            return toReturn;
        }
        #endregion
    }
}
