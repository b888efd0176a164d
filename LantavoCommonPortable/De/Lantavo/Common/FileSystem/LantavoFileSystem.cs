/*
 * Puts the Lantavo file-system interfaces over System.IO FileInfo, DirectoryInfo and Stream. Each
 * call that can throw runs through LantavoFileSystemErrors.Translate, which rethrows the .NET
 * error as a Lantavo exception naming the path. Exists, Size and Timestamp refresh the cached
 * FileInfo before reading, so they show the file as it is now. The stream wrapper adds two ways to
 * fill a LantavoBuffer: a chunk of bytes or a single line.
 */
using System;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;

namespace De.Lantavo.Common.FileSystem
{
    /// <summary>
    /// The local file system behind ILantavoFileSystemFactory.
    /// </summary>
    public class LantavoFileSystemFactory : ILantavoFileSystemFactory
    {
        public ILantavoFileInfo CreateFileInfo(string path)
        {
            return new LantavoFileInfo(path);
        }

        public ILantavoDirectoryInfo CreateDirectoryInfo(string path)
        {
            return new LantavoDirectoryInfo(path);
        }

        public bool IsOnRemovableDevice(string path)
        {
            return LantavoFileSystemErrors.Translate(() => LantavoNewTools.IsOnRemovableDevice(path), path);
        }
    }

    /// <summary>
    /// Maps .NET file-system exceptions to the Lantavo ones.
    /// </summary>
    internal static class LantavoFileSystemErrors
    {
        /// <summary>
        /// The catch order matters: DirectoryNotFoundException and PathTooLongException derive from
        /// IOException, so they must be filtered before the IOException clause or they would become
        /// LantavoIOException. A missing file (FileNotFoundException) does end up as
        /// LantavoIOException, and any other exception passes through unchanged.
        /// </summary>
        public static T Translate<T>(Func<T> action, string path)
        {
            try
            {
                return action();
            }
            catch (Exception ex) when (ex is UnauthorizedAccessException || ex is SecurityException)
            {
                throw new LantavoAccessException(LantavoNewToolsPortable.InvariantGuardedFormat("Access to '{0}' denied.", path), ex);
            }
            catch (Exception ex) when (ex is ArgumentException || ex is PathTooLongException || ex is NotSupportedException || ex is DirectoryNotFoundException)
            {
                throw new LantavoPathException(LantavoNewToolsPortable.InvariantGuardedFormat("Invalid path '{0}'.", path), ex);
            }
            catch (IOException ex)
            {
                throw new LantavoIOException(LantavoNewToolsPortable.InvariantGuardedFormat("I/O error on '{0}'.", path), ex);
            }
        }

        public static void Translate(Action action, string path)
        {
            // Wraps the action as a function so both overloads share one set of handlers; the
            // dummy result is discarded.
            Translate<bool>(() => { action(); return true; }, path);
        }
    }

    public partial class LantavoFileInfo : ILantavoFileInfo
    {
        private readonly FileInfo _fileInfo;

        public LantavoFileInfo(string path)
        {
            // Checked before Translate because the ArgumentNullException from FileInfo is an
            // ArgumentException and would otherwise come out as LantavoPathException.
            if (path == null) throw new ArgumentNullException("path");
            _fileInfo = LantavoFileSystemErrors.Translate(() => new FileInfo(path), path);
        }

        public int MailboxId => 0;
        public string FullPath => _fileInfo.FullName;
        public string DisplayFullPath => _fileInfo.FullName;
        public string DisplayName => _fileInfo.Name;
        public string Name => _fileInfo.Name;
        public string Fingerprint => null;
        public string DirectoryName => _fileInfo.DirectoryName;
        public string Extension => _fileInfo.Extension;

        public bool Exists
        {
            // Refresh is needed because FileInfo keeps the state it read first and would not
            // notice a file created or deleted since then.
            get { _fileInfo.Refresh(); return _fileInfo.Exists; }
        }

        public long Size
        {
            // Length throws for a missing file, which Translate turns into LantavoIOException.
            get { return LantavoFileSystemErrors.Translate(() => { _fileInfo.Refresh(); return _fileInfo.Length; }, FullPath); }
        }

        public DateTime? Timestamp
        {
            // A missing file gives null rather than the placeholder time .NET reports for it; a
            // value is local time.
            get { _fileInfo.Refresh(); return _fileInfo.Exists ? _fileInfo.LastWriteTime : (DateTime?)null; }
        }

        public void Delete()
        {
            LantavoFileSystemErrors.Translate(() => _fileInfo.Delete(), FullPath);
        }

        public ILantavoFileInfo CopyTo(string destinationFileName, bool overwrite)
        {
            // Returns a wrapper for the new copy, but errors name the source path.
            return LantavoFileSystemErrors.Translate(() => new LantavoFileInfo(_fileInfo.CopyTo(destinationFileName, overwrite).FullName), FullPath);
        }

