/*
 * Edits a sensor's subscribed activities, each a named on/off flag, as one property that the base
 * class writes to the sensor in a single call. BeginEdit copies every flag, EndEdit sends the
 * whole collection only when a flag differs from that copy, and CancelEdit puts the copy back.
 * Deserialize applies a saved ActivityConfig inside that bracket, so a load triggers at most one
 * write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SensorViewer.Common.Configs;
using SensorViewer.Common.Enums;
using SensorViewer.Common.Interfaces;
using PelteRex.CommonResources;

namespace SensorViewer.Common.PropertiesViewModels
{
    /// <summary>
    /// View model for subscribed activities
    /// </summary>
    public class SubscribeActivityPropertyViewModel : ReadWritePropertyViewModel, System.ComponentModel.IEditableObject
    {
        private IEnumerable<ObservableActivityProperty> _values;
        /// <summary>
        /// Holds the flags copied by BeginEdit, by position in Values. Null means no edit is in
        /// progress.
        /// </summary>
        private bool[] _valueCopy;

        /// <summary>
        /// Current activity values
        /// </summary>
        public IEnumerable<ObservableActivityProperty> Values
        {
            get { return _values; }
            set
            {
                _values = value;
                RaisePropertyChanged("Values");
                RaisePropertyChanged("ValueAsString");
            }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="values"></param>
        /// <param name="api"></param>
        /// <param name="sensor"></param>
        /// <param name="ex"></param>
        public SubscribeActivityPropertyViewModel(IEnumerable<ObservableActivityProperty> values, ISensorsApi api, GeneralSensor sensor, Exception ex = null)
            : base(ReadWriteSensorProperty.SubscribedActivities, api, sensor, ex)
        {
            _values = values;
        }

        /// <summary>
        /// Friendly representation of activities
        /// </summary>
        public override string ValueAsString
        {
            get { return string.Join(Environment.NewLine, Values.Select(v => v.Name + ": " + v.Value.ToString(System.Globalization.CultureInfo.InvariantCulture))); }
        }

        /// <summary>
        /// Refreshes all activity values
        /// </summary>
        public override void Refresh()
        {
            object value;
            if (TryGetProperty(out value))
            {
                // A successful read replaces the whole collection of activity items, together with
                // their change notifications.
                Values = value as IEnumerable<ObservableActivityProperty>;
            }
        }

        /// <summary>
        /// Begins editing all values
        /// </summary>
        public void BeginEdit()
        {
            if (_valueCopy!=null)
            {
                return;
            }
            // If an edit is already open, the original copy is kept, so calling BeginEdit twice
            // does not reset the baseline.
            _valueCopy = Values.Select(v => v.Value).ToArray();
        }

        /// <summary>
        /// Commits all changes to activity
        /// </summary>
        public void EndEdit()
        {
            if (_valueCopy==null)
            {
                return;
            }
            // The check is order-sensitive. For example, a copy of [true, false] against current
            // flags of [true, true] counts as changed and sends every activity. Whether the sensor
            // accepts the write is not checked.
            if (!_valueCopy.SequenceEqual(Values.Select(v => v.Value)))
            {
                TrySetProperty(Values);
            }
            _valueCopy = null;
        }

        /// <summary>
        /// Cancels all changes made to activity
        /// </summary>
        public void CancelEdit()
        {
            if (_valueCopy == null)
            {
                return;
            }
            // Old flags are restored by position, and Zip stops at the shorter sequence, so this
            // relies on the items and their order being unchanged since BeginEdit.
            foreach (var temp in Values.Zip(_valueCopy, (property, oldVal) => new { property, oldVal }))
            {
                temp.property.Value = temp.oldVal;
            }
            _valueCopy = null;
        }

        /// <summary>
        /// Serializes object into config
        /// </summary>
        /// <returns></returns>
        public override Config Serialize()
        {
            var result = new ActivityConfig
            {
                PropertyType = PropertyType,
                SingleActivity = new List<SingleActivityConfig>()
            };
            foreach (var singleProp in Values)
            {
                // Each ObservableActivityProperty serializes to a SingleActivityConfig, which
                // makes this cast valid.
                result.SingleActivity.Add((SingleActivityConfig)singleProp.Serialize());
            }
            return result;
        }

        /// <summary>
        /// Deserializes object from config
        /// </summary>
        /// <param name="propertyConfig"></param>
        public override void Deserialize(Config propertyConfig)
        {
            var config = propertyConfig as ActivityConfig;
            if (config == null)
            {
                return;
            }
            BeginEdit();
            foreach (var singleActivityConfig in config.SingleActivity)
            {
                // Saved activities are matched by name. Unknown names are ignored, and with
                // duplicate names, only the first matching item is set.
                var property = Values.FirstOrDefault(a => a.Name == singleActivityConfig.Name);
                if (property != null)
                {
                    property.Deserialize(singleActivityConfig);
                }
            }
            // A single commit covers all loaded flags, and it sends nothing when every flag
            // already matched.
            EndEdit();
            RaisePropertyChanged("ValueAsString");
        }
    }
}
