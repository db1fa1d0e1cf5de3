using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;
using SensorViewer.CLI.CliManagement;
using SensorViewer.Common;

namespace SensorViewer.App
{
    /// <summary>
    /// With arguments runs the CLI, which touches no WPF type; with none opens the main window.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            // SensorDataLogger formats its timestamps with this culture's full pattern, here the one
            // PelteRex.CommonResources' SensorDataFile writes by default and reads back to the millisecond.
            var culture = (CultureInfo)CultureInfo.CurrentCulture.Clone();
            culture.DateTimeFormat.FullDateTimePattern = "dd-MMM-yy HH:mm:ss.fff";
            CultureInfo.DefaultThreadCurrentCulture = culture;
            return args.Length > 0 ? RunCli(args) : RunGui();
        }

        /// <summary>
        /// Help gives 0, and a wrong argument or a failed load 1; the parser has already printed the
        /// help and its errors.
        /// </summary>
        public static int RunCli(string[] args)
        {
            ParsedArgs parsedArgs;
            try
            {
                parsedArgs = new Parser().Parse(args);
            }
            catch (ParserHelpException)
            {
                return 0;
            }
            catch (ParserArgumentException)
            {
                return 1;
            }
            using (var cliManager = new CliManager())
            {
                try
                {
                    cliManager.Run(parsedArgs);
                }
                catch (AggregateException e)
                {
                    // A failed load: the API this machine lacks or a config file that is not XML.
                    Console.WriteLine(e.InnerException.Message);
                    return 1;
                }
            }
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int RunGui()
        {
            var application = new Application();
            GlobalSynchronizationContext.InterfaceSynchronizationContext = new DispatcherSynchronizationContext(application.Dispatcher);
            // The window is made inside the dispatcher loop, so the view models' awaits resume on it.
            application.Startup += (sender, e) => new MainWindow().Show();
            return application.Run();
        }
    }
}
