/*
 * Merges several sensor records into one record whose values, field names and units are joined
 * record by record, while keeping the separate records. The constructor reads the input once,
 * takes timestamps from the first record, then builds one metadata group and the joined Data and
 * DataString arrays; ToString prints each kept record on its own line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelteRex.CommonResources;

namespace WinRTActionProvider
{
    public class AggregateSensorRecord : CombinedSensorRecord
    {
        private readonly IEnumerable<SensorRecord> _records;

        public AggregateSensorRecord(IEnumerable<SensorRecord> pollingRecords)
            : base(pollingRecords = pollingRecords as SensorRecord[] ?? pollingRecords.ToArray())
        {
            // The base call has already replaced pollingRecords with an array, so this cast
            // succeeds and the input sequence is not enumerated a second time.
            SensorRecord[] records = pollingRecords as SensorRecord[] ?? pollingRecords.ToArray();
            if (records == null)
            {
                throw new ArgumentNullException("pollingRecords");
            }

            _records = records;

            // The base takes the sensor from the first record, and an empty list fails there.
            if (records.Length > 0)
            {
                TimeStamp = records[0].TimeStamp;
                SystemTimeStamp = records[0].SystemTimeStamp;
            }

            // One metadata group, as other records carry: every record's numeric fields, then every
            // record's string fields (a stable sort), the order in which Data and DataString are read.
            var fields = records.SelectMany(r => r.Metadata.SelectMany(m => m.DataFields.Zip(m.DataFieldUnits, Tuple.Create))
                                                 .Select((field, i) => Tuple.Create(field, i >= (r.Data == null ? 0 : r.Data.Length)))).OrderBy(f => f.Item2).Select(f => f.Item1).ToArray();
            // A field counts as a string field when its index, counted across all of its record's
            // metadata groups, is at or past that record's Data length. Example: record A has Data
            // [1,2] and fields X, Y, Label; record B has Data [3] and fields Z, Name. The fields
            // then run X, Y, Z, Label, Name, which lines up with Data [1,2,3] followed by the
            // strings.
            Metadata = new[] { new Metadata(records[0].Metadata[0].Name) { DataFields = fields.Select(f => f.Item1).ToArray(), DataFieldUnits = fields.Select(f => f.Item2).ToArray() } };
            Data = records.SelectMany(r => r.Data ?? new double[0]).ToArray();
            DataString = records.SelectMany(r => r.DataString ?? new string[0]).ToArray();
        }

        public IEnumerable<SensorRecord> PollingRecords
        {
            get { return _records; }
        }

        public override string ToString()
        {
            string aggregatedString = _records.Aggregate(string.Empty,
                (current, record) => current + string.Format("{0}{1}", record, Environment.NewLine));

            // TrimEnd treats the newline's characters as a set, so it drops every trailing
            // carriage return or line feed, including any that end the last record's own text.
            aggregatedString = aggregatedString == string.Empty
                ? "EMPTY"
                : aggregatedString.TrimEnd(Environment.NewLine.ToCharArray());
            return aggregatedString;
        }
    }
}
