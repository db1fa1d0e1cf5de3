/*
 * Five log message kinds and five sensor kinds; None is the default SensorType.
 */
namespace CalibrationAnalysisTool
{
    public enum LogType
    {
        Info,
        Warning,
        Error,
        Success,
        Final
    }

    public enum SensorType
    {
        None,
        Accelerometer,
        Magnetometer,
        Gyroscope,
        AmbientLightSensor
    }
}
