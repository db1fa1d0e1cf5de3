/*
 * Holds the report's three lists: system name-value pairs, physical sensors and virtual sensors.
 * Each list is created empty at construction, so serialization and binding can add to it without
 * null checks.
 */
using System.Collections.ObjectModel;

namespace ISHDiagnosticTool.Common.Model
{
    /// <summary>
    /// Everything the report holds; saved with XmlSerializer.
    /// </summary>
    public class DiagnosticModel
    {
        public ObservableCollection<SystemInfoModel> SystemInfo { get; set; } = new ObservableCollection<SystemInfoModel>();

        public ObservableCollection<PhysicalSensorModel> PhysicalSensors { get; set; } = new ObservableCollection<PhysicalSensorModel>();

        public ObservableCollection<VirtualSensorModel> VirtualSensors { get; set; } = new ObservableCollection<VirtualSensorModel>();
    }
}
