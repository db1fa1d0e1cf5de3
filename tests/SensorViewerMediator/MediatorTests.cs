/*
 * Drives the CLI data model: its settings are saved to XML and loaded back, and logging is
 * switched on and off under appSettings supplied through a separate application domain. Each test
 * gets a fresh directory under the temp path, created in the constructor and removed with its
 * contents in Dispose.
 */
using System;
using System.IO;
using SensorViewer.CLI.DataModels;
using SensorViewer.Common.Enums;
using Xunit;

namespace SensorSuite.Tests.SensorViewerMediator
{
    public class MediatorTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public MediatorTests()
        {
            Directory.CreateDirectory(_root);
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        [Fact]
        public void SavedStateLoadsBack()
        {
            var path = Path.Combine(_root, "state.xml");
            // A null path gives a model that loads no file.
            using (var model = new MainCliDataModel(null))
            {
                // Waited on so the type is set before the state is saved.
                model.SettingsDataModel.SetApiTypeAsync(ApiType.Windows7).Wait();
                model.SettingsDataModel.ConfigDataModel.SaveToFile(path);
            }

            // The second model loads the saved file, and the API type read from it must match.
            using (var model = new MainCliDataModel(path))
            {
                Assert.Equal(ApiType.Windows7, model.SettingsDataModel.GetApiType());
            }
        }

        /// <summary>
        /// Runs in an application domain of its own, as appSettings are read once per domain.
        /// </summary>
        [Theory]
        [InlineData("False", @"^run_0$")]
        [InlineData("True", @"^run_\d\d_\d\d_\d\d_\d\d_\d\d_\d\d$")]
        public void LoggingOnMakesTheFolderAndOffStopsIt(string isLogFilenamesWithTimestamp, string folderPattern)
        {
            var configFile = Path.Combine(_root, "app.config");
            // The settings point the log root at this test's directory, name records "run" and
            // take the timestamp option from the row.
            File.WriteAllText(configFile, "<configuration><appSettings><add key=\"LogRootPath\" value=\"" + _root + "\" /><add key=\"LogRecordName\" value=\"run\" />" +
                                          "<add key=\"IsLogFilenamesWithTimestamp\" value=\"" + isLogFilenamesWithTimestamp + "\" /></appSettings></configuration>");
            // The domain is not unloaded: under Mono an unload waits for the sensor API's loading
            // threads, which may still run.
            var domain = AppDomain.CreateDomain("logging", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = configFile });
            // LoggingSwitch derives from MarshalByRefObject, so this returns a proxy and
            // SwitchOnAndOff runs inside the new domain with its configuration file.
            var logging = (LoggingSwitch)domain.CreateInstanceAndUnwrap(typeof(LoggingSwitch).Assembly.FullName, typeof(LoggingSwitch).FullName);

            string message;
            Assert.Equal(new[] { true, false }, logging.SwitchOnAndOff(out message));
            // Exactly one directory must appear, since app.config is a file; its name must match
            // the row's pattern, run_0 or run_ followed by six two-digit groups.
            var folder = new DirectoryInfo(Assert.Single(Directory.GetDirectories(_root))).Name;
            Assert.Matches(folderPattern, folder);
            Assert.Equal("Started logging events to csv files in folder: " + _root + "\\" + folder + "\\", message);
        }

        public class LoggingSwitch : MarshalByRefObject
        {
            /// <summary>
            /// Reports whether logging was on after enabling and after disabling it, and passes out
            /// the message left by enabling it.
            /// </summary>
            public bool[] SwitchOnAndOff(out string message)
            {
                using (var model = new MainCliDataModel(null))
                {
                    model.SettingsDataModel.SetApiTypeAsync(ApiType.Windows7).Wait();
                    var logging = model.SettingsDataModel.LoggingSettingsDataModel;
                    logging.IsLoggingEnabled = true;
                    var on = logging.IsLoggingEnabled;
                    message = model.SettingsDataModel.LastMessage;
                    logging.IsLoggingEnabled = false;
                    return new[] { on, logging.IsLoggingEnabled };
                }
            }
        }
    }
}
