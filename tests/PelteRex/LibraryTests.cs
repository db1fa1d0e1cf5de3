/*
 * Exercises shared library helpers: unit conversion, LUID parsing and printing, lookups between
 * sensor types and their descriptions, and naming of custom sensor record fields.
 */
using System;
using PelteRex.CommonResources;
using PelteRex.CommonResources.PNRHelpers;
using Xunit;

namespace SensorSuite.Tests.PelteRexCommonResources
{
    public class LibraryTests
    {
        /// <summary>
        /// Each row converts within one kind of unit, for example 212 Fahrenheit gives (212 − 32) ×
        /// 5 / 9 = 100 Celsius; the steps row shows that conversion to None keeps the value.
        /// </summary>
        [Theory]
        [InlineData(UnitsEnum.g0, UnitsEnum.meters__sec2, 1, 9.80665)]
        [InlineData(UnitsEnum.fahrenheit, UnitsEnum.celsius, 212, 100)]
        [InlineData(UnitsEnum.steps, UnitsEnum.None, 10, 10)]
        public void UnitsAreConverted(UnitsEnum from, UnitsEnum to, double value, double expected)
        {
            // Convert is given a float, so three decimal places of precision absorb float rounding
            // of values such as 9.80665.
            Assert.Equal(expected, Units.Convert(from, to, (float)value), 3);
        }

        [Fact]
        public void UnitsOfDifferentKindsAreNotConverted()
        {
            // Units of unrelated kinds have no conversion, and Convert throws instead of returning
            // a value.
            Assert.Throws<NotSupportedException>(() => Units.Convert(UnitsEnum.g0, UnitsEnum.lux, 1));
        }

        /// <summary>
        /// Each row gives LUID text, with or without the constant prefix, and the field values it
        /// must yield; the flags combine by bitwise OR.
        /// </summary>
        [Theory]
        [InlineData("LUID:D00D00010002010D", 0xD00D, 1, 2, 1, LUIDFlags.Calibrated | LUIDFlags.Ms_ext | LUIDFlags.Android_ext)]
        [InlineData("0041000A000B0302", 0x41, 10, 11, 3, LUIDFlags.Physical)]
        public void LuidIsParsedAndPrinted(string text, int type, int vendor, int model, int instance, LUIDFlags flag)
        {
            var luid = new LUID(text);

            // Comparing boxed arrays checks all five fields at once; the casts give each expected
            // value the field's own type, since boxed values of different numeric types are not
            // equal.
            Assert.Equal(new object[] { (ushort)type, (ushort)vendor, (ushort)model, (byte)instance, flag },
                new object[] { luid.SensorTypeID, luid.VendorID, luid.ModelID, luid.instance, luid.flag });
            // Printing omits the prefix, so removing it from the input makes the round trip
            // comparable for both rows.
            Assert.Equal(text.Replace(LUID.LUID_CONSTANT_PROPERTY_STRING, string.Empty), luid.ToString());
        }

        [Theory]
        [InlineData(SensorType.Gyro, "Gyroscope")]
        [InlineData(SensorType.Accelerometer, "Accelerometer")]
        public void SensorTypeDescriptionIsLookedUpAndParsed(SensorType type, string description)
        {
            SensorType parsed;
            Assert.Equal(description, type.GetDescriptionOrDefault());
            // Parsing by description is the inverse of the lookup on the line before.
            Assert.True(EnumerationTools.TryParseByDescriptionOrDefault(description, out parsed));
            Assert.Equal(type, parsed);
        }

        [Fact]
        public void UnknownDescriptionIsNotParsed()
        {
            SensorType parsed;
            Assert.False(EnumerationTools.TryParseByDescriptionOrDefault("NoSuchSensor", out parsed));
            // A failed parse still sets the out value, here to the enum's default.
            Assert.Equal(default(SensorType), parsed);
        }

        [Fact]
        public void CustomSensorDefinitionsNameTheRecordFields()
        {
            var record = new SensorRecord
            {
                Sensor = new GeneralSensor(SensorType.Custom) { Description = "0x1B" },
                Metadata = new[] { new Metadata("Custom", "SENSOR_DATA_TYPE_CUSTOM_VALUE1", "Value2") },
                Data = new[] { 72.0, 90 }
            };

            // Replaces the record's CSV name and its generic metadata field names and units with
            // those of the custom definition that matches the description for Windows.
            SensorRecordCsvHelper.UpdateCsvSensorName(record, CustomSensorOsType.Windows);

            Assert.Equal("CustomHeartRate", record.CsvSensorName);
            Assert.Equal(new[] { "HeartRate", "Confidence" }, record.Metadata[0].DataFields);
            Assert.Equal(new[] { "bpm", "percentage" }, record.Metadata[0].DataFieldUnits);
            Assert.Equal("CustomHingeAngle", CustomSensorXMLParserHelper.ConvertDescriptionToName("0x1A", CustomSensorOsType.Windows));
        }
    }
}
