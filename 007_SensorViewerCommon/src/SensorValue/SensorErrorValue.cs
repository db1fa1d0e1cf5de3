/*
 * Stands in for a field whose read threw. It keeps the exception, always reports the Exception
 * status, refuses to yield a value, and turns the exception message into display text.
 */
using System;
using SensorViewer.Common.Enums;
using SensorViewer.Common.Interfaces;

namespace SensorViewer.Common.SensorValue
{
    /// <summary>
    /// Represents an unknown (errounous) sensor value.
    /// </summary>
    public sealed class SensorErrorValue : ISensorValue<object>
    {
        public SensorErrorValue(Exception exception)
        {
            FieldReadException = exception;
        }

        public SensorFieldValueStatus FieldValueStatus
        {
            get { return SensorFieldValueStatus.Exception; }
        }

        /// <summary>
        /// The exception that is thrown through the read attempt of the field.
        /// </summary>
        public Exception FieldReadException { get; private set; }

        public object Value
        {
            // Reading Value always throws InvalidOperationException with the read failure as its
            // inner exception, so callers must check FieldValueStatus before touching Value.
            get { throw new InvalidOperationException(GetErrorMessage(), FieldReadException); }
        }

        private string GetErrorMessage()
        {
            return string.Format("The field read failed. Error message:{0}", FieldReadException.Message);
        }

        public string FriendlyString
        {
            // Builds the same text as GetErrorMessage, and ToString returns it too.
            get { return string.Format("The field read failed. Error message:{0}", FieldReadException.Message); }
        }

        public override string ToString()
        {
            return FriendlyString;
        }
    }
}
