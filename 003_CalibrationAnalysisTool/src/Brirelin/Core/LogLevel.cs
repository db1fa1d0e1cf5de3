/*
 * Three log levels, numbered so that High = 0 sorts first and Low = 2 sorts last.
 */
using System.Media;

namespace Brirelin.Core
{
    public enum LogLevel
    {
        High = 0,
        Medium = 1,
        Low = 2
    }
}
