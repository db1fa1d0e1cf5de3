/*
 * Builds temporary device folders of XML calibration logs, runs the calibration analysis over them
 * and checks the per-model calibration file, the report and the logged messages it produces. Each
 * test gets its own temporary folder and a subscription to the shared logger. The constructor sets
 * both up and Dispose removes them. The helpers WriteDevices, Run and ReadBack must be used in
 * that order: write the logs, analyse the folder, then read the output file back. The remaining
 * tests call the matrix decomposition, outlier removal and unit conversion pieces directly.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Brirelin.Core;
using Brirelin.MathUtils;
using global::CalibrationAnalysisTool;
using Xunit;
using Logger = global::CalibrationAnalysisTool.Logger;

namespace SensorSuite.Tests.CalibrationAnalysisTool
{
    public class CalibrationAnalysisTests : IDisposable
    {
        /// <summary>
        /// Sensor identifiers are passed as text. CalAccelLuid differs from AccelLuid only near its
        /// end, so the calibrated accelerometer is looked up as a separate entry in the output
        /// file.
        /// </summary>
        private const string AccelLuid = "0073045E00010100", MagLuid = "020F045E00010100", CalAccelLuid = "0073045E00010200";
        private const string AlsLuid = "0041045E00010100", Als2Luid = "0041045E00010200";
        /// <summary>
        /// Each test class instance gets a fresh folder name, so parallel or repeated runs never
        /// read each other's log files.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "cat-" + Guid.NewGuid());
        /// <summary>
        /// Collects every message the analysis logs during the test, so tests can assert which
        /// files were reported as outliers and which errors were raised.
        /// </summary>
        private readonly List<AddLogEventArguments> logs = new List<AddLogEventArguments>();

        public CalibrationAnalysisTests()
        {
            Directory.CreateDirectory(dir);
            // The logger is a shared instance. Without the unsubscribe in Dispose, later tests
            // would keep appending to this instance's list.
            Logger.Instance.AddLog += OnLog;
        }

        public void Dispose()
        {
            Logger.Instance.AddLog -= OnLog;
            Directory.Delete(dir, true);
        }

        private void OnLog(object sender, AddLogEventArguments e) => logs.Add(e);

        /// <summary>
        /// Each axis moves linearly with the device index. For example, k = 2 gives {0.2, 0.1,
        /// 0.34}, so a per-axis average over any set of devices is easy to recompute in the
        /// asserts.
        /// </summary>
        private static double[] AccelOffset(int k) => new[] { 0.1 * k, 0.2 - 0.05 * k, 0.3 + 0.02 * k };
        /// <summary>
        /// Only the X offset of the chosen outlier device jumps by 1000. With outlier 7, device 7
        /// gets X = 1017 while its neighbours have 16 and 18.
        /// </summary>
        private static double[] MagOffset(int k, int outlier) => new[] { 10 + k + (k == outlier ? 1000 : 0), 20.0 + k, 30.0 - k };
        /// <summary>
        /// A negative alsOutlier gives every device the factor 2. Otherwise devices get 2 + 0.1k
        /// and the outlier gets 4, so with alsOutlier 9 the factors are 2.0 through 2.8 plus 4.
        /// </summary>
        private static double AlsFactor(int k, int alsOutlier) => alsOutlier < 0 ? 2 : k == alsOutlier ? 4 : 2 + 0.1 * k;
        /// <summary>
        /// The mean of the three axes is 0.2 + 0.01k, which the calibrated-accelerometer asserts
        /// average over the kept devices.
        /// </summary>
        private static double[] Noise(int k) => new[] { 0.1 + 0.01 * k, 0.2 + 0.01 * k, 0.3 + 0.01 * k };

        /// <summary>
        /// Rows is the value count divided by three, so 9 values give Rows="3" and 18 give
        /// Rows="6". The "R" invariant format keeps the numbers exact and independent of the
        /// current culture.
        /// </summary>
        private static string M(string name, params double[] v) =>
            $"<{name} Rows=\"{v.Length / 3}\" Cols=\"3\"><Values>{string.Join(",", v.Select(x => x.ToString("R", CultureInfo.InvariantCulture)))}</Values></{name}>";

        private static string MotionSensor(string type, string luid, string unit, double[] offset, double[] noise, double[] rows, int k)
        {
            // A small per-device shift on the scale diagonal, so the scales are not identical
            // across devices.
            double s = 0.001 * k;
            // Averages, ExpectedAverages and CalibratedAverages all get the same rows, and the
            // axis mapping is the identity.
            return $"<Sensor Type=\"{type}\" LUID=\"{luid}\" SamplingUnit=\"{unit}\" Success=\"true\" IsPrimary=\"true\">"
                + M("Averages", rows) + M("ExpectedAverages", rows) + M("CalibratedAverages", rows)
                + M("AxisMapping", 1, 0, 0, 0, 1, 0, 0, 0, 1) + M("Scale", 1.02 + s, 0, 0, 0, 0.98 + s, 0, 0, 0, 1 + s)
                + M("Offset", offset) + M("WhiteNoise", noise) + "</Sensor>";
        }

        /// <summary>
        /// The multiplier is written both as the value and as ExpectedAverage over a fixed measured
        /// average of 50. For example, a factor of 2 gives ExpectedAverage 100.
        /// </summary>
        private static string AlsSensor(string luid, bool primary, double factor) =>
            $"<Sensor Type=\"AmbientLightSensor\" LUID=\"{luid}\" SamplingUnit=\"lux\" Success=\"true\" IsPrimary=\"{(primary ? "true" : "false")}\">"
            + $"<Multiplier MeasuredAverage=\"50\" ExpectedAverage=\"{50 * factor}\"><Values>{factor}</Values></Multiplier>"
            + $"<AverageMultiplier><Values>{factor}</Values></AverageMultiplier></Sensor>";

        /// <summary>Writes one motion log (and an ALS log when asked) per device; device g0Device logs its accelerometer in g0.</summary>
        private void WriteDevices(int count, int outlier = -1, int g0Device = -1, bool als = true, int alsOutlier = -1)
        {
            // Standard gravity. It is used both for the ±g rows and to turn the g0 device's offset
            // and noise into g0 units.
            const double g = 9.80665;
            // Six orientations, each with +g or -g along one axis, one row per orientation.
            double[] accelRows = { g, 0, 0, -g, 0, 0, 0, g, 0, 0, -g, 0, 0, 0, g, 0, 0, -g };
            double[] magRows = { 300, 0, -400, -300, 0, -400, 0, 300, -400, 0, -300, -400, 0, 0, 500, 0, 0, -500 };
            for (int k = 0; k < count; k++)
            {
                string device = Path.Combine(dir, "dev" + k);
                Directory.CreateDirectory(device);
                bool inG = k == g0Device;
                // For the g0 device, offset and noise are divided by g, so they describe the same
                // physical values as the other devices but in a different unit.
                string accel = MotionSensor("Accelerometer", AccelLuid, inG ? "g0" : "meter__sec2",
                    AccelOffset(k).Select(x => inG ? x / g : x).ToArray(), Noise(k).Select(x => inG ? x / g : x).ToArray(), accelRows, k);
                string mag = MotionSensor("Magnetometer", MagLuid, "milliGauss", MagOffset(k, outlier), Noise(k), magRows, k);
                // An empty sensor element for the calibrated accelerometer. Its output entry is
                // only checked for unit and noise-derived offset.
                string calibrated = $"<Sensor Type=\"Accelerometer\" LUID=\"{CalAccelLuid}\" SamplingUnit=\"meter__sec2\" Success=\"true\" IsPrimary=\"true\" />";
                File.WriteAllText(Path.Combine(device, "motion_logfile.xml"), $"<Log Date=\"2020-01-01\" Type=\"NewMotionFull\">{accel}{mag}{calibrated}</Log>");
                if (als)
                {
                    // Each ALS log holds a primary sensor with the device's factor and a secondary
                    // one with a fixed factor of 0.5.
                    File.WriteAllText(Path.Combine(device, "als_logfile.xml"),
                        $"<Log Date=\"2020-01-01\" Type=\"ALS\">{AlsSensor(AlsLuid, true, AlsFactor(k, alsOutlier))}{AlsSensor(Als2Luid, false, 0.5)}</Log>");
                }
            }
        }

        private LogicLayer Run(double sigma, out bool ok)
        {
            // The output path lies inside the analysed folder, so the tests check that
            // PerModel.xml exists only after a successful run.
            var logic = new LogicLayer(dir, Global.LogfilePattern, Path.Combine(dir, "PerModel.xml"));
            // The bool returned by start tells whether the analysis completed. The failing-input
            // tests rely on it being false.
            ok = logic.start(sigma);
            return logic;
        }

        /// <summary>
        /// Single throws unless exactly one entry with that LUID was written, so a missing or
        /// duplicated sensor fails the test.
        /// </summary>
        private XmlSensor ReadBack(string luid) =>
            FileManager.readCalibrationFile(Path.Combine(dir, "PerModel.xml")).Calibration.Single(x => x.LUID == luid);

        [Fact]
        public void AnalysisOfMotionAndAlsLogs_WritesPerModelFileWithoutTheOutlierDevice()
        {
            // Device 7's magnetometer X offset is about 1000 away from the others, so it should be
            // the only device flagged.
            WriteDevices(10, outlier: 7);

            var report = Run(2, out bool ok).getReport();

            Assert.True(ok);
            var kept = Enumerable.Range(0, 10).Where(k => k != 7).ToList();
            var accel = ReadBack(AccelLuid);
            var mag = ReadBack(MagLuid);
            for (int i = 0; i < 3; i++)
            {
                // The accelerometer average also leaves out device 7, so an outlier in one sensor
                // drops the whole device from the model.
                Assert.Equal(kept.Average(k => AccelOffset(k)[i]), accel.Offset[i], 9);
                Assert.Equal(kept.Average(k => MagOffset(k, 7)[i]), mag.Offset[i], 9);
            }
            var calibrated = ReadBack(CalAccelLuid);
            Assert.Equal(UnitsEnum.mg0, calibrated.Unit);
            // Kept indices sum to 45 - 7 = 38, so the mean k is 38/9 ≈ 4.222 and the mean noise is
            // ≈ 0.24222. Times 1000 / 9.80665 that is ≈ 24.70, and the int cast gives 24 (mg0).
            Assert.Equal((int)(kept.Average(k => Noise(k).Average()) * 1000 / 9.80665), calibrated.Offset[0]);
            // ALS factors are all 2 here, so the primary gets 200 and the secondary 50 over a
            // divider of 100, i.e. 2.00 and 0.50.
            Assert.Equal(new[] { 200, 50 }, new[] { ReadBack(AlsLuid).K1Multiplier, ReadBack(Als2Luid).K1Multiplier });
            Assert.Equal(100, ReadBack(AlsLuid).K2Divider);

            var magOffsetX = report.GetSensors().Single(x => x.Sensor == "Magnetometer" && x.Parameter == Report.OffsetStr && x.Axis == Report.XStr);
            Assert.Equal(9, magOffsetX.Passing);
            Assert.Equal(1, magOffsetX.Outliers);
            // The secondary ALS appears under its own name with a "_2" suffix.
            Assert.Equal(new[] { "Accelerometer", "AmbientLightSensor", "AmbientLightSensor_2", "Magnetometer" },
                report.GetVirtualSensors().Select(x => x.Sensor).OrderBy(x => x));
            Assert.Contains(logs, x => x.LogMessage.Contains("path of data is " + Path.Combine(dir, "dev7", "motion_logfile.xml")));
            // The ALS logs may only show up in "Adding ..." messages, never as a reported outlier
            // path.
            Assert.DoesNotContain(logs, x => x.LogMessage.Contains("als_logfile") && !x.LogMessage.StartsWith("Adding"));
        }

        [Fact]
        public void AlsErrorOfTheModel_LeavesOutOnlyTheAlsOutlierDevice()
        {
            WriteDevices(10, alsOutlier: 9);

            var report = Run(2, out bool ok).getReport();

            Assert.True(ok);
            // Devices 0–8 have factors 2.0 to 2.8 with a mean of 2.4. The expected figure is their
            // mean relative deviation from 2.4, with device 9 (factor 4) left out.
            var kept = Enumerable.Range(0, 9).Select(k => AlsFactor(k, 9)).ToList();
            Assert.Equal(kept.Average(f => Math.Abs(kept.Average() - f) / f), report.GetVirtualSensors().Single(x => x.Sensor == "AmbientLightSensor").Average, 9);
            Assert.Contains(logs, x => x.LogMessage.Contains("path of data is " + Path.Combine(dir, "dev9", "als_logfile.xml")));
        }

        [Theory]
        [InlineData("en-US")]
        [InlineData("de-DE")]
        public void OffsetsAndNoiseLoggedInAnotherUnit_AreConvertedIntoTheModelUnit(string culture)
        {
            // Three devices, with device 1 logging its accelerometer in g0, and no ALS logs.
            WriteDevices(3, g0Device: 1, als: false);
            CultureInfo before = CultureInfo.CurrentCulture;
            // The current culture is changed around the run, so de-DE's comma decimal separator
            // checks that parsing and writing of the logs do not depend on the culture.
            CultureInfo.CurrentCulture = new CultureInfo(culture);
            bool ok;
            XmlSensor accel;
            try
            {
                Run(Global.DEFAULT_REMOVE_SIGMA, out ok);
                accel = ReadBack(AccelLuid);
            }
            finally
            {
                // The culture is restored before any assert, so a failing assertion cannot leave
                // de-DE set for other tests.
                CultureInfo.CurrentCulture = before;
            }

            Assert.True(ok);
            for (int i = 0; i < 3; i++)
            {
                // The model unit is read from the file and converted back to m/s², so the test
                // holds whichever unit the analysis picked.
                double offset = UnitConverter.Convert(accel.Offset[i], accel.Unit, UnitsEnum.meter__sec2);
                Assert.Equal(Enumerable.Range(0, 3).Average(k => AccelOffset(k)[i]), offset, 9);
            }
            // The mean k over devices 0–2 is 1, so the mean noise is 0.21 and 210 / 9.80665 ≈
            // 21.41, which truncates to 21.
            Assert.Equal((int)(Enumerable.Range(0, 3).Average(k => Noise(k).Average()) * 1000 / 9.80665), ReadBack(CalAccelLuid).Offset[0]);
        }

        [Fact]
        public void GyroFusion_ComparesRowsWithinEachLog_EvenWhenAFullRotationLogIsReadLast()
        {
            double[] x = { 9.8, 0, 0 }, y = { 0, 9.8, 0 };
            for (int k = 0; k < 3; k++)
            {
                // Device 0 alternates x, y, x, y and the others y, x, y, x. Consecutive rows
                // within every log are therefore perpendicular.
                double[] accelRows = (k == 0 ? new[] { x, y, x, y } : new[] { y, x, y, x }).SelectMany(r => r).ToArray();
                string accel = MotionSensor("Accelerometer", AccelLuid, "meter__sec2", AccelOffset(k), Noise(k), accelRows, k);
                // Gyroscope offsets and its three rows are all zero.
                string gyro = MotionSensor("Gyroscope", "0076045E00010100", "deg__sec", new double[3], Noise(k), new double[9], k);
                File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(dir, "dev" + k)).FullName, "motion_logfile.xml"),
                    $"<Log Date=\"2020-01-01\" Type=\"MotionFull\">{accel}{gyro}</Log>");
            }
            // A deeper folder is enumerated after the others.
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(dir, "full", "run")).FullName, "rotation_logfile.xml"),
                "<Log Date=\"2020-01-01\" Type=\"FullRotation\" />");

            // A mean of exactly 90 degrees, the angle between the x and y rows, holds only if rows
            // are compared within their own log, even though the rotation log is read after the
            // motion logs.
            Assert.Equal(90, FileManager.readTable(dir, Global.LogfilePattern).GyroAccel.mean, 9);
        }

        [Theory]
        [InlineData(2, false, "Not enough input calibration log xml files")]
        [InlineData(2, true, "Not enough valid input calibration log files")]
        public void TooFewLogFiles_StopTheAnalysisWithAnError(int devices, bool addBrokenFile, string error)
        {
            // Two devices without ALS give two motion logs, below what the analysis accepts.
            WriteDevices(devices, als: false);
            if (addBrokenFile)
            {
                // A truncated "<Log" that cannot be parsed. With it there are three files but only
                // two valid ones, which triggers the second error message.
                File.WriteAllText(Path.Combine(dir, "broken_logfile.xml"), "<Log");
            }

            Run(Global.DEFAULT_REMOVE_SIGMA, out bool ok);

            Assert.False(ok);
            Assert.Contains(logs, x => x.LogType == LogType.Error && x.LogMessage.StartsWith(error));
            // A failed analysis must leave no output file behind.
            Assert.False(File.Exists(Path.Combine(dir, "PerModel.xml")));
        }

        [Fact]
        public void ScalingMatrix_SplitsIntoAxisScalesAndRotationAngle()
        {
            var sensor = new PerModelSensorCalibration(SensorType.Accelerometer, AccelLuid, UnitsEnum.meter__sec2, true);

            // The axis vector (0.1, 0.2, 0.2) has length √0.09 = 0.3 rad, so the expected single
            // rotation is 0.3·180/π ≈ 17.19°.
            sensor.decomposeMatrix(Matrix.rotation_matrix_from_axis(new Vector(0.1, 0.2, 0.2)) * new Matrix(3, 3, new double[] { 1.1, 0, 0, 0, 1.2, 0, 0, 0, 1.3 }));

            Assert.Equal(0.3 * 180 / Math.PI, sensor.single_rotation.data[0], 6);
            // The first decomposition is checked only as a set of scales, sorted before comparing.
            Assert.Equal(new[] { 1.1, 1.2, 1.3 }, sensor.scale.data[0].Values.OrderBy(x => x).Select(x => Math.Round(x, 6)));

            sensor.decomposeMatrix(Matrix.rotation_matrix_from_axis(new Vector(0.1, 0.2, 0.2)) * new Matrix(3, 3, new double[] { 1.3, 0, 0, 0, 1.1, 0, 0, 0, 1.2 }));

            // Each decomposeMatrix call appends a new entry, so the second result is at index 1.
            // Here the scales must come back in the input's axis order.
            Assert.Equal(new[] { 1.3, 1.1, 1.2 }, sensor.scale.data[1].Values.Select(x => Math.Round(x, 6)));
        }

        [Theory]
        [InlineData(1.0, 1.0, 2.0)]
        [InlineData(1.0, 2.0, 0.0)]
        public void ScalingMatrix_WithTwoEqualScalesOrAZeroScale_SplitsIntoAxisScalesAndRotationAngle(double sx, double sy, double sz)
        {
            var sensor = new PerModelSensorCalibration(SensorType.Accelerometer, AccelLuid, UnitsEnum.meter__sec2, true);

            // Degenerate cases: two equal scales, or a zero scale on one axis. The same 0.3 rad
            // rotation and the axis-ordered scales are still expected.
            sensor.decomposeMatrix(Matrix.rotation_matrix_from_axis(new Vector(0.1, 0.2, 0.2)) * new Vector(sx, sy, sz).Diag());

            Assert.Equal(0.3 * 180 / Math.PI, sensor.single_rotation.data[0], 6);
            Assert.Equal(new[] { sx, sy, sz }, sensor.scale.data[0].Values.Select(x => Math.Round(x, 6)));
        }

        [Fact]
        public void RemovingSeveralOutliers_DropsTheFlaggedEntries()
        {
            var stat = new DoubleStat { data = new List<double> { 0, 1, 2, 3, 4 } };

            // The indices refer to positions in the original list: index 3 still removes the value
            // 3, giving 0, 2, 4.
            stat.RemoveAllOutliers(new HashSet<int> { 1, 3 });

            Assert.Equal(new double[] { 0, 2, 4 }, stat.data);
        }

        [Theory]
        [InlineData(1000, UnitsEnum.mg0, UnitsEnum.meter__sec2, 9.80665)]
        [InlineData(5, UnitsEnum.arbitrary, UnitsEnum.mg0, 5)]
        public void UnitConversion(double value, UnitsEnum from, UnitsEnum to, double expected)
        {
            // 1000 mg0 is 1 g, which is 9.80665 m/s². A value in arbitrary units passes through
            // unchanged.
            Assert.Equal(expected, UnitConverter.Convert(value, from, to), 9);
        }
    }
}
