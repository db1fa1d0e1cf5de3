/*
 * Sensor properties that are only read, the counterpart of ReadWriteSensorProperty; ReadingType is
 * named in both enums.
 */
namespace SensorViewer.Common.Enums
{
    public enum ReadOnlySensorProperty
    {
        DeviceId,
        MinimumReportInterval,
        MaxBatchSize,
        MaxDetectableDistanceInMillimeters,
        MinDetectableDistanceInMillimeters,
        MaxDistanceInMillimeters,
        MinDistanceInMillimeters,
        PowerInMilliwatts,
        ReadingType,
        SensorPath,
        SupportedActivities
    }
}
