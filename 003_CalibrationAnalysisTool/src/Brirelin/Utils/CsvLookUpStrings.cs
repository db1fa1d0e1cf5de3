/*
 * Attribute holding the accepted text spellings for a member, with a test of whether a given
 * string equals any of them.
 */
using System;
using System.Linq;

namespace Brirelin.Utils
{
    [AttributeUsage(AttributeTargets.All)]
    public class CsvLookUpStrings : System.Attribute
    {
        public string[] LookUpStrings { get; set; }

        public CsvLookUpStrings(params string[] lookUpStrings)
        {
            this.LookUpStrings = lookUpStrings;
        }

        /// <summary>
        /// Returns true on the first spelling equal after trimming and lowercasing both sides;
        /// ToLower follows the current culture.
        /// </summary>
        public bool Match(string target) {
            foreach (string str in LookUpStrings)
            {
                if (str.ToLower().Trim().Equals(target.ToLower().Trim()))
                    return true;
            }
            return false;
        }
    }
}
