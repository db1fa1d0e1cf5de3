namespace ISHDiagnosticTool.Common.Model
{
    /// <summary>
    /// A sensor known both to the OS and to the firmware.
    /// </summary>
    public class SensorModel
    {
        public string SensorName { get; set; }

        public string SensorType { get; set; }

        public string Manufacturer { get; set; }

        public string Model { get; set; }

        public string Luid { get; set; }

        public string State { get; set; }
    }

    public class PhysicalSensorModel : SensorModel
    {
    }

    public class VirtualSensorModel : SensorModel
    {
    }
}
