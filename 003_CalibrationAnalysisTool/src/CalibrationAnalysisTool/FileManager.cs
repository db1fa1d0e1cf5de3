/*
 * Loads calibration logs and the per-model calibration file from XML and writes the per-model
 * calibration file and an Excel analysis report. readTable searches a folder for log files,
 * deserializes each one both as a motion Log and as an ALSLog, adds the accepted ones to a
 * CalibrationTable and computes its motion statistics. writeReportFile copies a template workbook
 * to the target path, then editReportFile fills the AnalysisReport sheet at fixed row positions
 * and writes log lines to the Logs sheet. Write failures are mostly reported through Logger and a
 * false result rather than thrown.
 */
using CalibrationAnalysisTool.Files;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace CalibrationAnalysisTool
{
    public class FileManager
    {

        /// <summary>
        /// Minimum used twice in readTable: first on the files matched by the pattern, then on the
        /// motion and ALS logs that parsed. It is separate from Global.MIN_POINTS.
        /// </summary>
        private static int MIN_POINTS = 3;


        // --------------------------------------- General Functions ---------------------------------------

        // Read Calibration Table from the xml files in the input path folder.
        public static CalibrationTable readTable(String inputDir, String fileName)
        {
            string[] xmlFiles = null;
            try
            {
                // AllDirectories includes matches in every subfolder; fileName is used as a
                // wildcard search pattern, not a literal name.
                xmlFiles = Directory.GetFiles(inputDir, fileName, SearchOption.AllDirectories);
            }
            catch (Exception e)
            {
                // A missing or inaccessible folder or a bad pattern is rethrown as a plain
                // Exception carrying only the original message.
                throw new Exception("Could not locate an input calibration log xml file. Reason: " + e.Message + " Please check the file name pattern and input path and try again");
            }

            int numMotionFiles = 0;
            int numAlsFiles = 0;
            int totalFiles = xmlFiles.Length;

            Logger.Instance.OnLogAdd(new AddLogEventArguments("Number of input calibration log xml files found to be processed:  " + totalFiles));

            // Checked on raw matches before any parsing, so two files fail here even if both would
            // be valid.
            if (totalFiles < MIN_POINTS)
            {
                throw new Exception("Not enough input calibration log xml files were found. Minimum number of valid input files is " + MIN_POINTS);
            }

            // These starting instances are replaced on every iteration; the table collects each
            // accepted log together with its file path.
            var logFile = new Log();
            var logALSFile = new ALSLog();
            var calTable = new CalibrationTable();

            /// Run on all xml files
            foreach (string file in xmlFiles)
            {
                // An exception from either parse or from Add lands in the catch, which logs a
                // warning; anything already added to the table for that file stays there.
                try
                {
                    // Deserilize Log xml file
                    logFile = readLogFile(file);

                    // Filter out not supported calibration types. this tool supports motion sensors and ALS
                    if (string.IsNullOrEmpty(logFile.type) || logFile.type == "MotionFull" || logFile.type == "NewMotionFull")
                    {
                        // A missing or empty Type attribute counts as a motion log, as do
                        // MotionFull and NewMotionFull.
                        Logger.Instance.OnLogAdd(new AddLogEventArguments(LogType.Info, "Adding motion sensors calibration log xml file: " + file));
                        calTable.Add(logFile, file);
                        numMotionFiles++;
                    }
                    else if (logFile.type.ToUpper() != "ALS")
                    {
                        // Types that are neither motion nor ALS are warned about, but the ALS
                        // parse below still runs on the same file.
                        Logger.Instance.OnLogAdd(new AddLogEventArguments(LogType.Warning,
                            "Excluding invalid input calibration log xml file: " + file + ". This calibration type is not supported by the Analysis Tool"));
                    }

                    // Deserilize ALS Log xml file
                    logALSFile = readALSLogFile(file);
                    // The comparison uppercases the type, so als or Als are accepted too.
                    if (!string.IsNullOrEmpty(logALSFile.type) && logALSFile.type.ToUpper() == "ALS")
                    {
                        Logger.Instance.OnLogAdd(new AddLogEventArguments(LogType.Info, "Adding ALS calibration log xml file: " + file));
                        calTable.Add(logALSFile, file);
                        numAlsFiles++;
                    }
                }
                catch (Exception)
                {
                    Logger.Instance.OnLogAdd(new AddLogEventArguments(LogType.Warning, "Excluding invalid calibration log xml file: " + file));
                }
            }

            // No enough logs
            if (numMotionFiles < MIN_POINTS && numAlsFiles < MIN_POINTS)
            {
                // The run fails only when both kinds fall short: 5 motion logs and 1 ALS log pass,
                // while 2 and 2 throw.
                throw new Exception("Not enough valid input calibration log files were found. Minimum number of valid files is " + MIN_POINTS +
                    ". (Note that valid input should be the result from 7-step or full-rotation or ALS calibration process)");
            }

            // Calculate stat for all sensors param.
            if (numMotionFiles > 0)
            {
                // These four statistics are computed only when at least one motion log was added;
                // an ALS-only run returns the table without them.
                calTable.GyroAccel.calcStat();
                calTable.GyroMag.calcStat();
                calTable.DipAngle.calcStat();
                calTable.DipAngle2.calcStat();
            }
            return calTable;
        }


        /// <summary>
        ///  read Log file from input path.
        /// </summary>
        /// <param name="path"> path of xml file </param>
        /// <returns>Log class obj</returns>
        private static Log readLogFile(string path)
        {
            // Deseializing log file
            var logFile = new Log();
            // A file whose root element is not Log makes Deserialize throw, which readTable
            // catches and turns into a warning.
            var log = new XmlSerializer(typeof(Log));
            var sr = new StreamReader(path);
            return ((Log)log.Deserialize(sr));
        }

        /// <summary>
        /// Deseializing ALS log file
        /// </summary>
        /// <param name="path"> path of xml file </param>
        /// <returns>Als Log class obj</returns>
        private static ALSLog readALSLogFile(string path)
        {
            // Deseializing log file
            var logFile = new ALSLog();
            var log = new XmlSerializer(typeof(ALSLog));
            var sr = new StreamReader(path);
            return ((ALSLog)log.Deserialize(sr));
        }

        /// <summary>
        /// Deseializing Calibration file
        /// </summary>
        /// <param name="path"> path of xml file</param>
        /// <returns>StaticCalibration xml file structure object</returns>
        public static StaticCalibration readCalibrationFile(string path)
        {
            // Deseializing log file
            var logFile = new StaticCalibration();
            // The root element name is overridden to ISS, the same override writeCalibrationFile
            // uses, so a file written there reads back here.
            var log = new XmlSerializer(typeof(StaticCalibration), new XmlRootAttribute("ISS"));
            var sr = new StreamReader(path);
            return ((StaticCalibration)log.Deserialize(sr));
        }

        /// <summary>
        /// Check if the final analyzing output already Exist.
        /// </summary>
        /// <param name="calibrationPath"> Path of the calibration file.</param>
        /// <param name="reportPath">Path of the analysis report file.</param>
        /// <returns></returns>
        public static bool isValidOutput(string calibrationPath, string reportPath)
        {
            // Only prompts when at least one target exists; answering Yes, or no target existing,
            // both return true.
            if (File.Exists(calibrationPath) || File.Exists(reportPath))
            {
                var input = System.Windows.MessageBox.Show("One or more per-model calibration file or analysis report already exist in output folder, " +
                    "Are you sure you want to replace them?", "Files exist", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning);
                if (input == System.Windows.MessageBoxResult.No)
                {
                    return false;
                }
                return true;
            }
            return true;
        }

        /// <summary>
        /// Write the calibration file at the path
        /// </summary>
        /// <param name="path"> Path of calibration file.</param>
        /// <param name="data">All calibration info.</param>
        /// <returns>True - success \ False - Failed</returns>
        public static bool writeCalibrationFile(string path, StaticCalibration data)
        {
            bool valid = true;
            try
            {
                var log = new XmlSerializer(typeof(StaticCalibration), new XmlRootAttribute("ISS"));
                using (var sw = new StreamWriter(path))
                {
                    // The using block closes the writer even if Serialize throws; a failure is
                    // logged and returns false, leaving whatever was already written at path.
                    log.Serialize(sw, data);
                }
            }
            catch(Exception e)
            {
                valid = false;
                Logger.Instance.OnLogAdd(new AddLogEventArguments(LogType.Error, "Failed to save per-model calibration file. Reason: " +
                    e.Message + e.Message));

            }
            return valid;
        }

        /// <summary>
        /// Write report file at the path.
        /// </summary>
        /// <param name="path">Path of report xlsx file.</param>
        /// <param name="report">Report object built in CalibrationLogicManager</param>
        /// <param name="logs"> All logs to print at log page</param>
        /// <returns>True - success \ False - Failed</returns>
        public static bool writeReportFile(string path, Report report, List<LogItem> logs)
        {
            bool valid = true;
            try
            {
                // An exception while gathering report data also reaches the outer handler, which
                // deletes any existing file at path.
                var generalData = report.GetGeneralData();
                var virtualSensors = report.GetVirtualSensors().OrderBy(x => x.Sensor).ToList();
                // Each OrderBy re-sorts the whole list and LINQ's sort is stable, so the last key
                // dominates: rows end up sorted by Sensor, then Parameter, then Axis.
                var sensors = report.GetSensors().OrderBy(x => x.Axis).OrderBy(x => x.Parameter).OrderBy(x => x.Sensor).ToList();
                try
                {
                    // The template is looked up relative to the current working directory and
                    // replaces any existing file at path.
                    File.Copy("AnalysisReport_Template.xlsx", path, true);
                }
                catch (Exception e)
                {
                    valid = false;
                    // A missing template is logged and editing is skipped; any other copy failure
                    // is rethrown to the outer handler, which logs it and deletes path.
                    if(!File.Exists("AnalysisReport_Template.xlsx"))
                    {
                        Logger.Instance.OnLogAdd(new AddLogEventArguments(LogType.Error,
                        "Failed to save analysis report file. Please make sure AnalysisReport_Template.xlsx file exists in tool's folder."));
                    }
                    else
                    {
                        throw e;
                    }
                }
                if (valid)
                {
                    try
                    {
                        // Edits the copied file in place, so the template itself is never
                        // modified.
                        editReportFile(path, generalData, virtualSensors, sensors, logs);
                    }
                    catch (Exception)
                    {
                        valid = false;
                        // Any editing failure is blamed either on a missing OpenXml assembly in
                        // the working directory or on the Excel version; the exception text is not
                        // logged and the partly edited file stays at path.
                        if(!File.Exists("DocumentFormat.OpenXml.dll"))
                        {
                            Logger.Instance.OnLogAdd(new AddLogEventArguments(LogType.Error,
                        "Failed to save analysis report file. Please make sure DocumentFormat.OpenXml.dll file exists in tool's folder."));
                        }
                        else
                        {
                            Logger.Instance.OnLogAdd(new AddLogEventArguments(LogType.Error,
                            "Failed to save analysis report file. Please make sure your Excel is up to date."));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                valid = false;
                Logger.Instance.OnLogAdd(new AddLogEventArguments(LogType.Error, "Failed to save analysis report file. Reason: " + e.Message + e.Message));
                try
                {
                    // Deleting is best-effort; a failure here is swallowed so the method still
                    // returns false.
                    File.Delete(path);
                }
                catch (Exception) { }
            }
            return valid;
        }

        /// <summary>
        /// edit report file with new report data.
        /// </summary>
        /// <param name="path">Path of report xlsx file.</param>
        /// <param name="generalData"> General data for top of the page.</param>
        /// <param name="virtualSensors"> Filtered List of virtual sensors.</param>
        /// <param name="sensors">Filtered List of axis sensors.</param>
        /// <param name="logs"> All logs to print at log page</param>
        private static void editReportFile(string path, GeneralData generalData,
                                            List<AlgPerf> virtualSensors, List<Data> sensors, List<LogItem> logs)
        {
            // Opened writable; the package is closed when the using block ends, after both sheets
            // have been saved.
            using (SpreadsheetDocument spreadSheet = SpreadsheetDocument.Open(path, true))
            {
                // Sheets are found by name, so the template must contain sheets named
                // AnalysisReport and Logs.
                var worksheetPart = XLHelper.GetWorksheetPartByName(spreadSheet, "AnalysisReport");

                editGeneralData(worksheetPart, generalData);
                editVirtualSensorsData(worksheetPart, virtualSensors);
                editSensorsData(worksheetPart, sensors);

                worksheetPart.Worksheet.Save();

                var logperSheetPart = XLHelper.GetWorksheetPartByName(spreadSheet, "Logs");

                SheetData logSheetData = logperSheetPart.Worksheet.GetFirstChild<SheetData>();

                // addLogs picks styles numStyles-5 to numStyles-1, so the count returned here must
                // be at least five.
                var numStyles = XLHelper.AddStyles(spreadSheet.WorkbookPart.WorkbookStylesPart);

                addLogs(logSheetData, logs, numStyles);

                logperSheetPart.Worksheet.Save();

            }
        }

        /// <summary>
        /// edit upper part in page.
        /// </summary>
        /// <param name="reportWorksheetPart">handle for report page</param>
        /// <param name="generalData"> data for report's header. </param>
        private static void editGeneralData(WorksheetPart reportWorksheetPart, GeneralData generalData)
        {
            // Header values go to fixed template cells E4, H6, M8 and B12; moving them in the
            // template means changing these coordinates.
            XLHelper.UpdateCell(reportWorksheetPart.Worksheet, 4, "E", generalData.Date.ToString(), CellValues.String);
            XLHelper.UpdateCell(reportWorksheetPart.Worksheet, 6, "H", generalData.Version.ToString(""), CellValues.String);
            XLHelper.UpdateCell(reportWorksheetPart.Worksheet, 8, "M", generalData.ManDate.ToString(), CellValues.String);
            XLHelper.UpdateCell(reportWorksheetPart.Worksheet, 12, "B", generalData.Answer.ToString(""), CellValues.String);
        }

        /// <summary>
        /// edit virtual sensors part of the page
        /// </summary>
        /// <param name="reportWorksheetPart">handle for report page</param>
        /// <param name="virtualSensors"> data for virtual sensors part (filters) </param>
        private static void editVirtualSensorsData(WorksheetPart reportWorksheetPart, List<AlgPerf> virtualSensors)
        {
            // The template reserves seven virtual sensor rows, 18 to 24. Three sensors fill rows
            // 18 to 20, and the second loop removes rows 21 to 24.
            int rowStart = 18;
            for (int i = 0; i < virtualSensors.Count; i++)
            {
                // Text fields are written as String cells and the average and deviation as Number
                // cells.
                Row row = XLHelper.GetRow(reportWorksheetPart.Worksheet, rowStart + i);
                XLHelper.UpdateCell(reportWorksheetPart.Worksheet, row, "B", virtualSensors[i].Sensor.ToString(""), CellValues.String);
                XLHelper.UpdateCell(reportWorksheetPart.Worksheet, row, "I", virtualSensors[i].Parameter.ToString(""), CellValues.String);
                XLHelper.UpdateCell(reportWorksheetPart.Worksheet, row, "P", virtualSensors[i].Unit.ToString(""), CellValues.String);
                XLHelper.UpdateCell(reportWorksheetPart.Worksheet, row, "R", virtualSensors[i].Average.ToString(0d), CellValues.Number);
                XLHelper.UpdateCell(reportWorksheetPart.Worksheet, row, "U", virtualSensors[i].Stdv.ToString(0d), CellValues.Number);
            }
            for (int i = virtualSensors.Count; i < 7; i++)
            {
                XLHelper.RemoveRow(reportWorksheetPart.Worksheet, rowStart + i);
            }
        }

        /// <summary>
        /// edit main sensors part in the page.
        /// </summary>
        /// <param name="reportWorksheetPart">handle for report page</param>
        /// <param name="sensors"> data for sensors part (filters) </param>
        private static void editSensorsData(WorksheetPart reportWorksheetPart, List<Data> sensors)
        {
            int rowStart = 32;            // First row that the data will be written
            Row row = null;
            // Takes the sheet's first MergeCells element; First throws if the template has none.
            var mergeCells = reportWorksheetPart.Worksheet.Elements<MergeCells>().First();

            // Sort values
            sensors = sensors.OrderBy(x => x.Axis).OrderBy(x => x.Parameter).OrderBy(x => x.Sensor).ToList();

            // Write values
            for (int i = 0; i < sensors.Count; i++)
            {
                row = XLHelper.GetRow(reportWorksheetPart.Worksheet, rowStart + i);

                XLHelper.UpdateCell(reportWorksheetPart.Worksheet, row, "C", sensors[i].Sensor.ToString(""), CellValues.String);
                // A count whose formatted text is -1 is shown as N/A; pass and fail counts are
                // written as text, not numbers.
                XLHelper.UpdateCell(reportWorksheetPart.Worksheet, row, "F", sensors[i].Passing.ToString(0d) == "-1" ? "N/A" : sensors[i].Passing.ToString(0d), CellValues.String);
                XLHelper.UpdateCell(reportWorksheetPart.Worksheet, row, "J", sensors[i].Failing.ToString(0d) == "-1" ? "N/A" : sensors[i].Failing.ToString(0d), CellValues.String);
                XLHelper.UpdateCell(reportWorksheetPart.Worksheet, row, "N", sensors[i].Parameter.ToString(""), CellValues.String);
                XLHelper.UpdateCell(reportWorksheetPart.Worksheet, row, "Q", sensors[i].Unit.ToString(""), CellValues.String);
                XLHelper.UpdateCell(reportWorksheetPart.Worksheet, row, "S", sensors[i].Axis.ToString(""), CellValues.String);
                // Percentile columns run AC, AD, then AF to AJ; AE is skipped.
                XLHelper.UpdateCell(reportWorksheetPart.Worksheet, row, "V", sensors[i].Average.ToString(0d), CellValues.Number);
                XLHelper.UpdateCell(reportWorksheetPart.Worksheet, row, "AA", sensors[i].Stdv.ToString(0d), CellValues.Number);
                XLHelper.UpdateCell(reportWorksheetPart.Worksheet, row, "AB", sensors[i].Outliers.ToString(0d), CellValues.Number);
                XLHelper.UpdateCell(reportWorksheetPart.Worksheet, row, "AC", sensors[i].onePer.ToString(0d), CellValues.Number);
                XLHelper.UpdateCell(reportWorksheetPart.Worksheet, row, "AD", sensors[i].tenPer.ToString(0d), CellValues.Number);
                XLHelper.UpdateCell(reportWorksheetPart.Worksheet, row, "AF", sensors[i].twentyFivePer.ToString(0d), CellValues.Number);
                XLHelper.UpdateCell(reportWorksheetPart.Worksheet, row, "AG", sensors[i].fiftyPer.ToString(0d), CellValues.Number);
                XLHelper.UpdateCell(reportWorksheetPart.Worksheet, row, "AH", sensors[i].sevenFivePer.ToString(0d), CellValues.Number);
                XLHelper.UpdateCell(reportWorksheetPart.Worksheet, row, "AI", sensors[i].ninetyPer.ToString(0d), CellValues.Number);
                XLHelper.UpdateCell(reportWorksheetPart.Worksheet, row, "AJ", sensors[i].nineNinePer.ToString(0d), CellValues.Number);
            }

            // Remove Unused Rows
            for (int i = sensors.Count; i < 62; i++)
            {
                // The template holds 62 sensor rows from row 32, and unused ones are removed: 10
                // sensors keep rows 32 to 41 and remove rows 42 to 93.
                XLHelper.RemoveRow(reportWorksheetPart.Worksheet, rowStart + i);
            }
            if(sensors.Count == 0)
            {
                // With no sensors, the four rows just above the table, 31 down to 28, are removed
                // as well.
                for(int i = 1; i < 5; i++)            // remove 4 lines from top
                {
                    XLHelper.RemoveRow(reportWorksheetPart.Worksheet, rowStart - i);
                }
            }

            // Merge Cells of Sensor Name
            int sameSensorFirstRow = rowStart;
            int lastRow = 0;
            int sameParamFirstRow = rowStart;
            int lastRowParam = 0;
            // Walks adjacent rows, relying on the sort so that equal names are contiguous. A
            // Sensor change closes both the sensor group and the parameter group, while a
            // Parameter change closes only the parameter group; one-row groups are never merged.
            // For A/p, A/p, B/q, i=2 merges rows 32 to 33 for both and starts new groups at 34.
            for (int i = 1; i < sensors.Count; i++)
            {
                lastRow = rowStart + i;
                lastRowParam = rowStart + i;
                if (sensors[i].Sensor != sensors[i - 1].Sensor)
                {
                    if (sameSensorFirstRow != lastRow - 1)
                    {
                        editSensorsData_MergeCellsBySensor(mergeCells, sameSensorFirstRow, lastRow - 1);
                    }
                    sameSensorFirstRow = lastRow;

                    if (sameParamFirstRow != lastRowParam - 1)
                    {
                        editSensorsData_MergeCellsByParameter(mergeCells, sameParamFirstRow, lastRowParam - 1);
                    }
                    sameParamFirstRow = lastRowParam;
                }
                else if (sensors[i].Parameter != sensors[i - 1].Parameter)
                {
                    if (sameParamFirstRow != lastRowParam - 1)
                    {
                        editSensorsData_MergeCellsByParameter(mergeCells, sameParamFirstRow, lastRowParam - 1);
                    }
                    sameParamFirstRow = lastRowParam;
                }
            }
            // Closes the final groups after the loop; lastRow stays 0 with fewer than two sensors,
            // so nothing is merged then.
            if (lastRow > 0 && sameSensorFirstRow != lastRow)
            {
                editSensorsData_MergeCellsBySensor(mergeCells, sameSensorFirstRow, lastRow);
            }
            if (lastRowParam > 0 && sameParamFirstRow != lastRowParam)
            {
                editSensorsData_MergeCellsByParameter(mergeCells, sameParamFirstRow, lastRowParam);
            }

        }



        /// <summary>
        /// Sensor part requires to merge cells for same sensor.
        /// </summary>
        /// <param name="mergeCells">Handle to merge.</param>
        /// <param name="firstRow">Start of rows to merge.</param>
        /// <param name="lastRow">End of rows to merge</param>
        private static void editSensorsData_MergeCellsBySensor(MergeCells mergeCells, int firstRow, int lastRow)
        {
            // Merges the sensor name, passing and failing columns across the group's rows.
            XLHelper.MergeCells(mergeCells, "C", firstRow, "E", lastRow);
            XLHelper.MergeCells(mergeCells, "F", firstRow, "I", lastRow);
            XLHelper.MergeCells(mergeCells, "J", firstRow, "M", lastRow);
        }

        /// <summary>
        /// Sensor part requires to merge cells for same Param (parm and unit).
        /// </summary>
        /// <param name="mergeCells">Handle to merge.</param>
        /// <param name="firstRow">Start of rows to merge.</param>
        /// <param name="lastRow">End of rows to merge</param>
        private static void editSensorsData_MergeCellsByParameter(MergeCells mergeCells, int firstRow, int lastRow)
        {
            // Merges the parameter and unit columns; the axis column S stays per row.
            XLHelper.MergeCells(mergeCells, "N", firstRow, "P", lastRow);
            XLHelper.MergeCells(mergeCells, "Q", firstRow, "R", lastRow);
        }

        /// <summary>
        /// Add all logs info into logs page.
        /// </summary>
        /// <param name="reportSheetData"> Row data handle.</param>
        /// <param name="logs"> Logs</param>
        /// <param name="numStyles"> Num style in css page.</param>
        private static void addLogs(SheetData reportSheetData, List<LogItem> logs, uint numStyles)
        {
            for (int i = 0; i < logs.Count; i++)
            {
                uint currStyle;
                // Brushes are compared by reference, so only the shared Brushes instances match;
                // any other brush, even one of the same color, gets the last style. With 12
                // styles, a Red line gets style 8.
                if (logs[i].Clr == System.Windows.Media.Brushes.SandyBrown)
                {
                    currStyle = numStyles - 5;
                }
                else if (logs[i].Clr == System.Windows.Media.Brushes.Red)
                {
                    currStyle = numStyles - 4;
                }
                else if (logs[i].Clr == System.Windows.Media.Brushes.Green)
                {
                    currStyle = numStyles - 3;
                }
                else if (logs[i].Clr == System.Windows.Media.Brushes.Blue)
                {
                    currStyle = numStyles - 2;
                }
                else
                {
                    currStyle = numStyles - 1;
                }
                // One row per log item in column A, starting at row 1 and keeping list order.
                XLHelper.AddRow(reportSheetData, i + 1, "A", logs[i].Msg, currStyle);
            }
        }
    }
}
