/*
 * Static helpers that convert Windows 7 sensor API values to the shared types. They map sensor
 * states one to one, look up a stored property key by its GUID and numeric id, and parse an
 * optional GUID string without throwing.
 */
using System;
using System.Linq;

using Windows7.Sensors;

namespace Win7SensorApi
{
    public static class Win7SensorApiUtils
    {
        internal static PelteRex.CommonResources.SensorState ConvertSensorState(Windows7.Sensors.SensorState sensorState)
        {
            switch (sensorState)
            {
                case Windows7.Sensors.SensorState.Ready:
                    return PelteRex.CommonResources.SensorState.Ready;
                case Windows7.Sensors.SensorState.NotAvailable:
                    return PelteRex.CommonResources.SensorState.NotAvailable;
                case Windows7.Sensors.SensorState.NoData:
                    return PelteRex.CommonResources.SensorState.NoData;
                case Windows7.Sensors.SensorState.Initializing:
                    return PelteRex.CommonResources.SensorState.Initializing;
                case Windows7.Sensors.SensorState.AccessDenied:
                    return PelteRex.CommonResources.SensorState.AccessDenied;
                case Windows7.Sensors.SensorState.Error:
                    return PelteRex.CommonResources.SensorState.Error;
                // Any state outside the six listed cases throws instead of falling back to a
                // default state.
                default:
                    throw new ArgumentOutOfRangeException("sensorState");
            }
        }

        internal static SensorPropertyKey GetSensorPropertyKeyFromGuidAndId(Guid guid, int id)
        {
            // Scans SensorValuesStorage.SensorKeys in order and returns the first key whose GUID
            // and id both match. If nothing matches, it returns the type's default value.
            return SensorValuesStorage.SensorKeys.FirstOrDefault(spk => spk.PropertyKey.m_guid == guid && spk.PropertyKey.m_pid == id);
        }

        internal static bool TryGetGuidFromString(this string guidLikeString, out Guid guid)
        {
            guid = default(Guid);
            // This is an extension method, so it can be called on a null reference. A null input
            // returns false here without reaching Guid.TryParse.
            if (guidLikeString == null)
            {
                return false;
            }

            return Guid.TryParse(guidLikeString, out guid);
        }
    }
}
