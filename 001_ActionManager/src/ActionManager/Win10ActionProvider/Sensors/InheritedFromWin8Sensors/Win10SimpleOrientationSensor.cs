/*
 * Exposes a Windows simple orientation sensor's device id and reading transform as view-model
 * properties, and reads or writes the reading transform by its enum name. Each public method first
 * checks _sensor and throws NotSupportedException when it is null, so the sensor must be set
 * before any call. GetProperty reads only ReadingTransform. SetProperty parses a string value
 * case-insensitively into a DisplayOrientations value and turns failures other than
 * WinRTApiException into a WinRTApiException.
 */
using ActionManager.Win10ActionProvider.Sensors;
using PelteRex.CommonResources;
using SensorViewer.Common.Enums;
using SensorViewer.Common.PropertiesViewModels;
using System;
using System.Collections.Generic;
using WinRTActionProvider;
using WinRTActionProvider.Abstract;
using WinRTActionProvider.Sensors;

namespace ActionManager.Win10ActionProvider.Sensors.InheritedFromWin8Sensors
{
    public class Win10SimpleOrientationSensor : WinRTSimpleOrientationSensor
    {
        public override IEnumerable<PropertyViewModel> GetAllProperties(WinRTSensorDataProvider api, GeneralSensor generalSensor)
        {
            if (_sensor == null)
            {
                throw new NotSupportedException();
            }

            // The read-write entry shows the transform as its enum name, the same text SetProperty
            // parses back.
            return new List<PropertyViewModel>()
            {
                GetSafelyReadOnlyProperty(ReadOnlySensorProperty.DeviceId, () => _sensor.DeviceId),


                GetSafelyReadWriteProperty(ReadWriteSensorProperty.ReadingTransform, () => _sensor.ReadingTransform.ToString(),
                api, generalSensor)
            };
        }

        public override object GetProperty(ReadWriteSensorProperty property)
        {
            if (_sensor == null)
            {
                throw new NotSupportedException();
            }

            if (property == ReadWriteSensorProperty.ReadingTransform)
            {
                return _sensor.ReadingTransform.ToString();
            }

            // Any property other than ReadingTransform ends here with PROPERTY_NOT_SUPPORTED.
            throw new WinRTApiException(WinRTFailureReason.PROPERTY_NOT_SUPPORTED, PropertyNotExistsErrorMessage(property.ToString()));
        }

        public override void SetProperty(ReadWriteSensorProperty property, object value)
        {
            if (_sensor == null)
            {
                throw new NotSupportedException();
            }

            try
            {
                if (property == ReadWriteSensorProperty.ReadingTransform)
                {
                    // A non-string value fails the cast and an unknown name fails Enum.Parse, and
                    // both reach the general catch below. For example, "landscape" parses to
                    // DisplayOrientations.Landscape because case is ignored.
                    var val = (Windows.Graphics.Display.DisplayOrientations)Enum.Parse(typeof(Windows.Graphics.Display.DisplayOrientations), (string)value, ignoreCase: true);
                    _sensor.ReadingTransform = val;
                    return;
                }
            }
            catch (WinRTApiException)
            {
                // Rethrown as is, so an existing WinRTApiException keeps its own reason instead of
                // being rewrapped as a value-type error.
                throw;
            }
            catch (Exception exception)
            {
                // The caught exception is kept as the inner exception.
                throw new WinRTApiException(WinRTFailureReason.PROPERTY_NOT_SUPPORTED_VALUE_TYPE,
                    InvalidPropertyValueErrorMessage(property, value), exception);
            }               
        }
    }
}
