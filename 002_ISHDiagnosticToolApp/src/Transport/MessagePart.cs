/*
 * Defines the binary wire form of messages: each part writes and reads its own fields through
 * BinaryWriter and BinaryReader, and a message writes its header and then its body into the same
 * stream. Serialize and Deserialize turn a part into bytes and back. The offset form of
 * Deserialize lets several parts be read one after another from a single buffer.
 */
using System.IO;

namespace ISHDiagnosticTool.Transport
{
    /// <summary>
    /// A piece of a message in its wire form: little-endian fields in declaration order.
    /// </summary>
    public abstract class MessagePart
    {
        public abstract void Write(BinaryWriter writer);

        public abstract void Read(BinaryReader reader);

        public byte[] Serialize()
        {
            using (var stream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(stream))
                {
                    this.Write(writer);
                }

                // ToArray still works after the writer has closed the stream, and disposing the
                // writer flushes its bytes first.
                return stream.ToArray();
            }
        }

        public void Deserialize(byte[] buffer, ref int offset)
        {
            using (var stream = new MemoryStream(buffer, offset, buffer.Length - offset))
            using (var reader = new BinaryReader(stream))
            {
                this.Read(reader);
                // Moves the caller's offset past the bytes consumed; for example, offset 2 and a
                // part that reads 4 bytes leaves offset 6.
                offset += (int)stream.Position;
            }
        }

        public void Deserialize(byte[] buffer)
        {
            int offset = 0;
            this.Deserialize(buffer, ref offset);
        }
    }

    public class MessageBody<T> where T : MessagePart, new()
    {
        public T Body { get; set; } = new T();
    }

    /// <summary>
    /// A header followed by its body.
    /// </summary>
    public abstract class Message<THeader, T> : MessagePart where THeader : MessagePart, new() where T : MessagePart, new()
    {
        public THeader Header { get; set; } = new THeader();

        public MessageBody<T> Body { get; set; } = new MessageBody<T>();

        public override void Write(BinaryWriter writer)
        {
            this.Header.Write(writer);
            this.Body.Body.Write(writer);
        }

        public override void Read(BinaryReader reader)
        {
            this.Header.Read(reader);
            this.Body.Body.Read(reader);
        }
    }
}
