using System;

namespace De.Lantavo.Common.FileSystem
{
    /// <summary>
    /// A file (or folder) as it travels between client and server: its path, size and time, and
    /// the mailbox it belongs to (0 = local file system).
    /// </summary>
    public interface ILantavoFileInfoBasic
    {
        int MailboxId { get; }
        string FullPath { get; }
        string DisplayFullPath { get; }
        string DisplayName { get; }
        string Name { get; }
        long Size { get; }
        DateTime? Timestamp { get; }
        string Fingerprint { get; }
    }

    /// <summary>
    /// A local file with the operations of System.IO.FileInfo; errors come as LantavoIOException,
    /// LantavoAccessException or LantavoPathException.
    /// </summary>
    public interface ILantavoFileInfo : ILantavoFileInfoBasic
    {
        bool Exists { get; }
        string DirectoryName { get; }
        string Extension { get; }
        void Delete();
        ILantavoFileInfo CopyTo(string destinationFileName, bool overwrite);
        ILantavoFileStreamWrapper Open(LantavoFileMode mode, LantavoFileAccess access, LantavoFileShare share);
    }

    /// <summary>
    /// A local directory.
    /// </summary>
    public interface ILantavoDirectoryInfo
    {
        string FullName { get; }
        string Name { get; }
        bool Exists { get; }
        ILantavoDirectoryInfo Parent { get; }
        ILantavoDirectoryInfo[] GetDirectories();
        ILantavoFileInfo[] GetFiles();
    }

    /// <summary>
    /// An open file stream.
    /// </summary>
    public interface ILantavoFileStreamWrapper : IDisposable
    {
        long Length { get; }
        long Position { get; set; }
        void SetLength(long value);
        int Read(byte[] buffer, int offset, int count);
        void Write(byte[] buffer, int offset, int count);
        void Flush();

        /// <summary>
        /// Reads up to maxCount bytes into buffer (see LantavoBuffer for whether the position
        /// moves on).
        /// </summary>
        void ReadNextPart(LantavoBuffer buffer, int maxCount);

        /// <summary>
        /// Reads one line (up to and including '\n', at most maxCount bytes) and returns it
        /// without the line break; the position is left right behind the line.
        /// </summary>
        string ReadEncodedLine(LantavoBuffer buffer, int maxCount);
    }

    /// <summary>
    /// Creates the file-system objects (a seam for tests and other file systems).
    /// </summary>
    public interface ILantavoFileSystemFactory
    {
        ILantavoFileInfo CreateFileInfo(string path);
        ILantavoDirectoryInfo CreateDirectoryInfo(string path);
        bool IsOnRemovableDevice(string path);
    }

    public enum LantavoFileMode
    {
        CreateNew = 1,
        Create = 2,
        Open = 3,
        OpenOrCreate = 4,
        Truncate = 5,
        Append = 6,
    }

    [Flags]
    public enum LantavoFileAccess
    {
        Read = 1,
        Write = 2,
        ReadWrite = 3,
    }

    [Flags]
    public enum LantavoFileShare
    {
        None = 0,
        Read = 1,
        Write = 2,
        ReadWrite = 3,
        Delete = 4,
    }
}
