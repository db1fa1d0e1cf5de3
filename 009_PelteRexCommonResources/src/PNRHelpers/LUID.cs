/*
 * Holds the eight-byte identifier of one sensor and converts it between raw bytes, hex text and
 * decoded fields. Both constructors pass through SetLuidFromBytes, which splits the bytes into
 * three 16-bit ids, an instance byte and a flag byte. ToByteArray writes these back in the same
 * BitConverter order, while ToString and the string constructor put each 16-bit id high byte
 * first. Equality and hashing use only those five decoded fields. Two properties turn the type id
 * into a SensorType, one through a local table and one through SensorTypeMapping.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace PelteRex.CommonResources.PNRHelpers
{
    /// <summary>
    /// We use this structure to communication with sensor in a low level
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class LUID
    {
        public ushort SensorTypeID;

        public ushort VendorID;

        public ushort ModelID;

        public byte instance;

        public LUIDFlags flag;

        public const int LuidLenght = 8;     

        //conventions

        public const string LUID_CONSTANT_PROPERTY_STRING = "LUID:";

        /// <summary>
        /// Model is not set by any member here and plays no part in Equals, GetHashCode or the byte
        /// and string forms.
        /// </summary>
        public string Model;

        public LUID()
        { }

        /// <summary>
        /// Created a LUID object from a luid string.
        /// </summary>
        /// <param name="luidString">The string will be sent to firmware.</param>
        public LUID(string luidString)
        {
            // An optional LUID: prefix is removed, then the rest of the text is trimmed and passed
            // to ByteFromStringHex.
            if (luidString.StartsWith(LUID_CONSTANT_PROPERTY_STRING))
            {
                luidString = luidString.Substring(LUID_CONSTANT_PROPERTY_STRING.Length);
            }
            byte[] luidBuffer = luidString.Trim().ByteFromStringHex();
            // The text lists each 16-bit id high byte first, so the bytes are swapped into the
            // order SetLuidFromBytes reads. For example, text 0073... gives bytes 00 73, which are
            // swapped to 73 00 and decode as SensorTypeID 0x73 on a little-endian machine.
            ReverseLuidArrayFromString(luidBuffer);
            SetLuidFromBytes(luidBuffer);
        }

        public LUID(byte[] rawLuidData)
        {
            SetLuidFromBytes(rawLuidData);
        }

        /// <summary>
        /// Swaps the two bytes inside each of the first three pairs (0-1, 2-3, 4-5); the instance
        /// and flag bytes stay where they are.
        /// </summary>
        private static void ReverseLuidArrayFromString(byte[] arrayFromString)
        {
            for (int index = 0; index < 6; index += 2)
            {
                var tempByte = arrayFromString[index];
                arrayFromString[index] = arrayFromString[index + 1];
                arrayFromString[index + 1] = tempByte;
            }
        }

        public void SetLuidFromBytes(byte[] rawLuidData)
        {
            // Any length other than exactly eight bytes is rejected, so extra trailing bytes are
            // not silently ignored.
            if (rawLuidData.Length != LuidLenght)
            {
                throw new ArgumentException("No enough data for LUID, expected 8 byte, get: " + rawLuidData.Length);
            }

            SensorTypeID = BitConverter.ToUInt16(rawLuidData, 0);
            VendorID = BitConverter.ToUInt16(rawLuidData, 2);
            ModelID = BitConverter.ToUInt16(rawLuidData, 4);
            instance = rawLuidData[6];
            flag = (LUIDFlags)rawLuidData[7];
        }

        /// <summary>
        /// This table is separate from SensorTypeMapping: 0x11 gives Proximity here but
        /// HumanPresence there, and 0x45 is Unknown here but UV there.
        /// </summary>
        public SensorType PhysicalSensorType
        {
            get
            {
                switch (SensorTypeID)
                {
                    case 0x73: // TriAxial Accelerometer
                        return SensorType.Accelerometer;
                    case 0x76:
                        return SensorType.Gyro;
                    case 0x41:
                        return SensorType.AmbientLight; //Luxsensor
                    case 0x20F:
                        return SensorType.Magnometer;
                    case 0x31:
                        return SensorType.Pressure; //Barometer 
                    case 0x11:
                        return SensorType.Proximity;
                    case 0x250:
                        return SensorType.UV;

                    case 0x33:
                        return SensorType.Temperature;
                    case 0x32:
                        return SensorType.Humidity;
                }

                return SensorType.Unknown;
            }
        }

        /// <summary>
        /// The type id mapped as SensorTypeMapping maps usage ids, virtual sensor types included.
        /// </summary>
        public SensorType SensorType
        {
            get { return SensorTypeMapping.MappingFromUsageID(SensorTypeID); }
        }

        public override bool Equals(object obj)
        {
            LUID p = obj as LUID;
            return p != null && Equals(p);
        }

        public bool Equals(LUID p)
        {
            if (p == null)
            {
                return false;
            }

            return (SensorTypeID == p.SensorTypeID) && (VendorID == p.VendorID) && (ModelID == p.ModelID) &&
                   (instance == p.instance) && (flag == p.flag);
        }

        public override int GetHashCode()
        {
            // FNV-style mix of the same five fields that Equals compares; unchecked lets the
            // multiplications wrap around instead of throwing.
            return unchecked((((((int)2166136261 * 16777619 ^ SensorTypeID.GetHashCode()) * 16777619 ^ VendorID.GetHashCode()) * 16777619 ^ ModelID.GetHashCode()) * 16777619 ^ instance.GetHashCode()) * 16777619 ^ flag.GetHashCode());
        }

        public override string ToString()
        {
            // Each id is written high byte first, which is the inverse of the string constructor,
            // so new LUID(x.ToString()) equals x; SensorTypeID 0x73 appears as 0073 in the output.
            byte[] byteArray = new byte[LuidLenght];
            SetShortValueForString(SensorTypeID, byteArray, 0);
            SetShortValueForString(VendorID, byteArray, 2);
            SetShortValueForString(ModelID, byteArray, 4);
            byteArray[6] = instance;
            byteArray[7] = (byte)flag;

            return BitConverter.ToString(byteArray).Replace("-", "");
        }

        private static void SetShortValueForString(ushort value, byte[] data, int index)
        {
            var tmp = BitConverter.GetBytes(value);
            data[index] = tmp[1];
            data[index + 1] = tmp[0];
        }

        private static void AddShortToByteArray(ushort value, byte[] data, int index)
        {
            var tmp = BitConverter.GetBytes(value);
            data[index] = tmp[0];
            data[index + 1] = tmp[1];
        }

        /// <summary>
        /// Writes the ids in BitConverter order, matching SetLuidFromBytes, so passing these bytes
        /// to the byte-array constructor rebuilds an equal LUID.
        /// </summary>
        public IEnumerable<byte> ToByteArray()
        {
            byte[] byteArray = new byte[LuidLenght];
            AddShortToByteArray(SensorTypeID, byteArray, 0);
            AddShortToByteArray(VendorID, byteArray, 2);
            AddShortToByteArray(ModelID, byteArray, 4);
            byteArray[6] = instance;
            byteArray[7] = (byte)flag;
            return byteArray;
        }
    }
}
