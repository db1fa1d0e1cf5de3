namespace SensorViewer.Common.Configs
{
    /// <summary>
    /// Represents primitive property config
    /// </summary>
    [System.Serializable]
    public class PrimitivePropertyConfig<T> : PropertyConfig
    {
        /// <summary>
        /// Value of property
        /// </summary>
        public T Value { get; set; }
    }
}
