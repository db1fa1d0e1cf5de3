/*
 * Reads a Windows Accelerometer in linear mode and reports it as a LinearAccelerometer sensor.
 * Everything except initialisation and the sensor type is inherited from Win10Accelerometer.
 */
namespace ActionManager.Win10ActionProvider.Sensors
{
    using System;
    using System.Threading.Tasks;
    using ActionManager.Win10ActionProvider.Sensors.InheritedFromWin8Sensors;
    using PelteRex.CommonResources;
    using WinRTActionProvider;
    using WinRTActionProvider.Abstract;
    using Accelerometer = Windows.Devices.Sensors.Accelerometer;

    /// <summary>
    /// Win10LinearAccelerometer
    /// </summary>
    internal class Win10LinearAccelerometer : Win10Accelerometer
    {
        private const SensorType SENSOR_TYPE = SensorType.LinearAccelerometer;

        /// <inheritdoc />
        public override async Task InitDefault(uint timeout, NewSensorDataReceived newSensorDataHandler)
        {
            _dataReceived = newSensorDataHandler;

            // Requests the default accelerometer in its Linear reading type on the thread pool.
            // When no such sensor exists the result is null, which is thrown as
            // SENSOR_INIT_FAILED.
            var sensor = await Task.Run(() => Accelerometer.GetDefault(
                Windows.Devices.Sensors.AccelerometerReadingType.Linear)).ConfigureAwait(false);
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
