/*
 * Encodes the firmware trace settings in a fixed layout: interface and lowest-priority bytes, I2C
 * bus and address as 32-bit ints, a mode byte, a buffer size int and a debug flag byte, then 16
 * filter masks of 4 bytes each. That comes to 80 bytes in all.
 */
using System.IO;
using ISHDiagnosticTool.Transport.Trace.Enum;

namespace ISHDiagnosticTool.Transport.Trace.Model
{
    /// <summary>
    /// The firmware's trace settings; one filter mask per component group.
    /// </summary>
    public class TraceConfig : MessagePart
    {
        public const int ComponentGroups = 16;

        public TraceInterface TraceInterface { get; set; }

        public TracePriority LowestPriority { get; set; }

        public int I2cBus { get; set; }

        public int I2cAddress { get; set; }

        public TraceMode TraceMode { get; set; }

        public int BufferSize { get; set; }

        public bool HostDebugEnabled { get; set; }

        public uint[] ComponentsFilterMask { get; set; } = new uint[ComponentGroups];

        public override void Write(BinaryWriter writer)
        {
            writer.Write((byte)this.TraceInterface);
            writer.Write((byte)this.LowestPriority);
            writer.Write(this.I2cBus);
            writer.Write(this.I2cAddress);
            writer.Write((byte)this.TraceMode);
            writer.Write(this.BufferSize);
            writer.Write(this.HostDebugEnabled);
            // Every entry of the array is written, so an array of another length changes the
            // message size.
            foreach (uint mask in this.ComponentsFilterMask)
            {
                writer.Write(mask);
            }
        }

        public override void Read(BinaryReader reader)
        {
            this.TraceInterface = (TraceInterface)reader.ReadByte();
            this.LowestPriority = (TracePriority)reader.ReadByte();
            this.I2cBus = reader.ReadInt32();
            this.I2cAddress = reader.ReadInt32();
            this.TraceMode = (TraceMode)reader.ReadByte();
            this.BufferSize = reader.ReadInt32();
            this.HostDebugEnabled = reader.ReadBoolean();
            // Read fills the existing array by index, so the array needs at least ComponentGroups
            // entries, and each read consumes 64 mask bytes.
            for (int i = 0; i < ComponentGroups; i++)
            {
                this.ComponentsFilterMask[i] = reader.ReadUInt32();
            }
        }
    }
}
