using System;
using System.Windows.Controls;

namespace ISHDiagnosticTool.App.Controls
{
    /// <summary>
    /// Automatically scroll TextBox
    /// </summary>
    public class AutoScrollTextBox : TextBox
    {
        /// <summary>
        /// lock the operation
        /// </summary>
        private object lockObject = new object();

        /// <summary>
        /// Do something when TextBox initialized
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            this.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            this.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
        }

        /// <summary>
        /// Need scroll to end when a trace message comes
        /// </summary>
        /// <param name="e">TextChanged event arguments</param>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            try
            {
                lock (this.lockObject)
                {
                    base.OnTextChanged(e);
                    // Moving the caret to the end keeps the view following newly added trace text.
                    this.CaretIndex = this.Text.Length;
                    this.ScrollToEnd();
                }
            }
            catch
            {
            }
        }
    }
}
