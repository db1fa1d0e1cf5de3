/*
 * Contains with a chosen StringComparison, via IndexOf; an empty value always matches.
 */
using System;

namespace WpfResources
{
    public static class StringExtensions
    {
        public static bool Contains(this string source, string value, StringComparison comparisonType)
        {
            return source.IndexOf(value, comparisonType) >= 0;
        }
    }
}
