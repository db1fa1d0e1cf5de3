/*
 * Exercises CommandLineInterface end to end. Most tests build a CLIParam, start the tool against a
 * fresh temporary output folder, answer its MoveNext prompts and then wait up to 30 seconds for
 * Done. The handlers set up in Run record the instruction ids and the final DoneEventArgs in
 * fields that the asserts read, and they count how often Done fires. The theory does not run the
 * tool: it sets the private uiParams field by reflection and compares the argument string that the
 * private createCli builds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using CalibrationToolGUI;
using Xunit;

namespace SensorSuite.Tests.CalibrationToolGUI
{
    // Drives the calibration tool stand-in (WindowsCalibrationTool.exe, copied beside the tests) as the window does.
    public class CommandLineInterfaceTests : IDisposable
    {
        /// <summary>
        /// The folder name is unique for each test, and Dispose deletes it recursively together
        /// with everything the tool wrote there.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "ctg-" + Guid.NewGuid());
        /// <summary>
        /// Holds every prompted instruction id except -1, in order, so a test can assert the exact
        /// sequence of steps.
        /// </summary>
        private readonly List<int> ids = new List<int>();
        private readonly ManualResetEventSlim finished = new ManualResetEventSlim();
        private DoneEventArgs done;
        /// <summary>
        /// Lets a test check that Done fired exactly once, not just that finished was set; the
        /// handler increments it with Interlocked.
        /// </summary>
        private int doneCount;

        public CommandLineInterfaceTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private static CLIParam Param(bool calibrate, bool test, int steps, params SensorsType[] sensors) =>
            new CLIParam { Calibrate = calibrate, Test = test, NumSteps = steps, Sensors = sensors.ToList() };

        // Answers the prompts as the window's Next and Send buttons do.
        private CommandLineInterface Run(CLIParam param, string light = null, string numOfSteps = null)
        {
            param.OutputPath = dir;
            // A null numOfSteps leaves NumOfSteps unset; the ALS test passes "2".
            var cli = new CommandLineInterface(false, null) { NumOfSteps = numOfSteps };
            cli.MoveNext += (s, e) =>
            {
                // Prompts with id -1 are answered but not recorded, so ids lists only numbered
                // steps.
                if (e.instructionId != -1)
                {
                    ids.Add(e.instructionId);
                }
                // When a light value is given, step 1 is answered with that value instead of a key
                // press; in the ALS test step 1 is prompted twice, and each prompt gets "400".
                if (light != null && e.instructionId == 1)
                {
                    cli.keyClicked(light);
                }
                else if (e.instruction.Any(l => l.ToLower().Contains("press ")))
                {
                    // Any line containing "press ", matched case-insensitively through ToLower,
                    // counts as a key prompt; prompts that match neither branch are left
                    // unanswered.
                    cli.keyClicked();
                }
            };
            cli.Done += (s, e) => { done = e; Interlocked.Increment(ref doneCount); finished.Set(); };
            cli.start(param);
            return cli;
        }

        [Fact]
        public void MotionCalibrationMovesThroughSevenStepsAndSucceeds()
        {
            Run(Param(true, false, 7, SensorsType.ACC, SensorsType.GYR, SensorsType.MAG));

            Assert.True(finished.Wait(30000), "Done was not raised");
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7 }, ids);
            Assert.True(done.success, string.Join("\n", done.summary));
            Assert.Single(Directory.GetFiles(dir, "*logfile.xml"));
            // The pause gives a second, late Done time to arrive before the count is checked.
            Thread.Sleep(200);
            Assert.Equal(1, doneCount);
        }

        [Fact]
        public void ManualAlsCalibrationSendsStepCountAndLightValues()
        {
            Run(Param(true, false, 0, SensorsType.ALS), "400", "2");

            Assert.True(finished.Wait(30000), "Done was not raised");
            Assert.Equal(new[] { 1, 1 }, ids);
            Assert.True(done.success, string.Join("\n", done.summary));
        }

        [Fact]
        public void ToolErrorEndsRunAsFailure()
        {
            var param = Param(false, true, 4, SensorsType.ACC);
            // The test depends on this combination of test mode and SecondaryOnly making the tool
            // fail, so that the summary has a line starting with "Error:".
            param.SecondaryOnly = true;
            Run(param);

            Assert.True(finished.Wait(30000), "Done was not raised");
            Assert.False(done.success);
            Assert.Contains(done.summary, l => l.StartsWith("Error:"));
        }

        [Fact]
        public void CancelKillsToolWithoutDone()
        {
            var cli = new CommandLineInterface(false, null);
            var first = new ManualResetEventSlim();
            cli.MoveNext += (s, e) => first.Set();
            cli.Done += (s, e) => finished.Set();
            cli.start(Param(true, false, 7, SensorsType.ACC));
            Assert.True(first.Wait(30000));

            cli.closeProcess();

            // After closeProcess, Done must not arrive within one second.
            Assert.False(finished.Wait(1000));
        }

        /// <summary>
        /// Each pair maps settings to the exact argument string, and every token ends with a space.
        /// For example, NumSteps 4 adds -FourSteps, NumSteps 1 with FlushFW gives -UpdateISS
        /// -Minimal, and Offline switches to -CalibrateOffline followed by the quoted dump path
        /// after -UseRawData.
        /// </summary>
        public static TheoryData<CLIParam, string> Flows()
        {
            var offline = Param(true, false, 7, SensorsType.ACC, SensorsType.GYR, SensorsType.MAG);
            offline.Offline = true;
            offline.LoadDumpPath = "d";
            var minimal = Param(true, false, 1, SensorsType.ACC, SensorsType.GYR);
            minimal.FlushFW = true;
            var mapping = Param(true, false, 4, SensorsType.ACC, SensorsType.GYR);
            mapping.CheckAxisMapping = true;
            mapping.PrimaryOnly = true;
            mapping.NoGyroRotation = true;
            var magTest = Param(false, true, 4, SensorsType.MAG);
            magTest.MagAccuracyTest = true;
            var alsAuto = Param(true, false, 0, SensorsType.ALS);
            alsAuto.AlsConfigPath = "c.csv";
            alsAuto.OutputPath = "o";
            return new TheoryData<CLIParam, string>
            {
                { offline, "-CalibrateOffline AGM -UseRawData \"d\" " },
                { mapping, "-Calibrate AG -CheckVsOriginalAxis -PrimaryOnly -NoGyroRotation -FourSteps " },
                { minimal, "-Calibrate AG -UpdateISS -Minimal " },
                { Param(false, true, 4, SensorsType.ACC, SensorsType.GYR), "-TestCalibration AG -FourSteps " },
                { magTest, "-TestCalibration M -MagAccuracyTest " },
                { Param(false, true, 0, SensorsType.PRETEST), "-MagTest " },
                { alsAuto, "-Calibrate als -ExportAllFiles \"o\" -Auto \"c.csv\" " },
                { new CLIParam { ImportPath = "i.xml", BeforePath = "b.xml" }, "-ImportXml \"i.xml\" -ExportXml \"b.xml\" " },
            };
        }

        [Theory]
        [MemberData(nameof(Flows))]
        public void CommandLineFollowsSettings(CLIParam param, string expected)
        {
            var cli = new CommandLineInterface(false, null);
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
            // The field gets the same object that is passed to createCli, so the string is the
            // same whichever of the two the method reads.
            typeof(CommandLineInterface).GetField("uiParams", flags).SetValue(cli, param);

            Assert.Equal(expected, typeof(CommandLineInterface).GetMethod("createCli", flags).Invoke(cli, new object[] { param }));
        }
    }
}
