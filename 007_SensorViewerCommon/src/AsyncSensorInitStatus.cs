/*
 * Two outcomes, Success or Error, of an asynchronous sensor initialization.
 */
namespace SensorViewer.Common
{
    public enum AsyncSensorInitStatus
    {
        Success,
        Error
    }
}
