/*
 * Edits a sensor's set of named sensitivity values as one property and writes them to the sensor
 * as a whole through the base class. IEditableObject brackets the edits: BeginEdit snapshots every
 * value, EndEdit sends the whole collection only if something changed, and CancelEdit restores the
 * snapshot. Deserialize reuses the same bracket, so loading a saved SensitivityConfig causes at
 * most one write.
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
    /// View model for sensitivities
    /// </summary>
    public class SensitivityPropertyViewModel : ReadWritePropertyViewModel, System.ComponentModel.IEditableObject
    {
        private IEnumerable<ObservableSensitivityProperty> _values;
        /// <summary>
        /// Holds the values snapshotted by BeginEdit, in the order Values enumerates them. Null
        /// means no edit is open.
        /// </summary>
        private double[] _valueCopy;
        /// <summary>
        /// Current sensitivity values
        /// </summary>
        public IEnumerable<ObservableSensitivityProperty> Values
        {
            get
            {
                return _values;
            }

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
        public SensitivityPropertyViewModel(IEnumerable<ObservableSensitivityProperty> values, ISensorsApi api, GeneralSensor sensor, Exception ex = null)
            :base(ReadWriteSensorProperty.Sensitivity, api, sensor, ex)
        {
            _values = values;
        }

        /// <summary>
        /// Friendly representation of sensitivities
        /// </summary>
        public override string ValueAsString => string.Join(Environment.NewLine, Values.Select(v => v.Name + ": " + v.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)));


        /// <summary>
        /// Refreshes all sensitivity values
        /// </summary>
        public override void Refresh()
        {
            object value;
            if (TryGetProperty(out value))
            {
                // A successful read replaces the whole collection, so items taken from the earlier
                // collection are no longer part of this property.
                Values = value as IEnumerable<ObservableSensitivityProperty>;
            }
        }

        /// <summary>
        /// Serializes object into config
        /// </summary>
        /// <returns></returns>
        public override Config Serialize()
        {
            var result = new SensitivityConfig
            {
                PropertyType = PropertyType,
                SingleSensitivities = new List<SingleSensitivityConfig>()
            };
            foreach (var singleProp in Values)
            {
                // Each item's Serialize returns a SingleSensitivityConfig, so this cast holds. The
                // list keeps the order of Values.
                result.SingleSensitivities.Add((SingleSensitivityConfig)singleProp.Serialize());
            }
            return result;
        }

        /// <summary>
        /// Deserializes object from config
        /// </summary>
        /// <param name="propertyConfig"></param>
        public override void Deserialize(Config propertyConfig)
        {
            var config = propertyConfig as SensitivityConfig;
            if (config == null)
            {
                return;
            }
            BeginEdit();
            foreach (var singleSensitivityConfig in config.SingleSensitivities)
            {
                // Saved entries are matched to current ones by name. Names not present are
                // skipped, and where names are duplicated, only the first match is updated.
                var property = Values.FirstOrDefault(a => a.Name == singleSensitivityConfig.Name);
                if (property != null)
                {
                    property.Deserialize(singleSensitivityConfig);
                }
            }
            // Commits once after all entries are applied: if no value changed, nothing is sent,
            // and any difference sends the whole set.
            EndEdit();
            RaisePropertyChanged("ValueAsString");
        }

        /// <summary>
        /// Begins editing all values
        /// </summary>
        public void BeginEdit()
        {
            // A repeated BeginEdit keeps the first snapshot, so later comparisons are made against
            // the state from the first call.
            if (_valueCopy != null)
            {
                return;
            }
            _valueCopy = Values.Select(v => v.Value).ToArray();
        }

        /// <summary>
        /// Commits all changes to sensitivity
        /// </summary>
        public void EndEdit()
        {
            if (_valueCopy == null)
            {
                return;
            }
            // Values are compared position by position. For example, a snapshot of [1, 2] against
            // current values of [1, 3] differs and triggers the write. The result of
            // TrySetProperty is ignored, so the edited values stay in the view either way.
            if (!_valueCopy.SequenceEqual(Values.Select(v => v.Value)))
            {
                TrySetProperty(Values);
            }
            _valueCopy = null;
        }

        /// <summary>
        /// Cancels all changes made to sensitivity
        /// </summary>
        public void CancelEdit()
        {
            if (_valueCopy == null)
            {
                return;
            }
            // Zip pairs items with the snapshot by position and stops at the shorter sequence, so
            // restoring depends on Values keeping the same items in the same order since
            // BeginEdit.
            foreach (var temp in Values.Zip(_valueCopy, (property, oldVal) => new { property, oldVal }))
            {
                temp.property.Value = temp.oldVal;
            }
            _valueCopy = null;
        }
    }
}
