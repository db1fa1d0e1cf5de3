namespace ISHDiagnosticTool.App
{
    using System.Diagnostics;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows;
    using ISHDiagnosticTool.App.ViewModels;
    using ISHDiagnosticTool.App.Views;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region imported from dll
        /// <summary>
        /// SetLastError lets a failure of this call be read back through Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetDefaultDllDirectories(ulong flags);
        #endregion

        #region members
        /// <summary>
        /// Kept in a field so the owned single-instance mutex stays referenced for the window's
        /// lifetime.
        /// </summary>
        private Mutex mutex;

        private MainViewModel mainViewModel = new MainViewModel();
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindow" /> class.
        /// </summary>
        public MainWindow()
        {
            SetDefaultDllDirectories(0x00000800); /* restrict DLL search path to system folder only */

            bool createNew = true;
            string appName = Process.GetCurrentProcess().ProcessName;
            // Doubled braces are literal, so process "ISHDiagnosticTool.App" gives
            // "Global\{ISHDiagnosticTool.App}". The Global prefix makes the name visible across
            // all sessions.
            string uniqueAppName = string.Format("Global\\{{{0}}}", appName);
            this.mutex = new Mutex(true, uniqueAppName, out createNew);
            // Another instance already owns the name, so this one shuts down and skips building
            // the window.
            if (!createNew)
            {
                Application.Current.Shutdown();
                return;
            }

            InitializeComponent();

            this.DataContext = this.mainViewModel;

            // The trace reader loops for as long as its connection lasts, so it runs off the UI thread.
            System.Threading.Tasks.Task.Run(() => this.mainViewModel.InitializeTrace());
        }
    }
}
