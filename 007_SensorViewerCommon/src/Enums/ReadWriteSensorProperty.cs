namespace SensorViewer.Common.Enums
{
    /// <summary>
    /// Writable sensor properties. The name is shown to the user and keys saved configurations.
    /// </summary>
    public enum ReadWriteSensorProperty
    {
        None,
        Unknown,
        Sensitivity,
        ReportInterval,
        PollingInterval,
        SubscribedActivities,
        RotationAngle,
        ActualDetection,
        MaxInactivityTimeout,
        CurrentInactivityTimeout,
        ReportLatency,
        ReadingTransform,
        ReadingType,
        SensorState,
        DoubleProperty
    }
}
