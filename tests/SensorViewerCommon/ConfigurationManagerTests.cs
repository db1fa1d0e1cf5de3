/*
 * Round-trips a main configuration through ConfigurationManager's XML save and load, then feeds
 * the loaded property entries back into fresh property view models. The saved models and the
 * restored ones start from different values, so matching string forms after Deserialize show the
 * values came from the file, and the fake API records what each restore wrote to the sensor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PelteRex.CommonResources;
using SensorViewer.Common.Configs;
using SensorViewer.Common.Enums;
using SensorViewer.Common.PropertiesViewModels;
using Xunit;

namespace SensorSuite.Tests.SensorViewerCommon
{
    public class ConfigurationManagerTests
    {
        [Fact]
        public void SavedSensorSettingsLoadBackIntoTheirPropertyViewModels()
        {
            var sensor = new GeneralSensor(SensorType.Accelerometer, Guid.NewGuid());
            var saved = new FakeSensorsApi();
            // One view model of each kind, so every Serialize and Deserialize pair takes part.
            var properties = new ReadWritePropertyViewModel[]
            {
                new UintPropertyViewModel(ReadWriteSensorProperty.ReportInterval, 100, saved, sensor),
                new DoublePropertyViewModel(ReadWriteSensorProperty.DoubleProperty, 1.5, saved, sensor),
                new EnumPropertyViewModel(ReadWriteSensorProperty.ReadingTransform, "Rotate90", typeof(DayOfWeek), saved, sensor),
                new SensitivityPropertyViewModel(new[] { new ObservableSensitivityProperty("X", 0.5) }, saved, sensor),
                new SubscribeActivityPropertyViewModel(new[] { new ObservableActivityProperty("Walking", true) }, saved, sensor)
            };
            var config = new MainConfig
            {
                ApiType = ApiType.Windows10,
                LoggingConfig = new LoggingConfig { IsLoggingEnabled = true },
                Sensors = new List<SensorConfig>
                {
                    new SensorConfig
                    {
                        IsSelected = true, IsPolling = true, UniqueId = sensor.UniqueID, Name = "Accel", PUID = sensor.SensorGuid,
                        Properties = properties.Select(p => (PropertyConfig)p.Serialize()).ToList(),
                        DisabledAxes = new List<string> { "X" },
                        Plot = new PlotConfig { DisabledAxesInChart = new List<string> { "Y" } }
                    }
                }
            };
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            var manager = new ConfigurationManager();
            try
            {
                manager.SaveToFile(path, config);
                var loaded = manager.LoadFromFile(path);

                Assert.Equal(ApiType.Windows10, loaded.ApiType);
                Assert.True(loaded.LoggingConfig.IsLoggingEnabled);
                // Assert.Single fails unless exactly one sensor comes back, and returns it.
                var sensorConfig = Assert.Single(loaded.Sensors);
                Assert.Equal(sensor.UniqueID, sensorConfig.UniqueId);
                Assert.Equal(new[] { "X" }, sensorConfig.DisabledAxes);
                Assert.Equal(new[] { "Y" }, sensorConfig.Plot.DisabledAxesInChart);

                // A fresh fake, so the writes counted below come only from Deserialize.
                var api = new FakeSensorsApi();
                // Starting values differ from those saved, for example 50 here against 100 saved
                // for the report interval.
                var restored = new ReadWritePropertyViewModel[]
                {
                    new UintPropertyViewModel(ReadWriteSensorProperty.ReportInterval, 50, api, sensor),
                    new DoublePropertyViewModel(ReadWriteSensorProperty.DoubleProperty, 0, api, sensor),
                    new EnumPropertyViewModel(ReadWriteSensorProperty.ReadingTransform, "None", typeof(DayOfWeek), api, sensor),
                    new SensitivityPropertyViewModel(new[] { new ObservableSensitivityProperty("X", 0.1) }, api, sensor),
                    new SubscribeActivityPropertyViewModel(new[] { new ObservableActivityProperty("Walking", false) }, api, sensor)
                };
                foreach (var property in restored)
                    property.Deserialize(sensorConfig.Properties.Single(c => c.PropertyType == property.PropertyType));

                Assert.Equal(properties.Select(p => p.ValueAsString), restored.Select(p => p.ValueAsString));
                // One write per property, in the order restored and keyed by its property type,
                // shows that each restore to a changed value reached the sensor.
                Assert.Equal(restored.Select(p => p.PropertyType), api.Writes.Select(w => w.Key));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
