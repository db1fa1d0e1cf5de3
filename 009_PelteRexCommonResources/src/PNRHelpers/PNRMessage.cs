/*
 * Represents one sensor sample as a byte message: a length byte, the eight LUID bytes, an
 * eight-byte microsecond timestamp, and the sensor payload from offset 17 onward. A message can be
 * parsed from such bytes, copied with a new timestamp, or built from a SensorRecord whose values
 * are encoded in the register order of the sensor's handler. ConvertToByteArray writes the same
 * layout back out.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelteRex.CommonResources.PNRHelpers
{
    public class PNRMessage
    {
        public const int LUID_POSITION = 1;
        public const int TIME_STAMP_POSITION = 9;
        public const int TIME_STAMP_LENGHT = 8; // ulong is 8 bytes
        public const int SENSOR_DATA_POSITION = 17;
        public LUID Luid { get; private set; }
        public ulong MicroSeconds { get; private set; }
        public List<byte> Data { get; private set; }

        /// <summary>
        /// Extracting Luid and Data of the message.
        /// </summary>
        public PNRMessage(byte[] data)
        {
            // The leading length byte is not read; each field is found at a fixed offset, and the
            // payload runs to the end of the array.
            Luid = new LUID(data.SubArray(LUID_POSITION, LUID.LuidLenght));
            MicroSeconds = BitConverter.ToUInt64(data.SubArray(TIME_STAMP_POSITION, TIME_STAMP_LENGHT), 0);
            Data = data.SubArray(SENSOR_DATA_POSITION, (uint)(data.Length - SENSOR_DATA_POSITION)).ToList();
        }

        public PNRMessage(PNRMessage other, ulong microSeconds)
        {
            // The other message's Luid object and Data list are shared with this one, not copied.
            Luid = other.Luid;
            MicroSeconds = microSeconds;
            Data = other.Data;
        }

        /// <summary>
        /// Creating a massage from sensor record.
        /// </summary>
        public PNRMessage(SensorRecord sensorRecord, LUID luid) : this(sensorRecord, luid, XMLParser.PhysicalSensors.Sensors.FirstOrDefault(e => e.ID.Equals((int)luid.SensorTypeID)))
        {
        }

        internal PNRMessage(SensorRecord sensorRecord, LUID luid, PhysicalSensor sensorInfo)
        {
            if (sensorInfo == null)
            {
                throw new NotSupportedException(string.Format("The sensor from typeID {0} not supported for PNR parsing.", luid.SensorTypeID));
            }

            this.Luid = luid;
            // Milliseconds are scaled to microseconds and rounded to the nearest integer; for
            // example, 12.3456 ms becomes 12346.
            this.MicroSeconds = Convert.ToUInt64(sensorRecord.MilliSeconds * 1000d);
            var sensorHandler = Sensors.SensorFactory.Factory(sensorInfo.Type);
            Data = new List<byte>();
            // Payload order follows the handler's register list, not the order of the record's
            // fields. Each register must match at least one trimmed field name of the first
            // metadata entry, or the constructor throws.
            foreach (var register in sensorHandler.Registers)
            {
                var missed = true;
                var metaData = sensorRecord.Metadata.FirstOrDefault();
                if (metaData == null)
                {
                    throw new Exception("Sensor Record need to have metadata!");
                }
                for (int i = 0; i < metaData.DataFields.Length; i++)
                {
                    var dataField = metaData.DataFields[i];
                    if (!string.IsNullOrEmpty(dataField))
                    {
                        dataField = dataField.Trim();

                        if (dataField.Equals(register))
                        {
                            Data.AddRange(PNRFormatParsing.TransformValuesToBinary(sensorRecord.Data[i], sensorInfo).ToArray());
                            missed = false;   
                        }
                    }
                }

                if (missed)
                {
                    throw new Exception("Sensor Record missing one of fundemental value");
                }
            }
            
        }

        /// <summary>
        /// Convert the message to byte array.
        /// </summary>
        public byte[] ConvertToByteArray()
        {
            // The first byte is the total message length, which is 17 plus the payload size, so a
            // 6-byte payload gives 23; the byte cast keeps only the low eight bits.
            List<byte> result = new List<byte>() { (byte)(SENSOR_DATA_POSITION + Data.Count) };
            result.AddRange(Luid.ToByteArray());
            result.AddRange(BitConverter.GetBytes(MicroSeconds));
            result.AddRange(Data);
            return result.ToArray();
        }
    }
}
