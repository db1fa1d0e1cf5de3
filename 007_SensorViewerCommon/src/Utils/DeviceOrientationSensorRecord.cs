/*
 * A sensor record that also carries a quaternion and a 3×3 rotation matrix. The private
 * constructor copies the source record's identity fields and rebuilds its field names and display
 * strings, so the two values appear as formatted text fields after the numeric ones.
 * GetCsvFormatDeviceOrientationRecord goes the other way for logging. It returns a plain
 * SensorRecord with the 13 components as numeric columns and the two text fields removed.
 */
using System.Collections.Generic;
using System.Linq;
using PelteRex.CommonResources;

namespace SensorViewer.Common.Utils
{
    public class DeviceOrientationSensorRecord : SensorRecord
    {
        private const string SENSOR_DATA_TYPE_QUATERNION_FIELD = "Quaternion";
        private const string SENSOR_DATA_TYPE_ROTATION_MATRIX_FIELD = "Rotation Matrix";

        private readonly Quaternion _quaternion;
        private readonly RotationMatrixValue _rotationMatrix;

        /// <summary>
        /// The quaternion list needs at least 4 entries in x, y, z, w order, and the matrix list
        /// needs at least 9, taken row by row. A shorter list throws from its indexer.
        /// </summary>
        public DeviceOrientationSensorRecord(SensorRecord sensorRecord, IReadOnlyList<float> quaternionValues, IReadOnlyList<float> rotationMatrixValues)
            : this(sensorRecord, new Quaternion
            {
                fX = quaternionValues[0],
                fY = quaternionValues[1],
                fZ = quaternionValues[2],
                fW = quaternionValues[3]
            }, new RotationMatrixValue
            {
                fRM11 = rotationMatrixValues[0],
                fRM12 = rotationMatrixValues[1],
                fRM13 = rotationMatrixValues[2],
                fRM21 = rotationMatrixValues[3],
                fRM22 = rotationMatrixValues[4],
                fRM23 = rotationMatrixValues[5],
                fRM31 = rotationMatrixValues[6],
                fRM32 = rotationMatrixValues[7],
                fRM33 = rotationMatrixValues[8]
            })
        {
        }

        private DeviceOrientationSensorRecord(SensorRecord sensorRecord, Quaternion quaternion, RotationMatrixValue rotationMatrix)
        {
            _quaternion = quaternion;
            _rotationMatrix = rotationMatrix;

            UpdateFields(sensorRecord, this);
            Metadata = sensorRecord.Metadata;

            // Only the first metadata entry is used. Its field names are read as the numeric
            // fields first, one per Data value, followed by the string fields in DataString order.
            var dataFields = Metadata[0].DataFields;

            // For 3 data values and fields [a, b, c, s], tags start as [a, b, c].
            var tags = new List<string> (dataFields.Take(sensorRecord.Data.Length));
            var data = new List<string>();

            tags.Add(SENSOR_DATA_TYPE_QUATERNION_FIELD);
            // Formatted with the current culture, because no format provider is passed.
            data.Add(string.Format("[x={0}, y={1}, z={2}, w={3}]", _quaternion.fX, _quaternion.fY, _quaternion.fZ, _quaternion.fW));

            tags.Add(SENSOR_DATA_TYPE_ROTATION_MATRIX_FIELD);
            data.Add(string.Format("[M11={1}, M12={2}, M13={3}]{0}[M21={4}, M22={5}, M23={6}]{0}[M31={7}, M32={8}, M33={9}]", System.Environment.NewLine, _rotationMatrix.fRM11, _rotationMatrix.fRM12, _rotationMatrix.fRM13, _rotationMatrix.fRM21, _rotationMatrix.fRM22, _rotationMatrix.fRM23, _rotationMatrix.fRM31, _rotationMatrix.fRM32, _rotationMatrix.fRM33));

            // A null DataString counts as empty, so no string fields are copied.
            var dataLength = sensorRecord.DataString == null ? 0 : sensorRecord.DataString.Length;

            // i walks the field names after the numeric ones and j walks the matching DataString
            // entries. Fields already named Quaternion or Rotation Matrix are skipped along with
            // their strings, so they never appear twice. With fields [a, b, c, s] and DataString
            // ["x"], tags end as [a, b, c, Quaternion, Rotation Matrix, s] and data ends as
            // [quaternion text, matrix text, "x"].
            for (int i = sensorRecord.Data.Length, j = 0; i < dataFields.Length && j < dataLength; i++, j++)
            {
                if (dataFields[i] != SENSOR_DATA_TYPE_QUATERNION_FIELD && dataFields[i] != SENSOR_DATA_TYPE_ROTATION_MATRIX_FIELD)
                {
                    tags.Add(dataFields[i]);
                    data.Add(sensorRecord.DataString[j]);
                }
            }

            Data = sensorRecord.Data;

            Metadata[0].DataFields = tags.ToArray();
            // Units are replaced by a new array of nulls, one per tag, so earlier units are
            // dropped.
            Metadata[0].DataFieldUnits = new string[tags.Count];

            DataString = data.ToArray();
        }

