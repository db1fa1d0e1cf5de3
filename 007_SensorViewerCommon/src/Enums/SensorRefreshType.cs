/*
 * Whether a refresh reads only data or also writable properties.
 */
namespace SensorViewer.Common.Enums
{
    public enum SensorRefreshType
    {
        Data,
        DataAndReadWriteProperties
    }
}
