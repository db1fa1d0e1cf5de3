/*
 * Gives trace configuration messages a one-byte header that says whether the body gets or sets the
 * settings; the body follows it directly.
 */
using System.IO;
using ISHDiagnosticTool.Transport.Trace.Enum;

namespace ISHDiagnosticTool.Transport.Trace.Model
{
    public class TraceHeader : MessagePart
    {
        public TraceConfigCommand Command { get; set; }

        public override void Write(BinaryWriter writer)
        {
            writer.Write((byte)this.Command);
        }

        public override void Read(BinaryReader reader)
        {
            this.Command = (TraceConfigCommand)reader.ReadByte();
        }
    }

    public class TraceMessage<T> : Message<TraceHeader, T> where T : MessagePart, new()
    {
    }
}
