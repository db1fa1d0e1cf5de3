/*
 * Translates the 16-bit sensor type ids found in a LUID into SensorType values and chooses display
 * names for them. Ids below 0xE0 go through one table and all other ids through a second table,
 * where many ids map to Custom. GetSensorName uses the custom sensor XML lookup only for the
 * Custom and Unknown types.
 */
using System;

namespace PelteRex.CommonResources.PNRHelpers
{
    public class SensorTypeMapping
    {
        /// <summary>
        /// Mapping the sensor typeID to a phisical sensor.
        /// </summary>
        public static SensorType MappingFromUsageID(ushort sensorTypeID)
        {
            // The lower bound is always true for a ushort. Ids from 0xE0 to 0x1FF skip this table
            // and fall to the default of the second switch, which gives Unknown.
            if (sensorTypeID >= 0 && sensorTypeID < 0xE0)
            {
                switch (sensorTypeID)
                {
                    case 0x11:
                        return SensorType.HumanPresence;
                    case 0x31:
                        return SensorType.Pressure;
                    case 0x32:
                        return SensorType.Humidity;
                    case 0x33:
                        return SensorType.Temperature;
                    case 0x41:
                        return SensorType.AmbientLight;
                    case 0x45:
                        return SensorType.UV;
                    case 0x73:
                    case 0x79:
                        return SensorType.Accelerometer;
                    case 0x76:
                    case 0x7a:
                        return SensorType.Gyro;
                    case 0x7B:
                        return SensorType.Gravity;
                    case 0x7C:
                        return SensorType.LinearAccelerometer;

                    case 0x83:
                        return SensorType.Compass;
                    case 0x86:
                        return SensorType.Inclinometer;
                    case 0x8A:
                        return SensorType.DeviceOrientation;
                    case 0x8E:
                        return SensorType.RelativeOrientation;
                    case 0x8F:
                        return SensorType.SimpleOrientation;
                    case 0xB1:
                        return SensorType.Activity;
                    case 0xB4:
                        return SensorType.Pedometer;

                    case 0xC1:
                        return SensorType.GeomagneticOrientation;
                    case 0xC2:
                        return SensorType.Magnometer;

                    default:
                        return SensorType.Unknown;
                }
            }

            // Several results repeat ones from the first table: RelativeOrientation comes from
            // both 0x8E and 0x200, and Magnometer from both 0xC2 and 0x20F. So one SensorType can
            // come from several ids.
            switch (sensorTypeID)
            {
                case 0x200:
                    return SensorType.RelativeOrientation;
                case 0x201:
                    return SensorType.GeomagneticOrientation;
                case 0x202:
                    return SensorType.LinearAccelerometer;
                case 0x205:
                    return SensorType.SimpleOrientation;
                case 0x209:
                    return SensorType.Gravity;
                case 0x20F:
                    return SensorType.Magnometer;
                case 0x232:
                    return SensorType.Activity;
                case 0x230:
                    return SensorType.Pedometer;
                case 0x250:
                    return SensorType.UV;
                // Every id listed from here on maps to Custom, which GetSensorName then resolves
                // through the custom sensor lookup; an id found in neither table gives Unknown.
                case 0x203:
                case 0x204:
                case 0x20B:
                case 0x210:
                case 0x211:
                case 0x212:
                case 0x213:
                case 0x214:
                case 0x215:
                case 0x216:
                case 0x217:
                case 0x218:
                case 0x219:
                case 0x231:
                case 0x233:
                case 0x234:
                case 0x235:
                case 0x236:
                case 0x237:
                case 0x238:
                case 0x240:
                case 0x241:
                case 0x242:
                case 0x243:
                case 0x244:
                case 0x24F:
                case 0x263:
                case 0x264:
                case 0x270:
                case 0x300:
                case 0x301:
                case 0x302:

                    return SensorType.Custom;

                default:
                    return SensorType.Unknown;
            }
        }

        public static string GetSensorName(SensorType sensorType, ushort sensorTypeID)
        {
            string result;

            // The id is formatted as uppercase hex without padding, so 0x203 becomes "0x203" and
            // 0x7A becomes "0x7A"; this text is what the custom lookup receives.
            var customId = "0x" + sensorTypeID.ToString("X");
            if (sensorType.Equals(SensorType.Custom) || sensorType.Equals(SensorType.Unknown))
            {
                result = CustomSensorXMLParserHelper.ConvertDescriptionToName(customId, CustomSensorOsType.Windows);
                // When the lookup returns null or empty text, the enum name, such as Custom or
                // Unknown, is used instead.
                if (string.IsNullOrEmpty(result))
                {
                    result = sensorType.ToString();
                }
            }
            else
            {
                result = sensorType.ToString();
            }

            return result;
        }
    }
}
