using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace PelteRex
{
    public static class Extensions
    {
        /// <summary>
        /// Copies length elements starting at index into a new array. Array.Copy throws when index
        /// + length runs past the end of data.
        /// </summary>
        public static T[] SubArray<T>(this T[] data, uint index, uint length)
        {
            T[] result = new T[length];
            Array.Copy(data, index, result, 0, length);
            return result;
        }

        /// <summary>
        /// Adds to the list stored under key, creating a one-element list the first time the key is
        /// seen.
        /// </summary>
        public static void AddSafe<T1, T2>(this Dictionary<T1, List<T2>> dictionary, T1 key, T2 value)
        {
            if (dictionary.ContainsKey(key))
            {
                dictionary[key].Add(value);
            }
            else
            {
                dictionary.Add(key, new List<T2> { value });
            }
        }

        /// <summary>
        /// On a new key the items are copied into a fresh list, so later changes to value do not
        /// affect the dictionary.
        /// </summary>
        public static void AddRangeSafe<T1, T2>(this Dictionary<T1, List<T2>> dictionary, T1 key, IEnumerable<T2> value)
        {
            if (dictionary.ContainsKey(key))
            {
                dictionary[key].AddRange(value);
            }
            else
            {
                dictionary.Add(key, new List<T2>(value));
            }
        }

        /// <summary>
        /// Enum.Parse here matches names case-sensitively. It also accepts numeric strings, and it
        /// throws on unknown names.
        /// </summary>
        public static T ToEnum<T>(this string value) where T : struct
        {
            if (!typeof(T).IsEnum)
            {
                throw new ArgumentException("Type T must be an enum type.", "value");
            }
            return (T) Enum.Parse(typeof(T), value);
        }

        /// <summary>
        /// Succeeds only when value is already a boxed T. An int or a string is rejected even if it
        /// names a valid member.
        /// </summary>
        public static T ToEnum<T>(this object value) where T : struct
        {
            if (!typeof (T).IsEnum || !(value is T))
            {
                throw new ArgumentException("Type T must be an enum type.", "value");
            }
            return (T)value;
        }

        /// <summary>
        /// Converts given list into observable collection 
        /// </summary>
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> collection)
        {
            return new ObservableCollection<T>(collection);
        }

        /// <summary>
        /// Sets a range of a list, given an array/collection of values.
        /// It will not grow the list if it doesn't have a slot for an element.
        /// </summary>
        /// <param name="list">List to manipulate</param>
        /// <param name="items">Range of items to copy into the list</param>
        public static void SetRange<T>(this Collection<T> list, IEnumerable<T> items)
        {
            list.SetRange(items, 0);
        }

        /// <summary>
        /// Sets a range of a list, given an array/collection of values.
        /// It will not grow the list if it doesn't have a slot for an element.
        /// </summary>
        /// <param name="list">List to manipulate</param>
        /// <param name="items">Range of items to copy into the list</param>
        /// <param name="startIndex">item index in list to set</param>
        public static void SetRange<T>(this Collection<T> list, IEnumerable<T> items, int startIndex)
        {
            // Materializes items once so its Count can be used to bound the loop.
            var asList = items as IList<T> ?? items.ToList();
            // Writes only into existing slots from startIndex on, so the list never grows.
            // Example: Count 5, startIndex 3, four items, so only indexes 3 and 4 are set.
            for (var i = 0; i < asList.Count && i < list.Count - startIndex; i++)
            {
                list[i + startIndex] = asList.ElementAt(i);
            }
        }

        /// <summary>
        /// Determines whether an enumerable collection is null or empty.
        /// </summary>
        /// <returns>Returns true if the IEnumerable is null or is empty (Count is 0)</returns>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> list)
        {
            // Any() looks at no more than the first element, so long sequences are not fully
            // enumerated.
            return list == null || !list.Any();
        }
    }
}
