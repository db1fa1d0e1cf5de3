/*
 * Tests that drive the Win8 and Win10 sensor providers end to end. Each test loads the provider's
 * sensors through a subclass that records every init result, picks one sensor by type, and then
 * polls, streams or sets properties. Raised events are collected in blocking collections and read
 * with timeouts. Load has to run first, because the sensor keys and their WinRTSensor objects come
 * only from the recorded results. Each provider is disposed by the using block that ends its test.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PelteRex.CommonResources;
using SensorViewer.Common;
using SensorViewer.Common.Enums;
using SensorViewer.Common.EventArgs;
using SensorViewer.Common.PropertiesViewModels;
using Win10ActionProvider;
using WinRTActionProvider;
using WinRTActionProvider.Abstract;
using Xunit;

namespace SensorSuite.Tests.WinRTProviders
{
    /// <summary>
    /// The Win8 and Win10 providers on the Windows Runtime stand-in. The providers' own sensor view models need WPF,
    /// so the sensors are loaded without a view model callback and reached the way the provider registered them.
    /// </summary>
    public class WinRTProviderTests
    {
        /// <summary>
        /// Overrides the enumeration hook so each init result is kept for Load and still reaches
        /// the provider's own callback.
        /// </summary>
        private sealed class Win8 : Win8SensorDataProvider
        {
            /// <summary>
            /// A concurrent queue lets the callback enqueue from whichever thread invokes it.
            /// </summary>
            public readonly ConcurrentQueue<GeneralSensorAsyncInitResult> Results = new ConcurrentQueue<GeneralSensorAsyncInitResult>();

            protected override Task[] InitializeListOfSupportedSensors(Action<GeneralSensorAsyncInitResult> newSensorEvent)
            {
                // The wrapper records the result and then forwards it unchanged, so the base
                // provider still registers the sensor as usual.
                return base.InitializeListOfSupportedSensors(result => { Results.Enqueue(result); newSensorEvent(result); });
            }
        }

        /// <summary>
        /// Same recording wrapper as Win8, for the Win10 provider.
        /// </summary>
        private sealed class Win10 : Win10SensorDataProvider
        {
            public readonly ConcurrentQueue<GeneralSensorAsyncInitResult> Results = new ConcurrentQueue<GeneralSensorAsyncInitResult>();

            protected override Task[] InitializeListOfSupportedSensors(Action<GeneralSensorAsyncInitResult> newSensorEvent)
            {
                return base.InitializeListOfSupportedSensors(result => { Results.Enqueue(result); newSensorEvent(result); });
            }
        }

        /// <summary>
        /// Returns each recorded GeneralSensor key paired with its WinRTSensor, in the order the
        /// results were queued.
        /// </summary>
        private static List<KeyValuePair<GeneralSensor, WinRTSensor>> Load(WinRTSensorDataProvider api, ConcurrentQueue<GeneralSensorAsyncInitResult> results)
        {
            var completed = new ManualResetEventSlim();
            // The completion signal is the event's Set method, and waiting on the returned task
            // blocks until enumeration has been started.
            api.GetAsyncAllSensors(null, completed.Set, CancellationToken.None).Wait();
            // Bounding the wait to 20 seconds makes a missing completion callback fail the test
            // instead of hanging it.
            Assert.True(completed.Wait(20000));
            // Any sensor that failed to initialize fails the test before a sensor is chosen.
            Assert.DoesNotContain(results, result => result.InitStatus == AsyncSensorInitStatus.Error);
            return results.Select(result => result.SensorInitData).ToList();
        }

        /// <summary>
        /// Polls, streams until stopped, lists the properties and writes and reads back one property.
        /// </summary>
        private static void Exercise(WinRTSensorDataProvider api, KeyValuePair<GeneralSensor, WinRTSensor> sensor, string firstField, ReadWriteSensorProperty property, object value)
        {
            // TryTake with a timeout waits for events raised on other threads without polling.
            var received = new BlockingCollection<SensorDataEventArgs>();
            api.SensorDataUpdated += (sender, e) => received.Add(e);

            api.UpdateSensorData(sensor.Key);
            // Polling must produce an event within 5 seconds, carrying the very key object that
            // was polled.
            Assert.True(received.TryTake(out var polled, 5000));
            Assert.Same(sensor.Key, polled.GeneralSensor);
            SensorRecord record = polled.SensorRecord;
            Assert.Equal(sensor.Key, record.Sensor);
            // The first field name of the first metadata entry must match the expected name, for
            // example "X" for the accelerometer.
            Assert.Equal(firstField, record.Metadata[0].DataFields[0]);
            // The field names must cover all numeric and string values, with a null array counting
            // as zero. For example, three fields with three Data values and a null DataString
            // gives 3 >= 3.
            Assert.True(record.Metadata[0].DataFields.Length >= (record.Data?.Length ?? 0) + (record.DataString?.Length ?? 0));

            api.StartSensorStreaming(sensor.Key);
            Assert.True(received.TryTake(out var streamed, 5000));
            Assert.Same(sensor.Key, streamed.GeneralSensor);
            api.StopSensorStreaming(sensor.Key);
            // The pause lets events already in flight arrive. The queue is then drained, and the
            // 500 ms silent wait shows that streaming really stopped.
            Thread.Sleep(300);
            while (received.TryTake(out _)) { }
            Assert.False(received.TryTake(out _, 500));

            // The property list must hold exactly one entry named after the enum value, and that
            // entry must be a read-write view model.
            Assert.IsAssignableFrom<ReadWritePropertyViewModel>(sensor.Value.GetAllProperties(api, sensor.Key).Single(p => p.Name == property.ToString()));
            if (property == ReadWriteSensorProperty.SubscribedActivities)
            {
                // The comma list from the inline data becomes one entry per ActivityType name,
                // flagged when listed. For example, "Walking,Running" sets those two flags and
                // clears all the others.
                var subscribed = ((string)value).Split(',');
                value = Enum.GetNames(typeof(Windows.Devices.Sensors.ActivityType)).Select(name => new ObservableActivityProperty(name, subscribed.Contains(name))).ToList();
            }
            api.SetProperty(sensor.Key, property, value);
            object read = api.GetProperty(sensor.Key, property);
            // Activity lists are compared by their Value flags in order. Other values are compared
            // directly, for example 50u against the interval read back.
            Assert.Equal(value is IEnumerable<ObservableActivityProperty> activities ? activities.Select(a => a.Value) : value, read is IEnumerable<ObservableActivityProperty> readActivities ? readActivities.Select(a => a.Value) : read);
        }

        [Theory]
        [InlineData(SensorType.Accelerometer, "X")]
        [InlineData(SensorType.Compass, "HeadingMagneticNorth")]
        [InlineData(SensorType.Gyro, "X")]
        [InlineData(SensorType.Inclinometer, "PitchDegrees")]
        [InlineData(SensorType.AmbientLight, "Illuminance")]
        [InlineData(SensorType.DeviceOrientation, "Quaternion")]
        public void Win8SensorPollsStreamsAndTakesItsReportInterval(SensorType type, string firstField)
        {
            using (var api = new Win8())
            {
                // The interval is passed as a uint (50u), the type the provider accepts for
                // ReportInterval.
                Exercise(api, Load(api, api.Results).Single(sensor => sensor.Key.SensorType == type), firstField, ReadWriteSensorProperty.ReportInterval, 50u);
            }
        }

        [Fact]
        public void Win8SimpleOrientationPollsAndStreams()
        {
            using (var api = new Win8())
            {
                var sensor = Load(api, api.Results).Single(s => s.Key.SensorType == SensorType.SimpleOrientation);
                var received = new BlockingCollection<SensorDataEventArgs>();
                api.SensorDataUpdated += (sender, e) => received.Add(e);
                api.UpdateSensorData(sensor.Key);
                // Take has no timeout here. The first string value must name a defined
                // SimpleOrientation member.
                Assert.True(Enum.IsDefined(typeof(Windows.Devices.Sensors.SimpleOrientation), received.Take().SensorRecord.DataString[0]));
                api.StartSensorStreaming(sensor.Key);
                Assert.True(received.TryTake(out _, 5000));
                // Only checks that setting ReadingTransform does not throw.
                api.SetProperty(sensor.Key, ReadWriteSensorProperty.ReadingTransform, "Portrait");
            }
        }

        [Theory]
        [InlineData(SensorType.Accelerometer, "X", ReadWriteSensorProperty.ReportInterval, 50u)]
        [InlineData(SensorType.Pedometer, "CumulativeSteps", ReadWriteSensorProperty.ReportInterval, 40u)]
        [InlineData(SensorType.Activity, "Activity", ReadWriteSensorProperty.SubscribedActivities, "Walking,Running")]
        [InlineData(SensorType.Custom, "Value1", ReadWriteSensorProperty.ReportInterval, 30u)]
        [InlineData(SensorType.SimpleOrientation, "Orientation", ReadWriteSensorProperty.ReadingTransform, "Portrait")]
        public void Win10SensorPollsStreamsAndTakesAProperty(SensorType type, string firstField, ReadWriteSensorProperty property, object value)
        {
            using (var api = new Win10())
            {
                Exercise(api, Load(api, api.Results).Single(sensor => sensor.Key.SensorType == type), firstField, property, value);
            }
        }

        [Fact]
        public void Win10FindsEachSensorOnceAndOnlyConfiguredCustomSensors()
        {
            using (var api = new Win10())
            {
                var sensors = Load(api, api.Results);
                var expected = new[]
                {
                    SensorType.SimpleOrientation, SensorType.Altimeter, SensorType.Accelerometer, SensorType.LinearAccelerometer, SensorType.Gravity,
                    SensorType.Gyro, SensorType.AmbientLight, SensorType.Compass, SensorType.DeviceOrientation, SensorType.Inclinometer,
                    SensorType.RelativeOrientation, SensorType.GeomagneticOrientation, SensorType.Magnometer, SensorType.Barometer,
                    SensorType.Activity, SensorType.Pedometer, SensorType.Proximity, SensorType.HumanPresence, SensorType.Custom
                };
                // Both sides are sorted, so discovery order does not matter. A duplicate or an
                // unexpected type changes the sequence, which is why each type must be found
                // exactly once.
                Assert.Equal(expected.OrderBy(t => t), sensors.Select(sensor => sensor.Key.SensorType).OrderBy(t => t));
                // The single custom sensor found must carry the description "0x1B".
                Assert.Equal("0x1B", sensors.Single(sensor => sensor.Key.SensorType == SensorType.Custom).Key.Description);
            }
        }

        [Fact]
        public void ShakeCarriesItsRegisteredSensor()
        {
            using (var api = new Win10())
            {
                var accelerometer = Load(api, api.Results).Single(sensor => sensor.Key.SensorType == SensorType.Accelerometer).Key;
                var shakes = new BlockingCollection<SensorEventArgs>();
                api.SensorEventReceived += (sender, e) => shakes.Add(e);
                api.StartSensorStreaming(accelerometer);
                // A shake event must arrive within 12 seconds of streaming and carry the same key
                // object that Load returned.
                Assert.True(shakes.TryTake(out var shake, 12000));
                Assert.Same(accelerometer, shake.GeneralSensor);
            }
        }

        [Fact]
        public void AltimeterRecordsReachTheirSensor()
        {
            using (var api = new Win10())
            {
                var altimeter = Load(api, api.Results).Single(sensor => sensor.Key.SensorType == SensorType.Altimeter);
                // Properties are read once, with the result discarded, before streaming starts.
                // The test then checks that records still reach the same sensor key.
                altimeter.Value.GetAllProperties(api, altimeter.Key);
                var received = new BlockingCollection<SensorDataEventArgs>();
                api.SensorDataUpdated += (sender, e) => received.Add(e);
                api.StartSensorStreaming(altimeter.Key);
                Assert.True(received.TryTake(out var streamed, 5000));
                Assert.Same(altimeter.Key, streamed.GeneralSensor);
            }
        }

        [Theory]
        [InlineData(SensorType.DeviceOrientation)]
        [InlineData(SensorType.Inclinometer)]
        public void ReadingTypeWithNoSensorInstanceKeepsTheStreamFlowing(SensorType type)
        {
            using (var api = new Win10())
            {
                var sensor = Load(api, api.Results).Single(s => s.Key.SensorType == type).Key;
                var received = new BlockingCollection<SensorDataEventArgs>();
                api.SensorDataUpdated += (sender, e) => received.Add(e);
                api.StartSensorStreaming(sensor);
                // Switching ReadingType to "2" on these sensors must fail with SENSOR_INIT_FAILED.
                var error = Assert.Throws<WinRTApiException>(() => api.SetProperty(sensor, ReadWriteSensorProperty.ReadingType, "2"));
                Assert.Equal(WinRTFailureReason.SENSOR_INIT_FAILED, error.FailureReason);
                // Events queued before the failure are drained, so the following wait proves that
                // a fresh record arrives after it.
                while (received.TryTake(out _)) { }
                Assert.True(received.TryTake(out _, 5000));
            }
        }

        /// <summary>
        /// A null value selects a GetProperty call for Sensitivity. The other cases set
        /// ReportInterval, either to 5u or to the int 50, which is not the uint the provider
        /// expects.
        /// </summary>
        [Theory]
        [InlineData(ReadWriteSensorProperty.Sensitivity, null, WinRTFailureReason.PROPERTY_NOT_SUPPORTED)]
        [InlineData(ReadWriteSensorProperty.ReportInterval, 5u, WinRTFailureReason.PROPERTY_NOT_SUPPORTED_VALUE_TYPE)]
        [InlineData(ReadWriteSensorProperty.ReportInterval, 50, WinRTFailureReason.PROPERTY_NOT_SUPPORTED_VALUE_TYPE)]
        public void PropertyTheSensorRefusesRaisesWinRTApiException(ReadWriteSensorProperty property, object value, WinRTFailureReason reason)
        {
            using (var api = new Win8())
            {
                var gyro = Load(api, api.Results).Single(sensor => sensor.Key.SensorType == SensorType.Gyro).Key;
                var error = Assert.Throws<WinRTApiException>(() =>
                {
                    // Branching on null lets one theory cover both the read path and the write
                    // path.
                    if (value == null) api.GetProperty(gyro, property);
                    else api.SetProperty(gyro, property, value);
                });
                Assert.Equal(reason, error.FailureReason);
            }
        }
    }
}
