/*
 * Builds binary sensor frames by hand and checks how the frame parsers decode them. The checks
 * cover sensor type, timestamp, scaled values, field units, frame order, signedness of one-byte
 * fields and a truncated trailing frame. Frame puts together one frame from a LUID, a microsecond
 * timestamp and raw value bytes. The tests then feed single frames or concatenations of frames to
 * the parsing entry points. One test swaps the shared sensor-definition list and restores it in a
 * finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelteRex.CommonResources;
using PelteRex.CommonResources.PNRHelpers;
using Xunit;

namespace SensorSuite.Tests.PelteRexCommonResources
{
    public class PnrParsingTests
    {
        /// <summary>
        /// Frame layout: a leading length byte, the LUID bytes, an 8-byte microsecond timestamp,
        /// then the concatenated value bytes.
        /// </summary>
        private static byte[] Frame(int typeId, ulong microSeconds, params byte[][] values)
        {
            var luid = new LUID { SensorTypeID = (ushort)typeId, VendorID = 1, ModelID = 2, flag = LUIDFlags.Physical };
            var frame = luid.ToByteArray().Concat(BitConverter.GetBytes(microSeconds)).Concat(values.SelectMany(v => v)).ToList();
            // The length byte counts itself, so for n following bytes it holds n + 1.
            frame.Insert(0, (byte)(frame.Count + 1));
            return frame.ToArray();
        }

        [Theory]
        [InlineData(0x73, SensorType.Accelerometer, "g0", 0.001, 500, -250, 1000)]
        [InlineData(0x41, SensorType.AmbientLight, "lux", 0.01, 25000)]
        public void SignedAndUnsignedPhysicalFramesAreParsed(int typeId, SensorType type, string unit, double scale, params int[] raw)
        {
            string error;
            // 1,500,000 µs is expected back as 1500 ms.
            var record = PNRFormatParsing.ParsePNRData(Frame(typeId, 1500000, raw.Select(BitConverter.GetBytes).ToArray()), out error).Single();

            Assert.Equal(string.Empty, error);
            Assert.Equal(type, record.Sensor.SensorType);
            Assert.Equal(typeId, record.Sensor.LocalLUID.SensorTypeID);
            Assert.Equal(1500, record.MilliSeconds);
            // Raw integers are scaled per sensor. For the accelerometer, 500 × 0.001 = 0.5 g0. For
            // the light sensor, 25000 × 0.01 = 250 lux.
            Assert.Equal(raw.Select(r => Math.Round(r * scale, 5)), record.Data.Select(d => Math.Round(d, 5)));
            // Field names must match the registers of the sensor built by the factory for that
            // type.
            Assert.Equal(Sensors(type).Registers, record.Metadata[0].DataFields);
            Assert.All(record.Metadata[0].DataFieldUnits, u => Assert.Equal(unit, u));
        }

        private static AbstractSensor Sensors(SensorType type)
        {
            return global::PelteRex.CommonResources.Sensors.SensorFactory.Factory(type);
        }

        [Fact]
        public void IshFramesAreParsedWithTheirDefinitionsInTimeOrder()
        {
            var light = Frame(0x41, 2000, BitConverter.GetBytes((ushort)300));
            var accelerometer = Frame(0x73, 1000, BitConverter.GetBytes(500), BitConverter.GetBytes(-250), BitConverter.GetBytes(1000));
            string error;
            // The light frame (2000 µs) comes before the accelerometer frame (1000 µs) in the byte
            // stream.
            var records = PNRFormatParsing.ParsePNRDataForISHSensor(light.Concat(accelerometer).ToArray(), out error, false)
                .Cast<CombinedSensorRecord>().SelectMany(r => r.Records).ToList();

            Assert.Equal(string.Empty, error);
            Assert.Equal(new[] { "Accelerometer", "ALS" }, records.Select(r => r.CsvSensorName));
            // The records come back sorted by time, so the accelerometer is first at 1.0 ms even
            // though it comes second in the stream.
            Assert.Equal(new[] { 1.0, 2.0 }, records.Select(r => r.MilliSeconds));
            // The accelerometer integers become 0.5, -0.25 and 1 in g0. The two-byte light value
            // of 300 is expected unscaled, in lux.
            Assert.Equal(new[] { 0.5, -0.25, 1, 300 }, records.SelectMany(r => r.Data).Select(d => Math.Round(d, 5)));
            Assert.Equal(new[] { "g0", "g0", "g0", "lux" }, records.SelectMany(r => r.Metadata[0].DataFieldUnits));
        }

        [Fact]
        public void OneByteIshFieldsAreReadByTheirSignedness()
        {
            // The definitions are shared static state, so the original array is kept in order to
            // restore it afterwards.
            var definitions = PNRSensorFormatXMLParser.PNRSensorDefinitions;
            var sensors = definitions.Sensors;
            definitions.Sensors = sensors.Concat(new[]
            {
                new SensorItem
                {
                    // A test-only sensor with one signed and one unsigned one-byte field.
                    IdSTr = "0x7E", SensorName = "Bytes", DataFields = new[]
                    {
                        new DataField { Name = "S", Length = 1, Signedness = DataFieldSignedness.Signed },
                        new DataField { Name = "U", Length = 1, Signedness = DataFieldSignedness.Unsigned }
                    }
                }
            }).ToArray();
            try
            {
                string error;
                var record = PNRFormatParsing.ParsePNRDataForISHSensor(Frame(0x7E, 1000, new byte[] { 0xFF }, new byte[] { 0xFF }), out error, false)
                    .Cast<CombinedSensorRecord>().SelectMany(r => r.Records).Single();

                // The same byte 0xFF reads as -1 when signed and 255 when unsigned.
                Assert.Equal(new[] { -1.0, 255 }, record.Data);
            }
            finally
            {
                definitions.Sensors = sensors;
            }
        }

        [Fact]
        public void TruncatedFrameIsReportedAndEarlierFramesKept()
        {
            var good = Frame(0x41, 1000, BitConverter.GetBytes(100));
            // Only the first 12 bytes of the accelerometer frame are kept, so the frame ends
            // before its data is complete.
            var truncated = Frame(0x73, 2000, BitConverter.GetBytes(1), BitConverter.GetBytes(2), BitConverter.GetBytes(3)).Take(12);
            string error;
            var records = PNRFormatParsing.ParsePNRData(good.Concat(truncated).ToArray(), out error);

            // The complete light frame before the cut still comes back, along with an error
            // describing the damaged data.
            Assert.Equal(SensorType.AmbientLight, records.Single().Sensor.SensorType);
            Assert.Contains("recorded partially or corrupted", error);
        }

        [Fact]
        public void FramesAreSplitInFileOrder()
        {
            // Fifty light frames with timestamps of 1000 to 50000 µs, written in increasing order.
            var data = Enumerable.Range(1, 50).SelectMany(i => Frame(0x41, (ulong)i * 1000, BitConverter.GetBytes(i))).ToArray();

            var frames = PNRFormatParsing.ConvertToPNRFrames(data);

            Assert.Equal(Enumerable.Range(1, 50).Select(i => (ulong)i * 1000), frames.Select(f => f.MicroSeconds));
        }
    }
}
