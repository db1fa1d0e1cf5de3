using System;
using System.Xml.Serialization;
using Brirelin.Core;
using Brirelin.MathUtils;

namespace CalibrationAnalysisTool
{
    /// <summary>
    /// One sensor of the per-model calibration file: offset, scale and mapping for a physical
    /// motion sensor, a single offset for a calibrated sensor, or K1/K2 for the ambient light sensor.
    /// </summary>
    [XmlType("Sensor")]
    public class XmlSensor
    {
        [XmlAttribute("LUID")]
        public string LUID { get; set; }
        [XmlAttribute("Unit")]
        public UnitsEnum Unit { get; set; }

        public Vector Offset { get; set; }
        public Matrix Scale { get; set; }
        public Matrix AxisMapping { get; set; }
        public Vector ScalingFactor { get; set; }
        public int K1Multiplier { get; set; }
        public int K2Divider { get; set; }

        public bool ShouldSerializeK1Multiplier() { return K2Divider != 0; }
        public bool ShouldSerializeK2Divider() { return K2Divider != 0; }

        public XmlSensor() { }

        public XmlSensor(string luid, Vector offset, Matrix scale, Matrix map, Vector scalingFactor, UnitsEnum unit)
        {
            LUID = luid;
            Offset = offset;
            Scale = scale;
            AxisMapping = map;
            ScalingFactor = scalingFactor;
            Unit = unit;
        }

        public XmlSensor(string luid, double offset)
        {
            LUID = luid;
            Offset = new Vector(offset);
            Unit = getOffsetDestinationUnit(luid);
        }

        public XmlSensor(string luid, int k2Divider, int k1Multiplier)
        {
            LUID = luid;
            K2Divider = k2Divider;
            K1Multiplier = k1Multiplier;
        }

        /// <summary>
        /// The unit a calibrated sensor takes its offset in, by the sensor type key in the LUID's first four hex digits.
        /// </summary>
        public static UnitsEnum getOffsetDestinationUnit(string luid)
        {
            switch (Convert.ToInt32(luid.Substring(0, 4), 16))
            {
                case 0x73:
                    return UnitsEnum.mg0;
                case 0x76:
                    return UnitsEnum.mdeg__sec;
                case 0x20F:
                    return UnitsEnum.milliGauss;
                default:
                    return UnitsEnum.unknown;
            }
        }
    }

    /// <summary>
    /// Calibration kinds, named as the Type attribute of the calibration logs.
    /// </summary>
    public enum CalibrationType
    {
        MotionFull,
        NewMotionFull,
        FullRotation,
        ALS
    }
}
