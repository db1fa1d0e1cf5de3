/*
 * One named value of the report's system information section.
 */
namespace ISHDiagnosticTool.Common.Model
{
    public class SystemInfoModel
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }
}
