/*
 * Shared enum and sensor-type helpers, plus two plain data holders. Enum values are shown and
 * parsed by their Description attribute text when one exists, falling back to the member name, by
 * reflecting over the enum's public static fields. SensorType extension methods map each type to
 * an axis count or to data-provider support. GetSensorTypeByName turns free-form type strings,
 * including alternative spellings, into SensorType values, with Unknown as the fallback.
 */
using System;
using System.ComponentModel;
using System.Linq;
using PelteRex.CommonResources.PNRHelpers;

namespace PelteRex.CommonResources
{
    /// <summary>
    /// One sample with up to four optional axis values; axes a sensor does not report can stay
    /// null.
    /// </summary>
    public class SensorData
    {
        public double? X { get; set; }
        public double? Y { get; set; }
        public double? Z { get; set; }
        public double? W { get; set; }
        public DateTime EventTime { get; set; }
    }

	public class Streams
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public string SensorType { get; set; }
		public float Duration { get; set; }
		/// <summary>
		/// Returns Name, so a Streams item shows its name in lists and string conversions.
		/// </summary>
		public override string ToString()
		{
			return Name;
		}
	}
    
	public static class EnumerationTools
    {
        public const string DEPRECATED_QEMU_ENV = "Qemu";
        
        public const string DEPRECATED_ALS_SENSOR_NAME = "Luminity";
        
        /// <summary>
        /// Finds the enum field named by the value's ToString and returns its Description attribute
        /// text, or the plain name when the field has none.
        /// </summary>
        public static string GetDescriptionOrDefault(this Enum enumType)
        {
            return (enumType.GetType().GetField(enumType.ToString()).GetEnumFieldDescriptionOrString() ?? enumType.ToString());
        }

        /// <summary>
        /// Tries the member name first with Enum.TryParse, which is case-sensitive and also accepts
        /// numeric strings. Only if that fails does it scan the members for an exact,
        /// case-sensitive Description match. On false, result holds the default value of TEnum.
        /// </summary>
        public static bool TryParseByDescriptionOrDefault<TEnum> (string value, out TEnum result) where TEnum : struct
	    {
            if (Enum.TryParse(value, out result))
            {
                return true;
            }

		    result = new TEnum();

            // Enum members are public static fields, so this filter skips the instance field that
            // stores the value.
            foreach (var field in result.GetType().GetFields().Where(f => f.IsPublic && f.IsStatic))
            {
                var descriptionOrEnum = field.GetEnumFieldDescriptionOrString();
                if (descriptionOrEnum != null && descriptionOrEnum == value)
                {
                    result = (TEnum)field.GetValue(null);
                    return true;
                }
            }

            return false;
        }

        public static string[] GetDescriptionsOrNames(Type enumType)
        {
            // For each member, gives its Description text if present, else the name produced by
            // the boxed value's ToString.
            return enumType.GetFields().Where(f => f.IsPublic && f.IsStatic).Select(field => field.GetEnumFieldDescriptionOrString() ?? field.GetValue(null).ToString()).ToArray();
        }

        /// <summary>
        /// Returns null, not the name, when no DescriptionAttribute exists, so each caller chooses
        /// its own fallback.
        /// </summary>
        private static string GetEnumFieldDescriptionOrString(this System.Reflection.FieldInfo enumField)
        {
            var attribute = enumField.GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault() as DescriptionAttribute;
            
            if (attribute == null)
            {
                return null;
            }
            
            return attribute.Description;
        }

        /// <summary>
        /// Number of value axes a sensor type reports; any type not listed here, such as
        /// SimpleOrientation or Custom, raises an exception.
        /// </summary>
        public static int AxisCount(this SensorType sensorType)
        {
            switch (sensorType)
            {
                case SensorType.AmbientLight:
                case SensorType.Pressure:
                case SensorType.Proximity:
                case SensorType.UV:
                case SensorType.Generic:
                    {
                        return 1;
                    }
                case SensorType.Compass2D:
                    {
                        return 2;
                    }
                case SensorType.Accelerometer:
                case SensorType.Gyro:
                case SensorType.Magnometer:
                case SensorType.Inclinometer:
                    {
                        return 3;
                    }
                case SensorType.DeviceOrientation:
                    {
                        //Pitch, Roll, and Azmith conditionally measured by DP to find intersection of provided units
                        return 4;
                    }
                default:
                    {
                        throw new Exception("Sensor not supported");
                    }
            }
        }

        /// <summary>
        /// True for the listed types; every other type, including Proximity, UV and Generic,
        /// returns false.
        /// </summary>
        public static bool SupportedInDataProvider(this SensorType sensorType)
        {
            switch (sensorType)
            {
                case SensorType.AmbientLight:
                case SensorType.Accelerometer:
                case SensorType.Gyro:
                case SensorType.Magnometer:
                case SensorType.Pressure:
                case SensorType.Inclinometer:
                case SensorType.Compass2D:
                case SensorType.SimpleOrientation:
                case SensorType.DeviceOrientation:
                {
                    return true;
                }
                default:
                {
                    return false;
                }
            }
        }
		
		/// <summary>
		/// The argument is not used; every sensor type yields the same constant.
		/// </summary>
		public static string DeprecatedAlsSensorName(this SensorType sensorType)
        {
            //Currently same value for all sensor types
            return DEPRECATED_ALS_SENSOR_NAME;
        }

        /// <summary>
        /// Matching uses the lower-cased input, so "Gyroscope" and "GYRO" both give Gyro. Input
        /// that matches no case goes to Enum.TryParse on the original string, which is
        /// case-sensitive, and a failed parse yields Unknown. A null argument throws before any
        /// matching.
        /// </summary>
        public static SensorType GetSensorTypeByName(string sensorType)
        {
            switch (sensorType.ToLower())
            {
                case "gyro":
                case "gyroscope":
                    return SensorType.Gyro;
                case "magnetometer":
                case "magnometer":
                    return SensorType.Magnometer;
                case "ambientlight":
                case "ambient light":
                case "ambientlightsensor":
                case "luminity":
                    return SensorType.AmbientLight;
                case "pressure":
                    return SensorType.Pressure;
                case "proximity":
                    return SensorType.Proximity;
                case "uv":
                    return SensorType.UV;
                case "humidity":
                    return SensorType.Humidity;
                case "temperature":
                    return SensorType.Temperature;
                case "inclinometer":
                    return SensorType.Inclinometer;
                case "compass":
                    return SensorType.Compass2D;
                case "simpleorientation":
                case "simple orientation":
                    return SensorType.SimpleOrientation;
                case "custom":
                    return SensorType.Custom;
                case "deviceorientation":
                case "device orientation":
                case "orientation":
                    return SensorType.DeviceOrientation;
                case "unknown":
                    return SensorType.Unknown;
                case "generic":
                    return SensorType.Generic;
                case "accelerometer":
                    return SensorType.Accelerometer;
                case "human presence":
                    return SensorType.HumanPresence;
                default:
                    SensorType value;
                    return Enum.TryParse(sensorType, out value) ? value : SensorType.Unknown;
            }
        }
    }
}
