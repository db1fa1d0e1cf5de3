using SensorViewer.Common.Enums;
using SensorViewer.Common.Interfaces;
using PelteRex.CommonResources;
using System;
using System.Collections.Generic;

namespace SensorViewer.Common.PropertiesViewModels
{
    /// <summary>
    /// Represents enum sensor property
    /// </summary>
    public class EnumPropertyViewModel : PrimitiveReadWriteProperty<string>
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="property"></param>
        /// <param name="value"></param>
        /// <param name="enumType"></param>
        /// <param name="api"></param>
        /// <param name="sensor"></param>
        /// <param name="ex"></param>
        public EnumPropertyViewModel(ReadWriteSensorProperty property, string value, Type enumType, ISensorsApi api, GeneralSensor sensor, Exception ex = null)
            : base(property, value, api, sensor, ex)
        {
            // Only the names are kept, so the view offers strings rather than enum values;
            // enumType must be an enum or GetNames throws.
            AvailableValues = Enum.GetNames(enumType);
        }

        /// <summary>
        /// All possible values of enum
        /// </summary>
        public IEnumerable<string> AvailableValues { get; private set; }
    }
}
