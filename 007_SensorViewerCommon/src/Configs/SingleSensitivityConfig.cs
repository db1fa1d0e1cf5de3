namespace SensorViewer.Common.Configs
{
    /// <summary>
    /// Sensitivity of one data field
    /// </summary>
    [System.Serializable]
    public class SingleSensitivityConfig : Config
    {
        public string Name { get; set; }
        public double Value { get; set; }
    }
}
