/*
 * Runs the analysis in a fixed order: read the calibration table, compute per-model values, write
 * the per-model calibration file, collect report rows and algorithm performance, then log issues.
 * Any exception along the way is logged as an error, and start returns false. getReport relies on
 * the table and lists that a successful start left behind.
 */
using Brirelin.Core;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CalibrationAnalysisTool
{
    internal class LogicLayer
    {
        private string InputPath;
        private string FileName;
        private string OutputFile;
        private CalibrationTable table;
        private List<Data> ReportSensors;
        private List<AlgPerf> ReportAlgs;

        public LogicLayer(string InputPath, string FileName, string OutputFile)
        {
            this.InputPath = InputPath;
            this.FileName = FileName;
            this.OutputFile = OutputFile;
            ReportSensors = new List<Data>();
            ReportAlgs = new List<AlgPerf>();
        }

        /// <summary>
        /// removeSigma goes unchanged to FindPerModel.
        /// </summary>
        internal bool start(double removeSigma)
        {
            try
            {
                Logger.Instance.OnLogAdd(new AddLogEventArguments("Collecting calibration log xml files to be processed: " + FileName + " in:\n" + InputPath));

                table = FileManager.readTable(InputPath, FileName);

                Logger.Instance.OnLogAdd(new AddLogEventArguments("Analyzing files"));

                // convert data in struc
                table.FindPerModel(removeSigma);

                StaticCalibration xmlCalibration = table.PerModelPublish();

                // A failed write only skips the success message. The analysis goes on.
                if (FileManager.writeCalibrationFile(OutputFile, xmlCalibration))
                {
                    Logger.Instance.OnLogAdd((new AddLogEventArguments("Saved per-model calibration file to " + OutputFile)));
                }

                // extract data for the report
                ReportSensors = table.FindDataToReport();
                ReportAlgs = table.FindSensorPerformance();

                //report the issues found
                table.ReportIssues();

                Logger.Instance.OnLogAdd(new AddLogEventArguments("Creating analysis report..."));

                if (Global.debug)
                {
                    // The debug copy is written next to the input files.
                    table.saveXML(InputPath + "\\temp_new.xml");
                }
            }
            catch (Exception exep)
            {
                Logger.Instance.OnLogAdd(new AddLogEventArguments(LogType.Error, exep.Message));
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Needs start to have set the table first. Each call builds a new Report, which appends
        /// its rows to the same ReportSensors list and converts the table's accelerometer units.
        /// </summary>
        internal Report getReport()
        {
            var ret = table.getReport(ReportSensors, ReportAlgs);
            ret.CheckLimits();
            return ret;
        }
    }
}
