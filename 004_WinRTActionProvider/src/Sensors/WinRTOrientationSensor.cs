/*
 * Binds the platform's default orientation sensor to the shared orientation base, which polls it
 * and forwards events through the OrientationSensor and DataReceived overrides. InitDefault must
 * run first: it stores the callback, fetches the device off the calling thread, and throws a
 * WinRTApiException if there is none. The property list shows MinimumReportInterval and
 * ReportInterval. GetProperty can also read ReadingTransform and ReadingType as strings, but
 * SetProperty accepts only ReportInterval.
 */
using PelteRex.CommonResources;
using SensorViewer.Common.Enums;
using SensorViewer.Common.PropertiesViewModels;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Graphics.Display;
using Windows.Devices.Sensors;
using WinRTActionProvider.Abstract;

namespace WinRTActionProvider.Sensors
{
    public class WinRTOrientationSensor : WinRTOrientationBase
    {
        private const SensorType SENSOR_TYPE = SensorType.DeviceOrientation;

        #region Fields
        protected OrientationSensor _sensor;
        /// <summary>
        /// Callback that the base uses to forward readings. It is set by InitDefault, or through
        /// the DataReceived override.
        /// </summary>
        protected NewSensorDataReceived _dataReceived;

        #endregion

        #region Override Methods

        public override async Task InitDefault(uint timeout, NewSensorDataReceived newSensorDataHandler)
        {
            _dataReceived = newSensorDataHandler;

            // The device lookup runs on a thread-pool thread, and the method continues without
            // returning to the caller's context.
            OrientationSensor orientationSensor = await Task.Run(() =>
            {
                return OrientationSensor.GetDefault();
            }).ConfigureAwait(false);

            _sensor = orientationSensor;

            // No orientation sensor was found. _sensor stays null, so every property method below
            // throws NotSupportedException.
            if (_sensor == null)
            {
                throw new WinRTApiException(WinRTFailureReason.SENSOR_INIT_FAILED, SensorInitFailedError());
            }
        }

        #endregion

        #region Overriden Properties
        public override SensorType SensorType
        {
            get { return SENSOR_TYPE; }
        }

        #endregion

        #region Overriden Methods

        public override IEnumerable<SensorViewer.Common.PropertiesViewModels.PropertyViewModel> GetAllProperties(WinRTSensorDataProvider api, GeneralSensor generalSensor)
        {
            if (_sensor == null)
            {
                throw new NotSupportedException();
            }

            // The list holds two entries. ReadingTransform and ReadingType can be read through
            // GetProperty but are not listed. MinimumReportInterval is formatted with the current
            // culture here.
            return new List<PropertyViewModel>
            {
                GetSafelyReadOnlyProperty(ReadOnlySensorProperty.MinimumReportInterval,
                    () => _sensor.MinimumReportInterval.ToString()),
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

            // Result types differ by property: ReportInterval is returned as a uint, while
            // ReadingTransform and ReadingType are returned as their enum names. Callers must
            // handle both types.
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
                case ReadWriteSensorProperty.ReadingType:
                {
                    return _sensor.ReadingType.ToString();
                }
                default:
                    // Any other property reports PROPERTY_NOT_SUPPORTED.
                    throw new WinRTApiException(WinRTFailureReason.PROPERTY_NOT_SUPPORTED,
                        PropertyNotExistsErrorMessage(property));
            }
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
                    // The value must be a boxed uint. Any other type fails the cast, and the
                    // generic catch wraps the error.
                    uint interval = (uint)value;
                    // A value below the device minimum, for example 5 against a minimum of 16,
                    // throws here. The exception is rethrown below as
                    // PROPERTY_NOT_SUPPORTED_VALUE_TYPE.
                    if (interval < _sensor.MinimumReportInterval)
                    {
                        throw new Exception();
                    }
                    _sensor.ReportInterval = interval;
                }
                else
                {
                    // ReadingTransform and ReadingType are readable but are rejected here, like
                    // every property other than ReportInterval.
                    throw new WinRTApiException(WinRTFailureReason.PROPERTY_NOT_SUPPORTED_VALUE_TYPE, InvalidPropertyValueErrorMessage(property, value));
                }
            }
            catch (WinRTApiException)
            {
                // Rethrown as is, so the generic catch does not wrap the property error again.
                throw;
            }
            catch (Exception ex)
            {
                throw new WinRTApiException(WinRTFailureReason.PROPERTY_NOT_SUPPORTED_VALUE_TYPE, InvalidPropertyValueErrorMessage(property, value), ex);
            }
        }

        #endregion

        /// <summary>
        /// The base polls and subscribes through this property. It is null until InitDefault finds
        /// a device.
        /// </summary>
        protected override OrientationSensor OrientationSensor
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
