/*
 * Reuses the geomagnetic orientation wrapper for the relative orientation sensor. Only
 * default-device init and the reported SensorType change, and the inherited _sensor and
 * _dataReceived fields hold the device and the callback.
 */
using System;
using Windows.Devices.Sensors;
using PelteRex.CommonResources;
using WinRTActionProvider.Abstract;
using System.Threading.Tasks;
using WinRTActionProvider;
using SensorViewer.Common.Utils;

namespace ActionManager.Win10ActionProvider.Sensors
{
    class Win10RelativeOrientation : Win10GeomagneticOrientation
    {

        private const SensorType SENSOR_TYPE = SensorType.RelativeOrientation;

        /// <summary>
        /// Init default Win10 relative orientation sensor 
        /// </summary>
        /// <param name="timeout">init timeout</param>
        /// <param name="newSensorDataHandler">new sensor data event</param>
        /// <returns>succeed or not</returns>
        public override async Task InitDefault(uint timeout, NewSensorDataReceived newSensorDataHandler)
        {
            _dataReceived = newSensorDataHandler;
            // Requests an OrientationSensor with Relative readings, which are not tied to magnetic
            // north, optimized for precision. The call runs on the thread pool, and a null result
            // means there is no such sensor.
            _sensor = await Task.Run(() => Windows.Devices.Sensors.OrientationSensor.GetDefault(SensorReadingType.Relative, SensorOptimizationGoal.Precision)).ConfigureAwait(false);
            if (_sensor == null)
            {
                throw new WinRTApiException(WinRTFailureReason.SENSOR_INIT_FAILED, SensorInitFailedError());
            }
        }

        public override SensorType SensorType
        {
            get
            {
                return SENSOR_TYPE;
            }
        }
    }
}
