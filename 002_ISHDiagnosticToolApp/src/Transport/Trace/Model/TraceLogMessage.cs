/*
 * Encodes a trace line as a 4-byte timestamp, a component byte and a priority byte, then the text
 * as a BinaryWriter string, which is a 7-bit encoded length followed by UTF-8 bytes. Reading takes
 * the fields back in the same order.
 */
using System.IO;
using ISHDiagnosticTool.Transport.Trace.Enum;

namespace ISHDiagnosticTool.Transport.Trace.Model
{
    /// <summary>
    /// One trace line of the firmware: when, from which component group, how urgent, and its text.
    /// </summary>
    public class TraceLogMessage : MessagePart
    {
        public uint Timestamp { get; set; }

        public byte Component { get; set; }

        public TracePriority Priority { get; set; }

        public string Text { get; set; } = string.Empty;

        public override void Write(BinaryWriter writer)
        {
            writer.Write(this.Timestamp);
            writer.Write(this.Component);
            writer.Write((byte)this.Priority);
            writer.Write(this.Text);
        }

        public override void Read(BinaryReader reader)
        {
            this.Timestamp = reader.ReadUInt32();
            this.Component = reader.ReadByte();
            this.Priority = (TracePriority)reader.ReadByte();
            // Even an empty text takes one length byte.
            this.Text = reader.ReadString();
        }
    }
}
