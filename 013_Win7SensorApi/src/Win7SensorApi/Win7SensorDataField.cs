/*
 * Describes one sensor data field, identified by a GUID plus an integer id, built either from a
 * Windows 7 PropertyKey or from a raw GUID and id. Equality and hashing use only that pair, so
 * fields that differ only in display name or ReadOnly still compare equal.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SensorViewer.Common.Interfaces;

using Windows7.Sensors;

namespace Win7SensorApi
{
    public class Win7SensorDataField : ISensorDataField
    {
        internal int DataFieldId { get; private set; }
        internal Guid DataFieldGuid { get; private set; }
        public string DisplayName { get; private set; }
        public bool ReadOnly { get; private set; }

        internal PropertyKey PropertyKey { get; private set; }

        internal Win7SensorDataField(PropertyKey propertyKey, string name)
        {
            PropertyKey = propertyKey;
            DataFieldId = propertyKey.m_pid;
            DataFieldGuid = propertyKey.m_guid;
            DisplayName = name;
            // A field is writable only if its key equals one of the listed keys; for example, the
            // current report interval key gives ReadOnly false.
            ReadOnly = _writableProperties.All(pk => !pk.Equals(propertyKey));
        }

        private static readonly List<PropertyKey> _writableProperties = new List<PropertyKey>
        {
            SensorPropertyKeys.SENSOR_PROPERTY_CHANGE_SENSITIVITY,
            SensorPropertyKeys.SENSOR_PROPERTY_CURRENT_REPORT_INTERVAL
        };

        internal Win7SensorDataField(Guid dataFieldGuid, int dataFieldId, string displayName)
        {
            DataFieldGuid = dataFieldGuid;
            DataFieldId = dataFieldId;
            DisplayName = displayName;
            // This constructor leaves PropertyKey at its default value.
            ReadOnly = true;
        }

        public override string ToString()
        {
            return string.Format("DataFieldId: {0}, DataFieldGuid: {1}, DisplayName: {2}", DataFieldId, DataFieldGuid, DisplayName);
        }

        #region Equality members

        protected bool Equals(Win7SensorDataField other)
        {
            if (DataFieldId != other.DataFieldId)
            {
                return false;
            }
            return DataFieldGuid.Equals(other.DataFieldGuid);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact type check means a subclass instance never equals a base instance with the
            // same id and GUID.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((Win7SensorDataField)obj);
        }

        /// <summary>
        /// Combines id times 397 with the GUID hash; unchecked lets an overflowing product wrap
        /// instead of throwing.
        /// </summary>
        public override int GetHashCode()
        {
            // ReSharper disable once NonReadonlyMemberInGetHashCode
            unchecked { return (DataFieldId * 397) ^ (DataFieldGuid.GetHashCode()); }
        }
        #endregion
    }
}
