/*
 * Shared polling and event plumbing for orientation sensors whose readings carry a quaternion and
 * a rotation matrix. Subclasses supply the device and the data callback through two abstract
 * properties. Poll reads the current value on demand, while StartEvent and Clear attach and detach
 * a handler that pushes each new reading to the callback. Both paths build their record with
 * GetSensorRecord, so polled and pushed records have the same shape.
 */
using PelteRex.CommonResources;
using SensorViewer.Common.Enums;
using SensorViewer.Common.Utils;
using System;
using Windows.Devices.Sensors;
using WinRTActionProvider.Abstract;

namespace WinRTActionProvider.Sensors
{
    public abstract class WinRTOrientationBase : WinRTSensor
    {
        #region Abstract Properties
        
        protected abstract OrientationSensor OrientationSensor { get; }
        abstract protected NewSensorDataReceived DataReceived { get; set;}

        #endregion
        protected override SensorRecord Poll(uint timeout)
        {
            if (OrientationSensor == null)
            {
                throw new NotSupportedException();
            }

            OrientationSensorReading reading = OrientationSensor.GetCurrentReading();
            // A null reading becomes a READING_NULL WinRTApiException here, instead of a
            // NullReferenceException inside GetSensorRecord.
            if (reading == null)
            {
                throw new WinRTApiException(WinRTFailureReason.READING_NULL, GetReadingNullError());
            }

            return GetSensorRecord(reading);
        }

        /// <summary>
        /// Returns false without subscribing when there is no device. Otherwise it attaches the
        /// handler that Clear later detaches.
        /// </summary>
        public override bool StartEvent()
        {
            if (OrientationSensor == null)
            {
                return false;
            }

            OrientationSensor.ReadingChanged += ReadingChanged;
            return true;
        }

        /// <summary>
        /// Detaches the handler, so no more readings are forwarded.
        /// </summary>
        protected override void Clear()
        {
            OrientationSensor.ReadingChanged -= ReadingChanged;
        }

        /// <summary>
        /// Is invoked if there is new readings and is waiting to be delivered or if there is a request for new reading.
        /// </summary>
        private void ReadingChanged(object sender, OrientationSensorReadingChangedEventArgs e)
        {
            // Readings that arrive while no callback is set are dropped.
            if (DataReceived != null)
            {
                // The second argument is passed as null, and the event type is the enum's default
                // value.
                DataReceived(GetSensorRecord(e.Reading), null, default(SensorEventType));
            }
        }

        /// <summary>
        /// Data and DataString stay empty, because the values travel in the quaternion and matrix
        /// arrays of DeviceOrientationSensorRecord. TimeStamp is the reading's own time converted
        /// to local time, while SystemTimeStamp is when the record was built. The method is
        /// virtual, so subclasses can replace it.
        /// </summary>
        protected virtual SensorRecord GetSensorRecord(OrientationSensorReading reading)
        {
            SensorRecord sr = new SensorRecord
            {
                Data = new double[] { },
                DataString = new string[] { },
                Metadata = new Metadata[]
                {
                    new Metadata(SensorType.ToString(), new string[0])
                },
                Sensor = new GeneralSensor(SensorType, SensorId)
                {
                    Description = SensorType.ToString()
                },
                TimeStamp = reading.Timestamp.LocalDateTime,
                SystemTimeStamp = SensorViewerCommonUtils.GetHighPrecisionLocalTime()
            };

            // Component order is X, Y, Z, W.
            float[] quaternion = { reading.Quaternion.X, reading.Quaternion.Y, reading.Quaternion.Z, reading.Quaternion.W };
            // The nine matrix entries are flattened row by row, from M11 to M33.
            float[] rotationMatrix =
            {
                reading.RotationMatrix.M11, reading.RotationMatrix.M12, reading.RotationMatrix.M13,
                reading.RotationMatrix.M21, reading.RotationMatrix.M22, reading.RotationMatrix.M23,
                reading.RotationMatrix.M31, reading.RotationMatrix.M32, reading.RotationMatrix.M33
            };
            return new DeviceOrientationSensorRecord(sr, quaternion, rotationMatrix);
        }
    }
}
