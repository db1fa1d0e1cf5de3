using System.Windows;
using SensorViewer.App.ViewModels;

namespace SensorViewer.App
{
    /// <summary>
    /// Hosts the MainViewModel, gives it the event console and disposes it when closed, which
    /// flushes the CSV files.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly MainViewModel _mainViewModel;

        public MainWindow()
        {
            InitializeComponent();
            _mainViewModel = new MainViewModel { LogParagraphs = LogDocument.Blocks };
            DataContext = _mainViewModel;
            Closed += (sender, args) => _mainViewModel.Dispose();
        }

        private void AboutClick(object sender, RoutedEventArgs e)
        {
            new AboutWindow { Owner = this, DataContext = _mainViewModel.AboutWindowViewModel }.ShowDialog();
        }
    }
}
