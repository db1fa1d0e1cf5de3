/*
 * Runs one calibration analysis from the window's fields and saves its report, showing each
 * message the Logger raises in a list colored by log type. Run_Click checks the output paths,
 * clears the list, runs LogicLayer with the sigma value and, if the run succeeds, writes the
 * report together with the logged lines.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace CalibrationAnalysisTool
{
    /// <summary>
    /// One line of the log list and of the report's Logs sheet.
    /// </summary>
    public class LogItem
    {
        public string Msg { get; set; }
        public Brush Clr { get; set; }
    }

    public partial class MainWindow : Window
    {
        private ObservableCollection<LogItem> logs = new ObservableCollection<LogItem>();

        public MainWindow()
        {
            InitializeComponent();
            txtSigma.Text = Global.DEFAULT_REMOVE_SIGMA.ToString();
            lstLogs.ItemsSource = logs;
            // Each logged message is appended as it is raised, so the list grows during a run.
            Logger.Instance.AddLog += (sender, e) => logs.Add(new LogItem { Msg = e.LogMessage, Clr = LogBrush(e.LogType) });
        }

        private static Brush LogBrush(LogType type)
        {
            switch (type)
            {
                case LogType.Warning:
                    return Brushes.SandyBrown;
                case LogType.Error:
                    return Brushes.Red;
                case LogType.Success:
                    return Brushes.Green;
                case LogType.Final:
                    return Brushes.Blue;
                default:
                    return Brushes.Black;
            }
        }

        private void Run_Click(object sender, RoutedEventArgs e)
        {
            double sigma;
            // A value that does not parse as a number in the current culture falls back to the
            // default sigma instead of stopping the run.
            if (!double.TryParse(txtSigma.Text, out sigma))
            {
                sigma = Global.DEFAULT_REMOVE_SIGMA;
            }
            if (!FileManager.isValidOutput(txtOutput.Text, txtReport.Text))
            {
                return;
            }
            // The list is cleared only after validation passes, so a rejected run keeps the
            // previous log.
            logs.Clear();
            var logic = new LogicLayer(txtInput.Text, Global.LogfilePattern, txtOutput.Text);
            if (!logic.start(sigma))
            {
                return;
            }
            // ToList snapshots the lines logged so far, so the Final line logged after saving is
            // not in the report.
            if (FileManager.writeReportFile(txtReport.Text, logic.getReport(), logs.ToList()))
            {
                Logger.Instance.OnLogAdd(new AddLogEventArguments(LogType.Final, "Saved analysis report to " + txtReport.Text));
            }
        }
    }
}
