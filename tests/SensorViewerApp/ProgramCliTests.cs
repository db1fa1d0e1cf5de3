using System;
using System.IO;
using SensorViewer.App;
using Xunit;

namespace SensorSuite.Tests.SensorViewerApp
{
    public class ProgramCliTests
    {
        private static (int, string) RunCli(params string[] args)
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                return (Program.RunCli(args), output.ToString());
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        [Theory]
        [InlineData(0, "To open GUI run SensorViewer with no parameter", "-help")]
        [InlineData(1, "Timeout must be a number.", "-c", "config.xml", "-t", "soon")]
        public void ParserOutcomeGivesExitCodeAndMessage(int exitCode, string message, params string[] args)
        {
            var (code, output) = RunCli(args);

            Assert.Equal(exitCode, code);
            Assert.Contains(message, output);
        }

        [Fact]
        public void MissingConfigFileIsReportedAndRunEndsAtTimeout()
        {
            var (code, output) = RunCli("-c", Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml"), "-t", "1");

            Assert.Equal(0, code);
            Assert.Contains("File was not found", output);
        }
    }
}
