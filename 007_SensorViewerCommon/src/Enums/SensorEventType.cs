namespace SensorViewer.Common.Enums
{
    public enum SensorEventType
    {
        /// <summary>
        /// An ordinary reading.
        /// </summary>
        Data,
        SHAKE
    }
}
