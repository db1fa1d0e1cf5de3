using System;

namespace ISHDiagnosticTool.Transport.Trace.Enum
{
    /// <summary>
    /// Where the firmware sends its traces.
    /// </summary>
    [Flags]
    public enum TraceInterface : byte
    {
        Host = 1,
        IMR = 2,
        I2C = 4
    }

    [Flags]
    public enum TraceMode : byte
    {
        Buffer = 1,
        Buffer_Cyclic = 2,
        Blocking = 4
    }

    /// <summary>
    /// Trace priorities, most urgent first.
    /// </summary>
    public enum TracePriority : byte
    {
        Emergency,
        Alert,
        Critical,
        Error,
        Warning,
        Notice,
        Info,
        Debug
    }

    public enum TraceConfigCommand : byte
    {
        Get,
        Set
    }

    [Flags]
    public enum TraceConfigFlag : byte
    {
        NotSaveToFlash = 1
    }
}
