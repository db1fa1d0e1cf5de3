/*
 * Encodes a set-configuration body as the 80-byte TraceConfig followed by one flag byte, such as
 * NotSaveToFlash, making 81 bytes.
 */
using System.IO;
using ISHDiagnosticTool.Transport.Trace.Enum;

namespace ISHDiagnosticTool.Transport.Trace.Model
{
    public class TraceSetConfigRequest : MessagePart
    {
        public TraceConfig TraceConfig { get; set; } = new TraceConfig();

        public TraceConfigFlag Flag { get; set; }

        public override void Write(BinaryWriter writer)
        {
            this.TraceConfig.Write(writer);
            writer.Write((byte)this.Flag);
        }

        public override void Read(BinaryReader reader)
        {
            this.TraceConfig.Read(reader);
            this.Flag = (TraceConfigFlag)reader.ReadByte();
        }
    }
}
