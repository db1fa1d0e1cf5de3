/*
 * Encodes the statistics response as two lists of sensor reports, physical first and then virtual,
 * each list preceded by a one-byte count; each report is only its LUID bytes. Reading has to
 * follow the same order, because nothing else in the stream separates the two lists.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PelteRex.CommonResources.PNRHelpers;

namespace ISHDiagnosticTool.Transport.SMHI.Model
{
    /// <summary>
    /// The firmware's sensors: a count byte and the reports, physical sensors first.
    /// </summary>
    public class SmhiGetStatisticsResponse : MessagePart
    {
        public List<SmhiPhysicalSensorReport> PhysicalSensors { get; set; } = new List<SmhiPhysicalSensorReport>();

        public List<SmhiVirtualSensorReport> VirtualSensors { get; set; } = new List<SmhiVirtualSensorReport>();

        public override void Write(BinaryWriter writer)
        {
            WriteReports(writer, this.PhysicalSensors);
            WriteReports(writer, this.VirtualSensors);
        }

        public override void Read(BinaryReader reader)
        {
            this.PhysicalSensors = ReadReports<SmhiPhysicalSensorReport>(reader);
            this.VirtualSensors = ReadReports<SmhiVirtualSensorReport>(reader);
        }

        private static void WriteReports<T>(BinaryWriter writer, List<T> reports) where T : SmhiSensorReport
        {
            // A read takes this byte as the number of reports that follow, from 0 to 255.
            writer.Write((byte)reports.Count);
            reports.ForEach(r => r.Write(writer));
        }

        private static List<T> ReadReports<T>(BinaryReader reader) where T : SmhiSensorReport, new()
        {
            // The count byte is read once; with a count of 0 the list comes back empty and no
            // report bytes are consumed. Select runs lazily, so it is ToList that actually reads
            // each report, in order.
            return Enumerable.Range(0, reader.ReadByte()).Select(i =>
            {
                var report = new T();
                report.Read(reader);
                return report;
            }).ToList();
        }
    }

    /// <summary>
    /// One sensor of the firmware, known by its 8-byte LUID.
    /// </summary>
    public abstract class SmhiSensorReport : MessagePart
    {
        public LUID Luid { get; set; } = new LUID();

        public override void Write(BinaryWriter writer)
        {
            writer.Write(this.Luid.ToByteArray().ToArray());
        }

        public override void Read(BinaryReader reader)
        {
            // Takes LUID.LuidLenght bytes for each report.
            this.Luid = new LUID(reader.ReadBytes(LUID.LuidLenght));
        }
    }

    public class SmhiPhysicalSensorReport : SmhiSensorReport
    {
    }

    public class SmhiVirtualSensorReport : SmhiSensorReport
    {
    }
}
