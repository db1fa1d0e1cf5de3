/*
 * Command byte of the sensor hub header; 1 requests statistics.
 */
namespace ISHDiagnosticTool.Transport.SMHI.Enums
{
    public enum SmhiCommand : byte
    {
        GetStatistics = 1
    }
}