        public SensorRecord GetCsvFormatDeviceOrientationRecord()
        {
            var sensorRecord = new SensorRecord();

            UpdateFields(this, sensorRecord);
            
            // Original values come first, then the 13 floats widened to double: x, y, z, w, then
            // the matrix row by row. The names in dataFieldsToAdd follow the same order.
            var data = new List<double>(Data) { _quaternion.fX, _quaternion.fY, _quaternion.fZ, _quaternion.fW, _rotationMatrix.fRM11, _rotationMatrix.fRM12, _rotationMatrix.fRM13, _rotationMatrix.fRM21, _rotationMatrix.fRM22, _rotationMatrix.fRM23, _rotationMatrix.fRM31, _rotationMatrix.fRM32, _rotationMatrix.fRM33 };

            var dataFieldsToAdd = new List<string>() { QuaternionAxisNames.fX.ToString(), QuaternionAxisNames.fY.ToString(), QuaternionAxisNames.fZ.ToString(), QuaternionAxisNames.fW.ToString(), RotationMatrix.fRM11.ToString(), RotationMatrix.fRM12.ToString(), RotationMatrix.fRM13.ToString(), RotationMatrix.fRM21.ToString(), RotationMatrix.fRM22.ToString(), RotationMatrix.fRM23.ToString(), RotationMatrix.fRM31.ToString(), RotationMatrix.fRM32.ToString(), RotationMatrix.fRM33.ToString() };

            var dataStrings = DataString == null ? (List<string>)null : new List<string>(DataString);

            var dataFieldsList = new List<string>(Metadata[0].DataFields);

            var quaternionIndex = dataFieldsList.IndexOf(SENSOR_DATA_TYPE_QUATERNION_FIELD);
            var dataLength = Data.Length;
            // String fields follow the numeric ones, so a name's position minus Data.Length is its
            // DataString index. In [a, b, c, Quaternion, Rotation Matrix, s] with 3 values,
            // Quaternion at 3 maps to index 0.
            if (quaternionIndex >= 0)
            {
                dataFieldsList.RemoveAt(quaternionIndex);
                var indexInData = quaternionIndex - dataLength;
                if (dataStrings != null && indexInData >= 0 && indexInData < dataStrings.Count)
                {
                    dataStrings.RemoveAt(indexInData);
                }
            }

            // Searched after the quaternion removal, so the index already reflects the shift.
            // Rotation Matrix is now at 3 and again maps to DataString index 0.
            var rotationMatrixIndex = dataFieldsList.IndexOf(SENSOR_DATA_TYPE_ROTATION_MATRIX_FIELD);
            if (rotationMatrixIndex >= 0)
            {
                dataFieldsList.RemoveAt(rotationMatrixIndex);
                var indexInData = rotationMatrixIndex - dataLength;
                if (dataStrings != null && indexInData >= 0 && indexInData < dataStrings.Count)
                {
                    dataStrings.RemoveAt(indexInData);
                }
            }

            // For example, 3 data values and fields [a, b, c, Quaternion, Rotation Matrix, s] give
            // 16 values and fields [a, b, c, fX, fY, fZ, fW, fRM11 … fRM33, s]. DataString keeps only the
            // string for s.
            dataFieldsList.InsertRange(Data.Length, dataFieldsToAdd);

            sensorRecord.Data = data.ToArray();
            // A fresh Metadata object is built from a copied list, so this record's own metadata
            // stays unchanged. Units are again all null.
            var metadata = new Metadata {DataFields = dataFieldsList.ToArray(), DataFieldUnits = new string[dataFieldsList.Count] };
            sensorRecord.Metadata = new[] { metadata };
            sensorRecord.DataString = dataStrings == null ? null : dataStrings.ToArray();

            return sensorRecord;
        }

        /// <summary>
        /// Copies only the sensor identity and the timestamps. Data, strings and metadata are set
        /// by the callers.
        /// </summary>
        private static void UpdateFields(SensorRecord source, SensorRecord target)
        {
            target.Sensor = source.Sensor;
            target.CsvSensorName = source.CsvSensorName;
            target.MilliSeconds = source.MilliSeconds;
            target.SystemTimeStamp = source.SystemTimeStamp;
            target.TimeStamp = source.TimeStamp;
        }
    }
}
