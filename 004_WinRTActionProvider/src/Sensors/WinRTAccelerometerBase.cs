/*
 * Shared accelerometer logic in which subclasses supply the WinRT Accelerometer and the
 * NewSensorDataReceived callback, and this class turns readings into sensor records. Poll reads
 * the current value on demand. StartEvent attaches handlers that push each reading, and each
 * shake, to the callback until Clear detaches them.
 */
using System;
using PelteRex.CommonResources;
using SensorViewer.Common.Utils;
using WinRTActionProvider.Abstract;
using Windows.Devices.Sensors;
using Exception = System.Exception;

namespace WinRTActionProvider.Sensors
{
    public abstract class WinRTAccelerometerBase : WinRTSensor
    {
        #region Implementation
        protected Metadata GetMetadata()
        {
            // The field names X, Y, Z line up by position with the Data array built in
            // GetSensorRecord, so the two lists must change together.
            Metadata toReturn = new Metadata(SensorType.ToString(), new string[] { "X", "Y", "Z" });
            toReturn.DataFieldUnits = new string[] { "g0", "g0", "g0" };

            return toReturn;
        }

        #endregion

        #region Abstract

        protected abstract Accelerometer AccelerometerSensor { get; }
        protected abstract NewSensorDataReceived DataReceived { get; set; }

        #endregion

        #region WinRTSensor Members

        /// <summary>
        /// A missing sensor gives NotSupportedException. A null reading gives a WinRTApiException
        /// with READING_NULL rather than an empty record.
        /// </summary>
        protected override SensorRecord Poll(uint timeout)
        {
            if (AccelerometerSensor == null)
            {
                throw new NotSupportedException();
            }

            AccelerometerReading reading = AccelerometerSensor.GetCurrentReading();

            if (reading == null)
            {
                throw new WinRTApiException(WinRTFailureReason.READING_NULL, GetReadingNullError());
            }

            return GetSensorRecord(reading);
        }

        public override bool StartEvent()
        {
            if (AccelerometerSensor == null)
            {
                return false;
            }

            // C# events combine delegates, so calling StartEvent twice without Clear attaches each
            // handler twice, and every reading is then forwarded twice.
            AccelerometerSensor.ReadingChanged += ReadingChanged;
            AccelerometerSensor.Shaken += SensorOnShaken;

            return true;
        }

        /// <summary>
        /// Detaches both event handlers, so no more readings or shakes are forwarded.
        /// </summary>
        protected override void Clear()
        {
            // Removal uses the same method groups that StartEvent attached; delegate equality on
            // target and method lets -= find and remove them.
            AccelerometerSensor.ReadingChanged -= ReadingChanged;
            AccelerometerSensor.Shaken -= SensorOnShaken;
        }

        void ReadingChanged(object sender, AccelerometerReadingChangedEventArgs e)
        {
            if (DataReceived != null)
            {
                DataReceived(GetSensorRecord(e.Reading));
            }
        }

        /// <summary>
        /// A shake carries no data values. It is sent with the SHAKE event type and only the
        /// sensor and the timestamps set.
        /// </summary>
        private void SensorOnShaken(Accelerometer sender, AccelerometerShakenEventArgs args)
        {
            if (DataReceived != null)
            {
                // The record's TimeStamp takes the offset's own clock time through DateTime,
                // whereas GetSensorRecord converts with LocalDateTime. SystemTimeStamp here comes
                // from DateTime.Now, not the high-precision helper.
                DataReceived(new SensorRecord() { Sensor = new GeneralSensor(SensorType, SensorId, PersistentUniqueId), TimeStamp = args.Timestamp.DateTime, SystemTimeStamp = DateTime.Now }, null, SensorViewer.Common.Enums.SensorEventType.SHAKE);
            }
        }

        protected virtual SensorRecord GetSensorRecord(AccelerometerReading reading)
        {
            SensorRecord toReturn = new SensorRecord();
            toReturn.Data = new double[] { reading.AccelerationX, reading.AccelerationY, reading.AccelerationZ };
            toReturn.Metadata = new Metadata[] { GetMetadata() };
            toReturn.Sensor = new GeneralSensor(SensorType, SensorId)
            {
                Description = SensorType.ToString()
            };
            // Device time is converted to local time; SystemTimeStamp records when this record was
            // built on the host.
            toReturn.TimeStamp = reading.Timestamp.LocalDateTime;
            toReturn.SystemTimeStamp = SensorViewerCommonUtils.GetHighPrecisionLocalTime();
            return toReturn;
        }
        #endregion
    }
}
