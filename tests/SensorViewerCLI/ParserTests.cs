/*
 * Checks that the CLI parser signals help and rejected arguments by throwing its own exception
 * types.
 */
using SensorViewer.CLI.CliManagement;
using Xunit;

namespace SensorSuite.Tests.SensorViewerCLI
{
    public class ParserTests
    {
        [Fact]
        public void HelpIsShownAndStops()
        {
            Assert.Throws<ParserHelpException>(() => new Parser().Parse(new[] { "-?" }));
        }

        /// <summary>
        /// Each row is an argument set that Parse rejects with an argument exception rather than
        /// with help.
        /// </summary>
        [Theory]
        [InlineData("-t", "5")]
        [InlineData("-x", "out.xml")]
        public void WrongArgumentsAreRejected(params string[] args)
        {
            Assert.Throws<ParserArgumentException>(() => new Parser().Parse(args));
        }
    }
}
