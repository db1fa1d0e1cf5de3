namespace WinRTActionProvider
{
    /// <summary>
    /// Why a WinRT sensor operation failed
    /// </summary>
    public enum WinRTFailureReason
    {
        SENSOR_INIT_FAILED,
        READING_NULL,
        READING_EMPTY,
        PROPERTY_NOT_SUPPORTED,
        PROPERTY_NOT_SUPPORTED_VALUE_TYPE
    }
}
