/*
 * Event arguments that carry a SensorRecord plus, depending on the constructor used, a LUID or a
 * numeric ID; whichever is not passed keeps its default value.
 */
using System;

namespace PelteRex.CommonResources
{

    public class SensorRecordTransmittedEventArgs : EventArgs
    {
        public SensorRecordTransmittedEventArgs(SensorRecord sensorRecord)
        {
            SensorRecord = sensorRecord;
        }

        public SensorRecordTransmittedEventArgs(SensorRecord sensorRecord, PNRHelpers.LUID luid)
        {
            SensorRecord = sensorRecord;
            Luid = luid;
        }
        public SensorRecordTransmittedEventArgs(SensorRecord sensorRecord, UInt32 id)
        {
            SensorRecord = sensorRecord;
            ID = id;
        }

        public SensorRecord SensorRecord { get; set; }

        /// <summary>
        /// Stays 0 unless the ID constructor is used.
        /// </summary>
        public UInt32 ID { get; set; }
        public PNRHelpers.LUID Luid { get; set; }
    }
}
