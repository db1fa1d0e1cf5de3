/*
 * Checks the rules of the editable property view models: a value changes only when the sensor
 * write succeeds, equal restores write nothing, the polling interval has a floor, and grouped
 * edits can be cancelled or committed with one write. The fake API records or refuses the writes.
 */
using System.Linq;
using System.Timers;
using PelteRex.CommonResources;
using SensorViewer.Common.Enums;
using SensorViewer.Common.PropertiesViewModels;
using Xunit;

namespace SensorSuite.Tests.SensorViewerCommon
{
    public class PropertyViewModelTests
    {
        /// <summary>
        /// Shared across tests since none of them changes it.
        /// </summary>
        private static readonly GeneralSensor Sensor = new GeneralSensor(SensorType.Accelerometer);

        [Theory]
        [InlineData(false, 200u)]
        [InlineData(true, 100u)]
        public void ValueChangesOnlyWhenTheSensorTakesIt(bool failWrites, uint expected)
        {
            var api = new FakeSensorsApi { FailWrites = failWrites };
            var property = new UintPropertyViewModel(ReadWriteSensorProperty.ReportInterval, 100, api, Sensor);

            // The setter passes the value to the API; when that write throws, the test expects the
            // old 100 to remain.
            property.Value = 200;

            Assert.Equal(expected, property.Value);
            Assert.Equal(expected.ToString(), property.ValueAsString);
        }

        [Fact]
        public void RestoringAnEqualValueWritesNothing()
        {
            var api = new FakeSensorsApi();
            var property = new DoublePropertyViewModel(ReadWriteSensorProperty.DoubleProperty, 1.5, api, Sensor);

            // The source model has no API or sensor, as Serialize needs neither; restoring an
            // equal 1.5 must not reach the sensor.
            property.Deserialize(new DoublePropertyViewModel(ReadWriteSensorProperty.DoubleProperty, 1.5, null, null).Serialize());

            Assert.Empty(api.Writes);
        }

        [Theory]
        [InlineData(5u, 15u)]
        [InlineData(250u, 250u)]
        public void PollingIntervalIsAtLeast15Ms(uint value, uint expected)
        {
            var timer = new Timer();
            var property = new IntervalPropertyViewModel(ReadWriteSensorProperty.PollingInterval, 500, timer);

            // Values below 15 are raised to 15, so 5 becomes 15 while 250 stays; the timer's
            // Interval follows the property.
            property.Value = value;

            Assert.Equal(expected, property.Value);
            Assert.Equal(expected, timer.Interval);
        }

        [Fact]
        public void SensitivityEditWritesOnceOnlyWhenEndedWithAChange()
        {
            var api = new FakeSensorsApi();
            var x = new ObservableSensitivityProperty("X", 1);
            var property = new SensitivityPropertyViewModel(new[] { x, new ObservableSensitivityProperty("Y", 2) }, api, Sensor);

            property.BeginEdit();
            x.Value = 5;
            property.CancelEdit();
            Assert.Equal(1, x.Value);

            property.BeginEdit();
            property.EndEdit();
            Assert.Empty(api.Writes);

            // The change made before the repeated BeginEdit still gives one write on EndEdit, so a
            // second BeginEdit does not take a new baseline.
            property.BeginEdit();
            x.Value = 5;
            property.BeginEdit();
            property.EndEdit();
            Assert.Equal(ReadWriteSensorProperty.Sensitivity, Assert.Single(api.Writes).Key);
            Assert.Equal(5, x.Value);
        }

        [Fact]
        public void ActivityEditCancelRestoresAndEndWritesTheChange()
        {
            var api = new FakeSensorsApi();
            var walking = new ObservableActivityProperty("Walking", false);
            var property = new SubscribeActivityPropertyViewModel(new[] { walking }, api, Sensor);

            // Cancel puts the activity back to false without writing, while a later edit ended
            // with a change writes the subscribed activities once.
            property.BeginEdit();
            walking.Value = true;
            property.CancelEdit();
            Assert.False(walking.Value);
            Assert.Empty(api.Writes);

            property.BeginEdit();
            walking.Value = true;
            property.EndEdit();
            Assert.Equal(ReadWriteSensorProperty.SubscribedActivities, Assert.Single(api.Writes).Key);
        }
    }
}
