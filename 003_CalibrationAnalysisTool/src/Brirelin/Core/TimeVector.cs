using Brirelin.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brirelin.Core
{
    /// <summary>
    /// This class is a list that holds timestamps 
    /// (currently assuming seconds as unit) for faster access of data
    /// </summary>
    public class TimeVector
    {
        public static readonly string[] TIME_STRINGS = new string[] { "time" };
        public List<double> Timestamps { get; set; }
        public TimeVector()
        {
            Timestamps = new List<double>();
        }

        public double this[int index]
        {
            get { return Timestamps[index]; }
            set { Timestamps[index] = value; }
        }

        /// <summary>
        /// Assumes the timestamps are ascending; only the first and last are compared.
        /// </summary>
        public bool isInRange(double time)
        {
            if (Timestamps.Count == 0)
            {
                return false;
            }
            if (time < Timestamps[0] || Timestamps[Timestamps.Count - 1] < time)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Return the exact index of the timestamp that is equal to the value passed (in seconds) otherwise a negative number
        /// </summary>
        public int GetIndexFromTime(double time)
        {
            if (!isInRange(time))
            {
                return -1;
            }
            // Needs ascending timestamps. A missing time gives the bitwise complement of the
            // insertion point, which is negative; -1 means outside the range.
            return Timestamps.BinarySearch(time);
        }

        public List<double> getDiff()
        {
            return ListUtils.getDiff(Timestamps);
        }

        public int count()
        {
            return Timestamps.Count();
        }

        public void removeAt(int number)
        {
            Timestamps.RemoveAt(number);
        }
    }
}
