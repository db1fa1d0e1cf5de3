/*
 * Wraps a dictionary from data fields to sensor values and renders it as one
 * "DisplayName=FriendlyString" line per entry, with no newline after the last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SensorViewer.Common.Interfaces;

namespace SensorViewer.Common.SensorValue
{
    public class SensorComplexValuesCollection : SensorValue<IDictionary<ISensorDataField, ISensorValue<object>>>
    {
        public SensorComplexValuesCollection(Dictionary<ISensorDataField, ISensorValue<object>> value) : base(value)
        {
        }

        protected override string ConvertToFriendlyString(IDictionary<ISensorDataField, ISensorValue<object>> value)
        {
            var sb = new StringBuilder(20);
            for (int i = 0; i < value.Count; i++)
            {
                // Entries come in the dictionary's enumeration order. Two entries give "a=1", a
                // newline, then "b=2", and an empty dictionary gives an empty string.
                KeyValuePair<ISensorDataField, ISensorValue<object>> pair = value.ElementAt(i);
                sb.Append(string.Format("{0}={1}{2}", pair.Key.DisplayName, pair.Value.FriendlyString, i == value.Count - 1 ? string.Empty : Environment.NewLine));
            }
            return sb.ToString();
        }
    }
}
