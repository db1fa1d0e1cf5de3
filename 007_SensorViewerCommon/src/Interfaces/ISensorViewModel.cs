/*
 * One sensor's view model: it wraps a GeneralSensor, takes readings through SensorDataUpdated,
 * raises ErrorEvent with an exception, saves and restores itself as a Config, and must be
 * disposed.
 */
using System;
using PelteRex.CommonResources;
using SensorViewer.Common.EventArgs;

namespace SensorViewer.Common.Interfaces
{
    public interface ISensorViewModel : ISerializable, IDisposable
    {
        GeneralSensor GeneralSensor { get; }
        string SensorName { get; }
        bool IsConsoleLogWithSensorEvents { get; set; }
        void SensorDataUpdated(SensorRecord sensorRecord);
        SensorState? SensorState { get; set; }
        event EventHandler<ExceptionEventArgs> ErrorEvent;
        bool IsSelected { get; set; }
        bool IsPollingEnabled { get; set; }
        bool IsStreamingEnabled { get; set; }
    }
}
