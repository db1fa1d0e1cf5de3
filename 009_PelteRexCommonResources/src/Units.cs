/*
 * Converts sensor values between units and holds the default units per sensor type for Windows and
 * Android records. Convert tries a chain of family converters (acceleration, magnetic field,
 * length, angle, temperature, pressure, time, UV). Each converter maps the source to a base unit
 * of its family and then to the target. A converter reports failure through its out flag when
 * either unit is outside its family, and the next one is tried; counts such as steps pass through
 * unchanged.
 */
using System;
using System.Collections.Generic;

namespace PelteRex.CommonResources
{
    public static class Units
    {
        /// <summary>
        /// Standard gravity in m/s²; MILLI_G_TO_M_SEC2 is the same value divided by 1000.
        /// </summary>
        public const float GRAVITY = 9.80665f;
        public const float MILLI_G_TO_M_SEC2 = 0.00980665f;
        /// <summary>
        /// Degrees per radian. MS_TO_SEC is 0.001 and is also used below as a plain divide-by-1000
        /// factor.
        /// </summary>
        public const float RADIAN_TO_DEGREE = 57.29578f;
        public const float MS_TO_SEC = 0.001f;

        /// <summary>
        /// Types not in this map have no default unit; looking them up with the indexer throws
        /// KeyNotFoundException.
        /// </summary>
        public static readonly IDictionary<SensorType, UnitsEnum> WindowsSensorRecordDefaultUnitsByType = new Dictionary<SensorType, UnitsEnum>()
        {
            { SensorType.Accelerometer,  UnitsEnum.g0},
            { SensorType.Gyro,  UnitsEnum.deg__sec},
            { SensorType.Magnometer, UnitsEnum.milliGauss },
            { SensorType.Pressure, UnitsEnum.Bar },
            { SensorType.AmbientLight, UnitsEnum.lux },
            { SensorType.Temperature, UnitsEnum.celsius}
        };

        /// <summary>
        /// Android defaults differ in scale from the Windows map (SI acceleration, radians per
        /// second, microtesla and millibar), so a value read under one map may need Convert to
        /// match the other.
        /// </summary>
        public static readonly IDictionary<SensorType, UnitsEnum> AndroidSensorRecordDefaultUnitsByType = new Dictionary<SensorType, UnitsEnum>()
        {
            { SensorType.Accelerometer,  UnitsEnum.meters__sec2},
            { SensorType.Gyro,  UnitsEnum.rad__sec},
            { SensorType.Magnometer, UnitsEnum.microTesla },
            { SensorType.Pressure, UnitsEnum.mBar },
            { SensorType.AmbientLight, UnitsEnum.lux },
            { SensorType.Temperature, UnitsEnum.celsius}
        };

        /// <summary>
        /// Equal units return the value untouched. Otherwise the first family converter that
        /// recognises both units wins; a converter that knows the source but not the target sets
        /// its flag false, and the search goes on. Example: Convert(g0, meters__sec2, 2) gives 2 *
        /// 9.80665 = 19.6133.
        /// </summary>
        public static float Convert(UnitsEnum fromUnit, UnitsEnum toUnit, float value)
        {
            if (fromUnit == toUnit)
            {
                return value;
            }

            bool isConverted;
            // With the current switch cases, each unit belongs to one family only, so the first
            // converter that accepts the source decides the result.
            var result = ConvertAccelerometerUnits(fromUnit, toUnit, value, out isConverted);
            if (isConverted)
            {
                return result;
            }

            result = ConvertMagnotometerUnits(fromUnit, toUnit, value, out isConverted);
            if (isConverted)
            {
                return result;
            }

            result = ConvertPositionUnits(fromUnit, toUnit, value, out isConverted);
            if (isConverted)
            {
                return result;
            }

            result = ConvertAngleUnits(fromUnit, toUnit, value, out isConverted);
            if (isConverted)
            {
                return result;
            }

            result = ConvertedTemperatureUnits(fromUnit, toUnit, value, out isConverted);
            if (isConverted)
            {
                return result;
            }

            result = ConvertedPressureUnits(fromUnit, toUnit, value, out isConverted);
            if (isConverted)
            {
                return result;
            }

            result = ConvertedTimeUnits(fromUnit, toUnit, value, out isConverted);
            if (isConverted)
            {
                return result;
            }

            result = ConvertedUVUnits(fromUnit, toUnit, value, out isConverted);
            if (isConverted)
            {
                return result;
            }

            // These unitless counts and flags return the value unchanged whatever toUnit is.
            switch (fromUnit)
            {
                case UnitsEnum.steps:
                case UnitsEnum.bpm:
                case UnitsEnum.bpm2:
                case UnitsEnum.binary:
                    // isConverted is false at this point, left so by the UV converter, and only
                    // these four units set it.
                    result = value;
                    isConverted = true;
                    break;
            }

            if (isConverted)
            {
                return result;
            }

            // Reached when no family accepts both units, for example celsius to Bar, or lux to any
            // other unit, since no converter lists lux.
            throw new NotSupportedException("Unit conversion failed, no conversion found: from-" + fromUnit.ToString() +
                                            " to-" + toUnit.ToString());
        }

