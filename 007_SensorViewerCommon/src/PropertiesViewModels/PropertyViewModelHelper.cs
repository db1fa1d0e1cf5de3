/*
 * Turns a dictionary of sensor fields and their values into property view models. Each entry goes
 * through Win7CreatePropertyViewModel. Read-only fields become plain text rows. Writable fields
 * are matched by display name to a ReadWriteSensorProperty, and the runtime type of their value
 * picks the view model: a nested field dictionary gives a sensitivity list, while uint, float,
 * double and enum values give primitive editors.
 */
using PelteRex.CommonResources;
using SensorViewer.Common.Enums;
using SensorViewer.Common.Exceptions;
using SensorViewer.Common.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SensorViewer.Common.PropertiesViewModels
{
    /// <summary>
    /// Static helper class for creating property view models
    /// </summary>
    public static class PropertyViewModelHelper
    {
        /// <summary>
        /// Generates list of property view models from property's list
        /// </summary>
        /// <param name="sensorProperties"></param>
        /// <param name="sensorApi"></param>
        /// <param name="generalSensor"></param>
        /// <returns></returns>
        public static ObservableCollection<PropertyViewModel> Win7CreateViewModels(IDictionary<ISensorDataField, ISensorValue<object>> sensorProperties, ISensorsApi sensorApi, GeneralSensor generalSensor)
        {
            var viewModelCollection = new ObservableCollection<PropertyViewModel>();
            foreach (var propertyItem in sensorProperties)
            {
                // An entry that yields no view model comes back as null and is still added, so the
                // collection can hold null items. Its order follows the dictionary's enumeration.
                viewModelCollection.Add(Win7CreatePropertyViewModel(sensorApi, generalSensor, propertyItem));
            }
            return viewModelCollection;
        }

        public static PropertyViewModel Win7CreatePropertyViewModel(ISensorsApi sensorApi, GeneralSensor generalSensor, KeyValuePair<ISensorDataField, ISensorValue<object>> sensorProperty)
        {
            PropertyViewModel propertyViewModel;
            if (sensorProperty.Key.ReadOnly)
            {
                // A missing value is shown as an empty string.
                propertyViewModel = new ReadOnlyPropertyViewModel(sensorProperty.Key.DisplayName, sensorProperty.Value != null ? sensorProperty.Value.FriendlyString : "");
            }
            else
            {
                var propertyType = GetPropertyEnumFromName(sensorProperty.Key.DisplayName);
                // A writable field whose name is neither of the two recognised names, or which has
                // no value, gives null instead of a view model.
                if (propertyType == ReadWriteSensorProperty.None || sensorProperty.Value == null)
                {
                    return null;
                }
                // A value that is itself a field-to-value dictionary is treated as a set of
                // per-field sensitivities. Any other value goes to the primitive builder together
                // with the matched property type.
                var dictionaryVal = sensorProperty.Value.Value as Dictionary<ISensorDataField, ISensorValue<object>>;
                propertyViewModel = dictionaryVal != null ? 
                    new SensitivityPropertyViewModel(Win7CreateSensitivityPropertyViewModel(dictionaryVal), sensorApi, generalSensor) : 
                    Win7CreateSimplePropertyViewModel(sensorApi, generalSensor, sensorProperty, propertyType);
            }
            return propertyViewModel;
        }

        /// <summary>
        /// Generates sensitivity view models from sensitivity dictionary
        /// </summary>
        /// <param name="propertiesList"></param>
        /// <returns></returns>
        public static IEnumerable<ObservableSensitivityProperty> Win7CreateSensitivityPropertyViewModel(Dictionary<ISensorDataField, ISensorValue<object>> propertiesList)
        {
            var sensitivitiesList = new List<ObservableSensitivityProperty>();
            foreach (var sensitivity in propertiesList)
            {
                sensitivitiesList.Add(sensitivity.Value.FieldValueStatus == SensorFieldValueStatus.Success ? 
                    new ObservableSensitivityProperty(sensitivity.Key.DisplayName, Convert.ToDouble(sensitivity.Value.Value)) : 
                    new ObservableSensitivityProperty(sensitivity.Key.DisplayName,-1));
            }
            return sensitivitiesList;
        }

        private static PropertyViewModel Win7CreateSimplePropertyViewModel(ISensorsApi sensorApi, GeneralSensor generalSensor, KeyValuePair<ISensorDataField, ISensorValue<object>> sensorProperty, ReadWriteSensorProperty propertyType)
        {
            PropertyViewModel propertyViewModel = null;
            // Dispatch is on the exact runtime type, so an int or a long matches no branch and the
            // method returns null.
            var valueType = sensorProperty.Value.Value.GetType();
            if (valueType == typeof(uint))
            {
                propertyViewModel = new UintPropertyViewModel(propertyType, (uint)sensorProperty.Value.Value, sensorApi, generalSensor);
            }
            else if (valueType == typeof(float))
            {
                // A float is widened to double, so this editor holds, and later writes back, a
                // double value.
                propertyViewModel = new DoublePropertyViewModel(propertyType, (float)sensorProperty.Value.Value, sensorApi, generalSensor);
            }
            else if (valueType == typeof(double))
            {
                propertyViewModel = new DoublePropertyViewModel(propertyType, (double)sensorProperty.Value.Value, sensorApi, generalSensor);
            }
            else if (valueType.IsEnum)
            {
                // An enum value is kept as its name string, and the enum type supplies the full
                // list of names the editor can offer.
                propertyViewModel = new EnumPropertyViewModel(propertyType, sensorProperty.Value.Value.ToString(), valueType, sensorApi, generalSensor);
            }
            return propertyViewModel;
        }

        private static ReadWriteSensorProperty GetPropertyEnumFromName(string displayName)
        {
            // Matching is exact and case-sensitive on the raw field name, and every other name
            // maps to None.
            if (displayName.Equals("SENSOR_PROPERTY_CHANGE_SENSITIVITY"))
            {
                return ReadWriteSensorProperty.Sensitivity;
            }
            if (displayName.Equals("SENSOR_PROPERTY_CURRENT_REPORT_INTERVAL"))
            {
                return ReadWriteSensorProperty.ReportInterval;
            }
            return ReadWriteSensorProperty.None;
        }
    }
}
