using SensorViewer.Common.Enums;

namespace SensorViewer.Common.EventArgs
{
    /// <summary>
    /// Storing information about sensor logging event
    /// </summary>
    public class SensorLoggingEventArgs : System.EventArgs
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="messageType"></param>
        /// <param name="message"></param>
        public SensorLoggingEventArgs(MessageType messageType, string message)
        {
            // Both values are fixed at construction and cannot change afterwards.
            MessageType = messageType;
            Message = message;
        }
        /// <summary>
        /// Type of sensor event
        /// </summary>
        public MessageType MessageType { get; private set; }
        /// <summary>
        /// Log in string format
        /// </summary>
        public string Message { get; private set; }
    }
}