        /// <summary>
        /// The base is milliUVI: UVI is multiplied by 1000 on the way in and by 0.001 on the way
        /// out, so 5 UVI gives 5000 milliUVI.
        /// </summary>
        private static float ConvertedUVUnits(UnitsEnum fromUnit, UnitsEnum toUnit, float value, out bool converted)
        {
            var currentValue = 0f;
            converted = true;
            switch (fromUnit)
            {
                case UnitsEnum.milliUVI:
                    currentValue = value;
                    break;
                case UnitsEnum.UVI:
                    currentValue = value * 1000;
                    break;
                default:
                    converted = false;
                    return 0;
            }

            switch (toUnit)
            {

                case UnitsEnum.milliUVI:
                    return currentValue;
                case UnitsEnum.UVI:
                    return currentValue * MS_TO_SEC;
                default:
                    converted = false;
                    return 0;
            }
        }

        /// <summary>
        /// Converts through a TimeSpan, so hours, seconds and milliseconds share one base; 1.5 hrs
        /// to sec gives 5400.
        /// </summary>
        private static float ConvertedTimeUnits(UnitsEnum fromUnit, UnitsEnum toUnit, float value, out bool converted)
        {
            converted = true;
            TimeSpan timeSpan;

            switch (fromUnit)
            {
                case UnitsEnum.hrs:
                    timeSpan = TimeSpan.FromHours(value);
                    break;
                case UnitsEnum.sec:
                    timeSpan = TimeSpan.FromSeconds(value);
                    break;
                case UnitsEnum.ms:
                    timeSpan = TimeSpan.FromMilliseconds(value);
                    break;
                default:
                    converted = false;
                    return 0;
            }

            switch (toUnit)
            {
                case UnitsEnum.hrs:
                    // The Total properties return double, which is cast back to float for the
                    // result.
                    return (float)timeSpan.TotalHours;
                case UnitsEnum.sec:
                    return (float)timeSpan.TotalSeconds;
                case UnitsEnum.ms:
                    return (float)timeSpan.TotalMilliseconds;
                default:
                    converted = false;
                    return 0;
            }
        }

