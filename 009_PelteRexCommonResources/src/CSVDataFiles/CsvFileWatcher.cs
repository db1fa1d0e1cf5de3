using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Timers;

namespace PelteRex.CommonResources.CSVDataFiles
{
    /// <summary>
    /// Watches one CSV file and raises NewCsvFileData for each complete line appended after
    /// construction; only reading is supported, so the write and bulk-read members throw
    /// NotSupportedException.
    /// </summary>
    public class CsvFileWatcher:ICSVFile, IDisposable
    {
        private const int ASCII_SPACE = 32;
        private const int ASCII_EOF = -1;
        private const int ASCII_EOL = 13;
        private const int ASCII_LF = 10;
        
        private readonly object _fileLock = new object();
        private readonly StreamReader _streamReader;
        private readonly Timer _timer;
        private readonly string _filePath;
        private DateTime _lastWriteTime = DateTime.MinValue;
        private string[] _headers;
        private readonly List<char> _partialLine = new List<char>();
        private bool _isDisposed;

        public CsvFileWatcher(double watcherInterval, string filePath)
        {
            if (filePath == null) throw new ArgumentNullException("filePath");
            if (!File.Exists(filePath)) throw new FileNotFoundException();
            _filePath = filePath;
            if (Path.GetDirectoryName(filePath) == null)
                throw new DirectoryNotFoundException();
            var fileStream = new FileStream(filePath,
                                          FileMode.Open,
                                          FileAccess.Read,
                                          FileShare.ReadWrite);
            _streamReader = new StreamReader(fileStream);
            lock (_fileLock)
                _headers = CsvFileUtils.GetFileHeaders(_streamReader);
            
            // Consumes every line already in the file without raising events, so only lines
            // appended later are reported; it also sets _lastWriteTime from the current file.
            ReadLines(false); //read all lines to skip pre-existing text
            
            _timer = new Timer(watcherInterval);
            _timer.Elapsed += TimerOnElapsed;
            _timer.Enabled = true;
            _timer.Start();
        }

        private void TimerOnElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            if (_isDisposed)
                return;
            // An empty header array means the header read found nothing yet, so it is retried on
            // each tick until the file has a header.
            if (_headers.Length == 0) //we were not able to read headers and might be because actually there were no headers
                lock (_fileLock)
                    _headers = CsvFileUtils.GetFileHeaders(_streamReader);
            
            ReadLines(true);
        }
        /// <summary>
        /// Returns a line only once its LF terminator has been read; at end of file the characters
        /// read so far are kept and null is returned, so a partially written line is completed on a
        /// later tick.
        /// </summary>
        private string ReadLine(StreamReader streamReader)
        {
            int data = 0;
            while (data != ASCII_EOF && data != ASCII_LF)
            {
                data = streamReader.Read();
                // CR and all control characters below space are dropped, so CRLF and bare LF
                // endings both end a line.
                if (data != ASCII_EOF && data != ASCII_EOL && data != ASCII_LF && data >= ASCII_SPACE)
                    _partialLine.Add((char) data);
            }
            if (data == ASCII_EOF)
                return null;

            var line = new string(_partialLine.ToArray());
            _partialLine.Clear();
            return line;
        }

        private void ReadLines(bool sendCompletedLinesAsRecords)
        {
            // A tick that finds the lock held is skipped rather than queued, so overlapping timer
            // callbacks and Dispose never read the stream at the same time.
            if (!System.Threading.Monitor.TryEnter(_fileLock)) 
                return;
            try
            {
                var currentWriteTime = File.GetLastWriteTimeUtc(_filePath);

                // Lines are read when the write time has advanced or the file holds bytes not read
                // yet, so writes within one tick of the file clock are not left behind.
                if (_lastWriteTime >= currentWriteTime && _streamReader.BaseStream.Position >= _streamReader.BaseStream.Length)
                    return;
                string readLine;
                while ((readLine = ReadLine(_streamReader)) != null)
                {
                    _lastWriteTime = currentWriteTime;
                    if (!sendCompletedLinesAsRecords)
                        continue;
                    var records = readLine.ToRecord();
                    var e = new CsvDataEventArgs
                        {
                            Data = new Dictionary<string, string>()
                        };
                    // Each header is paired with the field at the same index. A line with fewer
                    // fields than headers gets empty fields for the rest, and extra fields are ignored.
                    for (var j=0; j<_headers.Length; j++)
                        e.Data.Add(_headers[j], j < records.Length ? records[j] : string.Empty);
                    OnNewCsvFileData(e);
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(_fileLock);
            }
        }

        public event EventHandler<CsvDataEventArgs> NewCsvFileData;

        protected void OnNewCsvFileData(CsvDataEventArgs e)
        {
            var handler = NewCsvFileData;
            if (handler != null) handler(this, e);
        }

        /// <summary>
        /// Takes the same lock as ReadLines so the reader is not closed during a read; ticks
        /// already queued see _isDisposed and return early.
        /// </summary>
        public void Dispose()
        {
            lock (_fileLock)
            {
                _isDisposed = true;
                _timer.Stop();
                _timer.Enabled = false;
                _timer.Elapsed -= TimerOnElapsed;
                _streamReader.Dispose();
                _timer.Dispose();
            }
        }

        public int NumberOfColumns
        {
            get { return _headers.Length; }
        }

        public int NumberOfLines
        {
            get { throw new NotSupportedException(); }
        }

        public IEnumerable<string> Header
        {
            get { return _headers; }
        }

        public IEnumerable<ICSVColumn> AllData {
            get { throw new NotSupportedException(); }
        }

        public void Flush()
        {
            
        }

        public Dictionary<string, ReadOnlyCollection<string>> ReadColumns(IEnumerable<string> headersToRead)
        {
            throw new NotSupportedException();
        }

        public bool AppendRecord(Dictionary<string, string> data)
        {
            throw new NotSupportedException();
        }

        public void WriteColumns(Dictionary<string, List<string>> newData)
        {
            throw new NotSupportedException();
        }
    }
}
