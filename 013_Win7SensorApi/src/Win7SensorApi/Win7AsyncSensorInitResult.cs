/*
 * Wraps the Windows 7 sensor initialization outcome in the shared asynchronous result type,
 * passing initialization data, an initialization error, or both to the base class.
 */
using SensorViewer.Common;

namespace Win7SensorApi
{
    public class Win7AsyncSensorInitResult : AsyncSensorInitResult<SensorInitData>
    {
        public Win7AsyncSensorInitResult(SensorInitData sensorInitData) : base(sensorInitData){}
        public Win7AsyncSensorInitResult(SensorInitializationException error) : base(error){}

        public Win7AsyncSensorInitResult(SensorInitData sensorInitData, SensorInitializationException error)
            : base(sensorInitData, error)
        {
        }
    }
}
