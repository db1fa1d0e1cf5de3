/*
 * Drives an external calibration tool, either a local Windows executable or an Android binary run
 * through an adb shell, and turns its console output into MoveNext, Done and Abort events. start
 * builds a command line from a CLIParam; in remote mode it first pushes the tool and input files
 * to /data and rewrites paths to device paths. Output lines arrive on a background thread. While a
 * shell command is pending, lines only wake the waiting start thread on a "#" prompt; afterwards
 * they go to parseLine, which gathers them in prev until a prompt or end marker. On Done, remote
 * mode closes the shell and pulls output files back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace CalibrationToolGUI
{
    class CommandLineInterface
    {
        /// <summary>
        /// Chooses between the adb shell path and the local executable in start, parseLine and
        /// OnDone.
        /// </summary>
        bool remote;

        /// <summary>
        /// Gates parseLine: lines are only interpreted while this is true, and the Exited handler
        /// clears it.
        /// </summary>
        bool started;

        /// <summary>
        /// Passed as-is to "adb connect".
        /// </summary>
        string connectionString;

        /// <summary>
        /// The shell (remote) or local tool process that the key methods write to and whose output
        /// drives parseLine.
        /// </summary>
        Process calibrationProcess;

        /// <summary>
        /// Non-null while startAndroidCalibration waits for a shell prompt; the output handler then
        /// uses lines only for prompt detection instead of parsing them.
        /// </summary>
        string currentCommand;

        /// <summary>
        /// Built from %ANDROID_HOME% in the constructor; if that variable is unset,
        /// ExpandEnvironmentVariables leaves the text as written.
        /// </summary>
        private string androidPlatformToolsPath;

        /// <summary>
        /// Pretest instruction texts; parseLine reports a match at index i as instructionId i + 1.
        /// </summary>
        private readonly string[] pretestStrings = { "around X axis", "around Y axis", "around Z axis", "Slowly move the device in a rectangle, keeping the same heading all the time" };

        /// <summary>
        /// Seven-step inertial positions; order matters because the first entry found in the prompt
        /// text wins.
        /// </summary>
        private readonly string[] staticStrings7 = {
                "Z axis directed UP,", "around Z axis",
                "Y axis directed UP,", "around Y axis",
                "X axis directed UP,", "around X axis",
                "Y axis directed DOWN,"
        };

        /// <summary>
        /// Four-step variant, used when NumSteps is not 7.
        /// </summary>
        private readonly string[] staticStrings4 = {
                "Z axis directed UP", "X axis directed DOWN" ,
                "Y axis directed UP", "Z axis is directed UP; device turned 90 degrees vs. initial state"
        };

        /// <summary>
        /// Four headings for the magnetometer test; the entries differ only in the direction, so
        /// the whole entry must match.
        /// </summary>
        private readonly string[] staticStrings4Mag = {
                "Z axis directed UP, Y axis directed to North" ,"Z axis directed UP, Y axis directed to West",
                "Z axis directed UP, Y axis directed to South", "Z axis directed UP, Y axis directed to East" 
        };

        /// <summary>
        /// Name parts of dump files; pushInputfiles always uses index 0, and uses 1 and 2 when the
        /// magnetometer or gyroscope is selected.
        /// </summary>
        private readonly string[] sensors = { "Accelerometer", "Magnetometer", "Gyroscope" };

        /// <summary>
        /// Text written to the tool when it asks for the number of steps.
        /// </summary>
        public string NumOfSteps { get; set; }

        /// <summary>
        /// Device paths are built by appending a file name to this.
        /// </summary>
        private readonly string slashedAndroidFolder;
        /// <summary>
        /// A line containing any of these four ends a device instruction and triggers a MoveNext
        /// with an instructionId.
        /// </summary>
        private readonly string endString1;
        private readonly string endString2;
        private readonly string endString3;
        private readonly string endString4;

        /// <summary>
        /// A line containing this also flushes prev as a MoveNext, with instructionId -1.
        /// </summary>
        private readonly string inBetween;

        /// <summary>
        /// Lock and signal object shared by the start thread, which waits for a prompt, and the
        /// output thread, which calls Notify.
        /// </summary>
        private readonly object executed;

        /// <summary>
        /// Output lines gathered since the last event; each MoveNext or Done takes a copy and
        /// clears it.
        /// </summary>
        private List<string> prev;

        private static readonly string androidFolder = "/data";

        /// <summary>
        /// How long each shell command may take to bring back the "#" prompt before start fails.
        /// </summary>
        private const int shellPromptTimeoutMs = 30000;

        /// <summary>
        /// Parameters as given by the caller; parseLine, createCli (for the sensor letters) and
        /// pullOutputFiles read them.
        /// </summary>
        private CLIParam uiParams;

        /// <summary>
        /// Remote only: the parameters returned by pushInputfiles, whose device paths serve as pull
        /// sources.
        /// </summary>
        private CLIParam androidParams;

        /// <summary>
        /// Only stores settings and expands paths; no process starts until initiateConnection or
        /// start.
        /// </summary>
        public CommandLineInterface(bool remote, string connectionString)
        {
            this.remote = remote;
            this.connectionString = connectionString;

            this.androidPlatformToolsPath = "%ANDROID_HOME%\\platform-tools";
            this.started = false;

            this.androidPlatformToolsPath = Environment.ExpandEnvironmentVariables(androidPlatformToolsPath);

            slashedAndroidFolder = androidFolder + "/";
            endString1 = "Hold system in current position";
            endString2 = "Press Enter when done";
            endString3 = "Press Enter to signal start and finish";
            endString4 = "Please change the light level to";
            inBetween = "User pressed";

            executed = new object();

            prev = new List<string>();
        }

        /// <summary>
        /// Every adb call shares these settings: redirected streams, no window, run from the
        /// platform-tools folder. Callers set Arguments afterwards.
        /// </summary>
        private ProcessStartInfo getAdbStartInfo()
        {
            ProcessStartInfo info = new ProcessStartInfo();
            info.FileName = androidPlatformToolsPath + "\\" + "adb.exe ";
            info.CreateNoWindow = true;
            info.ErrorDialog = false;
            info.RedirectStandardError = true;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            info.UseShellExecute = false;
            info.WorkingDirectory = androidPlatformToolsPath;
            return info;
        }

        /// <summary>
        /// Called from the output thread; Pulse is only valid while holding the monitor, so the
        /// lock is taken first.
        /// </summary>
        private void Notify()
        {
            lock (executed)
            {
                Monitor.Pulse(executed);
            }
        }

        /// <summary>
        /// Runs adb connect, root and remount in turn with one Process object, starting it anew
        /// after each WaitForExit. The result is true only when connect did not report "unable to
        /// connect"; root and remount run either way, and their output is read and discarded.
        /// </summary>
        internal bool initiateConnection()
        {
            bool ret = false;

            Process p = new Process();
            p.StartInfo = getAdbStartInfo();
            p.StartInfo.Arguments = "connect " + connectionString;
            p.Start();
            string result = p.StandardOutput.ReadToEnd();
            // Failure is detected from the connect output text, not from the exit code; the Abort
            // event carries the adb text plus a hint.
            if (result.Contains("unable to connect"))
            {
                AbortEventArgs eabort = new AbortEventArgs();
                eabort.error.Add(result);
                eabort.error.Add("Please make sure that ADB is activated to use WiFi and that this computer is connected to the same Internet network the DUT is connected to.");
                OnAbort(eabort);
            }
            else
            {
                ret = true;
            }
            p.WaitForExit();
            p.StartInfo.Arguments = "root";
            p.Start();
            result = p.StandardOutput.ReadToEnd();
            string err = p.StandardError.ReadToEnd();
            p.WaitForExit();
            p.StartInfo.Arguments = "remount";
            p.Start();
            result = p.StandardOutput.ReadToEnd();
            err = p.StandardError.ReadToEnd();
            p.WaitForExit();
            return ret;
        }

        /// <summary>
        /// Remote mode pushes files and rewrites paths before building the command, so the tool
        /// receives device paths; local mode uses the caller's paths unchanged. Exceptions from
        /// pushing or from prompt timeouts reach the caller.
        /// </summary>
        internal void start(CLIParam param)
        {
            // Stored first, because createCli reads the sensor choices from uiParams.
            uiParams = param;
            if (remote)
            {
                androidParams = pushInputfiles(param);
                string cliAndroid = createCli(androidParams);
                startAndroidCalibration(cliAndroid);
            }
            else
            {
                string cliWindows = createCli(param);
                startWindowsCalibration(cliWindows);
            }
            started = true;
        }

        /// <summary>
        /// Opens an adb shell and types commands one at a time, each waiting for the shell prompt.
        /// The tool is made executable and run from /data. A prompt that does not come back in
        /// time, as when the shell fails or exits, throws.
        /// </summary>
        private void startAndroidCalibration(string arguments)
        {
            calibrationProcess = new Process();
            calibrationProcess.StartInfo = getAdbStartInfo();
            calibrationProcess.StartInfo.Arguments = "shell";
            calibrationProcess.ErrorDataReceived += calibrationProcess_ErrorDataReceived;
            calibrationProcess.Exited += calibrationProcess_Exited;
            calibrationProcess.OutputDataReceived += calibrationProcess_OutputDataReceived;

            calibrationProcess.EnableRaisingEvents = true;

            calibrationProcess.Start();
            calibrationProcess.BeginOutputReadLine();
            calibrationProcess.BeginErrorReadLine();

            // The command is written while the lock is held, so Notify on the output thread blocks
            // until Wait releases the lock. A prompt that arrives early therefore still wakes this
            // wait instead of being lost.
            lock (executed)
            {
                currentCommand = "cd " + androidFolder;
                calibrationProcess.StandardInput.WriteLine(currentCommand);

                if (!Monitor.Wait(executed, shellPromptTimeoutMs))
                    throw new Exception("No shell prompt came back from adb after \"" + currentCommand + "\".");
            }
            // Cleared outside the lock; until then, output lines are still treated as prompt
            // checks.
            currentCommand = null;
            lock (executed)
            {
                currentCommand = "chmod 777 AndroidCalibrationTool";
                calibrationProcess.StandardInput.WriteLine(currentCommand);

                if (!Monitor.Wait(executed, shellPromptTimeoutMs))
                    throw new Exception("No shell prompt came back from adb after \"" + currentCommand + "\".");
            }
            currentCommand = null;
            lock (executed)
            {
                // Any output line containing "#" ends this wait, not only a real prompt.
                currentCommand = "./AndroidCalibrationTool " + arguments;
                calibrationProcess.StandardInput.WriteLine(currentCommand);

                if (!Monitor.Wait(executed, shellPromptTimeoutMs))
                    throw new Exception("No shell prompt came back from adb after \"" + currentCommand + "\".");
            }
            currentCommand = null;

            // Lines arriving between currentCommand becoming null and this assignment are neither
            // prompt checks nor parsed.
            started = true;

        }

        /// <summary>
        /// The executable is looked up relative to the working directory. No Exited handler is
        /// attached here, so the end of output takes its place in the output handler.
        /// </summary>
        private void startWindowsCalibration(string arguments)
        {
            if (!File.Exists("WindowsCalibrationTool.exe"))
            {
                throw new Exception("Failed to locate WindowsCalibrationTool.exe. WindowsCalibrationTool.exe is expected to be in the same folder of the CalibrationToolGUI.exe.");
            }

            calibrationProcess = new Process();

            ProcessStartInfo info = new ProcessStartInfo();

            info.CreateNoWindow = true;
            info.ErrorDialog = false;
            info.RedirectStandardError = true;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            info.UseShellExecute = false;
            info.FileName = "WindowsCalibrationTool.exe";
            info.Arguments = arguments;

            calibrationProcess.StartInfo = info;
            calibrationProcess.EnableRaisingEvents = true;
            calibrationProcess.ErrorDataReceived += calibrationProcess_ErrorDataReceived;
            calibrationProcess.OutputDataReceived += calibrationProcess_OutputDataReceived;

            calibrationProcess.Start();
            calibrationProcess.BeginOutputReadLine();
            calibrationProcess.BeginErrorReadLine();
        }

        /// <summary>
        /// Runs on a background thread for each line; a null Data marks the end of the stream.
        /// </summary>
        void calibrationProcess_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.Data))
            {
                if (currentCommand != null) // indication that a command was sent to the shell
                {
                    if (e.Data.Contains("#"))
                    {
                        Notify();
                    }
                }
                else if (started && !e.Data.Contains("CalibrationTool -"))
                {
                    string line = e.Data;
				    parseLine(line);
                }
            }
            else
            {
                // The local process has no Exited handler: the end of its output (a null line) is
                // its end, once it has exited (a finite wait: an endless one would also wait for
                // this very output to end). Remote, a null or empty line after the exit counts.
                if (remote ? calibrationProcess.HasExited : e.Data == null && calibrationProcess.WaitForExit(int.MaxValue))
                {
                    calibrationProcess_Exited(sender, e);
                }
            }
        }

        void calibrationProcess_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {

        }

        /// <summary>
        /// Builds the final Done from whatever is still in prev; success needs both the success
        /// text and exit code 0. With nothing gathered, the summary is "Not Available" and success
        /// is false.
        /// </summary>
        void calibrationProcess_Exited(object sender, EventArgs e)
        {
            started = false;
            DoneEventArgs edone = new DoneEventArgs();
            if (prev.Count > 0)
            {
                edone.summary = prev.ToList();
                prev.Clear();
                // Matching "ompleted successfully" accepts both "Completed" and "completed".
                edone.success = string.Join("", edone.summary).Contains("ompleted successfully") && calibrationProcess.ExitCode == 0;
            }
            else
            {
                edone.summary.Add("Not Available");
                edone.success = false;
            }
            OnDone(edone);
        }

		/// <summary>
		/// Classifies each line in a fixed order: banner lines are dropped, end markers raise
		/// MoveNext with an instructionId, waiting markers raise MoveNext with -1, the step
		/// question is answered, a "#" line raises Done, and anything else is gathered in prev.
		/// </summary>
		private void parseLine(string line)
        {
            if (line == "" || !started)
                return;

            if (line.Contains("Intel(R) Integrated Sensor Solution Calibration Tool") || line.Contains("Version"))
                return;

			if (line.Contains(endString1) ||
			    line.Contains(endString2) ||
			    line.Contains(endString3) ||
			    line.Contains(endString4))
            {
                MoveNextEventArgs emn = new MoveNextEventArgs();
                emn.instruction = prev.ToList();
                emn.instruction.Add(line);

                // Spaces and line breaks are removed and the text is lowercased, so table entries
                // match however the tool split or spaced the text. Example: prev "Place device
                // with Z axis directed UP," plus line "Hold system in current position" gives
                // "placedevicewithzaxisdirectedup,holdsystemincurrentposition", which contains
                // staticStrings7[0] and yields id 1.
                string compLine = (string.Join("", prev) + line).Replace("\n", "").Replace(" ", "").ToLower();
                emn.instructionId = -1;
                // The magnetometer test is checked before the inertial branch, so it uses the four
                // headings even when isInertial is set.
                if (uiParams.Test && uiParams.Sensors.Contains(SensorsType.MAG))
                {
                    for (int i = 0; i < staticStrings4Mag.Length; i++)
                    {
                        string staticLine4 = staticStrings4Mag[i].Replace("\n", "").Replace(" ", "").ToLower();
                        if (compLine.Contains(staticLine4))
                        {
                            emn.instructionId = i + 1;
                            break;
                        }
                    }
                }
                else if (uiParams.isInertial)
                {
                    string[] strings = uiParams.NumSteps == 7 ? staticStrings7 : staticStrings4;
                    for (int i = 0; i < strings.Length; i++)
                    {
                        string staticLine7 = strings[i].Replace("\n", "").Replace(" ", "").ToLower();
                        if (compLine.Contains(staticLine7))
                        {
                            emn.instructionId = i + 1;
                            break;
                        }
                    }
                }
                else if (uiParams.Sensors.Contains(SensorsType.PRETEST))
                {
                    for (int i = 0; i < pretestStrings.Length; i++)
                    {
                        string staticPreTest = pretestStrings[i].Replace("\n", "").Replace(" ", "").ToLower();
                        if (compLine.Contains(staticPreTest))
                        {
                            emn.instructionId = i + 1;
                            break;
                        }
                    }
                }
                else if (uiParams.Sensors.Contains(SensorsType.ALS))
                {
                    // The light sensor has no table; every end marker counts as instruction 1.
                    emn.instructionId = 1;
                }
                OnMoveNext(emn);
                prev.Clear();
            }
            else if (line.ToLower().Contains("this might take a while") || line.Contains(inBetween))
            {
                MoveNextEventArgs emn = new MoveNextEventArgs();
                emn.instruction = prev.ToList();
                emn.instruction.Add(line);
                emn.instructionId = -1;
                OnMoveNext(emn);
                prev.Clear();
            }
            else if (line.Contains("Enter the number of steps to calibrate, valid"))
            {
				calibrationProcess.StandardInput.Write(NumOfSteps + "\r\n");
            }
            else if (line.Contains("#"))
            {
                DoneEventArgs edone = new DoneEventArgs();
                edone.summary = prev.ToList();
                edone.summary = edone.summary.Select(x => x.Replace("#", "")).ToList();
                edone.success = string.Join("", edone.summary).Contains("ompleted successfully");
                prev.Clear();
                if (edone.summary.Count != 0)
                {
                    OnDone(edone);
                }
            }
            else
            {
                prev.Add(line);
                // Once prev holds "Error:" or the success text, each further gathered line sends
                // another Enter until prev is cleared.
                if (remote)
                {
                    if (string.Join("", prev).Contains("Error:") || string.Join("", prev).Contains("ompleted successfully"))
                    {
                        calibrationProcess.StandardInput.Write("\r\n");
                    }
                }
            }
        }

        /// <summary>
        /// Formats one option with a trailing space, quoting arg when isPath. Example:
        /// ("ImportXml", @"C:\in put.xml", true) gives -ImportXml "C:\in put.xml" plus a space; a
        /// null or empty arg gives just "-PrimaryOnly ".
        /// </summary>
        private string addOption(string name, string arg, bool isPath = false)
        {
            string txt = "-" + name;
            if (!string.IsNullOrEmpty(arg))
            {
                txt += " ";
                if (isPath)
                {
                    txt += "\"";
                    txt += arg;
                    txt += "\"";
                }
                else
                {
                    txt += arg;
                }
            }
            txt += " ";
            return txt;
        }



        /// <summary>
        /// Builds the arguments in a fixed order: mode with sensors, mode flags, firmware update,
        /// data and file options, then the step option. Example: online calibration with ACC and
        /// MAG and NumSteps 4 gives "-Calibrate AM -FourSteps ".
        /// </summary>
        private string createCli(CLIParam param)
        {
            string cli = "";

            if (param.Calibrate || param.Test)
            {
                if (param.isInertial)
                {
                    string sensorStr = "";
                    // The letters come from uiParams, not param, and are added in A, G, M order.
                    if (uiParams.Sensors.Contains(SensorsType.ACC))
                    {
                        sensorStr += "A";
                    }
                    if (uiParams.Sensors.Contains(SensorsType.GYR))
                    {
                        sensorStr += "G";
                    }
                    if (uiParams.Sensors.Contains(SensorsType.MAG))
                    {
                        sensorStr += "M";
                    }

                    if (param.Calibrate)
                    {
                        if (param.Offline)
                        {
                            cli += addOption("CalibrateOffline", sensorStr);
                        }
                        else
                        {
                            cli += addOption("Calibrate", sensorStr);
                        }
                    }
                    else
                    {
                        cli += addOption("TestCalibration", sensorStr);
                    }

                    if (param.CheckAxisMapping)
                    {
                        cli += addOption("CheckVsOriginalAxis", null);
                    }
                    if (param.PrimaryOnly)
                    {
                        cli += addOption("PrimaryOnly", null);
                    }
                    if (param.SecondaryOnly)
                    {
                        cli += addOption("SecondaryOnly", null);
                    }
                    if (param.NoGyroRotation)
                    {
                        cli += addOption("NoGyroRotation", null);
                    }
                }
                else if (param.Sensors.Contains(SensorsType.ALS))
                {
                    if (param.Offline)
                    {
                        cli += addOption("CalibrateOffline", "als");
                    }
                    else
                    {
                        cli += addOption("Calibrate", "als");
                    }
                    if (param.PrimaryOnly)
                    {
                        cli += addOption("PrimaryOnly", null);
                    }
                    if (param.SecondaryOnly)
                    {
                        cli += addOption("SecondaryOnly", null);
                    }
                }
                else if (param.Sensors.Contains(SensorsType.PRETEST))
                {
                    cli += addOption("MagTest", null);
                }
                // Added only when calibrating or testing.
                if (param.FlushFW)
                {
                    cli += addOption("UpdateISS", null);
                }
            }

            if (!string.IsNullOrEmpty(param.LoadDumpPath))
            {
                cli += addOption("UseRawData", param.LoadDumpPath, true);
                if (!string.IsNullOrEmpty(param.LoadDumpBase))
                {
                    cli += addOption("DumpPrefix", param.LoadDumpBase);
                }
            }

            if (!string.IsNullOrEmpty(param.ImportPath))
            {
                cli += addOption("ImportXml", param.ImportPath, true);
            }
            if (!string.IsNullOrEmpty(param.BeforePath))
            {
                cli += addOption("ExportXml", param.BeforePath,true);
            }
            if(!string.IsNullOrEmpty(param.OutputPath))
            {
                cli += addOption("ExportAllFiles", param.OutputPath, true);
            }
            if (!string.IsNullOrEmpty(param.AlsConfigPath))
            {
                cli += addOption("Auto", param.AlsConfigPath,true);
            }

            // MagAccuracyTest takes precedence over the step count; a NumSteps other than 4 or 1,
            // such as 7, adds no step option.
            if (param.MagAccuracyTest)
            {
                cli += addOption("MagAccuracyTest", null);
            }
            else if (param.NumSteps == 4)
            {
                cli += addOption("FourSteps", null);
            }
            else if (param.NumSteps == 1)
            {
                cli += addOption("Minimal", null);
            }

            return cli;
        }

        /// <summary>
        /// Pushes the tool and input files with adb and sets the param paths to /data locations;
        /// output paths are only renamed here and are pulled back by pullOutputFiles. A failed push
        /// throws and stops start.
        /// </summary>
        private CLIParam pushInputfiles(CLIParam param)
        {
            //push the calibration tool itself
            CLIParam paramAndroid = param;
            // Taken from the current working directory.
            pushFile(Directory.GetCurrentDirectory() + "\\" + "AndroidCalibrationTool", androidFolder + "/AndroidCalibrationTool");


            //push dump files
            if (!string.IsNullOrEmpty(param.LoadDumpPath))
            {
                string pathFrom = param.LoadDumpPath;
                string pathBase;
                if (!string.IsNullOrEmpty(param.LoadDumpBase))
                {
                    pathBase = param.LoadDumpBase;
                }
                else
                {
                    pathBase = "dataDump";
                }
                // For inertial modes, dump files are named base + sensor + ".csv"; with no
                // LoadDumpBase and the magnetometer selected, dataDumpAccelerometer.csv and
                // dataDumpMagnetometer.csv are pushed to /data/.
                paramAndroid.LoadDumpPath = this.slashedAndroidFolder;
                if (param.isInertial)
                {
                    List<string> types = new List<string> { sensors[0] };
                    if (param.Sensors.Contains(SensorsType.MAG))
                    {
                        types.Add(sensors[1]);
                    }
                    if (param.Sensors.Contains(SensorsType.GYR))
                    {
                        types.Add(sensors[2]);
                    }
                    for (int i = 0; i < types.Count; i++)
                    {
                        string src = pathFrom + "\\" + pathBase +  types[i] + ".csv";
                        string dst = paramAndroid.LoadDumpPath + pathBase + types[i] + ".csv";
                        pushFile(src, dst);
                    }
                }

            }
            if (!string.IsNullOrEmpty(param.ImportPath))
            {
                // Only the file name is kept, placed directly under /data/.
                paramAndroid.ImportPath = this.slashedAndroidFolder + Path.GetFileName(param.ImportPath);
                pushFile(param.ImportPath, paramAndroid.ImportPath);
            }

            if (!string.IsNullOrEmpty(param.AlsConfigPath))
            {
                paramAndroid.AlsConfigPath = this.slashedAndroidFolder + Path.GetFileName(param.AlsConfigPath);
                pushFile(param.AlsConfigPath, paramAndroid.AlsConfigPath);
            }

            //setup output files path
            if (!string.IsNullOrEmpty(param.BeforePath))
            {
                paramAndroid.BeforePath = this.slashedAndroidFolder + Path.GetFileName(param.BeforePath);
            }
            if (!string.IsNullOrEmpty(param.OutputPath))
            {
                paramAndroid.OutputPath = this.slashedAndroidFolder + Path.GetFileName(param.OutputPath);
            }

            return paramAndroid;
        }

        /// <summary>
        /// Both streams are read to the end before WaitForExit; a nonzero adb exit code throws with
        /// the source path.
        /// </summary>
        private void pushFile(string source, string destination)
        {
            Process p = new Process();
            p.StartInfo = getAdbStartInfo();
            p.StartInfo.Arguments = "push \"" + source + "\" \"" + destination + "\"";
            p.Start();
            p.StandardOutput.ReadToEnd();
            p.StandardError.ReadToEnd();
            p.WaitForExit();
            if (p.ExitCode != 0)
            {
                throw new Exception("Failed pushing input file: " + source);
            }
        }


		/// <summary>
		/// Same pattern as pushFile, in the other direction.
		/// </summary>
		private void pullFileOrDir(string source, string destination)
        {
            Process p = new Process();
            p.StartInfo = getAdbStartInfo();
            p.StartInfo.Arguments = "pull \"" + source + "\" \"" + destination + "\"";
            p.Start();
            p.StandardOutput.ReadToEnd();
            p.StandardError.ReadToEnd();
            p.WaitForExit();
            if (p.ExitCode != 0)
            {
                throw new Exception("Failed pulling input file: " + source);
            }
        }


        public event EventHandler<MoveNextEventArgs> MoveNext;
        protected virtual void OnMoveNext(MoveNextEventArgs e)
        {
            // The delegate is copied first, so an unsubscribe between the null check and the call
            // cannot leave a null handler.
            EventHandler<MoveNextEventArgs> handler = MoveNext;
            if (handler != null)
            {
                handler(this, e);
            }
        }




        public event EventHandler<AbortEventArgs> Abort;
        protected virtual void OnAbort(AbortEventArgs e)
        {
            EventHandler<AbortEventArgs> handler = Abort;
            if (handler != null)
            {
                handler(this, e);
            }
        }



        public event EventHandler<DoneEventArgs> Done;
		/// <summary>
		/// Remote mode ends the shell before raising Done. It sends "exit", ignoring IOException;
		/// if the shell is still running, it detaches the handlers before Kill so the kill cannot
		/// raise a second Done through Exited. Pull errors are swallowed, so Done is raised even
		/// when output files are missing.
		/// </summary>
		protected virtual void OnDone(DoneEventArgs e)
        {
            if (remote)
            {
                try
                {
                    calibrationProcess.StandardInput.WriteLine("exit");
                }
                catch (IOException)
                { }
                if (!calibrationProcess.HasExited)
                {
                    calibrationProcess.ErrorDataReceived -= calibrationProcess_ErrorDataReceived;
                    calibrationProcess.OutputDataReceived -= calibrationProcess_OutputDataReceived;
                    calibrationProcess.Exited -= calibrationProcess_Exited;
                    calibrationProcess.Kill();
                }
                try
                {
                    pullOutputFiles();
                }
                catch (Exception)
                { }
            }

            EventHandler<DoneEventArgs> handler = Done;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Uses device paths from androidParams as sources and caller paths as targets; only fields
        /// the caller set are pulled.
        /// </summary>
        private void pullOutputFiles()
        {

            if (!string.IsNullOrEmpty(uiParams.OutputPath))
            {
                pullFileOrDir(androidParams.OutputPath, uiParams.OutputPath);
            }

            if (!string.IsNullOrEmpty(uiParams.BeforePath))
            {
                pullFileOrDir(androidParams.BeforePath, uiParams.BeforePath);
            }
        }

        /// <summary>
        /// An empty line acts as pressing Enter at the tool's prompts.
        /// </summary>
        internal void keyClicked()
        {
            calibrationProcess.StandardInput.WriteLine("");
        }
        internal void keyClicked(string message)
        {
            calibrationProcess.StandardInput.WriteLine(message);
        }

        /// <summary>
        /// Detaches the handlers before Kill so closing raises no Done. Any exception is ignored,
        /// and the field is set to null only if the process was still running.
        /// </summary>
        internal void closeProcess()
        {
            try
            {
                if (calibrationProcess != null && !calibrationProcess.HasExited)
                {
                    calibrationProcess.Exited -= calibrationProcess_Exited;
                    calibrationProcess.OutputDataReceived -= calibrationProcess_OutputDataReceived;
                    calibrationProcess.ErrorDataReceived -= calibrationProcess_ErrorDataReceived;
                    calibrationProcess.Kill();
                    calibrationProcess.WaitForExit();
                    calibrationProcess = null;
                }
            }
            catch (Exception) { }
        }

    }
}
