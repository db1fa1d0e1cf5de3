using PelteRex.CommonResources;
using SensorViewer.Common.Enums;

namespace WinRTActionProvider.Abstract
{
    /// <summary>
    /// Called by a sensor with each new record; an event such as a shake names its type.
    /// </summary>
    public delegate void NewSensorDataReceived(SensorRecord record, GeneralSensor sensor = null, SensorEventType eventType = SensorEventType.Data);
}
