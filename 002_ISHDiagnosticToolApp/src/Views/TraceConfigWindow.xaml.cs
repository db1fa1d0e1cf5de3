namespace ISHDiagnosticTool.App.Views
{
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for TraceConfigWindow.xaml
    /// </summary>
    public partial class TraceConfigWindow : Window
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TraceConfigWindow" /> class.
        /// </summary>
        public TraceConfigWindow()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Number validation text box.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">A TextCompositionEventArgs.</param>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // A typed chunk is rejected whole if it holds any non-digit, e.g. "12" passes and "1a"
            // is dropped.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Check Bus address whether it conforms to the specification.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">A TextCompositionEventArgs.</param>
        private void BusAddressValidation(object sender, TextCompositionEventArgs e)
        {
            // Only hex digits are accepted, without a "0x" prefix, because the label shows the
            // prefix and BusAddress parses the text as base 16.
            Regex regex = new Regex("[^0-9a-fA-F]+");
            e.Handled = regex.IsMatch(e.Text);
        }
    }
}