        /// <summary>
        /// The base is bar, with BarUnit = 100000 Pa per bar. Example: 1013.25 mBar becomes 1013.25
        /// / 1000 = 1.01325 bar, then 1.01325 * 0.98692 ≈ 1.0000 atmospheres. Torr and PSI are
        /// first scaled to millibar and kilopascal: 1 PSI gives 6.8948 / 100 = 0.068948 bar.
        /// </summary>
        private static float ConvertedPressureUnits(UnitsEnum fromUnit, UnitsEnum toUnit, float value, out bool converted)
        {
            converted = true;
            float currentValue;
            const float BarUnit = 100000;

            //Normalize to Bar
            switch (fromUnit)
            {
                case UnitsEnum.Pascal:
                    currentValue = value / BarUnit;
                    break;
                case UnitsEnum.Bar:
                    currentValue = value;
                    break;
                case UnitsEnum.mBar:
                    currentValue = value / (BarUnit / 100);
                    break;
                case UnitsEnum.Standard_atmosphere:
                    currentValue = value * (1.01325f);
                    break;
                case UnitsEnum.Technical_atmosphere:
                    currentValue = value * (0.980665f);
                    break;
                case UnitsEnum.Torr:
                    currentValue = value * 1.333224f / (BarUnit / 100);
                    break;
                case UnitsEnum.PSI:
                    currentValue = value * 6.8948f / (BarUnit / 1000);
                    break;
                default:
                    converted = false;
                    return 0;
            }

            switch (toUnit)
            {
                case UnitsEnum.Pascal:
                    return currentValue * BarUnit;
                case UnitsEnum.Bar:
                    return currentValue;
                case UnitsEnum.mBar:
                    return currentValue * 1000;
                case UnitsEnum.Standard_atmosphere:
                    // The outbound factors are rounded reciprocals of the inbound ones (1/1.01325
                    // ≈ 0.98692, 1/0.980665 ≈ 1.0197, 1000/1.333224 ≈ 750.06), so converting there
                    // and back can drift in the last digits.
                    return currentValue * 0.98692f;
                case UnitsEnum.Technical_atmosphere:
                    return currentValue * 1.0197f;
                case UnitsEnum.Torr:
                    return currentValue * 750.06f;
                case UnitsEnum.PSI:
                    return currentValue * 14.50377f;
                default:
                    converted = false;
                    return 0;
            }

        }

        /// <summary>
        /// The base is Celsius. Example: 212 fahrenheit gives (212 - 32) * 0.5555556 ≈ 100 celsius,
        /// and converting that to kelvin gives 100 + 273.15 = 373.15.
        /// </summary>
        private static float ConvertedTemperatureUnits(UnitsEnum fromUnit, UnitsEnum toUnit, float value, out bool converted)
        {
            converted = true;
            float currentValue;
            switch (fromUnit)
            {
                case UnitsEnum.celsius:
                    currentValue = value;
                    break;
                case UnitsEnum.kelvin:
                    currentValue = value - 273.15f;
                    break;
                case UnitsEnum.fahrenheit:
                    // 0.5555556 is 5/9 as a float, so results carry float rounding.
                    currentValue = (value - 32) * (0.5555556f);
                    break;
                default:
                    converted = false;
                    return 0;
            }

            switch (toUnit)
            {
                case UnitsEnum.celsius:
                    return currentValue;
                case UnitsEnum.kelvin:
                    return currentValue + 273.15f;
                case UnitsEnum.fahrenheit:
                    return currentValue * 1.8f + 32;
                default:
                    converted = false;
                    return 0;
            }
        }

        /// <summary>
        /// The base is degrees. Angles and angular rates share cases, so radian and rad__sec both
        /// scale by 180/π, while degree and deg__sec pass unchanged; π/2 radian gives 90.
        /// </summary>
        private static float ConvertAngleUnits(UnitsEnum fromUnit, UnitsEnum toUnit, float value, out bool converted)
        {
            converted = true;
            float currentValue;
            switch (fromUnit)
            {
                case UnitsEnum.radian:
                case UnitsEnum.rad__sec:
                    // Math.PI is narrowed to float before the division.
                    currentValue = value * 180f / (float)Math.PI;
                    break;
                case UnitsEnum.degree:
                case UnitsEnum.deg__sec:
                    currentValue = value;
                    break;
                default:
                    converted = false;
                    return 0;
            }

            switch (toUnit)
            {
                case UnitsEnum.radian:
                case UnitsEnum.rad__sec:
                    return currentValue * (float)Math.PI / 180f;
                case UnitsEnum.degree:
                case UnitsEnum.deg__sec:
                    return currentValue;
                default:
                    converted = false;
                    return 0;
            }
        }

