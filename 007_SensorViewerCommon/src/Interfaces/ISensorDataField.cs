/*
 * A sensor data field's displayed name and whether it is read-only.
 */
namespace SensorViewer.Common.Interfaces
{
    public interface ISensorDataField
    {
        string DisplayName { get; }
        bool ReadOnly { get; }
    }
}
