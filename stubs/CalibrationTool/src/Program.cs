// Stand-in for WindowsCalibrationTool.exe, the external sensor calibration tool CalibrationToolGUI runs
// from its folder. It takes the command line the GUI builds, walks a simulated device (one
// accelerometer, gyroscope, magnetometer and ambient light sensor, readings computed from time) through
// the steps with the prompts the GUI answers, and writes the files it is asked for.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace WindowsCalibrationTool
{
    static class Program
    {
        static readonly string[] Names = { "Accelerometer", "Gyroscope", "Magnetometer", "AmbientLightSensor" };
        static readonly string[] Luids = { "ACC0", "GYR0", "MAG0", "ALS0" };
        // The simulated device: gain and bias of each axis (g, rad/s, gauss).
        static readonly double[][] Gain = { new[] { 1.02, 0.98, 1.01 }, new[] { 1.0, 1.0, 1.0 }, new[] { 1.05, 0.95, 1.0 } };
        static readonly double[][] Bias = { new[] { 0.03, -0.02, 0.05 }, new[] { 0.02, -0.015, 0.025 }, new[] { 0.12, -0.08, 0.05 } };
        const double North = 0.22, Down = 0.42, Rate = Math.PI / 2, AlsGain = 0.8, Tolerance = 0.01;
        const int HoldMs = 300, SampleMs = 10;
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly DateTime T0 = DateTime.UtcNow;
        // The calibration the simulated device holds.
        static readonly string Store = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DeviceCalibration.xml");

        // Pose codes: up axis and north axis ("+Z+Y"), "rX" a turn around X, "mv" a move keeping the pose.
        static readonly string[][] Steps7 = {
            new[] { "+Z+Y", "Place the system with Z axis directed UP, Y axis directed to North." },
            new[] { "rZ", "Rotate the system one full turn around Z axis." },
            new[] { "+Y-Z", "Place the system with Y axis directed UP, Z axis directed to South." },
            new[] { "rY", "Rotate the system one full turn around Y axis." },
            new[] { "+X+Y", "Place the system with X axis directed UP, Y axis directed to North." },
            new[] { "rX", "Rotate the system one full turn around X axis." },
            new[] { "-Y+Z", "Place the system with Y axis directed DOWN, Z axis directed to North." } };
        static readonly string[][] Steps4 = {
            new[] { "+Z+Y", "Place the system with Z axis directed UP." },
            new[] { "-X+Y", "Place the system with X axis directed DOWN." },
            new[] { "+Y-Z", "Place the system with Y axis directed UP." },
            new[] { "+Z+X", "Place the system so that Z axis is directed UP; device turned 90 degrees vs. initial state." } };
        static readonly string[][] StepsMag = {
            new[] { "+Z+Y", "Place the system with Z axis directed UP, Y axis directed to North." },
            new[] { "+Z+X", "Place the system with Z axis directed UP, Y axis directed to West." },
            new[] { "+Z-Y", "Place the system with Z axis directed UP, Y axis directed to South." },
            new[] { "+Z-X", "Place the system with Z axis directed UP, Y axis directed to East." } };
        static readonly string[][] StepsPre = {
            new[] { "rX", "Rotate the system one full turn around X axis." },
            new[] { "rY", "Rotate the system one full turn around Y axis." },
            new[] { "rZ", "Rotate the system one full turn around Z axis." },
            new[] { "mv", "Slowly move the device in a rectangle, keeping the same heading all the time." } };

        static int Main(string[] args)
        {
            var opt = new Dictionary<string, string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].StartsWith("-"))
                {
                    opt[args[i].Substring(1)] = i + 1 < args.Length && !args[i + 1].StartsWith("-") ? args[++i] : "";
                }
            }
            string word = "Operation";
            bool ok = true;
            try
            {
                if (opt.ContainsKey("ExportXml"))
                {
                    WriteLog(opt["ExportXml"], LoadStore().Select(c => Sensor(c.Key, true, c.Value[0], c.Value[1])));
                    Console.WriteLine("Current calibration exported to " + opt["ExportXml"]);
                }
                if (opt.ContainsKey("ImportXml"))
                {
                    var imported = ReadCalibration(XDocument.Load(opt["ImportXml"]));
                    if (imported.Count == 0)
                    {
                        throw new Exception("no calibration found in " + opt["ImportXml"]);
                    }
                    SaveStore(imported);
                    Console.WriteLine("Calibration imported from " + opt["ImportXml"]);
                }
                string letters = Get(opt, "Calibrate") ?? Get(opt, "CalibrateOffline") ?? Get(opt, "TestCalibration");
                if (letters != null || opt.ContainsKey("MagTest"))
                {
                    word = opt.ContainsKey("TestCalibration") || opt.ContainsKey("MagTest") ? "Test" : "Calibration";
                    if (opt.ContainsKey("SecondaryOnly"))
                    {
                        throw new Exception("no secondary sensors found");
                    }
                    ok = letters == "als" ? Als(opt) : Motion(opt, letters ?? "M");
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: " + e.Message);
                ok = false;
            }
            Console.WriteLine(ok ? word + " completed successfully" : word + " failed");
            return ok ? 0 : 1;
        }

        static string Get(Dictionary<string, string> opt, string key)
        {
            string v;
            return opt.TryGetValue(key, out v) ? v : null;
        }

        static bool Motion(Dictionary<string, string> opt, string letters)
        {
            bool test = opt.ContainsKey("TestCalibration") || opt.ContainsKey("MagTest");
            string[][] steps = opt.ContainsKey("MagTest") ? StepsPre : opt.ContainsKey("MagAccuracyTest") ? StepsMag
                : opt.ContainsKey("FourSteps") ? Steps4 : opt.ContainsKey("Minimal") ? Steps4.Take(1).ToArray() : Steps7;
            int[] sensors = opt.ContainsKey("MagTest") ? new[] { 2 } : "AGM".Select((c, i) => letters.Contains(c) ? i : -1).Where(i => i >= 0).ToArray();
            string dumpDir = Get(opt, "UseRawData"), prefix = Get(opt, "DumpPrefix") ?? "dataDump";
            var dump = dumpDir == null ? null : sensors.ToDictionary(s => s, s => File.ReadAllLines(Path.Combine(dumpDir, prefix + Names[s] + ".csv")));

            // samples[sensor]: rows of step number, x, y, z
            var samples = sensors.ToDictionary(s => s, s => new List<double[]>());
            var expected = sensors.ToDictionary(s => s, s => new List<double[]>());
            string pose = "+Z+Y";
            for (int n = 0; n < steps.Length; n++)
            {
                bool still = steps[n][0].StartsWith("+") || steps[n][0].StartsWith("-");
                pose = still ? steps[n][0] : pose;
                double from, to;
                Console.WriteLine(steps[n][1]);
                if (dump == null && still)
                {
                    Console.WriteLine("Press Enter when done");
                    Console.ReadLine();
                    Console.WriteLine("User pressed Enter");
                    Console.WriteLine("Hold system in current position");
                    from = Now();
                    Thread.Sleep(HoldMs);
                }
                else if (dump == null)
                {
                    Console.WriteLine("Press Enter to signal start and finish");
                    Console.ReadLine();
                    Console.WriteLine("User pressed Enter, recording start... press Enter to finish");
                    from = Now();
                    Console.ReadLine();
                    Console.WriteLine("User pressed Enter");
                }
                else
                {
                    from = 0;
                }
                to = Now();
                foreach (int s in sensors)
                {
                    if (dump != null)
                    {
                        samples[s].AddRange(dump[s].Select(Parse).Where(r => r[0] == n));
                    }
                    else
                    {
                        for (double t = from; t <= to; t += SampleMs / 1000.0)
                        {
                            samples[s].Add(new double[] { n }.Concat(Read(s, pose, steps[n][0], t - from, t)).ToArray());
                        }
                    }
                    if (still)
                    {
                        expected[s].Add(Truth(s, pose, null, 0));
                    }
                }
            }

            string outDir = Get(opt, "ExportAllFiles");
            if (!string.IsNullOrEmpty(outDir))
            {
                Directory.CreateDirectory(outDir);
            }
            if (!string.IsNullOrEmpty(outDir) && dump == null)
            {
                foreach (int s in sensors)
                {
                    File.WriteAllLines(Path.Combine(outDir, "dataDump" + Names[s] + ".csv"), samples[s].Select(r => string.Join(",", r.Select(v => v.ToString("R", Inv)))));
                }
            }

            var store = LoadStore();
            var log = new List<XElement>();
            bool ok = true;
            foreach (int s in sensors)
            {
                var averages = Enumerable.Range(0, steps.Length).Where(n => steps[n][0].StartsWith("+") || steps[n][0].StartsWith("-"))
                    .Select(n => Average(samples[s].Where(r => r[0] == n).Select(r => r.Skip(1).ToArray()).ToList())).ToList();
                if (averages.Any(a => a == null))
                {
                    throw new Exception("no " + Names[s] + " readings");
                }
                double[][] cal;
                if (test)
                {
                    cal = store.ContainsKey(Names[s]) ? store[Names[s]] : new[] { new[] { 1.0, 1, 1 }, new[] { 0.0, 0, 0 } };
                }
                else
                {
                    cal = Fit(averages, expected[s]);
                }
                var calibrated = averages.Select(a => a.Select((v, k) => (v - cal[1][k]) / cal[0][k]).ToArray()).ToList();
                double error = calibrated.SelectMany((c, n) => c.Select((v, k) => Math.Abs(v - expected[s][n][k]))).DefaultIfEmpty(0).Max(), limit = Tolerance;
                string what = test ? " test" : " calibration";
                if (opt.ContainsKey("MagAccuracyTest"))
                {
                    error = calibrated.Select((c, n) => Math.Abs((Math.Atan2(c[0], c[1]) * 180 / Math.PI + 360 - 90 * n) % 360)).Select(d => Math.Min(d, 360 - d)).Max();
                    Console.WriteLine(string.Format(Inv, "Largest heading error: {0:0.00} degrees", error));
                    limit = 5;
                    what = " accuracy test";
                }
                else if (opt.ContainsKey("MagTest"))
                {
                    var norms = samples[s].Select(r => Math.Sqrt(Enumerable.Range(0, 3).Sum(k => Math.Pow((r[k + 1] - cal[1][k]) / cal[0][k], 2)))).ToList();
                    error = (norms.Max() - norms.Min()) / norms.Average();
                    Console.WriteLine(string.Format(Inv, "Magnetic field strength varies by {0:0.0}%", error * 100));
                    limit = 0.1;
                    what = " pre-test";
                }
                bool passed = error < limit;
                Console.WriteLine(Names[s] + what + (passed ? " passed" : " failed"));
                ok &= passed;
                if (!test)
                {
                    store[Names[s]] = cal;
                }
                var sensor = Sensor(s, passed, cal[0], cal[1]);
                sensor.Add(new XAttribute("FailureParameter", passed ? "None" : "Offset"),
                    Matrix("Averages", averages), Matrix("ExpectedAverages", expected[s]), Matrix("CalibratedAverages", calibrated));
                log.Add(sensor);
            }
            if (ok && opt.ContainsKey("Calibrate"))
            {
                SaveStore(store);
            }
            if (!string.IsNullOrEmpty(outDir))
            {
                WriteLog(Path.Combine(outDir, DateTime.Now.ToString("yyyyMMdd_HHmmss") + "_logfile.xml"), log);
            }
            return ok;
        }

        static bool Als(Dictionary<string, string> opt)
        {
            var levels = new List<double>();
            if (opt.ContainsKey("Auto"))
            {
                levels.AddRange(File.ReadAllText(opt["Auto"]).Split(new[] { ',', ';', ' ', '\r', '\n', '\t' }, StringSplitOptions.RemoveEmptyEntries).Select(v => double.Parse(v, Inv)));
            }
            else
            {
                Console.WriteLine("Enter the number of steps to calibrate, valid values are 1 to 100:");
                int count = int.Parse(Console.ReadLine().Trim());
                levels.AddRange(Enumerable.Range(1, count).Select(i => 1000.0 * i / count));
            }
            double sumRefRaw = 0, sumRawRaw = 0;
            foreach (double level in levels)
            {
                Console.WriteLine(string.Format(Inv, "Please change the light level to {0:0} lux, then type the lux meter reading, or press Enter to take {0:0} lux", level));
                string answer = Console.ReadLine().Trim();
                double reference = answer == "" ? level : double.Parse(answer, Inv);
                Console.WriteLine(string.Format(Inv, "User pressed Enter, reference {0} lux", reference));
                double from = Now();
                Thread.Sleep(HoldMs);
                for (double t = from; t <= Now(); t += SampleMs / 1000.0)
                {
                    double raw = reference * AlsGain * (1 + 0.005 * Math.Sin(40 * t));
                    sumRefRaw += reference * raw;
                    sumRawRaw += raw * raw;
                }
            }
            double factor = sumRefRaw / sumRawRaw;
            bool ok = factor > 0.5 && factor < 2;
            Console.WriteLine(string.Format(Inv, "Ambient light sensor calibration factor: {0:0.000}", factor));
            Console.WriteLine("AmbientLightSensor calibration" + (ok ? " passed" : " failed"));
            var store = LoadStore();
            store[Names[3]] = new[] { new[] { factor }, new[] { 0.0 } };
            if (ok && opt.ContainsKey("Calibrate"))
            {
                SaveStore(store);
            }
            if (!string.IsNullOrEmpty(Get(opt, "ExportAllFiles")))
            {
                Directory.CreateDirectory(opt["ExportAllFiles"]);
                WriteLog(Path.Combine(opt["ExportAllFiles"], DateTime.Now.ToString("yyyyMMdd_HHmmss") + "_logfile.xml"), new[] { Sensor(3, ok, store[Names[3]][0], store[Names[3]][1]) });
            }
            return ok;
        }

        static double Now()
        {
            return (DateTime.UtcNow - T0).TotalSeconds;
        }

        // A reading of sensor s at time t, elapsed seconds into a step of the given kind from pose.
        static double[] Read(int s, string pose, string step, double elapsed, double t)
        {
            int axis = step.StartsWith("r") ? "XYZ".IndexOf(step[1]) : -1;
            double[] truth = Truth(s, pose, axis < 0 ? (int?)null : axis, Rate * elapsed);
            return truth.Select((v, k) => Gain[s][k] * v + Bias[s][k] + 0.001 * Math.Sin(50 * t + k)).ToArray();
        }

        // Gravity (up), turn rate, or the earth field in the device's axes, the device turned by angle around axis.
        static double[] Truth(int s, string pose, int? axis, double angle)
        {
            double[] up = Unit(pose.Substring(0, 2)), north = Unit(pose.Substring(2, 2));
            if (s == 1)
            {
                return Enumerable.Range(0, 3).Select(k => k == axis ? Rate : 0).ToArray();
            }
            double[] v = s == 0 ? up : up.Select((u, k) => North * north[k] - Down * u).ToArray();
            if (axis.HasValue)
            {
                int i = (axis.Value + 1) % 3, j = (axis.Value + 2) % 3;
                double vi = v[i], vj = v[j];
                v[i] = vi * Math.Cos(angle) + vj * Math.Sin(angle);
                v[j] = vj * Math.Cos(angle) - vi * Math.Sin(angle);
            }
            return v;
        }

        static double[] Unit(string code)
        {
            return Enumerable.Range(0, 3).Select(k => k == "XYZ".IndexOf(code[1]) ? (code[0] == '-' ? -1.0 : 1.0) : 0).ToArray();
        }

        static double[] Average(List<double[]> rows)
        {
            return rows.Count == 0 ? null : Enumerable.Range(0, 3).Select(k => rows.Average(r => r[k])).ToArray();
        }

        // Per axis least squares of reading = scale * expected + offset; an axis whose expected value
        // never changes keeps scale 1.
        static double[][] Fit(List<double[]> averages, List<double[]> expected)
        {
            var scale = new double[3];
            var offset = new double[3];
            for (int k = 0; k < 3; k++)
            {
                double mx = expected.Average(e => e[k]), my = averages.Average(a => a[k]);
                double sxx = expected.Sum(e => (e[k] - mx) * (e[k] - mx));
                double sxy = expected.Select((e, n) => (e[k] - mx) * (averages[n][k] - my)).Sum();
                scale[k] = sxx < 1e-9 ? 1 : sxy / sxx;
                offset[k] = my - scale[k] * mx;
            }
            return new[] { scale, offset };
        }

        static double[] Parse(string line)
        {
            return line.Split(',').Select(v => double.Parse(v, Inv)).ToArray();
        }

        static XElement Matrix(string name, IList<double[]> rows)
        {
            return new XElement(name, new XAttribute("Rows", rows.Count), new XAttribute("Cols", rows.Count == 0 ? 0 : rows[0].Length),
                new XElement("Values", string.Concat(rows.Select(r => string.Join(",", r.Select(v => v.ToString("R", Inv))) + ";"))));
        }

        static XElement Sensor(int s, bool success, double[] scale, double[] offset)
        {
            return new XElement("Sensors", new XAttribute("Type", Names[s]), new XAttribute("LUID", Luids[s]), new XAttribute("Success", success ? "true" : "false"),
                Matrix("Scaling", new[] { scale }), Matrix("Offset", new[] { offset }));
        }

        static XElement Sensor(string name, bool success, double[] scale, double[] offset)
        {
            return Sensor(Array.IndexOf(Names, name), success, scale, offset);
        }

        static void WriteLog(string path, IEnumerable<XElement> sensors)
        {
            new XDocument(new XElement("Log", new XAttribute("Date", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", Inv)), sensors)).Save(path);
        }

        // Scaling and Offset per sensor type of a log or calibration file.
        static Dictionary<string, double[][]> ReadCalibration(XDocument doc)
        {
            return doc.Root.Elements("Sensors").Where(e => Array.IndexOf(Names, (string)e.Attribute("Type")) >= 0)
                .ToDictionary(e => (string)e.Attribute("Type"), e => new[] { "Scaling", "Offset" }
                    .Select(m => Parse(e.Element(m).Element("Values").Value.TrimEnd(';'))).ToArray());
        }

        static Dictionary<string, double[][]> LoadStore()
        {
            return File.Exists(Store) ? ReadCalibration(XDocument.Load(Store)) : new Dictionary<string, double[][]>();
        }

        static void SaveStore(Dictionary<string, double[][]> store)
        {
            WriteLog(Store, store.Select(c => Sensor(c.Key, true, c.Value[0], c.Value[1])));
        }
    }
}
