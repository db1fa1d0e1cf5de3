/*
 * Accumulates running totals (sample count, weighted sum, weighted sum of squares and total
 * weight) so mean, variance and standard deviation come out without keeping the samples. The
 * constructors and AddData add to the totals, and Merge combines two accumulators. The static
 * helpers either wrap a single array in a throwaway instance or sort it for the median and
 * percentiles.
 */
using System;
using System.Linq;
using Brirelin.MathUtils;

namespace Brirelin.MathUtils
{
    public class Statistics
    {
        /// <summary>
        /// length counts samples while TotalWeight sums their weights. Unweighted samples weigh 1
        /// each, so the two agree until weights are used.
        /// </summary>
        public Int32 length;
        public double sum;
        public double SquareSum;
        public double TotalWeight;

        public Statistics()
        {
            this.length = 0;
            this.sum = 0;
            this.SquareSum = 0;
            this.TotalWeight = 0;
        }
        /// <summary>
        /// Call StdDev to get the standard deviation from all the values added so far
        /// </summary>
        /// <param name="values"></param>
        public Statistics(double[] values)
        {
            this.length = values.Length;
            for (int i = 0; i < length; i++)
            {
                this.sum += values[i];
                this.SquareSum += (values[i] * values[i]);

                // Stops accumulating once the squares near overflow. Later values are left out of
                // sum and SquareSum, while length and TotalWeight still count them.
                if (SquareSum > double.MaxValue / 2)//some arbitrary large number that seems to work for many ranges
                {
                    break;
                }
            }
            this.TotalWeight = values.Length;
        }
        /// <summary>
        ///  Same as above, but with a weight vector
        /// </summary>
        /// <param name="values"></param>
        /// <param name="weight"></param>
        public Statistics(double[] values, double[] weight)
        {
            // Arrays of different lengths are ignored, which leaves every total at 0.
            if (values.Length == weight.Length)
            {
                this.length = values.Length;
                for (int i = 0; i < length; i++)
                {
                    this.sum += values[i] * weight[i];
                    this.SquareSum += (values[i] * values[i]) * weight[i];
                    this.TotalWeight += weight[i];
                }
            }
        }

        /// <summary>
        /// Adds to the existing totals. As in the constructor, arrays of different lengths add
        /// nothing.
        /// </summary>
        public void AddData(double[] values, double[] weight)
        {
            if (values.Length == weight.Length)
            {
                this.length += values.Length;
                for (int i = 0; i < values.Length; i++)
                {
                    this.sum += values[i] * weight[i];
                    this.SquareSum += (values[i] * values[i]) * weight[i];
                    this.TotalWeight += weight[i];
                }
            }
        }

        public void AddData(double[] values)
        {
            this.length += values.Length;
            for (int i = 0; i < values.Length; i++)
            {
                this.sum += values[i];
                this.SquareSum += (values[i] * values[i]);
            }
            // Each unweighted sample adds a weight of 1 to TotalWeight.
            this.TotalWeight += values.Length;
        }

        /// <summary>
        /// Overwrites this accumulator with the combined totals of statA and statB, discarding
        /// whatever it held before.
        /// </summary>
        public void Merge(Statistics statA, Statistics statB)
        {
            this.length = statA.length + statB.length;
            this.TotalWeight = statA.TotalWeight + statB.TotalWeight;
            this.sum = statA.sum + statB.sum;
            this.SquareSum = statA.SquareSum + statB.SquareSum;
        }

        public double WeightSum()
        {
            return this.TotalWeight;
        }

        public double Mean()
        {
            if (TotalWeight > 0)
            {
                return sum / TotalWeight;
            }
            return 0;
        }
        /// <summary>
        /// Computes the weighted E[x²] - mean². For 1, 2, 3 that is 14/3 - 4 = 2/3, the population
        /// variance rather than the n-1 form. Fewer than two samples give 0 whatever their weights.
        /// </summary>
        public double Variance()
        {
            if (length < 2)
            {
                return 0.0;
            }
            else
            {
                return (SquareSum / TotalWeight - Mean() * Mean());
            }
        }
        /// <summary>
        /// Rounding can leave Variance slightly negative, which makes Sqrt return NaN; that case is
        /// reported as 0.
        /// </summary>
        public double StdDev()
        {
            double stdev = Math.Sqrt(this.Variance());
            if (Double.IsNaN(stdev))
            {
                stdev = 0;
            }
            return stdev;
        }

        /// <summary>
        /// Sorts the caller's array in place. For example, {3,1,4,2} becomes {1,2,3,4} and the
        /// median is (2+3)/2 = 2.5. An empty array throws when indexed.
        /// </summary>
        public static double Median(double[] values)
        {
            int count = values.Length;
            Array.Sort(values);

            // if count is odd return the middle element, else return the average of the 2 middle elements
            if (count % 2 != 0)
            {
                return values[(int)Math.Floor(0.5 * count)];
            }
            else
            {
                return 0.5 * ((values[count / 2]) + (values[count / 2 - 1]));
            }
        }

        /// <summary>
        /// Nearest-rank percentile on the array, which is sorted in place. index = ceil(0.01*n*p),
        /// so with n = 10 and p = 50 the index is 5 and values[4] is returned. p must be above 0
        /// and at most 100 to keep index within 1..n, and an empty array returns null.
        /// </summary>
        public static double[] percentile(double[] values, double[] percent)
        {
            if (values.Count() > 0)
            {
                Array.Sort(values);

                int index;
                double[] result = new double[percent.Length];
                for (int i = 0; i < percent.Length; i++)
                {
                    index = (int)Math.Ceiling(0.01 * values.Length * percent[i]);
                    result[i] = values[index - 1];
                }
                return result;
            }
            else
            {
                return null;
            }
        }

        public static double percentile(double[] values, double percent)
        {
            return percentile(values, new double[] { percent })[0];
        }


        /// <summary>
        /// Each static helper builds a throwaway instance with the unweighted constructor, so the
        /// overflow cutoff there applies here too.
        /// </summary>
        public static double Mean(double[] data)
        {
            Statistics stat = new Statistics(data);
            return stat.Mean();
        }
        public static double Variance(double[] data)
        {
            Statistics stat = new Statistics(data);
            return stat.Variance();
        }
        public static double StdDev(double[] data)
        {
            Statistics stat = new Statistics(data);
            return stat.StdDev();
        }
    }
}
