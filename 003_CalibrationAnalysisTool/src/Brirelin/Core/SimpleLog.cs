/*
 * Collects log events and copies each event's time into a TimeVector. Events[i] and
 * Time.Timestamps[i] therefore describe the same event, and a time can be looked up as an index
 * into Events.
 */
using System;
using System.Collections.Generic;

namespace Brirelin.Core
{
    /// <summary>
    /// Class that holds a bunch of events and can query them based on the time stamps
    /// </summary>
    public class SimpleLog
    {
        public List<LogEvent> Events { get; set; }
        public TimeVector Time { get;  set; }
        public string Name { get; set; }
        public SimpleLog()
        {
            this.Events = new List<LogEvent>();
            Time = new TimeVector();
        }

        public override string ToString()
        {
            return Name;
        }

        public void NewEvent(double time, string info)
        {
            NewEvent(time, info, "");
        }

        public void NewEvent(double time, string info, string title)
        {
            NewEvent(time, info, title, LogLevel.Medium);
        }

        /// <summary>
        /// Appends to both lists in the same call, which keeps them the same length. The binary
        /// search in GetNearestEvent assumes events arrive in ascending time order.
        /// </summary>
        public void NewEvent(double time, string info, string title, LogLevel level)
        {
            Events.Add(new LogEvent() { Time = time, Title = title, Info = info ,Level = level});
            Time.Timestamps.Add(time);
        }

        /// <summary>
        /// Returns the index of an event whose stamp equals time exactly. A time outside the
        /// first-to-last range gives -1. An in-range time with no exact match gives the negative
        /// bitwise complement of the next larger stamp's index, as List.BinarySearch does.
        /// </summary>
        public int GetNearestEvent(double time)
        {
            return Time.GetIndexFromTime(time);
        }


    }

    /// <summary>
    /// Single event class
    /// </summary>
    public class LogEvent
    {
        public double Time { get; set; }
        public string Title { get; set; }
        public string Info { get; set; }
        public LogLevel Level { get; set; }
        public override string ToString()
        {
            return "level:" + Level + " title:" + Title + " info:" + Info + " time:" + Time;
        }
    }
}
