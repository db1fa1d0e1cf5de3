/*
 * Reads a Windows Accelerometer in gravity mode and reports it as a Gravity sensor. The fields and
 * all other behaviour are reused from Win10Accelerometer.
 */
using System;
using System.Threading.Tasks;
using ActionManager.Win10ActionProvider.Sensors.InheritedFromWin8Sensors;
using PelteRex.CommonResources;
using WinRTActionProvider;
using WinRTActionProvider.Abstract;

namespace ActionManager.Win10ActionProvider.Sensors
{
    using Accelerometer = Windows.Devices.Sensors.Accelerometer;
    /// <summary>
    /// Win10GravitySensor
    /// </summary>
    internal class Win10Gravity : Win10Accelerometer
    {
        private const SensorType SENSOR_TYPE = SensorType.Gravity;

        /// <inheritdoc />
        public override async Task InitDefault(uint timeout, NewSensorDataReceived newSensorDataHandler)
        {
            _dataReceived = newSensorDataHandler;

            // Requests the default accelerometer in its Gravity reading type on the thread pool.
            // When no such sensor exists the result is null, which is thrown as
            // SENSOR_INIT_FAILED.
            var sensor = await Task.Run(() => Accelerometer.GetDefault(
                Windows.Devices.Sensors.AccelerometerReadingType.Gravity)).ConfigureAwait(false);
            _sensor = sensor;

            if (_sensor == null)
            {
                throw new WinRTApiException(WinRTFailureReason.SENSOR_INIT_FAILED, SensorInitFailedError());
            }
        }

        /// <inheritdoc />
        public override SensorType SensorType => SENSOR_TYPE;
    }
}
