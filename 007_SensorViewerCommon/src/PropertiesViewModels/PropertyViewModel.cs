using System;
using WpfResources.Utils;

namespace SensorViewer.Common.PropertiesViewModels
{
    /// <summary>
    /// Represents base class for other property view models
    /// </summary>
    public abstract class PropertyViewModel : BaseViewModel
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="name">Property's name</param>
        protected PropertyViewModel(string name)
            : this(name, null) { }

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="name">Property's name</param>
        /// <param name="ex">Exception that happened during getting/setting property</param>
        protected PropertyViewModel(string name, Exception ex)
        {
            // Set once here; both properties have private setters and never change afterwards.
            Name = name;
            // Null means the property was read without error.
            Exception = ex;
        }

        /// <summary>
        /// Displayed property's name
        /// </summary>
        public string Name { get; private set; }
        /// <summary>
        /// Exception that happened during getting of property
        /// </summary>
        public Exception Exception { get; private set; }
        /// <summary>
        /// String value of property
        /// </summary>
        public abstract string ValueAsString { get; }
    }
}
