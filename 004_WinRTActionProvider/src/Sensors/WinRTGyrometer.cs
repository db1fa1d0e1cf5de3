namespace WinRTActionProvider.Sensors
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using PelteRex.CommonResources;

    using SensorViewer.Common.Utils;

    using Windows.Devices.Sensors;
    using Windows.Foundation;

    using WinRTActionProvider.Abstract;
    using SensorViewer.Common.Enums;
    using SensorViewer.Common.Interfaces;
    using SensorViewer.Common.PropertiesViewModels;

    /// <summary>
    /// The win rt gyro.
    /// </summary>
    public class WinRTGyrometer : WinRTSensor
    {
        #region Private Fields

        private const SensorType SENSOR_TYPE = SensorType.Gyro;

        /// <summary>
        /// The three data fields are angular velocity about X, Y and Z, in the same order as Data
        /// in GetSensorRecord.
        /// </summary>
        protected readonly Metadata _metadata = new Metadata(SensorType.Gyro.ToString(), new[] { "X", "Y", "Z" }) { DataFieldUnits = new[] { "deg/sec", "deg/sec", "deg/sec" } };

        protected Gyrometer _sensor;

        protected NewSensorDataReceived _dataReceived;

        #endregion Private Fields

        #region Public Methods

        /// <summary>
        /// Init the sensor with the method 'InitDefault'.
        /// The method will search for a default sensor of type SensorType
        /// and will prepare the sensor for further uses
        /// </summary>
        /// <param name="timeout">
        /// The timeout.
        /// </param>
        /// <param name="newSensorDataHandler">
        /// The data handler
        /// </param>
        /// <returns>
        /// <see cref="Task"/>.
        /// </returns>
        /// <exception cref="WinRTApiException">
        /// If the sensor is null, an exception is thrown with the reason set to SENSOR_INIT_FAILED
        /// </exception>
        public override async Task InitDefault(uint timeout, NewSensorDataReceived newSensorDataHandler)
        {
            // The handler is stored before the lookup, so it stays set even when no gyrometer is
            // found and the method throws.
            this._dataReceived = newSensorDataHandler;

            // GetDefault runs on a worker thread so the caller is not blocked while the device is
            // located.
            var sensor = await Task.Run(() => Gyrometer.GetDefault()).ConfigureAwait(false);
            this._sensor = sensor;
            if (this._sensor == null)
            {
                // _sensor is left null here, so later calls throw NotSupportedException and
                // StartEvent returns false.
                throw new WinRTApiException(WinRTFailureReason.SENSOR_INIT_FAILED, SensorInitFailedError());
            }
        }

        /// <summary>
        /// Gets the sensor type if available
        /// In order for a sensor to be available a call to InitDefault should be used
        /// </summary>
        public override SensorType SensorType
        {
            get
            {
                return SENSOR_TYPE;
            }
        }

        /// <summary>
        /// Gets the class properties and arranges it in an array of strings
        /// </summary>
        /// <param name="api">
        /// The api
        /// </param>
        /// <param name="generalSensor">
        /// The general sensor.
        /// </param>
        /// <returns>
        /// The string array of property names and values <see cref="IEnumerable"/>.
        /// </returns>
        /// <exception cref="NotSupportedException">
        /// Throws an not supported exception if the sensor is null.
        /// </exception>
        public override IEnumerable<PropertyViewModel> GetAllProperties(WinRTSensorDataProvider api, GeneralSensor generalSensor)
        {
            if (this._sensor == null)
            {
                throw new NotSupportedException();
            }

            // Each entry is read through the base helpers, so a failing sensor getter is handled
            // there rather than failing the whole list.
            return new List<PropertyViewModel>()
                       {
                           GetSafelyReadOnlyProperty(ReadOnlySensorProperty.MinimumReportInterval, () => this._sensor.MinimumReportInterval.ToString()),
                           GetSafelyReadWriteProperty(ReadWriteSensorProperty.ReportInterval, () => this._sensor.ReportInterval, api, generalSensor)
                       };
        }

        /// <summary>
        /// Returns the value of a ReadWriteSensorProperty if it exists
        /// Throws a WinRTApiException with either:
        /// WinRTFailureReason.PROPERTY_NOT_SUPPORTED or
        /// WinRTFailureReason.PROPERTY_NOT_SUPPORTED_VALUE_TYPE
        /// </summary>
        /// <param name="property">
        /// The property.
        /// </param>
        /// <returns>
        /// Object property value of the sensor.
        /// </returns>
        /// <exception cref="NotSupportedException">
        /// Throws an not supported exception if the sensor is null.
        /// </exception>
        /// <exception cref="WinRTApiException">
        /// If the given property is not supported throws an exception with the appropriate failure reason.
        /// </exception>
        public override object GetProperty(ReadWriteSensorProperty property)
        {
            if (this._sensor == null)
            {
                throw new NotSupportedException();
            }

            if (property == ReadWriteSensorProperty.ReportInterval)
            {
                return this._sensor.ReportInterval;
            }

            throw new WinRTApiException(WinRTFailureReason.PROPERTY_NOT_SUPPORTED, PropertyNotExistsErrorMessage(property.ToString()));
        }

        /// <summary>
        /// Sets a ReadWriteSensorProperty value, throws a WinRTApiException when:
        /// WinRTFailureReason.PROPERTY_NOT_SUPPORTED or
        /// WinRTFailureReason.PROPERTY_NOT_SUPPORTED_VALUE_TYPE or
        /// WinRTFailureReason.PROPERTY_NOT_SUPPORTED_VALUE_RANGE
        /// </summary>
        /// <param name="property">
        /// The property.
        /// </param>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <exception cref="NotSupportedException">
        /// Throws an not supported exception if the sensor is null.
        /// </exception>
        /// <exception cref="WinRTApiException">
        /// If the given property is not supported throws an exception with the appropriate failure reason.
        /// </exception>
        public override void SetProperty(ReadWriteSensorProperty property, object value)
        {
            if (this._sensor == null)
            {
                throw new NotSupportedException();
            }

            try
            {
                if (property == ReadWriteSensorProperty.ReportInterval)
                {
                    var interval = (uint)value;
                    // An interval below the hardware minimum is refused before it reaches the
                    // sensor; the plain exception is wrapped in the catch below.
                    if (interval < this._sensor.MinimumReportInterval)
                    {
                        throw new Exception();
                    }

                    this._sensor.ReportInterval = interval;
                }
                else
                {
                    // Any property other than ReportInterval is unsupported for this sensor.
                    throw new WinRTApiException(WinRTFailureReason.PROPERTY_NOT_SUPPORTED_VALUE_TYPE, InvalidPropertyValueErrorMessage(property, value));
                }
            }
            catch (WinRTApiException)
            {
                // Rethrown unchanged so its failure reason is kept.
                throw;
            }
            catch (Exception ex)
            {
                // Covers bad casts and intervals below the minimum with one failure reason.
                throw new WinRTApiException(WinRTFailureReason.PROPERTY_NOT_SUPPORTED_VALUE_TYPE, InvalidPropertyValueErrorMessage(property, value), ex);
            }
        }

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// Get the current reading of the sensor by polling
        /// </summary>
        /// <param name="timeout">
        /// The timeout.
        /// </param>
        /// <returns>
        /// The <see cref="SensorRecord"/>.
        /// </returns>
        /// <exception cref="NotSupportedException">
        /// Throws an not supported exception if the sensor is null.
        /// </exception>
        /// <exception cref="WinRTApiException">
        /// If the internal read is null throws an exception with the reason READING_NULL.
        /// </exception>
        /// <exception cref="Exception">
        /// If the conversion fails an exception is thrown.
        /// </exception>
        protected override SensorRecord Poll(uint timeout)
        {
            if (this._sensor == null)
            {
                throw new NotSupportedException();
            }

            // GetCurrentReading may return null when the device has no reading yet, which becomes
            // a READING_NULL failure.
            GyrometerReading reading = this._sensor.GetCurrentReading();
            if (reading == null)
            {
                throw new WinRTApiException(WinRTFailureReason.READING_NULL, GetReadingNullError());
            }

            return this.GetSensorRecord(reading);
        }

        /// <summary>
        /// Starts the task that polls the sensor and updates the UI
        /// </summary>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public override bool StartEvent()
        {
            if (this._sensor == null)
            {
                return false;
            }

            // Each call adds another subscription; events then arrive through the stored handler
            // until Clear removes it.
            this._sensor.ReadingChanged += ReadingChanged;
            return true;
        }

        /// <summary>
        /// Clearing the sensor, by unregister resources and all called events
        /// </summary>
        protected override void Clear()
        {
            this._sensor.ReadingChanged -= ReadingChanged;
        }

        private void ReadingChanged(object sender, GyrometerReadingChangedEventArgs e)
        {
            if (this._dataReceived != null)
            {
                this._dataReceived(this.GetSensorRecord(e.Reading), null, default(SensorEventType));
            }
        }

        /// <summary>
        /// Create <see cref="SensorRecord"/> from <see cref="GyrometerReading"/>
        /// </summary>
        /// <param name="reading">
        /// The reading.
        /// </param>
        /// <returns>
        /// The <see cref="SensorRecord"/>.
        /// </returns>
        /// <exception cref="Exception">
        /// throws exception if date convert fails.
        /// </exception>
        protected virtual SensorRecord GetSensorRecord(GyrometerReading reading)
        {
            var sensorRecord = new SensorRecord
                                   {
                                       Data = new[] { reading.AngularVelocityX, reading.AngularVelocityY, reading.AngularVelocityZ },
                                       Metadata = new[] { this._metadata },
                                       Sensor =
                                           new GeneralSensor(
                                           this.SensorType, this.SensorId)
                                               {
                                                   Description = SensorType.Gyro.ToString()
                                               },
                                       TimeStamp = reading.Timestamp.LocalDateTime,
                       SystemTimeStamp = SensorViewerCommonUtils.GetHighPrecisionLocalTime()
                                   };

            return sensorRecord;
        }

        #endregion Protected Methods
    }
}
