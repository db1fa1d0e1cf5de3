namespace ISHDiagnosticTool.App.ViewModels
{
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Declares a base class for the view model classes used in the application.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Occurs when property is changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the <see cref="BaseViewModel.PropertyChanged"/> event.
        /// </summary>
        /// <param name="propertyName">The name of the changed property.</param>
        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The null-conditional call reads the delegate once, so an unsubscribe on another
            // thread between check and call cannot cause a null dereference. A null name means all
            // properties.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
