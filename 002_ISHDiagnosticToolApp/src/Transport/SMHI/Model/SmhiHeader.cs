/*
 * Gives sensor hub messages a one-byte command header, so a statistics request serializes as the
 * command byte followed by whatever its body writes.
 */
using System.IO;
using ISHDiagnosticTool.Transport.SMHI.Enums;

namespace ISHDiagnosticTool.Transport.SMHI.Model
{
    public class SmhiHeader : MessagePart
    {
        public SmhiCommand Command { get; set; }

        public override void Write(BinaryWriter writer)
        {
            writer.Write((byte)this.Command);
        }

        public override void Read(BinaryReader reader)
        {
            this.Command = (SmhiCommand)reader.ReadByte();
        }
    }

    public class SmhiMessage<T> : Message<SmhiHeader, T> where T : MessagePart, new()
    {
    }
}
