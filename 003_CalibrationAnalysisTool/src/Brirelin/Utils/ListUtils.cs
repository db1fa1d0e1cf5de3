/*
 * Static helpers that pick list elements by runtime type, and that work with indices on lists of
 * doubles. The index helpers cover windows around an index, nearest-value lookup in a sorted list,
 * and two-step differences.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brirelin.Utils
{
    public class ListUtils
    {
        /// <summary>
        /// Needs the exact runtime type, so an instance of a subclass does not match; returns null
        /// if nothing matches.
        /// </summary>
        public static T GetFirstObjectFromType<T>(IEnumerable<T> instance_list, Type type) where T : class
        {
            foreach (T obj in instance_list)
            {
                if (obj.GetType() == type)
                {
                    return obj;
                }
            }
            return null;
        }
        /// <summary>
        /// Indices from index−radius to index+radius, clipped to the list. Count 5, index 1, radius
        /// 2 gives 0, 1, 2, 3; a negative radius gives an empty list.
        /// </summary>
        public static List<int> GetNearbyIndices(List<double> list, int index, int radius)
        {
            List<int> returnIndices = new List<int>();
            for (int i = -radius + index; i <= radius + index; i++)
            {
                if (i >= 0 && i < list.Count)
                {
                    returnIndices.Add(i);
                }
            }
            return returnIndices;
        }

        /// <summary>
        /// Returns every index, in ascending order, that holds the same value as the nearest one.
        /// For [1,2,2,2,5] and 2.1 the nearest index found is 3, and the result is [1,2,3]. An
        /// empty list gives [-1].
        /// </summary>
        public static List<int> GetNearestValueIndices(List<double> list, double val)
        {
            List<int> returnIndices = new List<int>();
            int index = GetNearestValueIndex(list, val);

            returnIndices.Add(index);
            double nearestValue = 0;

            // When there is no nearest index (empty list), the search for equal neighbours is skipped.
            if (index >= 0)
                nearestValue = list[index];
            else
                return returnIndices;

            for (int i = index + 1; i < list.Count; i++)
            {
                if (list[i] != nearestValue)
                    break;
                // Inserting at Count appends, so the indices stay ascending.
                returnIndices.Insert(returnIndices.Count, i);
            }

            // The loop runs down to index 0, so equal values at the start are included.
            for (int i = index - 1; i >= 0; i--)
            {
                if (list[i] != nearestValue)
                    break;
                returnIndices.Insert(0, i);
            }
            return returnIndices;
        }

        /// <summary>
        /// Assumes the list is sorted ascending, as BinarySearch requires. On a miss, ~index is the
        /// insertion point, and the closer of its two neighbours wins; a tie goes to the higher
        /// index, so [1,3,5] with 4 gives 2. Past the end, the last index is returned, and an empty
        /// list returns −1.
        /// </summary>
        public static int GetNearestValueIndex(List<double> list, double val)
        {
            int index = list.BinarySearch(val);
            if (index < 0)
                index = ~index;
            if (index >= list.Count)
                return list.Count - 1;
            if (index - 1 < 0)
                return index;
            if (Math.Abs(list[index - 1] - val) < Math.Abs(list[index] - val))
            {
                return index - 1;
            }
            return index;
        }
        /// <summary>
        /// Central differences without halving: inner entries span two steps, and the two ends span
        /// one. [0,1,4,9] gives [1,4,8,5]. With fewer than two elements, the indexing throws.
        /// </summary>
        public static List<double> getDiff(List<double> orgList)
        {
            List<double> TDiff = new List<double>();
            TDiff.Add(orgList[1] - orgList[0]);
            for (int i = 1; i < orgList.Count - 1; i++)
            {
                TDiff.Add(orgList[i + 1] - orgList[i - 1]);
            }
            TDiff.Add(orgList[orgList.Count - 1] - orgList[orgList.Count - 2]);
            return TDiff;
        }

        /// <summary>
        /// Compares the short type name, without namespace, using the given StringComparison;
        /// returns the first match or null.
        /// </summary>
        public static T GetByType<T>(IEnumerable<T> orgList, string type, StringComparison comperisonType) where T : class
        {
            foreach (T obj in orgList)
            {
                if (obj.GetType().Name.Equals(type, comperisonType))
                {
                    return obj;
                }
            }
            return null;
        }
    }
}
