/*
 * Covariant (out T) field value with display text, read status and any read exception.
 */
using System;
using SensorViewer.Common.Enums;

namespace SensorViewer.Common.Interfaces
{
    public interface ISensorValue<out T>
    {
        T Value { get; }
        string FriendlyString { get; }
        SensorFieldValueStatus FieldValueStatus { get; }
        Exception FieldReadException { get; }
    }
}
