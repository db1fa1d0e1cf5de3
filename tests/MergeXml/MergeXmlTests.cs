/*
 * Runs the MergeXml program's private Main by reflection over a temporary workspace laid out as
 * ws/platform/firmware, where each firmware folder holds KnownIntelSensors.xml and
 * ISS_Sensor_Definitions.xml. The tests then check the merged files written to the output folder.
 * Dispose removes the whole temporary root.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Xunit;

namespace SensorSuite.Tests.MergeXml
{
    public class MergeXmlTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "mergexml-" + Guid.NewGuid().ToString("N"));

        private static void RunMain(params string[] args)
        {
            // Main is looked up as non-public and static; it takes the output folder first and the
            // workspace second, as in the calls below.
            var main = Assembly.Load("MergeXml").GetType("MergeXml.Program")
                .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            // The reflection wrapper is removed so that callers see Main's own exception type,
            // which MissingWorkspaceThrows needs to match DirectoryNotFoundException.
            try { main.Invoke(null, new object[] { args }); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        private void Firmware(string platform, string firmware, string sensors, string definitions)
        {
            var dir = Path.Combine(_root, "ws", platform, firmware);
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "KnownIntelSensors.xml"), "<Platform>" + sensors + "</Platform>");
            File.WriteAllText(Path.Combine(dir, "ISS_Sensor_Definitions.xml"), "<SensorVendors>" + definitions + "</SensorVendors>");
        }

        [Fact]
        public void MergesEveryPlatformAndFirmwareIntoTheNewestDefinitions()
        {
            Firmware("PlatA", "fw.1", "<Sensor Name='acc'/>",
                "<Vendor VendorId='1'><type SensorTypeId='10'><Model ModelName='m1' ModelId='1'/></type><type SensorTypeId='11'/></Vendor>");
            Firmware("PlatB", "fw.2", "<Sensor Name='gyr'/>",
                "<Vendor VendorId='1'><type SensorTypeId='10'/><type SensorTypeId='11'/></Vendor>");
            Firmware("PlatB", "fw.0", "<Sensor Name='mag'/>",
                "<Vendor VendorId='1'><type SensorTypeId='10'><Model ModelName='m2' ModelId='2'/></type><type SensorTypeId='11'><Model ModelName='m3' ModelId='3'/></type><type SensorTypeId='12'/></Vendor>");
            var output = Path.Combine(_root, "out");

            RunMain(output, Path.Combine(_root, "ws"));

            var known = XDocument.Load(Path.Combine(output, "KnownIntelSensors.xml")).Root.Elements("Platform").ToList();
            // One Platform element for each firmware folder: PlatA/fw.1, PlatB/fw.2 and PlatB/fw.0
            // give 3.
            Assert.Equal(3, known.Count);
            // The platform folder name is written as ISSVersion on the Platform element and on its
            // sensors, and the firmware folder name as Firmware.
            Assert.Contains(known, p => (string)p.Attribute("ISSVersion") == "PlatA" && (string)p.Attribute("Firmware") == "fw.1"
                                        && (string)p.Element("Sensor").Attribute("ISSVersion") == "PlatA");
            Assert.Contains(known, p => (string)p.Attribute("ISSVersion") == "PlatB" && (string)p.Attribute("Firmware") == "fw.0");

            var types = XDocument.Load(Path.Combine(output, "ISS_Sensor_Definitions.xml")).Root.Element("Vendor").Elements("type").ToList();
            // Type 12 appears although only PlatB/fw.0 lists it, and type 10 gathers m1 from
            // PlatA/fw.1 and m2 from PlatB/fw.0; OrderBy keeps the model check independent of
            // merge order.
            Assert.Equal(new[] { "10", "11", "12" }, types.Select(t => (string)t.Attribute("SensorTypeId")));
            Assert.Equal(new[] { "m1", "m2" }, types[0].Elements("Model").Select(m => (string)m.Attribute("ModelName")).OrderBy(n => n));
            Assert.Equal(new[] { "m3" }, types[1].Elements("Model").Select(m => (string)m.Attribute("ModelName")));
        }

        [Fact]
        public void MissingWorkspaceThrows()
        {
            Assert.Throws<DirectoryNotFoundException>(() => RunMain(Path.Combine(_root, "out"), Path.Combine(_root, "nowhere")));
        }

        public void Dispose()
        {
            // The guard is needed because Directory.Delete throws on a missing folder, and
            // MissingWorkspaceThrows may never create _root.
            if (Directory.Exists(_root)) Directory.Delete(_root, true);
        }
    }
}
