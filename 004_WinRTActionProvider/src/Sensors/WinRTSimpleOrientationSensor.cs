/*
 * Adapts the platform's default simple-orientation sensor, which reports a coarse device position
 * as an enum value rather than numbers. It derives directly from WinRTSensor and carries its own
 * polling, event subscription and record building. Poll and the OrientationChanged handler both
 * pass the orientation to GetSensorRecord, which stores its name as a single string. InitDefault
 * must succeed before other members are used. The property list is empty, GetProperty always
 * throws, and SetProperty accepts only ReadingTransform, given as a display-orientation name.
 */
using PelteRex.CommonResources;
using SensorViewer.Common.Enums;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Graphics.Display;
using Windows.Devices.Sensors;
using SensorViewer.Common.PropertiesViewModels;
using SensorViewer.Common.Utils;
using WinRTActionProvider.Abstract;

namespace WinRTActionProvider.Sensors
{
    public class WinRTSimpleOrientationSensor : WinRTSensor	
    {
        private const SensorType SENSOR_TYPE = SensorType.SimpleOrientation;

        #region Fields
        protected SimpleOrientationSensor _sensor;
        /// <summary>
        /// One instance is shared by every record. Its single column name, "Orientation", matches
        /// the one DataString entry that GetSensorRecord writes.
        /// </summary>
        private readonly Metadata _metadata = new Metadata(SensorType.SimpleOrientation.ToString(), new[] { "Orientation" });
        /// <summary>
        /// Callback for orientation changes, set by InitDefault and read by ReadingChanged.
        /// </summary>
        private NewSensorDataReceived _dataReceived;
        #endregion

        #region Implementations
        public override async Task InitDefault(uint timeout, NewSensorDataReceived newSensorDataHandler)
        {
            _dataReceived = newSensorDataHandler;
            // GetDefault runs on a thread-pool thread, and the rest of the method does not return
            // to the caller's context.
            SimpleOrientationSensor orientationSensor = await Task.Run(() => { return SimpleOrientationSensor.GetDefault(); }).ConfigureAwait(false);
            _sensor = orientationSensor;
            // No simple-orientation sensor was found. _sensor is left null, so the later members
            // throw NotSupportedException.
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

        #region Overriden Functions

        public override IEnumerable<SensorViewer.Common.PropertiesViewModels.PropertyViewModel> GetAllProperties(WinRTSensorDataProvider api, GeneralSensor generalSensor)
        {
            if (_sensor == null)
            {
                throw new NotSupportedException();
            }

            // When a device exists, this returns an empty list rather than null.
            return new List<PropertyViewModel>();
        }

        public override object GetProperty(ReadWriteSensorProperty property)
        {
            if (_sensor == null)
            {
                throw new NotSupportedException();
            }

            // With a device present, every property is reported as PROPERTY_NOT_SUPPORTED, because
            // none is readable.
            throw new WinRTApiException(WinRTFailureReason.PROPERTY_NOT_SUPPORTED, PropertyNotExistsErrorMessage(property));
        }

        public override void SetProperty(ReadWriteSensorProperty property, object value)
        {
            if (_sensor == null)
            {
                throw new NotSupportedException();
            }

            try
            {
                if (property == ReadWriteSensorProperty.ReadingTransform)
                {
                    // The value must be a string. Parsing ignores case, so "landscape" yields
                    // DisplayOrientations.Landscape. A non-string fails the cast, and an unknown
                    // name makes Enum.Parse throw ArgumentException. The generic catch wraps both.
                    DisplayOrientations readingTransform = (DisplayOrientations)Enum.Parse(typeof(DisplayOrientations), (string)value, true);
                    _sensor.ReadingTransform = readingTransform;
                }
                else
                {
                    // Every other property, including ReportInterval, is rejected here.
                    throw new WinRTApiException(WinRTFailureReason.PROPERTY_NOT_SUPPORTED_VALUE_TYPE, InvalidPropertyValueErrorMessage(property, value));
                }
            }
            catch (WinRTApiException)
            {
                // Passed through unchanged, so the generic catch does not wrap it a second time.
                throw;
            }
            catch (Exception ex)
            {
                throw new WinRTApiException(WinRTFailureReason.PROPERTY_NOT_SUPPORTED_VALUE_TYPE, InvalidPropertyValueErrorMessage(property, value), ex);
            }
        }

        #endregion

        protected override SensorRecord Poll(uint timeout)
        {
            if (_sensor == null)
            {
                throw new NotSupportedException();
            }

            // The result is an enum value rather than an object, so there is no null case to
            // check, unlike the orientation base.
            SimpleOrientation reading = _sensor.GetCurrentOrientation();

            return GetSensorRecord(reading);
        }

        /// <summary>
        /// Is invoked if there is new readings and is waiting to be delivered or if there is a request for new reading.
        /// </summary>
        private void ReadingChanged(object sender, SimpleOrientationSensorOrientationChangedEventArgs e)
        {
            if (_dataReceived != null)
            {
                // As in the orientation base, the second argument is null and the event type is
                // its default value.
                _dataReceived(GetSensorRecord(e.Orientation), null, default(SensorEventType));
            }
        }

        /// <summary>
        /// There is no numeric Data; the only value is the orientation's name. The enum carries no
        /// timestamp, so TimeStamp comes from the local clock. It and SystemTimeStamp are two
        /// separate calls and may differ slightly.
        /// </summary>
        private SensorRecord GetSensorRecord(SimpleOrientation orientation)
        {
            var sensorRecord = new SensorRecord
                               {
                                   DataString = new[] { orientation.ToString() },
                                   Metadata = new Metadata[] { _metadata },
                                   Sensor = new GeneralSensor(SensorType, SensorId)
                                   {
                                       Description = SensorType.SimpleOrientation.ToString()
                                   },
                                   TimeStamp = SensorViewerCommonUtils.GetHighPrecisionLocalTime(),
                                   SystemTimeStamp = SensorViewerCommonUtils.GetHighPrecisionLocalTime()
                               };
            return sensorRecord;
        }
        /// <summary>
        /// Each call adds one more OrientationChanged subscription; Clear removes it.
        /// </summary>
        public override bool StartEvent()
        {
            if (_sensor == null)
            {
                return false;
            }

            _sensor.OrientationChanged += ReadingChanged;
            return true;
        }

        /// <summary>
        /// Detaches the handler, so no more orientation changes are forwarded.
        /// </summary>
        protected override void Clear()
        {
            _sensor.OrientationChanged -= ReadingChanged;
        }
    }
}
