/*
 * Runs the viewer's command-line entry point and checks exit codes and console text. RunCli
 * captures Console output while Program.RunCli runs, and the tests that write or read
 * configuration files use unique names in the temp directory and delete them afterwards.
 */
using System;
using System.IO;
using SensorViewer.App;
using SensorViewer.Common.Configs;
using SensorViewer.Common.Enums;
using Xunit;

namespace SensorSuite.Tests.SensorViewerApp
{
    public class ProgramCliTests
    {
        /// <summary>
        /// Console.Out is swapped for a StringWriter and restored in finally, so later output is
        /// not captured even when RunCli throws.
        /// </summary>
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

        /// <summary>
        /// Each row gives the expected exit code, a substring of the output, then the arguments;
        /// help exits with 0 and every rejected input with 1, the last row using a file that is not
        /// XML.
        /// </summary>
        [Theory]
        [InlineData(0, "To open GUI run SensorViewer with no parameter", "-help")]
        [InlineData(1, "Timeout must be a number.", "-c", "config.xml", "-t", "soon")]
        [InlineData(1, "Configuration file is necessary.", "-c")]
        [InlineData(1, "Path to file is necessary.", "-x")]
        [InlineData(1, "Timeout must be a number.", "-t")]
        [InlineData(1, "Incorrect api type.", "-a")]
        [InlineData(1, "Loaded Api is not supported.", "-x", "out.xml", "-a", "Win10")]
        [InlineData(1, "There is an error in XML document", "-c", "xunit.runner.json")]
        public void ParserOutcomeGivesExitCodeAndMessage(int exitCode, string message, params string[] args)
        {
            var (code, output) = RunCli(args);

            Assert.Equal(exitCode, code);
            Assert.Contains(message, output);
        }

        [Fact]
        public void ConfigCreationWritesTheApiTypesSettings()
        {
            // A fresh GUID name keeps runs from meeting each other's files.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            try
            {
                Assert.Equal(0, RunCli("-x", path, "-a", "Win8").Item1);
                // Loading the written file back shows that "Win8" maps to ApiType.Windows8.
                Assert.Equal(ApiType.Windows8, new ConfigurationManager().LoadFromFile(path).ApiType);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void SavedConfigIsLoadedAndRunEndsAtTimeout()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            new ConfigurationManager().SaveToFile(path, new MainConfig { ApiType = ApiType.Windows8, LoggingConfig = new LoggingConfig() });
            try
            {
                // The timeout of 1 lets the run end on its own, and the output then carries the
                // loaded API type in brackets.
                var (code, output) = RunCli("-c", path, "-t", "1");

                Assert.Equal(0, code);
                Assert.Contains("[Win8]", output);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void MissingConfigFileIsReportedAndRunEndsAtTimeout()
        {
            // A missing file is reported in the output, yet the run goes on until the timeout and
            // still exits with 0.
            var (code, output) = RunCli("-c", Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml"), "-t", "1");

            Assert.Equal(0, code);
            Assert.Contains("File was not found", output);
        }
    }
}
