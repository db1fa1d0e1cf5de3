using System;
using System.Collections.Generic;
using System.Linq;
using PelteRex.CommonResources;

namespace WinRTActionProvider
{
    /// <summary>
    /// Groups several sensor records into one; the group's timestamps are copied from the first
    /// record.
    /// </summary>
    public class AggregateSensorRecord : CombinedSensorRecord
    {
        private readonly IEnumerable<SensorRecord> _records;

        public AggregateSensorRecord(IEnumerable<SensorRecord> pollingRecords)
            : base(pollingRecords = pollingRecords as SensorRecord[] ?? pollingRecords.ToArray())
        {
            // Reuses the caller's array when one is passed, so later changes to that array show
            // through PollingRecords. Any other sequence is copied once, which stops it being
            // enumerated again.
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
        }

        public IEnumerable<SensorRecord> PollingRecords
        {
            get { return _records; }
        }

        /// <summary>
        /// Puts each record's text on its own line. With no records the result is "EMPTY".
        /// </summary>
        public override string ToString()
        {
            string aggregatedString = _records.Aggregate(string.Empty,
                (current, record) => current + string.Format("{0}{1}", record, Environment.NewLine));

            aggregatedString = aggregatedString == string.Empty
                ? "EMPTY"
                : aggregatedString.TrimEnd(Environment.NewLine.ToCharArray());
            return aggregatedString;
        }
    }
}