        public ILantavoFileStreamWrapper Open(LantavoFileMode mode, LantavoFileAccess access, LantavoFileShare share)
        {
            // The casts work because the Lantavo enums use the same numbers as FileMode,
            // FileAccess and FileShare, e.g. Open 3 and ReadWrite 3.
            return LantavoFileSystemErrors.Translate(
                () => new LantavoFileStreamWrapper(_fileInfo.Open((FileMode)mode, (FileAccess)access, (FileShare)share)),
                FullPath);
        }

        public override string ToString()
        {
            return FullPath;
        }
    }

    public class LantavoDirectoryInfo : ILantavoDirectoryInfo
    {
        private readonly DirectoryInfo _directoryInfo;

        public LantavoDirectoryInfo(string path)
        {
            if (path == null) throw new ArgumentNullException("path");
            _directoryInfo = LantavoFileSystemErrors.Translate(() => new DirectoryInfo(path), path);
        }

        public string FullName => _directoryInfo.FullName;
        public string Name => _directoryInfo.Name;

        public bool Exists
        {
            get { _directoryInfo.Refresh(); return _directoryInfo.Exists; }
        }

        public ILantavoDirectoryInfo Parent
        {
            get
            {
                DirectoryInfo parent = _directoryInfo.Parent;
                // A root has no parent and gives null.
                return parent == null ? null : new LantavoDirectoryInfo(parent.FullName);
            }
        }

        public ILantavoDirectoryInfo[] GetDirectories()
        {
            // Each entry is wrapped anew by its full path; a directory that no longer exists
            // throws DirectoryNotFoundException, reported as LantavoPathException.
            return LantavoFileSystemErrors.Translate(
                () => _directoryInfo.GetDirectories().Select(d => (ILantavoDirectoryInfo)new LantavoDirectoryInfo(d.FullName)).ToArray(),
                FullName);
        }

        public ILantavoFileInfo[] GetFiles()
        {
            return LantavoFileSystemErrors.Translate(
                () => _directoryInfo.GetFiles().Select(f => (ILantavoFileInfo)new LantavoFileInfo(f.FullName)).ToArray(),
                FullName);
        }
    }

    /// <summary>
    /// Wraps a FileStream.
    /// </summary>
    public sealed class LantavoFileStreamWrapper : ILantavoFileStreamWrapper
    {
        private readonly Stream _stream;

        public LantavoFileStreamWrapper(Stream stream)
        {
            _stream = stream ?? throw new ArgumentNullException("stream");
        }

        public long Length => _stream.Length;

        public long Position
        {
            get { return _stream.Position; }
            set { _stream.Position = value; }
        }

        public void SetLength(long value) => _stream.SetLength(value);
        public int Read(byte[] buffer, int offset, int count) => _stream.Read(buffer, offset, count);
        public void Write(byte[] buffer, int offset, int count) => _stream.Write(buffer, offset, count);
        public void Flush() => _stream.Flush();
        /// <summary>
        /// The wrapper owns the stream: disposing it closes the stream.
        /// </summary>
        public void Dispose() => _stream.Dispose();

        public void ReadNextPart(LantavoBuffer buffer, int maxCount)
        {
            if (buffer == null) throw new ArgumentNullException("buffer");
            long start = _stream.Position;
            byte[] data = new byte[Math.Max(0, maxCount)];
            int total = 0;
            int read;
            // Read may return fewer bytes than asked, so the loop continues until maxCount bytes
            // or the end of the stream; a negative maxCount reads nothing.
            while (total < data.Length && (read = _stream.Read(data, total, data.Length - total)) > 0)
            {
                total += read;
            }
            // The flag tells whether bytes remain after this part.
            buffer.SetData(data, total, _stream.Position < _stream.Length);
            if (!buffer.ConsumeReadData)
            {
                // Rewinds so the same bytes are read again: in a 10-byte file at position 0 with
                // maxCount 4, four bytes are delivered with more data flagged, and the position
                // goes back to 0.
                _stream.Position = start;
            }
        }

        public string ReadEncodedLine(LantavoBuffer buffer, int maxCount)
        {
            if (buffer == null) throw new ArgumentNullException("buffer");
            byte[] data = new byte[Math.Max(0, maxCount)];
            int total = 0;
            int value;
            // Reads byte by byte so nothing past the '\n' is consumed; a line longer than maxCount
            // stops after maxCount bytes, and the rest comes with the next call.
            while (total < data.Length && (value = _stream.ReadByte()) >= 0)
            {
                data[total++] = (byte)value;
                if (value == '\n') break;
            }
            buffer.SetData(data, total, _stream.Position < _stream.Length);
            // All trailing '\r' and '\n' are cut, so "ab\r\n" gives "ab".
            return buffer.BufferAsEncodedString.TrimEnd('\n', '\r');
        }
    }
}
