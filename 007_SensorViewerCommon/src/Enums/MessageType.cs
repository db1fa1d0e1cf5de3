/*
 * Four kinds a message can take: normal, warning, error, success.
 */
namespace SensorViewer.Common.Enums
{
    public enum MessageType
    {
        Normal,
        Warning,
        Error,
        Success
    }
}
