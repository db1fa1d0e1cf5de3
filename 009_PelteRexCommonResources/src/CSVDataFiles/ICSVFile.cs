using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace PelteRex.CommonResources.CSVDataFiles
{
    /// <summary>
    /// Represents abstract CSV like file, with header and named columns
    /// </summary>
    public interface ICSVFile : IDisposable
    {
        /// <summary>
        /// Gets the number of columns.
        /// </summary>
        /// <value>
        /// The number of columns.
        /// </value>
        int NumberOfColumns { get; }
        /// <summary>
        /// Gets the number of lines.
        /// </summary>
        /// <value>
        /// The number of lines.
        /// </value>
        int NumberOfLines { get; }
        /// <summary>
        /// Gets the header.
        /// </summary>
        /// <value>
        /// The header.
        /// </value>
        IEnumerable<string> Header { get; }
        /// <summary>
        /// Gets all data.
        /// </summary>
        /// <value>
        /// All data.
        /// </value>
        IEnumerable<ICSVColumn> AllData { get; }

        /// <summary>
        /// Reads columns
        /// </summary>
        /// <param name="headersToRead">String header names of columns which will be read</param>
        /// <returns>Returns loaded columns data as dictionary with header as key and data as value</returns>
        /// <exception cref="System.ArgumentNullException"></exception>
        /// <exception cref="System.ArgumentException">Wrong columns header in collection</exception>
        Dictionary<string, ReadOnlyCollection<string>> ReadColumns(IEnumerable<string> headersToRead);

        /// <summary>
        /// Appends new record
        /// </summary>
        /// <param name="data">Key value pairs containing headers and its corresponding data as new record</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        /// <returns>Returns true if any new column be added</returns>
        /// <remarks>Even if none new column will be added this method can be utilized to add new record</remarks>
        bool AppendRecord(Dictionary<string, string> data);

        /// <summary>
        /// Writes the columns.
        /// </summary>
        /// <param name="newData">The new data.</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        /// <remarks>All columns passed in this method will be written to CSV file. If a column doesn't exists, it will be added. If column already exists, it will be modified.
        /// Even if none new column will be added this method can be utilized to modify already existsing columns</remarks>
        void WriteColumns(Dictionary<string, List<string>> newData);
    }
}