        /// <summary>
        /// The base is m/s²: g0 multiplies by GRAVITY and mg0 by GRAVITY / 1000. Example: 500 mg0
        /// to g0 gives 4.903325 m/s², then 0.5.
        /// </summary>
        private static float ConvertAccelerometerUnits(UnitsEnum fromUnit, UnitsEnum toUnit, float value, out bool converted)
        {
            converted = true;
            float currentValue;
            switch (fromUnit)
            {
                case UnitsEnum.meters__sec2:
                    currentValue = value;
                    break;
                case UnitsEnum.g0:
                    currentValue = value * GRAVITY;
                    break;
                case UnitsEnum.mg0:
                    currentValue = value * GRAVITY / 1000;
                    break;
                default:
                    converted = false;
                    return 0;
            }

            switch (toUnit)
            {
                case UnitsEnum.meters__sec2:
                    return currentValue;
                case UnitsEnum.g0:
                    return currentValue / GRAVITY;
                case UnitsEnum.mg0:
                    return currentValue * 1000 / GRAVITY;
                default:
                    converted = false;
                    return 0;
            }
        }

        /// <summary>
        /// The base is meters; 250 cm to km gives 2.5 m, then 0.0025. A failed match returns
        /// currentValue rather than 0, but the false out flag makes Convert ignore it.
        /// </summary>
        private static float ConvertPositionUnits(UnitsEnum fromUnit, UnitsEnum toUnit, float value, out bool converted)
        {
            float currentValue = 0f;
            converted = true;
            switch (fromUnit)
            {
                case UnitsEnum.km:
                    currentValue = value * 1000;
                    break;
                case UnitsEnum.meter:
                    currentValue = value;
                    break;
                case UnitsEnum.cm:
                    currentValue = value / 100;
                    break;
                case UnitsEnum.mm:
                    currentValue = value / 1000;
                    break;
                default:
                    converted = false;
                    return currentValue;
            }

            switch (toUnit)
            {
                case UnitsEnum.km:
                    return currentValue / 1000;
                case UnitsEnum.meter:
                    return currentValue;
                case UnitsEnum.cm:
                    return currentValue * 100;
                case UnitsEnum.mm:
                    return currentValue * 1000;
                default:
                    converted = false;
                    return currentValue;
            }
        }

        /// <summary>
        /// The base is milliGauss: 1 microTesla is 10 mG and 1 gauss is 1000 mG. Example: 50
        /// microTesla gives 500 mG, and converting to gauss gives 500 * 0.001 = 0.5, with MS_TO_SEC
        /// serving as the 0.001 factor.
        /// </summary>
        private static float ConvertMagnotometerUnits(UnitsEnum fromUnit, UnitsEnum toUnit, float value, out bool converted)
        {
            converted = true;
            float currentValue;
            switch (fromUnit)
            {
                case UnitsEnum.milliGauss:
                    currentValue = value;
                    break;
                case UnitsEnum.microTesla:
                    currentValue = value * 10;
                    break;
                case UnitsEnum.tesla:
                    // The inbound factors are powers of ten: 1 tesla is 10^7 mG and 1 miliTesla is
                    // 10^4 mG.
                    currentValue = value * 10000000;
                    break;
                case UnitsEnum.miliTesla:
                    currentValue = value * 10000;
                    break;
                case UnitsEnum.gauss:
                    currentValue = value * 1000;
                    break;
                default:
                    converted = false;
                    return 0;
            }

            switch (toUnit)
            {
                case UnitsEnum.milliGauss:
                    return currentValue;
                case UnitsEnum.microTesla:
                    return currentValue * 0.1f;
                case UnitsEnum.tesla:
                    return currentValue * 0.0000001f;
                case UnitsEnum.miliTesla:
                    return currentValue * 0.0001f;
                case UnitsEnum.gauss:
                    return currentValue * MS_TO_SEC;
                default:
                    converted = false;
                    return 0;
            }
        }
    }
}
