using SensorViewer.CLI.CliManagement;
using SensorViewer.Common.Enums;
using Xunit;

namespace SensorSuite.Tests.SensorViewerCLI
{
    public class ParserTests
    {
        [Fact]
        public void StandardModeTakesConfigAndTimeout()
        {
            var args = new Parser().Parse(new[] { "-c", "state.xml", "-t", "5" });

            Assert.Equal(ArgsType.Standard, args.ArgsType);
            Assert.Equal("state.xml", args.InputConfigFilePath);
            Assert.Equal(5, args.Timeout);
        }

        [Fact]
        public void ConfigCreationTakesOutputFileAndApiType()
        {
            var args = new Parser().Parse(new[] { "-x", "out.xml", "-a", "Win10", "-t", "5" });

            Assert.Equal(ArgsType.ConfigCreation, args.ArgsType);
            Assert.Equal("out.xml", args.OutputConfigFilePath);
            Assert.Equal(ApiType.Windows10, args.ApiType);
            Assert.Equal(-1, args.Timeout);
        }

        [Theory]
        [InlineData("-?")]
        [InlineData("-help", "-c", "state.xml")]
        public void HelpIsShownAndStops(params string[] args)
        {
            Assert.Throws<ParserHelpException>(() => new Parser().Parse(args));
        }

        [Theory]
        [InlineData("-t", "5")]
        [InlineData("-c", "state.xml", "-t", "soon")]
        [InlineData("-x", "out.xml", "-a", "Win95")]
        [InlineData("-x", "out.xml")]
        public void WrongArgumentsAreRejected(params string[] args)
        {
            Assert.Throws<ParserArgumentException>(() => new Parser().Parse(args));
        }
    }
}
