/*
 * Resolves unit labels found in CSV-style column headers to UnitsEnum values, and converts numbers
 * between units. Header text is split on brackets and parentheses, and each piece is matched
 * against the CsvLookUpStrings attribute on the UnitsEnum fields, ignoring case and surrounding
 * spaces. A conversion runs through one base unit per group: the value is scaled into that base,
 * scaled out to the target, and cast back to the input's runtime type. The list overloads apply
 * the single-value conversion to each element. When no conversion applies, they return the input
 * list itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brirelin.Utils;
using System.Reflection;

namespace Brirelin.Core
{
    public static class UnitConverter
    {
        /// <summary>
        /// Standard gravity in m/s², used to move between g-based units and meter__sec2.
        /// </summary>
        public const double GRAVITY = 9.80665d;
        /// <summary>
        /// Milli-g per g, which is 1000; Convert also reuses it as a plain factor of 1000 in the
        /// magnetic, light, pressure and calorie steps.
        /// </summary>
        public const double GRAVITY_MILLI_G = 1000d;
        /// <summary>
        /// 9.80665 / 1000 = 0.00980665 m/s² per mg; the next constant is its reciprocal, about
        /// 101.97 mg per m/s².
        /// </summary>
        public const double MILLI_G_TO_M_SEC2 = GRAVITY / GRAVITY_MILLI_G;
        public const double M_SEC2_TO_MILLI_G = GRAVITY_MILLI_G / GRAVITY;
        /// <summary>
        /// 180 / π, degrees per radian; Convert divides by it to reach radians and multiplies by it
        /// to leave them.
        /// </summary>
        public const double RADIAM_TO_DEGREE = 57.29577951308232;
        /// <summary>
        /// One unit is 1e-5 degree; the reciprocal below is 100000, computed in float.
        /// </summary>
        public const float CENTI_MILLI_DEGREE_TO_DEGREE = 1e-5f;
        public const float DEGREE_TO_CENTI_MILLI_DEGREE = 1.0f / CENTI_MILLI_DEGREE_TO_DEGREE;

        /// <summary>
        /// π / 180, radians per degree, the inverse of RADIAM_TO_DEGREE.
        /// </summary>
        public const double DEGREE_TO_RADIAM = Math.PI / 180;
        public const float MS_TO_SEC = .001f;
        public const float SEC_TO_MS = 1f / MS_TO_SEC;
        /// <summary>
        /// 8000 per second and 8 per millisecond agree with each other, since 1 s = 1000 ms.
        /// </summary>
        public const int SEC_TO_OMS = 8000;
        public const int MS_TO_OMS = 8;
        public const int MICROSECONDS_TO_MS = 1000;

        /// <summary>
        /// One standard atmosphere in pascals.
        /// </summary>
        public const double PRESSURE_STANDARD_ATMOSPHERE = 101325;
        public const double defaultHeight = 0.0;

        /// <summary>
        /// Tries the text after the first delimiter of any bracket kind, then, if that is unknown,
        /// the text inside square brackets. Tracing the sample header: a split on all four
        /// characters gives ["Acc ", "meter/second²", "", "mg0", ""], so element 1 resolves to
        /// meter__sec2 and the second pass never runs. A string without delimiters is matched
        /// whole.
        /// </summary>
        public static UnitsEnum GetUnitsFromString(string stringWithUnits)
        {	
			//check if it is for example "Acc (meter/second²)[mg0]"
			string[] strSplit = stringWithUnits.Split(new char[] { '[', ']', '(', ')' });
			string checkWithUnits = stringWithUnits;
			// Split never returns null; Length > 1 means at least one delimiter was found, and
			// element 1 is the text after the first one.
			if (strSplit != null && strSplit.Length > 1)
				checkWithUnits = strSplit[1];
			
			UnitsEnum enumUnit = GetUnitsFromName(checkWithUnits);
			if (enumUnit == UnitsEnum.unknown)
			{
				// This pass ignores parentheses. For "Temp (x) [celsius]" it yields ["Temp (x) ",
				// "celsius", ""], so the header still resolves to celsius from its square
				// brackets.
				strSplit = stringWithUnits.Split(new char[] { '[', ']' });
				checkWithUnits = stringWithUnits;
				if (strSplit != null && strSplit.Length > 1)
					checkWithUnits = strSplit[1];
				enumUnit = GetUnitsFromName(checkWithUnits);
			}
			return enumUnit;
        }

        /// <summary>
        /// Scans the public fields of UnitsEnum by reflection and returns the first whose
        /// CsvLookUpStrings attribute matches. A field without the attribute, db for one, is
        /// skipped and so is never returned. Because unknown carries an empty spelling, an empty or
        /// all-blank name yields unknown. The attribute scan runs again on every call.
        /// </summary>
        public static UnitsEnum GetUnitsFromName(string unitName)
        {
            FieldInfo[] props = typeof(UnitsEnum).GetFields();
            foreach (FieldInfo prop in props)
            {
                CsvLookUpStrings lookup = null;
                object[] attrs = prop.GetCustomAttributes(typeof(CsvLookUpStrings), true);
                if (attrs.Length > 0)
                {
                    lookup = (CsvLookUpStrings)attrs[0];
                }
                if ((lookup != null) && lookup.Match(unitName))
                {
                    // Parsing the field's own name maps it back to its enum member.
                    return (UnitsEnum)Enum.Parse(typeof(UnitsEnum), prop.Name);
                }
            }
            return UnitsEnum.unknown;
        }

        /// <summary>
        /// Returns the first lookup string of the member's attribute, so meter__sec2 gives
        /// "meter/second^2" and unknown gives its empty string. A member without the attribute,
        /// such as db, returns its enum name. A numeric value with no named member matches no field
        /// and yields the empty string.
        /// </summary>
        public static String GetUnitFriendlyName(UnitsEnum unit)
        {
            FieldInfo[] props = typeof(UnitsEnum).GetFields();
            foreach (FieldInfo prop in props)
            {
                if (prop.Name.Equals(unit.ToString()))
                {
                    CsvLookUpStrings lookup = null;
                    object[] attrs = prop.GetCustomAttributes(typeof(CsvLookUpStrings), true);
                    if (attrs.Length > 0)
                    {
                        lookup = (CsvLookUpStrings)attrs[0];
                        return lookup.LookUpStrings[0];
                    }
                    else if (lookup == null)
                    {
                        return unit.ToString();
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// For example, km__hour gives "[kilometer/hour]". unknown and arbitrary give an empty
        /// string rather than "[]" or "[arbitrary]".
        /// </summary>
        public static String GetUnitFriendlyNameInBrackets(UnitsEnum unit)
        {
            if (unit == UnitsEnum.unknown || unit == UnitsEnum.arbitrary) return "";
            return "[" + GetUnitFriendlyName(unit) + "]";
        }

        /// <summary>
        /// The source unit is parsed from header text. If it cannot be resolved, a warning is
        /// logged and the very same list instance is returned unchanged, not a copy.
        /// </summary>
        public static List<T> Convert<T>(List<T> values, string convertFrom, UnitsEnum converTo)
        {
            UnitsEnum convertFromEnum = GetUnitsFromString(convertFrom);
            if (convertFromEnum == UnitsEnum.unknown)
            {
                Logger.Warning("Units are unkown - from: " + convertFrom + " to: " + converTo);
                return values;
            }

            return Convert(values, convertFromEnum, converTo);
        }

        /// <summary>
        /// Conversion is skipped when both units are equal, when the target is arbitrary, or when
        /// either side is unknown or the source is arbitrary. So a degree→arbitrary or
        /// unknown→second pair passes values through untouched.
        /// </summary>
        private static bool IsConversionNeeded(UnitsEnum convertFrom, UnitsEnum convertTo)
        {
            if (convertFrom == convertTo) return false;
            if (convertTo == UnitsEnum.arbitrary) return false;
            if (convertFrom == UnitsEnum.unknown || convertTo == UnitsEnum.unknown || convertFrom == UnitsEnum.arbitrary) return false;
            return true;
        }
        /// <summary>
        /// Returns the input list itself when IsConversionNeeded says no; otherwise builds a new
        /// list element by element. An exception from any element, such as an unsupported pair,
        /// propagates, and no partial list is returned.
        /// </summary>
        public static List<T> Convert<T>(List<T> values, UnitsEnum convertFrom, UnitsEnum convertTo)
        {
            if (!IsConversionNeeded(convertFrom, convertTo))
                return values;
            if (convertFrom == UnitsEnum.unknown || convertTo == UnitsEnum.unknown || convertFrom == UnitsEnum.arbitrary)
            {
                Logger.Warning("Units are unkown - from: " + convertFrom + " to: " + convertTo);
                return values;
            }

            List<T> newList = new List<T>();
            foreach (T val in values)
            {
                newList.Add(Convert(val, convertFrom, convertTo));
            }
            return newList;
        }

        public static T Convert<T>(T value, UnitsEnum convertFrom, UnitsEnum convertTo)
        {
            if (!IsConversionNeeded(convertFrom, convertTo))
                return value;

            // The flags record whether the source and the target each matched a case; a result is
            // returned only when both did.
            double metricTime = 0d;
            bool isConvertedTime = false;
            bool isTargetConverted = false;
            // Each target switch assigns convertedValue only for units of its own group, so the
            // assignment that survives is the one for convertTo.
            object convertedValue = null;

            double tmpVal = System.Convert.ToDouble(value);
            // Example: 2 hour → 2 × 3,600,000 = 7,200,000 ms, which the target switch below turns
            // into 7200 for second.
            switch (convertFrom)
            {
                case UnitsEnum.hour:
                    metricTime = tmpVal*60*60*1000; // mSec
                    isConvertedTime = true;
                    break;
                case UnitsEnum.second:
                    metricTime = tmpVal*1000;
                    isConvertedTime = true;
                    break;
                case UnitsEnum.millisecond:
                    metricTime = tmpVal;
                    isConvertedTime = true;
                    break;
                // One tenmicrosecond unit is 0.01 ms, so 100 of them make 1 ms.
                case UnitsEnum.tenmicrosecond:
                    metricTime = tmpVal / 100; // mSec
                    isConvertedTime = true;
                    break;
                case UnitsEnum.microsecond:
                    metricTime = tmpVal / 1000;
                    isConvertedTime = true;
                    break;
            }
            switch (convertTo)
            {
                case UnitsEnum.hour:
                    convertedValue = metricTime / (60.0*60.0*1000.0); // mSec
                    isTargetConverted = true;
                    break;
                case UnitsEnum.second:
                    convertedValue = (metricTime) / 1000.0;
                    isTargetConverted = true;
                    break;
                case UnitsEnum.millisecond:
                    convertedValue = metricTime;
                    isTargetConverted = true;
                    break;
                case UnitsEnum.tenmicrosecond:
                    convertedValue = metricTime * 100; // mSec
                    isTargetConverted = true;
                    break;
                case UnitsEnum.microsecond:
                    // Dividing by 1e-3 multiplies by 1000: 1.5 ms becomes 1500 microsecond.
                    convertedValue = metricTime / 1e-3; // mSec
                    isTargetConverted = true;
                    break;
            }

            double metricAngle = 0d;
            bool isConvertedAngle = false;

            // Angles and angular rates share these switches, and the rate units carry no time
            // factor. So deg__sec → rad__sec is the same scaling as degree → radian, for example
            // 90 → 1.5708.
            switch (convertFrom)
            {
                case UnitsEnum.radian:
                case UnitsEnum.rad__sec:
                    metricAngle = tmpVal;
                    isConvertedAngle = true;
                    break;
                case UnitsEnum.centiDegree:
                    metricAngle = tmpVal / (RADIAM_TO_DEGREE * 100);
                    isConvertedAngle = true;
                    break;
                case UnitsEnum.degree:
                case UnitsEnum.deg__sec:
                    metricAngle = tmpVal / RADIAM_TO_DEGREE;
                    isConvertedAngle = true;
                    break;
                // 1000 mdeg__sec → 1000 / (57.2958 × 1000) ≈ 0.017453 rad/s, which the target
                // switch turns into 1.0 deg__sec.
                case UnitsEnum.mdeg__sec:
                    metricAngle = tmpVal / (RADIAM_TO_DEGREE * 1000);
                    isConvertedAngle = true;
                    break;
                // Hundred-thousandths of a degree, matching CENTI_MILLI_DEGREE_TO_DEGREE.
                case UnitsEnum.centi_mdeg_sec:
                    metricAngle = tmpVal / (RADIAM_TO_DEGREE * 100000);
                    isConvertedAngle = true;
                    break;
            }

            switch (convertTo)
            {
                case UnitsEnum.radian:
                case UnitsEnum.rad__sec:
                    convertedValue = metricAngle;
                    isTargetConverted = true;
                    break;
                case UnitsEnum.degree:
                case UnitsEnum.deg__sec:
                    convertedValue = metricAngle * RADIAM_TO_DEGREE;
                    isTargetConverted = true;
                    break;
                case UnitsEnum.centiDegree:
                    convertedValue = metricAngle * RADIAM_TO_DEGREE * 100;
                    isTargetConverted = true;
                    break;
                case UnitsEnum.mdeg__sec:
                    convertedValue = metricAngle * RADIAM_TO_DEGREE * 1000;
                    isTargetConverted = true;
                    break;
                case UnitsEnum.centi_mdeg_sec:
                    convertedValue = metricAngle * RADIAM_TO_DEGREE * 100000;
                    isTargetConverted = true;
                    break;

            }
            // Length runs through meters: 1 mile → 1609.34 m → 1.60934 km. From here on, each
            // recognised source sets isConvertedAngle, which the final check treats the same way
            // as isConvertedTime.
            double metricLength = 0d;
            switch (convertFrom)
            {
                case UnitsEnum.mile:
                    metricLength = tmpVal * 1609.34;
                    isConvertedAngle = true;
                    break;
                case UnitsEnum.km:
                    metricLength = tmpVal * 1000;
                    isConvertedAngle = true;
                    break;
                case UnitsEnum.meter:
                    metricLength = tmpVal;
                    isConvertedAngle = true;
                    break;
                case UnitsEnum.cm:
                    metricLength = tmpVal / 100;
                    isConvertedAngle = true;
                    break;
                case UnitsEnum.mm:
                    metricLength = tmpVal / 1000;
                    isConvertedAngle = true;
                    break;
            }

            switch (convertTo)
            {
                case UnitsEnum.mile:
                    // 0.000621371 is a rounded inverse of 1609.34; their product is about
                    // 0.999997, so a mile→meter→mile round trip is close but not exact.
                    convertedValue = metricLength * 0.000621371;
                    isTargetConverted = true;
                    break;
                case UnitsEnum.km:
                    convertedValue = metricLength / 1000;
                    isTargetConverted = true;
                    break;
                case UnitsEnum.meter:
                    convertedValue = metricLength;
                    isTargetConverted = true;
                    break;
                case UnitsEnum.cm:
                    convertedValue = metricLength * 100;
                    isTargetConverted = true;
                    break;
                case UnitsEnum.mm:
                    convertedValue = metricLength * 1000;
                    isTargetConverted = true;
                    break;
            }

            // Speed runs through m/s: 36 km__hour × 0.277778 = 10.000008 m/s, and × 3.6 back gives
            // about 36.00003.
            double metricSpeed = 0d;
            switch (convertFrom)
            {
                case UnitsEnum.mile__hour:
                    metricSpeed = tmpVal * 0.44704;
                    isConvertedAngle = true;
                    break;
                case UnitsEnum.km__hour:
                    metricSpeed = tmpVal * 0.277778;
                    isConvertedAngle = true;
                    break;
                case UnitsEnum.meter__sec:
                    metricSpeed = tmpVal;
                    isConvertedAngle = true;
                    break;
            }

            switch (convertTo)
            {
                case UnitsEnum.mile__hour:
                    convertedValue = metricSpeed * 2.23694;
                    isTargetConverted = true;
                    break;
                case UnitsEnum.km__hour:
                    convertedValue = metricSpeed * 3.6;
                    isTargetConverted = true;
                    break;
                case UnitsEnum.meter__sec:
                    convertedValue = metricSpeed;
                    isTargetConverted = true;
                    break;
            }

            // Acceleration runs through m/s²: 1000 mg0 → 1000 × 9.80665 / 1000 = 9.80665 m/s² → 1
            // g0. microg0 carries one more factor of 1000.
            double metricAccl = 0d;
            switch (convertFrom)
            {
                case UnitsEnum.meter__sec2:
                    metricAccl = tmpVal;
                    isConvertedAngle = true;
                    break;
                case UnitsEnum.g0:
                    metricAccl = tmpVal * GRAVITY;
                    isConvertedAngle = true;
                    break;
                case UnitsEnum.mg0:
                    metricAccl = tmpVal * GRAVITY / GRAVITY_MILLI_G;
                    isConvertedAngle = true;
                    break;
                case UnitsEnum.microg0:
                    metricAccl = tmpVal * GRAVITY / (1000.0 * GRAVITY_MILLI_G);
                    isConvertedAngle = true;
                    break;
            }

            switch (convertTo)
            {
                case UnitsEnum.meter__sec2:
                    convertedValue = metricAccl;
                    isTargetConverted = true;
                    break;
                case UnitsEnum.g0:
                    convertedValue = metricAccl / GRAVITY;
                    isTargetConverted = true;
                    break;
                case UnitsEnum.mg0:
                    convertedValue = metricAccl * GRAVITY_MILLI_G / GRAVITY;
                    isTargetConverted = true;
                    break;
                case UnitsEnum.microg0:
                    convertedValue = metricAccl * 1000.0 * GRAVITY_MILLI_G / GRAVITY;
                    isTargetConverted = true;
                    break;
            }

            //Magnetometer units - convertion to milliGauss
            double metricMag = 0d;
            // Example: 50 microTesla → 500 milliGauss → 0.5 gauss; GRAVITY_MILLI_G only supplies
            // the factor 1000 here.
            switch (convertFrom)
            {
                case UnitsEnum.gauss:
                    metricMag = tmpVal * GRAVITY_MILLI_G;
                    isConvertedAngle = true;
                    break;
                case UnitsEnum.milliGauss:
                    metricMag = tmpVal;
                    isConvertedAngle = true;
                    break;
                case UnitsEnum.microGauss:
                    metricMag = tmpVal / GRAVITY_MILLI_G;
                    isConvertedAngle = true;
                    break;
                case UnitsEnum.microTesla:
                    metricMag = tmpVal * 10;
                    isConvertedAngle = true;
                    break;
            }

            switch (convertTo)
            {
                case UnitsEnum.gauss:
                    convertedValue = metricMag / GRAVITY_MILLI_G;
                    isTargetConverted = true;
                    break;
                case UnitsEnum.milliGauss:
                    convertedValue = metricMag;
                    isTargetConverted = true;
                    break;
                case UnitsEnum.microGauss:
                    convertedValue = metricMag * GRAVITY_MILLI_G;
                    isTargetConverted = true;
                    break;
                case UnitsEnum.microTesla:
                    convertedValue = metricMag /10;
                    isTargetConverted = true;
                    break;
            }

            // Light runs through lux; millilux divides by 1000.
            double metricLight = 0d;
            switch (convertFrom)
            {
                case UnitsEnum.lux:
                    metricLight = tmpVal;
                    isConvertedAngle = true;
                    break;
                case UnitsEnum.millilux:
                    metricLight = tmpVal / GRAVITY_MILLI_G;
                    isConvertedAngle = true;
                    break;
            }

            switch (convertTo)
            {
                case UnitsEnum.lux:
                    convertedValue = metricLight;
                    isTargetConverted = true;
                    break;
                case UnitsEnum.millilux:
                    convertedValue = metricLight * GRAVITY_MILLI_G;
                    isTargetConverted = true;
                    break;
            }

            // Temperature uses offsets, not only scaling: 212 fahrenheit → (212 − 32) / 1.8 = 100
            // celsius → 373.15 kelvin.
            double metricTemperature = 0d;
            switch (convertFrom)
            {
                case UnitsEnum.celsius:
                    metricTemperature = tmpVal;
                    isConvertedAngle = true;
                    break;
                case UnitsEnum.kelvin:
                    metricTemperature = tmpVal - 273.15;
                    isConvertedAngle = true;
                    break;
                case UnitsEnum.fahrenheit:
                    metricTemperature = (tmpVal - 32) / 1.8;
                    isConvertedAngle = true;
                    break;
            }

            switch (convertTo)
            {
                case UnitsEnum.celsius:
                    convertedValue = metricTemperature;
                    isTargetConverted = true;
                    break;
                case UnitsEnum.kelvin:
                    convertedValue = metricTemperature + 273.15;
                    isTargetConverted = true;
                    break;
                case UnitsEnum.fahrenheit:
                    convertedValue = (metricTemperature * 1.8) + 32;
                    isTargetConverted = true;
                    break;
            }


            // Pressure runs through bar: 101.325 kPascal → 1.01325 bar, and 1013.25 hPascal or
            // mBar gives the same. Converting that to Standard_atmosphere gives 1.01325 × 0.98692
            // ≈ 1.0000.
            double metricPressure = 0d;
            switch (convertFrom)
            {
                case UnitsEnum.kPascal:
                    metricPressure = tmpVal / 100;
                    isConvertedAngle = true;
                    break;
                case UnitsEnum.hPascal:
                    metricPressure = tmpVal / GRAVITY_MILLI_G;
                    isConvertedAngle = true;
                    break;
                case UnitsEnum.Pascal:
                    metricPressure = tmpVal / 100000;
                    isConvertedAngle = true;
                    break;
                case UnitsEnum.Bar:
                    metricPressure = tmpVal;
                    isConvertedAngle = true;
                    break;
                case UnitsEnum.mBar:
                    metricPressure = tmpVal / GRAVITY_MILLI_G;
                    isConvertedAngle = true;
                    break;
                case UnitsEnum.Standard_atmosphere:
                    metricPressure = tmpVal * 1.01325;
                    isConvertedAngle = true;
                    break;
                case UnitsEnum.Technical_atmosphere:
                    metricPressure = tmpVal * 0.980665;
                    isConvertedAngle = true;
                    break;
                case UnitsEnum.Torr:
                    // 760 Torr × 0.001333224 ≈ 1.01325 bar.
                    metricPressure = tmpVal * (1.333224 / GRAVITY_MILLI_G);
                    isConvertedAngle = true;
                    break;
                // One PSI is taken as 0.068948 bar; the target side uses 14.50377, its approximate
                // inverse.
                case UnitsEnum.PSI:
                    metricPressure = tmpVal * (6.8948 / 100);
                    isConvertedAngle = true;
                    break;
            }
            switch (convertTo)
            {
                case UnitsEnum.kPascal:
                    convertedValue = metricPressure * 100;
                    isTargetConverted = true;
                    break;
                case UnitsEnum.hPascal:
                    convertedValue = metricPressure * GRAVITY_MILLI_G;
                    isTargetConverted = true;
                    break;
                case UnitsEnum.Pascal:
                    convertedValue = metricPressure * 1e5;
                    isTargetConverted = true;
                    break;
                case UnitsEnum.Bar:
                    convertedValue = metricPressure;
                    isTargetConverted = true;
                    break;
                case UnitsEnum.mBar:
                    convertedValue = metricPressure * GRAVITY_MILLI_G;
                    isTargetConverted = true;
                    break;
                case UnitsEnum.Standard_atmosphere:
                    convertedValue = metricPressure * 0.98692;
                    isTargetConverted = true;
                    break;
                case UnitsEnum.Technical_atmosphere:
                    convertedValue = metricPressure * 1.0197;
                    isTargetConverted = true;
                    break;
                case UnitsEnum.Torr:
                    convertedValue = metricPressure * 750.06;
                    isTargetConverted = true;
                    break;
                case UnitsEnum.PSI:
                    convertedValue = metricPressure * 14.50377;
                    isTargetConverted = true;
                    break;
            }
            // Metabolic rate runs through kcal/min/kg: 5000 cal_min_kg → 5 kcal_min_kg.
            double metricMetabolic = 0d;
            switch (convertFrom)
            {
                case UnitsEnum.kcal_min_kg:
                    metricMetabolic = tmpVal;
                    isConvertedAngle = true;
                    break;
                case UnitsEnum.cal_min_kg:
                    metricMetabolic = tmpVal / GRAVITY_MILLI_G;
                    isConvertedAngle = true;
                    break;
            }

            switch (convertTo)
            {
                case UnitsEnum.kcal_min_kg:
                    convertedValue = metricMetabolic;
                    isTargetConverted = true;
                    break;
                case UnitsEnum.cal_min_kg:
                    convertedValue = metricMetabolic * GRAVITY_MILLI_G;
                    isTargetConverted = true;
                    break;
            }


            // On bools, & gives the same result as && but evaluates both sides. ChangeType casts
            // the double back to the input's runtime type, so an int input is rounded to the
            // nearest whole number, with 2.5 becoming 2.
            if (isConvertedTime & isTargetConverted)
                return (T)System.Convert.ChangeType(convertedValue, value.GetType());
            else if (isConvertedAngle & isTargetConverted)
                return (T)System.Convert.ChangeType(convertedValue, value.GetType());

            // Reached when the source or the target falls in no switch above, for example nm,
            // tesla, ticks, db or Percentage.
            throw new Exception("Unit conversion failed, no conversion found: from-" + convertFrom + " to-" + convertTo);

        }
    }

    /// <summary>
    /// Attribute carrying one UnitsEnum value; it may be placed on any kind of target, and Units
    /// can be reassigned after construction.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class UnitsType : System.Attribute
    {
        public UnitsEnum Units { get; set; }

        public UnitsType(UnitsEnum units)
        {
            this.Units = units;
        }
    }
}
