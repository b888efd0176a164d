using System;

namespace De.Lantavo.Common.FileSystem
{
    /// <summary>
    /// File-system errors of the wrappers, translated from the .NET ones: access denied
    /// (UnauthorizedAccessException, SecurityException), bad or too long path (ArgumentException,
    /// PathTooLongException, NotSupportedException, DirectoryNotFoundException) and other I/O
    /// errors (IOException).
    /// </summary>
    [Serializable]
    public class LantavoIOException : Exception
    {
        public LantavoIOException(string message, Exception innerException) : base(message, innerException) { }
    }

    [Serializable]
    public class LantavoAccessException : LantavoIOException
    {
        public LantavoAccessException(string message, Exception innerException) : base(message, innerException) { }
    }

    [Serializable]
    public class LantavoPathException : LantavoIOException
    {
        public LantavoPathException(string message, Exception innerException) : base(message, innerException) { }
    }
}
