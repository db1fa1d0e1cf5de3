namespace SensorViewer.Common.Configs
{
    /// <summary>
    /// Represents logging config file
    /// </summary>
    public class LoggingConfig : Config
    {
        /// <summary>
        /// Indicates if logging is enabled
        /// </summary>
        public bool IsLoggingEnabled { get; set; }
    }
}
