/*
 * Wraps the platform's default accelerometer so the shared accelerometer base can poll it and
 * forward its readings. InitDefault stores the data callback and fetches the device on a worker
 * thread, and throws a WinRTApiException when none exists. Until that succeeds, each property
 * method throws NotSupportedException. Only ReportInterval can be read or written, and
 * MinimumReportInterval is also listed as read-only. The base reaches the device and the callback
 * through the AccelerometerSensor and DataReceived overrides.
 */
using PelteRex.CommonResources;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Graphics.Display;
using Windows.Devices.Sensors;
using SensorViewer.Common.PropertiesViewModels;
using WinRTActionProvider.Abstract;
using SensorViewer.Common.Enums;
using System.Globalization;

namespace WinRTActionProvider.Sensors
{
    public class WinRTAccelerometer : WinRTAccelerometerBase
    {
        private const SensorType SENSOR_TYPE = SensorType.Accelerometer;

        #region Fields
        protected Accelerometer _sensor;
        /// <summary>
        /// Callback that the base uses to push readings. InitDefault stores it before looking up
        /// the device, so it is kept even when initialisation fails.
        /// </summary>
        private NewSensorDataReceived _dataReceived;

        #endregion

        #region Override Methods

        public override async Task InitDefault(uint timeout, NewSensorDataReceived newSensorDataHandler)
        {
            _dataReceived = newSensorDataHandler;

            // GetDefault runs on a thread-pool thread. Because of ConfigureAwait(false), the rest
            // of the method does not return to the caller's context.
            Accelerometer accelerometerSensor = await Task.Run(() =>
            {
                return Accelerometer.GetDefault();
            }).ConfigureAwait(false);

            _sensor = accelerometerSensor;

            // A null result means no accelerometer was found. _sensor has already been set to
            // null, so later property calls throw NotSupportedException.
            if (_sensor == null)
            {
                throw new WinRTApiException(WinRTFailureReason.SENSOR_INIT_FAILED, SensorInitFailedError());
            }
        }

        #endregion

        #region Properties
        public override SensorType SensorType
        {
            get { return SENSOR_TYPE; }
        }

        #endregion

        #region Properties Access 

        public override IEnumerable<SensorViewer.Common.PropertiesViewModels.PropertyViewModel> GetAllProperties(WinRTSensorDataProvider api, GeneralSensor generalSensor)
        {
            if (_sensor == null)
            {
                throw new NotSupportedException();
            }
            // The values are passed as lambdas, so they are read inside the helpers rather than
            // here. MinimumReportInterval is formatted with the invariant culture.
            return new List<PropertyViewModel>
            {
                GetSafelyReadOnlyProperty(ReadOnlySensorProperty.MinimumReportInterval,
                    () => _sensor.MinimumReportInterval.ToString(CultureInfo.InvariantCulture)),
                GetSafelyReadWriteProperty(ReadWriteSensorProperty.ReportInterval,
                    () => (object) _sensor.ReportInterval,
                    api, generalSensor)
            };
        }
        public override object GetProperty(ReadWriteSensorProperty property)
        {
            if (_sensor == null)
            {
                throw new NotSupportedException();
            }

            // ReportInterval is the only readable property, returned as a uint. Any other value,
            // such as ReadingTransform, falls through to the exception below.
            if (property == ReadWriteSensorProperty.ReportInterval)
            {
                return _sensor.ReportInterval;
            }

            throw new WinRTApiException(WinRTFailureReason.PROPERTY_NOT_SUPPORTED, PropertyNotExistsErrorMessage(property.ToString()));
        }

        public override void SetProperty(ReadWriteSensorProperty property, object value)
        {
            if (_sensor == null)
            {
                throw new NotSupportedException();
            }

            try
            {
                if (property == ReadWriteSensorProperty.ReportInterval)
                {
                    // The value must be a boxed uint. An int or a string fails this cast with
                    // InvalidCastException, which the generic catch wraps.
                    uint interval = (uint)value;
                    // For example, with a minimum of 16 ms, a value of 10 throws here. The
                    // exception is rethrown as PROPERTY_NOT_SUPPORTED_VALUE_TYPE with this one as
                    // the inner exception.
                    if (interval < _sensor.MinimumReportInterval)
                    {
                        throw new Exception();
                    }
                    _sensor.ReportInterval = interval;
                }
                else
                {
                    throw new WinRTApiException(WinRTFailureReason.PROPERTY_NOT_SUPPORTED_VALUE_TYPE, InvalidPropertyValueErrorMessage(property, value));
                }
            }
            catch (WinRTApiException)
            {
                // Rethrown unchanged, so the unsupported-property error is not wrapped a second
                // time by the generic catch below.
                throw;
            }
            catch (Exception ex)
            {
                throw new WinRTApiException(WinRTFailureReason.PROPERTY_NOT_SUPPORTED_VALUE_TYPE, InvalidPropertyValueErrorMessage(property, value), ex);
            }
        }

        #endregion
        /// <summary>
        /// The base class reads the device only through this property, so it returns null until
        /// InitDefault succeeds.
        /// </summary>
        protected override Accelerometer AccelerometerSensor
        {
            get { return _sensor; }
        }

        protected override NewSensorDataReceived DataReceived
        {
            get { return _dataReceived; }
            set { _dataReceived = value; }
        }
    }
}
