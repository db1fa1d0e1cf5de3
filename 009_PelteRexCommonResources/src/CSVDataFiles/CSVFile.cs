using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace PelteRex.CommonResources.CSVDataFiles
{
    /// <summary>
    /// Really simple CSV like file class.
    /// </summary>
    /// <remarks>It basically parses its header to <see cref="Header" /> and rows with equal number of columns to <see cref="CSVColumn" />.
    /// CSV is single tabular file with columns separated with comma and rows separated with new line</remarks>
    public class CSVFile : ICSVFile
    {
        #region New Line Defenitions
        private const byte LF = 0x0A;
        private const byte CR = 0x0D;
        #endregion

        private StreamWriter _streamWriter;
        private StreamReader _streamReader;
        private bool _isCacheLoaded;
        private readonly List<CSVColumn> _dataCache = new List<CSVColumn>();
        private readonly bool _onlyForRead;
        private bool _isDisposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="CSVFile" /> class.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="overrideFile">if set to <c>true</c> override whole file. This action cannot be reverted.</param>
        /// <param name="doNotCreate">if set to <c>true</c> [do not create].</param>
        /// <exception cref="System.ArgumentNullException">filePath</exception>
        /// <exception cref="System.IO.FileNotFoundException"></exception>
        /// <exception cref="System.UnauthorizedAccessException"></exception>
        public CSVFile(string filePath, bool overrideFile = false, bool doNotCreate = false)
        {
            if (filePath == null)
            {
                throw new ArgumentNullException("filePath");
            }

            // Both guards run before any stream is opened, so a missing file with doNotCreate set
            // leaves nothing behind. The file is still created or truncated later when
            // overrideFile is true but doNotCreate is false.
            if (doNotCreate && !File.Exists(filePath))
            {
                throw new FileNotFoundException();
            }
            if (overrideFile)
            {
                File.WriteAllText(filePath, string.Empty);
            }

            FileStream fileStream;
            try
            {
                // OpenOrCreate creates an absent file here. A file that exists without write
                // permission raises UnauthorizedAccessException, and the catch reopens it
                // read-only, which leaves _streamWriter null for the rest of the object's life.
                fileStream = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read);
            }
            catch (UnauthorizedAccessException)
            {
                _onlyForRead = true;
                fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            }

            // A second, read-only handle with FileShare.ReadWrite is needed because the first
            // handle is opened for writing only. The share mode lets this handle coexist with the
            // writer that is already open.
            var existingFileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

            if (existingFileStream.Length > 0)
            {
                // If the last byte is not LF, a CRLF is appended so that the next record starts on
                // its own line. For example, a file ending in "a,b" becomes "a,b\r\n". Read-only
                // files are left untouched.
                existingFileStream.Seek(-1, SeekOrigin.End);
                if (existingFileStream.ReadByte() != LF && !_onlyForRead)
                {
                    fileStream.Seek(0, SeekOrigin.End);
                    fileStream.Write(new[] {CR, LF}, 0, 2);
                }
            }

            _streamReader = new StreamReader(existingFileStream);
            if (!_onlyForRead)
            {
                _streamWriter = new StreamWriter(fileStream) { AutoFlush = false };
            }

            ReadHeaders();

            if (!_onlyForRead)
            {
                // ReadHeaders does not move the writer, but this seek makes every later WriteLine
                // append after the existing content rather than overwrite it.
                _streamWriter.BaseStream.Seek(0, SeekOrigin.End);
            }
        }

        ///<summary>
        ///Gets the number of columns.
        ///</summary>
        public int NumberOfColumns
        {
            get { return _dataCache.Count; }
        }

        ///<summary>
        ///Gets the number of lines.
        ///</summary>
        public int NumberOfLines
        {
            get
            {
                // The line count comes from the first column only. Every column has the same
                // length here, because ReadCache rejects ragged rows and WriteColumns pads every
                // column to one size.
                var aColumn = AllData.FirstOrDefault();
                if (aColumn != null)
                {
                    return aColumn.Data.Count;
                }
                return 0;
            }
        }

        ///<summary>
        ///Gets the header.
        ///</summary>
        public IEnumerable<string> Header
        {
            // This does not call ReadCache, so it reflects whatever headers are cached at the
            // moment, including columns added by WriteColumns.
            get { return _dataCache.Select(column => column.Header); }
        }

        ///<summary>
        ///Gets all data.
        ///</summary>
        public IEnumerable<ICSVColumn> AllData
        {
            get
            {
                ReadCache();
                return _dataCache.Select(c => c as ICSVColumn).AsEnumerable();
            }
        }

        /// <summary>
        ///Reads columns
        ///</summary>
        /// <param name="headersToRead">
        ///String header names of columns which will be read
        ///</param>
        /// <returns>Returns loaded columns data as dictionary with header as key and data as value</returns>
        /// <exception cref="System.ArgumentNullException"></exception>
        /// <exception cref="System.ArgumentException">Wrong columns header in collection</exception>
        public Dictionary<string, ReadOnlyCollection<string>> ReadColumns(IEnumerable<string> headersToRead)
        {
            if (headersToRead == null)
            {
                throw new ArgumentNullException("headersToRead");
            }
            IList<string> headerList = headersToRead as IList<string> ?? headersToRead.ToList();
            //header check
            var unknownHeader = headerList.FirstOrDefault(header => _dataCache.All(column => column.Header != header));
            if (unknownHeader != null)
            {
                throw new ArgumentException(string.Format("Unknown column header: {0}", unknownHeader), "headersToRead");
            }
            // Duplicate names in headersToRead each join to the same column, so ToDictionary
            // throws ArgumentException on the repeated key.
            return headerList.Join(AllData, header => header, column => column.Header, (s, column) => column).ToDictionary(column => column.Header, column => column.Data);
        }

        /// <summary>
        ///Appends new record
        ///</summary>
        /// <param name="data">
        ///Key value pairs containing headers and its corresponding data as new record
        ///</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        /// <returns>Returns true if any new column be added</returns>
        /// <remarks>Even if none new column will be added this method can be utilized to add new record</remarks>
        public bool AppendRecord(Dictionary<string, string> data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            // New columns are written first, so Header already includes them when the record
            // values are built in header order.
            var newHeaders = data.Keys.Where(newHeader => !Header.Contains(newHeader)).ToList();
            if (newHeaders.Any())
            {
                //there are new columns to add
                WriteColumns(newHeaders.ToDictionary(header => header, header => new List<string>()));
            }
            // Header is enumerated in column order. Missing keys become empty cells, and values
            // are trimmed so that they match what ReadCache stores.
            var newRecords = Header.Select(header => data.ContainsKey(header) ? data[header].Trim() : String.Empty).ToList();
            // The appended line stays buffered in the writer. Marking the cache stale makes the
            // next read flush it and re-parse the whole file.
            InvalidateCache();
            // This throws NullReferenceException on a read-only file, because _streamWriter was
            // never created.
            _streamWriter.WriteLine(newRecords.ToLine());
            return newHeaders.Any();
        }

        /// <summary>
        /// Writes the columns.
        /// </summary>
        /// <param name="newData">The new data.</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        /// <remarks>All columns passed in this method will be written to CSV file. If a column doesn't exists, it will be added. If column already exists, it will be modified.
        ///Even if none new column will be added this method can be utilized to modify already existsing columns</remarks>
        public void WriteColumns(Dictionary<string, List<string>> newData)
        {
            if (newData == null)
            {
                throw new ArgumentNullException("newData");
            }
            if (!newData.Any())
            {
                return;
            }
            ReadCache();
            // Pending appends are flushed before the cache state is used and before the file is
            // truncated and rebuilt from the cache.
            Flush();
            _streamWriter.BaseStream.Seek(0, SeekOrigin.Begin);
            _streamWriter.BaseStream.SetLength(0); //literally "Truncate" current file content

            //calculate max required length
            int maxNewDataLength = newData.Max(pair => pair.Value.Count);

            int maxExistingDataLength = _dataCache.Any() ? _dataCache.Max(column => column.ChangeableData.Count) : 0;

            //compare them
            if (maxExistingDataLength < maxNewDataLength)
            {
                //need to resize current data. Add empty data to the end.
                foreach (var column in _dataCache)
                {
                    // Existing columns are padded with empty strings up to the longest new column.
                    // For example, 3 existing rows and a new 5-item column give 5 rows in every
                    // column.
                    column.ChangeableData.Resize(maxNewDataLength);
                }
            }
            else
            {
                // When new data is shorter, the row count stays at the existing length, and new
                // columns are padded up to it.
                maxNewDataLength = maxExistingDataLength;
            }

            //add new data
            foreach (var newPair in newData)
            {
                var aColumn = _dataCache.FirstOrDefault(column => column.Header == newPair.Key);
                if (aColumn == null)
                {
                    //writing new column, it does not exists in cache
                    var newColumn = new CSVColumn(newPair.Key);
                    newColumn.ChangeableData.AddRange(newPair.Value);
                    newColumn.ChangeableData.Resize(maxNewDataLength);
                    _dataCache.Add(newColumn);
                }
                else
                {
                    //rewrite existing
                    int lineNumber = 0;
                    foreach (string data in newPair.Value)
                    {
                        // An existing column is overwritten from row 0 onward. Rows beyond the new
                        // list's length keep their old values.
                        aColumn.ChangeableData[lineNumber++] = data;
                    }
                }
            }

            //write data
            _streamWriter.WriteLine(Header.ToLine());
            for (int i = 0; i < maxNewDataLength; i++)
            {
                IEnumerable<string> currentRecord = _dataCache.Select(column => column.ChangeableData[i]);
                _streamWriter.WriteLine(currentRecord.ToLine());
            }
        }

        /// <summary>
        /// This occurs when new CSV file data are available
        /// </summary>
        public event EventHandler<CsvDataEventArgs> NewCsvFileData;

        /// <summary>
        /// Rewrites current cache with newly parsed header
        /// </summary>
        private void ReadCache()
        {
            if (_isCacheLoaded)
            {
                return;
            }
            // Flushing makes buffered appends visible to the reader before the file is re-parsed.
            Flush();
            _dataCache.Clear();
            // ReadHeaders rewinds the reader and reads the first line, so the data lines below are
            // read from the second line on.
            ReadHeaders();
            string newLine; int lineNumber = 0;
            while ((newLine = _streamReader.ReadLine()) != null)
            {
                lineNumber++;
                // Whitespace-only lines are skipped. The reported line number counts lines after
                // the header, including skipped ones.
                newLine = newLine.Trim();
                if (newLine == string.Empty)
                    continue;
                var record = newLine.ToRecord();
                // Every non-empty line must have exactly as many fields as the header. An escaped
                // comma does not count as a separator.
                if (record.Length != NumberOfColumns)
                {
                    throw new InvalidDataException(string.Format("Invalid number of columns in line {0}. Expected {1}, has {2}.", lineNumber, NumberOfColumns, record.Length));
                }
                AddRecordToCache(record);
            }
            _isCacheLoaded = true;
        }

        /// <summary>
        /// Reads the headers.
        /// </summary>
        private void ReadHeaders()
        {
            var headers = CsvFileUtils.GetFileHeaders(_streamReader);
            foreach (string newHeader in headers)
            {
                _dataCache.Add(new CSVColumn(newHeader.Trim()));
            }
        }

        #region Cache file
        
        /// <summary>
        /// Parses the new line to new data and adds it to cache
        /// </summary>
        /// <param name="record">Unescaped correct record to be added</param>
        /// <remarks>Cache MUST ALREADY BE cleared if needed.
        ///</remarks>
        private void AddRecordToCache(IList<string> record)
        {
            int columnNumber = 0;
            foreach (var header in _dataCache)
            {
                // The record length was already checked against the column count, so indexing by
                // position stays in range.
                header.ChangeableData.Add(record[columnNumber].Trim());
                columnNumber++;
            }
        }

        /// <summary>
        /// Invalidates the cache.
        /// </summary>
        public void InvalidateCache()
        {
            _isCacheLoaded = false;
        }

        #endregion

        /// <summary>
        ///Flush any pending changes to the underlying CSV file
        ///</summary>
        public void Flush()
        {
            if (_onlyForRead)
                return;
            _streamWriter.Flush();
        }

        /// <summary>
        /// Single column representation in CSV file
        /// </summary>
        public class CSVColumn : ICSVColumn
        {
            private readonly List<string> _data = new List<string>();

            internal CSVColumn(string header)
            {
                Header = header;
            }

            /// <summary>
            /// Name of the column from CSV header
            /// </summary>
            public string Header { get; private set; }

            /// <summary>
            /// All data belonging to column ignoring its header
            /// </summary>
            internal List<string> ChangeableData
            {
                get { return _data; }
            }

            /// <summary>
            /// All data belonging to column ignoring its header
            /// </summary>
            public ReadOnlyCollection<string> Data
            {
                // This returns a read-only wrapper over the live list, so later cache rebuilds
                // show through it.
                get { return _data.AsReadOnly(); }
            }
        }

        #region IDisposable Members
        /// <summary>
        ///Disposes unmanaged resources
        ///</summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }
            // The flag is set first so that a repeated call returns at once. The writer is
            // disposed, which flushes buffered records.
            _isDisposed = true;
            if (_streamReader != null)
            {
                _streamReader.Dispose();
                _streamReader = null;
            }
            if (_streamWriter != null)
            {
                _streamWriter.Dispose();
                _streamWriter = null;
            }
        }
        #endregion

    }
}
