namespace SensorViewer.Common.Enums
{
    /// <summary>
    /// Describes the possible statuses returned when querying an individual field in the
    /// sensor's event data.
    /// </summary>
    public enum SensorFieldValueStatus
    {
        /// <summary>
        /// Field value query was successful.
        /// </summary>
        Success,

        /// <summary>
        /// An exception occurred when trying to query the value of the field.
        /// </summary>
        Exception,
    }
}
