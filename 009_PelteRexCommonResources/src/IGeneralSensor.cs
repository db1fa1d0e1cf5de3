/*
 * A sensor sample whose values are named by Metadata groups. The fields of all groups, flattened
 * in order, index first into the numeric Data array and, past its end, into DataString. Lookup
 * methods resolve a field name to that flat index and read the matching value, and ToString
 * renders the groups as name=value text. CombinedSensorRecord wraps several records and takes its
 * name, sensor and timing from the first one.
 */
using PelteRex.CommonResources.PNRHelpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace PelteRex.CommonResources
{
    [Serializable]
    [DataContract]
    public class SensorRecord : ICloneable
    {
        private const string DEFAULT_CSV_SENSOR_NAME = "UnknownSensor";
        
        private string _csvSensorName;
        [DataMember]
        public string[] DataString { get; set; }

        [DataMember]
        public string CsvSensorName
        {
            // Uses the explicit name if set, else the attached sensor's type name, else
            // "UnknownSensor".
            get { return !string.IsNullOrEmpty(_csvSensorName) ? _csvSensorName : (Sensor != null ? Sensor.SensorType.ToString() : DEFAULT_CSV_SENSOR_NAME); }
            set { _csvSensorName = value; }
        }

        [IgnoreDataMember]
        public GeneralSensor Sensor { get; set; }

        [DataMember]
        public DateTime TimeStamp { get; set; }

        [IgnoreDataMember]
        public DateTime SystemTimeStamp { get; set; }

        [IgnoreDataMember]
        public double MilliSeconds { get; set; }

        /// <summary>
        /// Array of data group metadata
        /// </summary>
        [DataMember]
        public Metadata[] Metadata { get; set; }

        [DataMember]
        public double[] Data { get; set; }
        /// <summary>
        /// Requires Sensor to be set; a null Sensor throws NullReferenceException.
        /// </summary>
        public uint GetUniqueIdOfSensor() {
            return Sensor.UniqueID;
        }
public override string ToString()
            {
                return ToString(-1);
            }

        /// <summary>
        /// Prints one line per Metadata group as "Name:field=value ...". A field takes its value
        /// from Data at its flat position while Data is long enough; otherwise it takes the next
        /// unused DataString entry, counted separately from zero. Example: groups A[x,y] and B[s]
        /// with Data {1.5, 2} and DataString {"on"} give "A:x=1.5 y=2" and "B:s=on". A negative
        /// decimals uses "G"; decimals 2 gives the format "0.##", so 3.14159 prints as 3.14.
        /// </summary>
        public string ToString(int decimals)
        {
            var builder = new StringBuilder();
            var dataIndex = 0;
            var index = 0;
            var format = decimals < 0 ? "G" : "0." + new string('#', decimals);

            for (var index1 = 0; index1 < this.Metadata.Length; index1++)
            {
                var meta = this.Metadata[index1];

                builder.AppendFormat("{0}:", meta.Name);
                for (var i = 0; i < meta.DataFields.Length; i++)
                {
                    var divider = i == meta.DataFields.Length - 1 ? string.Empty : " ";
                    string dataValue = string.Empty;
                    if (Data != null && Data.Length > dataIndex)
                    {
                        dataValue = Data[dataIndex].ToString(format);
                    }
                    else if (DataString != null && DataString.Length > index)
                    {
                        dataValue = DataString[index];
                        index++;
                    }

                    builder.AppendFormat("{0}={1}{2}", meta.DataFields[i], dataValue, divider);
                    dataIndex++;
                }

                if (index1 != this.Metadata.Length - 1)
                {
                    builder.Append(Environment.NewLine);
                }
            }

            return builder.ToString();
        }



        /// <summary>
        /// Copies the Metadata arrays, Data and DataString, but shares Sensor with the original.
        /// CsvSensorName is not assigned, so the copy reports the name derived from Sensor or the
        /// default. Each Metadata entry must have non-null DataFields and DataFieldUnits.
        /// </summary>
        public object Clone()
        {
            var newRecord = new SensorRecord
            {
                Data = Data,
                MilliSeconds = MilliSeconds,
                SystemTimeStamp = SystemTimeStamp,
                TimeStamp = TimeStamp,
                Sensor = Sensor
            };

            Metadata[] meta = new Metadata[this.Metadata.Length];
            for (var i = 0; i < this.Metadata.Length; i++)
            {
                meta[i] = new Metadata
                {
                    DataFieldUnits = (string[]) this.Metadata[i].DataFieldUnits.Clone(),
                    DataFields = (string[]) this.Metadata[i].DataFields.Clone(),
                    Name = this.Metadata[i].Name
                };
            }

            newRecord.Metadata = meta;
            newRecord.Data = Data != null ? (double[]) Data.Clone() : null;
            newRecord.DataString = DataString != null ? (string[]) DataString.Clone() : null;
            return newRecord;
        }

        /// <summary>
        /// Walks the flattened field names and returns the first position whose trimmed name equals
        /// the trimmed argument, ignoring case, so " Pitch " matches "pitch". Returns -1 when none
        /// matches.
        /// </summary>
        public int GetValueIndexByFieldName(string fieldName)
        {
            if (this.Metadata == null)
                throw new InvalidOperationException("The record not initialized");


            var index = 0;
            foreach (var filed in GetFiledsName())
            {
                if (filed != null && filed.Trim().Equals(fieldName.Trim(), StringComparison.InvariantCultureIgnoreCase))
                    return index;
                index++;

            }
            return -1;
        }

        public int GetValueIndexByFieldName(Enum enumField)
        {
            return GetValueIndexByFieldName(enumField.ToString());
        }

        public double GetValueByFieldName(Enum enumField)
        {
            return GetValueByFieldName(enumField.ToString());
        }

        /// <summary>
        /// NaN stands for a missing field or for an index past the end of Data, which is where
        /// string-valued fields sit.
        /// </summary>
        public double GetValueByFieldName(string fieldName)
        {
            var index = GetValueIndexByFieldName(fieldName);
            if (index == -1 || Data == null || Data.Length <= index)
                return Double.NaN;
            return Data[index];
        }

        public string GetDataStringValueByFieldName(string fieldName)
        {
            var index = GetValueIndexByFieldName(fieldName);
            if (index == -1)
                return null;

            //in case the value of index is, for example: 5, 6 (Data arra has 2 double members)
            //value by index 5 should be DataString[6-2] 
            if (Data != null && Data.Length > index)
                throw new InvalidOperationException(
                    "The index must refer to DataString string and be greater or equals then Data.Length.");

            // Subtracting Data's length turns the flat field index into a DataString position; a
            // missing or too-short DataString yields null.
            var dataTypeIndex = Data == null ? 0 : Data.Length;
            var correction = index - dataTypeIndex;
            if (dataTypeIndex < 0)
                return null;
            if (DataString == null || correction >= DataString.Length)
                return null;
            return DataString[correction];
        }

        /// <summary>
        /// Indexes Data directly, so an out-of-range index throws instead of returning NaN.
        /// </summary>
        public double GetValueByIndex(int dataIndex)
        {
            if (this.Metadata == null)
                throw new InvalidOperationException("The record not initialized");

            return Data[dataIndex];

        }

        /// <summary>
        /// Concatenates the DataFields of every group in Metadata order; this order defines the
        /// flat index that all field lookups use.
        /// </summary>
        public string[] GetFiledsName()
        {
            var res = new List<string>();

            if (this.Metadata == null)
                throw new InvalidOperationException("The record not initialized");

            foreach (var meta in this.Metadata)
            {
                res.AddRange(meta.DataFields);
            }

            return res.ToArray();
        }

        /// <summary>
        /// The base record converts to itself; derived types can override this.
        /// </summary>
        public virtual SensorRecord ConvertToSensorRecord()
        {
            return this;
        }

		//returns fwTime in milliseconds
        public double GetFwTimeMs()
        {
            // Example: high 1 and low 0 give 4294967296 / 1000 = 4294967.296. A missing value in
            // either field returns NaN.
            var low = GetValueByFieldName("Value27");
            var high = GetValueByFieldName("Value28");
            if(double.IsNaN(low) || double.IsNaN(high))
                return double.NaN;

            // Shifts high left by 32 bits and adds low; the result is divided by 1000, so a
            // microsecond count becomes milliseconds.
            return (((long) high << 32) + low)/1000.0;
        }
    }

    public class CombinedSensorRecord : SensorRecord
    {
        private readonly IEnumerable<SensorRecord> _records;

        public CombinedSensorRecord(IEnumerable<SensorRecord> recordList)
        {
            // An array argument is stored as is; any other sequence is copied into a new array.
            // The first element supplies CsvSensorName, Sensor and MilliSeconds, so the list must
            // not be empty.
            var records = recordList as SensorRecord[] ?? recordList.ToArray();
            if (records == null) throw new ArgumentNullException("pollingRecords");
            _records = records;
            CsvSensorName = records[0].CsvSensorName;
            Sensor = records[0].Sensor;
            MilliSeconds = records[0].MilliSeconds;
            
        }

        public IEnumerable<SensorRecord> Records
        {
            get { return _records; }
          
        }

        public override string ToString()
        {
            // Joins each record's text with newlines, then trims trailing newline characters; an
            // empty result prints "EMPTY".
            var s = _records.Aggregate(string.Empty, (current, record) => current + string.Format("{0}{1}", record, Environment.NewLine));
            s = s == string.Empty ? "EMPTY" : s.TrimEnd(Environment.NewLine.ToCharArray());
            return s;
            
        }
    }
}
