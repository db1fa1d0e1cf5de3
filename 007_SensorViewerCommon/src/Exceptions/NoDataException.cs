using System;

namespace SensorViewer.Common.Exceptions
{
    /// <summary>
    /// Represents exception for NO_DATA value
    /// </summary>
    public class NoDataException : Exception
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="message"></param>
        public NoDataException(string message) : base(message) { }
    }
}
