/*
 * Checks how the OptionSet parser binds switches to callbacks and prints help, using three options
 * that Create builds anew for each test. Parse hands back the arguments it did not consume, and
 * the callbacks report what was bound by writing the two fields.
 */
using System;
using System.IO;
using global::Options;
using Xunit;

namespace SensorSuite.Tests.Options
{
    public class OptionSetTests
    {
        /// <summary>
        /// xUnit builds a new class instance for every test, so these start as null and false in
        /// each one.
        /// </summary>
        private string _config;
        private bool _help;

        private OptionSet Create()
        {
            return new OptionSet
            {
                { "c|config=", "The config file.", v => _config = v },
                { "l|load:", "Loads the config file.", v => _config = v },
                { "?|help", "Show this help.", () => _help = true }
            };
        }

        [Theory]
        [InlineData("-c", "a.xml")]
        [InlineData("--config=a.xml")]
        [InlineData("--load:a.xml")]
        public void ValueOptionTakesItsValue(params string[] args)
        {
            var rest = Create().Parse(args);

            Assert.Equal("a.xml", _config);
            Assert.Empty(rest);
        }

        [Fact]
        public void UnknownSwitchesAndPlainArgumentsAreReturned()
        {
            var rest = Create().Parse(new[] { "-x", "plain", "-help" });

            Assert.Equal(new[] { "-x", "plain" }, rest);
            Assert.True(_help);
        }

        [Fact]
        public void ValueOptionWithoutValueGetsNull()
        {
            // Preset so that a null afterwards shows the callback ran with no value rather than
            // never running.
            _config = "a.xml";
            Create().Parse(new[] { "-c" });

            Assert.Null(_config);
        }

        [Fact]
        public void HelpTextListsEachOptionOnce()
        {
            var writer = new StringWriter();
            Create().WriteOptionDescriptions(writer);

            var text = writer.ToString();
            Assert.Contains("Usage:", text);
            Assert.Contains("c|config=   The config file.", text);
            // The first and last positions coincide when the description is not repeated in the
            // text.
            Assert.Equal(text.IndexOf("Show this help.", StringComparison.Ordinal), text.LastIndexOf("Show this help.", StringComparison.Ordinal));
        }
    }
}
