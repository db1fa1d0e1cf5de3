/*
 * Checks that the CSV form of an orientation record expands the quaternion and rotation matrix
 * entries into one column per component.
 */
using System.Linq;
using PelteRex.CommonResources;
using SensorViewer.Common.Utils;
using Xunit;

namespace SensorSuite.Tests.SensorViewerCommon
{
    public class DeviceOrientationSensorRecordTests
    {
        [Fact]
        public void CsvRecordFlattensQuaternionAndMatrixIntoColumns()
        {
            var source = new SensorRecord
            {
                Data = new double[] { 1, 2 },
                DataString = new[] { "old quaternion", "old matrix", "text" },
                Metadata = new[] { new Metadata("Orientation", "a", "b", "Quaternion", "Rotation Matrix", "s") }
            };
            var quaternion = new[] { 0.5f, 0.25f, 0.125f, 1f };
            var matrix = Enumerable.Range(1, 9).Select(i => (float)i).ToArray();

            // Four quaternion and nine matrix values follow the two plain ones, 15 in all; their
            // metadata entries become fX to fW and fRM11 to fRM33 in place, and the two old
            // strings are dropped, leaving only "text".
            var csv = new DeviceOrientationSensorRecord(source, quaternion, matrix).GetCsvFormatDeviceOrientationRecord();

            Assert.Equal(new double[] { 1, 2 }.Concat(quaternion.Select(v => (double)v)).Concat(matrix.Select(v => (double)v)), csv.Data);
            Assert.Equal(new[] { "a", "b", "fX", "fY", "fZ", "fW", "fRM11", "fRM12", "fRM13", "fRM21", "fRM22", "fRM23", "fRM31", "fRM32", "fRM33", "s" }, csv.Metadata[0].DataFields);
            Assert.Equal(new[] { "text" }, csv.DataString);
        }
    }
}
