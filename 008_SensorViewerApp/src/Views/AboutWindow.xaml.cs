/*
 * Code-behind that only loads the XAML; MainWindow supplies its DataContext.
 */
using System.Windows;

namespace SensorViewer.App
{
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
        }
    }
}
