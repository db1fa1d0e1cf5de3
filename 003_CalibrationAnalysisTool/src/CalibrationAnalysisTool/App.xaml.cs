using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("SensorSuite.Tests")]

namespace CalibrationAnalysisTool
{
    public partial class App
    {
    }
}
