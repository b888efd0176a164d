using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;

namespace De.Lantavo.Common
{
    /// <summary>
    /// Trace output device that writes to a file.
    /// </summary>
    [LantavoTracerOutputDevice("File")]
    public class LantavoTracerFileOutputDevice : ILantavoTracerOutputDevice, IDisposable
    {
        /// <summary>
        /// SetParameter matches against name.ToUpperInvariant(), so these constants must stay
        /// upper-case.
        /// </summary>
        private const string _PARAMETER_FILENAME = "FILENAME";
        private const string _PARAMETER_MAX_FILESIZE = "MAXFILESIZE";
        private const string _PARAMETER_HISTORY_FILE_MAX_COUNT = "HISTORYFILEMAXCOUNT";
        private const string _PARAMETER_DELETE_HISTORY_FILES = "DELETEHISTORYFILES";

        /// <summary>
        /// These two must stay in step: each digit of the format maps to one '?', so the mask finds
        /// exactly the names GetHistoryFileName produces. With one-second resolution, a second
        /// rotation in the same second takes the next free second.
        /// </summary>
        private const String _historyAppendageFormatOfDateTime = "yyyy-MM-dd-HH-mm-ss";
        private const String _historyAppendagePatternForSearch = "????-??-??-??-??-??";

        /// <summary>
        /// Output file name.
        /// </summary>
        private string? _fileName;

        /// <summary>
        /// Output file backup max. size.
        /// </summary>
        private int _maxFileSize;

        /// <summary>
        /// Determine wheather or not output device will delete history files (true) or not (false).
        /// </summary>
        private bool _deleteHistoryFile;

        /// <summary>
        /// How many history files should be kept.
        /// </summary>
        private int _historyFileMaxCount;

        /// <summary>
        /// Current output stream.
        /// </summary>
        private StreamWriter? _stream;

        /// <summary>
        /// Current output file size.
        /// </summary>
        private int _actualFileSize;

        #region Public Properties

