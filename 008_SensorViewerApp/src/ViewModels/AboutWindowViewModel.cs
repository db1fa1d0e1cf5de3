using System.Reflection;

namespace SensorViewer.App.ViewModels
{
    /// <summary>
    /// Name and version of the running program, shown by the About window.
    /// </summary>
    public class AboutWindowViewModel
    {
        private readonly AssemblyName _assemblyName = Assembly.GetExecutingAssembly().GetName();

        public string ApplicationName => _assemblyName.Name;

        public string Version => _assemblyName.Version.ToString();
    }
}
