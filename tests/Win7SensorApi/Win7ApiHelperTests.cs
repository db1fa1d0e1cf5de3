/*
 * Exercises the Windows 7 sensor API helper and its adapter against an environment exposing four
 * sensors: accelerometer, ambient light, device orientation and one custom sensor. The tests cover
 * asynchronous enumeration, reading and writing sensitivity per data field, decoding single
 * reports into records, and streaming at a set report interval until stopped. Sensors are found by
 * type through the shared helper instance. Callbacks and events may arrive on other threads, so
 * results are gathered under a lock or with Interlocked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using PelteRex.CommonResources;
using SensorViewer.Common;
using SensorViewer.Common.Enums;
using SensorViewer.Common.Interfaces;
using SensorViewer.Common.Utils;
using Xunit;
using global::Win7SensorApi;

namespace SensorSuite.Tests.Win7SensorApi
{
    public class Win7ApiHelperTests
    {
        private static readonly Win7ApiHelper Helper = Win7ApiHelper.Instance;

        private static GeneralSensor Sensor(SensorType type)
        {
            // Returns the first enumerated sensor of the requested type. First throws when there
            // is none.
            return Helper.GetAllSensors().Select(s => s.GeneralSensor).First(s => s.SensorType == type);
        }

        private static string Property(SensorInitData sensor, string name)
        {
            // Looks up a property by its display name and returns its display text.
            return sensor.SensorProperties.First(p => p.Key.DisplayName == name).Value.FriendlyString;
        }

        [Fact]
        public void GetAllSensorsAsync_SetsUpEverySensorAndCompletes()
        {
            var results = new List<Win7AsyncSensorInitResult>();
            var completed = new ManualResetEventSlim();

            // The first callback runs once per sensor and adds under a lock, since callbacks may
            // come from other threads. The second signals completion. The returned task's value is
            // the sensor count.
            int count = Helper.GetAllSensorsAsync(r => { lock (results) results.Add(r); }, completed.Set, CancellationToken.None).Result;

            // Completion is waited for separately, because the count may be known before every
            // per-sensor callback has run.
            Assert.True(completed.Wait(5000));
            Assert.Equal(4, count);
            Assert.All(results, r => Assert.Equal(AsyncSensorInitStatus.Success, r.InitStatus));
            SensorInitData accelerometer = results.Select(r => r.SensorInitData).Single(d => d.GeneralSensor.SensorType == SensorType.Accelerometer);
            Assert.Equal("Accelerometer Sensor", accelerometer.GeneralSensor.FriendlyName);
            Assert.Equal("0073000100010000", accelerometer.GeneralSensor.LocalLUID.ToString());
            Assert.Equal("Ready", Property(accelerometer, "SENSOR_PROPERTY_STATE"));
            Assert.Equal("Integrated", Property(accelerometer, "SENSOR_PROPERTY_CONNECTION_TYPE"));
            Assert.Equal("SENSOR_TYPE_ACCELEROMETER_3D", Property(accelerometer, "SENSOR_PROPERTY_TYPE"));
            Assert.Equal("SENSOR_CATEGORY_MOTION", Property(accelerometer, "WPD_FUNCTIONAL_OBJECT_CATEGORY"));
            Assert.Equal(new[] { SensorType.Accelerometer, SensorType.AmbientLight, SensorType.DeviceOrientation, SensorType.Custom }.OrderBy(t => t),
                results.Select(r => r.SensorInitData.GeneralSensor.SensorType).OrderBy(t => t));
        }

        [Fact]
        public void Sensitivity_IsWrittenPerDataFieldAndReadBack()
        {
            GeneralSensor accelerometer = Sensor(SensorType.Accelerometer);
            var values = (IDictionary<ISensorDataField, ISensorValue<object>>)Helper.GetSensitivity(accelerometer).Value;
            Assert.Equal(3, values.Count);

            // The X field gets 0.05 and all others 0.02, so the read-back can tell per-field
            // values apart.
            Helper.SetSensitivity(accelerometer, values.Keys.ToDictionary(k => k, k => (object)(k.DisplayName.EndsWith("X_G") ? 0.05 : 0.02)));

            var updated = (IDictionary<ISensorDataField, ISensorValue<object>>)Helper.GetSensitivity(accelerometer).Value;
            Assert.Equal(0.05, updated.Single(v => v.Key.DisplayName == "SENSOR_DATA_TYPE_ACCELERATION_X_G").Value.Value);
            Assert.Equal(0.02, updated.Single(v => v.Key.DisplayName == "SENSOR_DATA_TYPE_ACCELERATION_Z_G").Value.Value);
        }

        [Fact]
        public void GetSensitivity_OfSensorWithoutSensitivity_Throws()
        {
            // The custom sensor has no sensitivity property, and the call surfaces the COM error
            // as an exception.
            Assert.Throws<COMException>(() => Helper.GetSensitivity(Sensor(SensorType.Custom)));
        }

        [Fact]
        public void ReadReport_FillsNamedNumericFields()
        {
            SensorRecord record = Helper.ReadReport(Sensor(SensorType.Accelerometer));

            Assert.Equal("Accelerometer", record.Metadata[0].Name);
            Assert.Equal(new[] { "SENSOR_DATA_TYPE_ACCELERATION_X_G", "SENSOR_DATA_TYPE_ACCELERATION_Y_G", "SENSOR_DATA_TYPE_ACCELERATION_Z_G" }, record.Metadata[0].DataFields);
            // The squared components sum to 1 to three decimals, i.e. a reading of magnitude 1 g.
            Assert.Equal(1.0, record.Data.Sum(d => d * d), 3);
            Assert.Equal(DateTimeKind.Local, record.TimeStamp.Kind);
        }

        [Fact]
        public void ReadReport_DecodesVendorFieldsByLuid()
        {
            SensorRecord record = Helper.ReadReport(Sensor(SensorType.Custom));

            Assert.Equal(new[] { "heart_rate", "respiration_rate", "flag" }, record.Metadata[0].DataFields);
            // Vendor fields are decoded from the LUID into text only, so the numeric data stays
            // empty while the first string parses as a value in 60–80.
            Assert.Empty(record.Data);
            Assert.InRange(double.Parse(record.DataString[0]), 60, 80);
        }

        [Fact]
        public void ReadReport_OfOrientationSensor_GivesQuaternionAndRotationMatrix()
        {
            SensorRecord record = Helper.ReadReport(Sensor(SensorType.DeviceOrientation));

            Assert.IsType<DeviceOrientationSensorRecord>(record);
            Assert.Equal(new[] { "Quaternion", "Rotation Matrix" }, record.Metadata[0].DataFields);
            // The quaternion's x and y are zero, so the reported orientation is a rotation about z
            // alone.
            Assert.StartsWith("[x=0, y=0, z=", record.DataString[0]);
        }

        [Fact]
        public void Adapter_LoadsTheSensorsAndStreamsAtTheReportIntervalUntilStopped()
        {
            var adapter = new SensorApiWin7Adapter();
            var completed = new ManualResetEventSlim();
            Assert.Equal(4, adapter.GetAsyncAllSensors(null, completed.Set, CancellationToken.None).Result);
            Assert.True(completed.Wait(5000));
            GeneralSensor light = Sensor(SensorType.AmbientLight);
            int updates = 0;
            // Only updates from the light sensor are counted. Interlocked is used because the
            // event is raised off the test thread.
            adapter.SensorDataUpdated += (s, e) => { if (e.SensorRecord.Sensor.Equals(light)) Interlocked.Increment(ref updates); };
            try
            {
                adapter.SetProperty(light, ReadWriteSensorProperty.ReportInterval, 20);
                Assert.Equal(20u, adapter.GetProperty(light, ReadWriteSensorProperty.ReportInterval));
                // A value that cannot be read as a number is rejected with a FormatException.
                Assert.Throws<FormatException>(() => adapter.SetProperty(light, ReadWriteSensorProperty.ReportInterval, "fast"));
                adapter.StartSensorStreaming(light);
                Assert.True(SpinWait.SpinUntil(() => updates >= 2, 5000));
                adapter.StopSensorStreaming(light);
                // Waits 50 ms so updates already in flight at the stop can land before the count
                // is taken.
                Thread.Sleep(50);
                int afterStop = updates;
                Thread.Sleep(100);
                // No new updates in the following 100 ms shows that streaming really stopped.
                Assert.Equal(afterStop, updates);
            }
            finally
            {
                // Stopping again and disposing in finally means a failed assert cannot leave the
                // sensor streaming.
                adapter.StopSensorStreaming(light);
                adapter.Dispose();
            }
        }
    }
}
