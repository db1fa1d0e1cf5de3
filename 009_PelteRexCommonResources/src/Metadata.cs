using System;
using System.Runtime.Serialization;

namespace PelteRex.CommonResources
{
    /// <summary>
    /// Data group metadata
    /// </summary>
    [Serializable]
    public class Metadata
    {
        public Metadata()
        {
        }

        /// <summary>
        /// DataFieldUnits gets one empty slot for each field, so the two arrays always match in
        /// length.
        /// </summary>
        public Metadata(string name, params string[] dataFields)
        {
            Name = name;
            DataFields = dataFields;
            DataFieldUnits = new string[dataFields.Length];
        }

        /// <summary>
        /// Required for DB metadata, not for DP metdata
        /// </summary>
        [IgnoreDataMember]
        public string Name { get; set; }
        /// <summary>
        /// Data value names for index. Example: Pitch, Roll, Azimuth
        /// </summary>
        [DataMember]
        public string[] DataFields { get; set; }

        /// <summary>
        /// Data value unit names for index. Example: RADIAN, DEGREE, NOT_SET
        /// </summary>
        [IgnoreDataMember]
        public string[] DataFieldUnits { get; set; }
    }
}