        /// <summary>
        /// Device name.
        /// </summary>
        public string Name
        {
            get
            {
                return "File";
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Opens device.
        /// </summary>
        public void Open()
        {
            OpenStream(true);
        }

        /// <summary>
        /// Closes device.
        /// </summary>
        public void Close()
        {
            CloseStream();
        }

        /// <summary>
        /// Determines whether device can write.
        /// </summary>
        public bool IsWritable()
        {
            return _stream != null;
        }

        /// <summary>
        /// Formats trace information according to device requirements.
        /// </summary>
        /// <param name="trace">Trace information.</param>
        public void WriteTrace(string trace)
        {
            // Precondition: Open succeeded with a non-empty FILENAME; otherwise _stream is null.
            _stream!.WriteLine(trace);

            // Counts characters, not bytes, so the limit is approximate for non-ASCII text.
            // Example: "abc" with a "\r\n" newline adds 5.
            _actualFileSize += (trace + Environment.NewLine).Length;
        }

        /// <summary>
        /// Makes device to update its internal state.
        /// </summary>
        public void Update()
        {
            // A limit of 0 or less disables rotation. The check runs only when Update is called
            // and only when strictly above the limit, so a file can overrun by everything written
            // since the last Update.
            if (_maxFileSize > 0 && _actualFileSize > _maxFileSize)
            {
                ReOpenStream();
            }
        }

        /// <summary>
        /// Flush current buffer.
        /// </summary>
        public void Flush()
        {
            _stream!.Flush();
        }

        /// <summary>
        /// Gets list of available parameters.
        /// </summary>
        /// <returns>Available parameters list.</returns>
        public String[] GetAvailableParameters()
        {
            return new String[] { _PARAMETER_FILENAME, _PARAMETER_MAX_FILESIZE, _PARAMETER_DELETE_HISTORY_FILES, _PARAMETER_HISTORY_FILE_MAX_COUNT };
        }

        /// <summary>
        /// Sets specified parameter.
        /// </summary>
        /// <param name="name">Parameter name.</param>
        /// <param name="value">Parameter value.</param>
        public void SetParameter(string name, object? value)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            switch (name.ToUpperInvariant())
            {
                case _PARAMETER_FILENAME:
                    _fileName = Convert.ToString(value, CultureInfo.InvariantCulture);
                    break;
                case _PARAMETER_MAX_FILESIZE:
                    // A non-numeric value throws FormatException to the caller.
                    _maxFileSize = Convert.ToInt32(value, CultureInfo.InvariantCulture);
                    break;
                case _PARAMETER_DELETE_HISTORY_FILES:
                    _deleteHistoryFile = Convert.ToBoolean(value, CultureInfo.InvariantCulture);
                    break;
                case _PARAMETER_HISTORY_FILE_MAX_COUNT:
                    _historyFileMaxCount = Convert.ToInt32(value, CultureInfo.InvariantCulture);
                    break;
                default:
                    // Unknown names are ignored without error.
                    return;
            }
        }

        /// <summary>
        /// Provides the history file name of a given base file name
        /// </summary>
        /// <param name="fileName">The original file name.</param>
        /// <returns>String with adjusted file name.</returns>
        public static String GetHistoryFileName(String fileName)
        {
            // Uses the file's last write time in local time, not the current time, so the name
            // reflects when its content ended; a name already taken moves on to the next second.
            DateTime lastWriteTime = File.GetLastWriteTime(fileName);
            String historyFileName;
            while (File.Exists(historyFileName = LantavoTracer.GetAdjustedFileName(fileName, lastWriteTime.ToString(_historyAppendageFormatOfDateTime, CultureInfo.InvariantCulture))))
            {
                lastWriteTime = lastWriteTime.AddSeconds(1);
            }

            return historyFileName;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Opens output file.
        /// </summary>
        /// <param name="initial">Initial opening only.</param>
        private void OpenStream(bool initial)
        {
            // Without FILENAME nothing is opened and the device stays unwritable.
            if (!String.IsNullOrEmpty(_fileName))
            {
                // Must run before the StreamWriter below: that constructor truncates an existing
                // file, so the current content has to be renamed away first.
                UpdateHistoryFile(initial);

                _stream = new StreamWriter(_fileName);
            }
        }

        /// <summary>
        /// Closes output file.
        /// </summary>
        private void CloseStream()
        {
            if (_stream != null)
            {
                try
                {
                    _stream.Close();
                }
                finally
                {
                    _stream = null;
                }
            }
        }

        /// <summary>
        /// Updates historical file.
        /// </summary>
        /// <param name="initial">Initial updating.</param>
        private void UpdateHistoryFile(bool initial)
        {
            // Cleanup always runs on the first open, but on a size-based reopen only when
            // DELETEHISTORYFILES is true.
            if (initial || _deleteHistoryFile)
            {
                // Cleanup runs before the rename, so the file rotated now is not counted: with
                // HISTORYFILEMAXCOUNT=3, three older files survive plus the new one, four in
                // total.
                DeleteOldHistoryFile();
            }

            RenameActualToHistoryFile();

            // The new file starts empty, so the size count restarts.
            _actualFileSize = 0;
        }


        /// <summary>
        /// Renames actual file to history file.
        /// </summary>
        private void RenameActualToHistoryFile()
        {
            if (File.Exists(_fileName))
            {
                String oldFileName = _fileName!;
                String newFileName = LantavoTracerFileOutputDevice.GetHistoryFileName(oldFileName);

                LantavoTracer.ExecuteDeviceAction(Name,
                    () => File.Move(oldFileName, newFileName),
                    LantavoTracer.Format("Trying to move: {0} -> {1}", oldFileName, newFileName),
                    "RenameActualToHistoryFile");
            }
        }

        /// <summary>
        /// Deletes old history file.
        /// </summary>
        private void DeleteOldHistoryFile()
        {
            // A bare file name lies in the working folder.
            String directoryName = Path.GetDirectoryName(Path.GetFullPath(_fileName!))!;
            // The appendage is replaced by '?' wildcards, so only history files of this exact base
            // name match, never the live file.
            String mask = Path.GetFileName(LantavoTracer.GetAdjustedFileName(_fileName!, _historyAppendagePatternForSearch));

            // Only history files are removed. 
            List<String> foundHistoryFiles = Directory.EnumerateFiles(directoryName, mask).ToList();
            // Ascending by last write time, oldest first.
            foundHistoryFiles.Sort((x, y) => DateTime.Compare(File.GetLastWriteTime(x), File.GetLastWriteTime(y)));

            // (2012.09.19, 1.2.5.0) Implement max history file count
            if (_historyFileMaxCount > 0)
            {
                // Example: 7 matches and a maximum of 3 leave the 4 oldest for deletion, keeping
                // the 3 newest. With 3 or fewer nothing is deleted; with a maximum of 0 or less
                // every match is deleted.
                if(foundHistoryFiles.Count > _historyFileMaxCount)
                {
                    foundHistoryFiles.RemoveRange(foundHistoryFiles.Count - _historyFileMaxCount, _historyFileMaxCount);
                }
                else
                {
                    foundHistoryFiles.Clear();
                }
            }

            foreach (String foundHistoryFile in foundHistoryFiles)
            {
                LantavoTracer.ExecuteDeviceAction(Name,
                    () => File.Delete(foundHistoryFile),
                    LantavoTracer.Format("Trying to delete: {0}", foundHistoryFile),
                    "DeleteOldHistoryFile");
            }
        }

        /// <summary>
        /// Re-opens stream already opened. Usually it happens at limit of the file exceed.
        /// </summary>
        private void ReOpenStream()
        {
            // Closing first releases the file so it can be renamed during reopen.
            CloseStream();

            OpenStream(false);
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Determines whether instance has been disposed.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Releases resources.
        /// </summary>
        /// <param name="disposing">Flag of clearing all resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // This class declares no finalizer, so only Dispose() reaches this method here.
            if (!_disposed)
            {
                if (disposing)
                {
                    Close();
                }

                _disposed = true;
            }
        }

        /// <summary>
        /// Releases all resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
