using System;

namespace De.Lantavo.Common
{
    /// <summary>
    /// An operation of the common layer failed; the cause is the inner exception.
    /// </summary>
    [Serializable]
    public class LantavoOperationFailedException : Exception
    {
        public LantavoOperationFailedException() { }
        public LantavoOperationFailedException(string message) : base(message) { }
        public LantavoOperationFailedException(Exception innerException) : base(innerException?.Message, innerException) { }
        public LantavoOperationFailedException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// Storing data (settings, files) failed.
    /// </summary>
    [Serializable]
    public class LantavoStorageException : LantavoOperationFailedException
    {
        public LantavoStorageException() { }
        public LantavoStorageException(string message) : base(message) { }
        public LantavoStorageException(Exception innerException) : base(innerException) { }
        public LantavoStorageException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// Saving a file failed.
    /// </summary>
    [Serializable]
    public class LantavoSaveFileException : LantavoStorageException
    {
        public LantavoSaveFileException(Exception innerException) : base(innerException) { }
        public LantavoSaveFileException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// Uploading a file to the server failed.
    /// </summary>
    [Serializable]
    public class LantavoFileUploadException : LantavoOperationFailedException
    {
        public LantavoFileUploadException(Exception innerException) : base(innerException) { }
        public LantavoFileUploadException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// A singleton could not be created or initialized.
    /// </summary>
    [Serializable]
    public class LantavoSingletonCannotBeInitializedException : LantavoOperationFailedException
    {
        public LantavoSingletonCannotBeInitializedException(Exception innerException) : base(innerException) { }
        public LantavoSingletonCannotBeInitializedException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// The same user is already logged on with another session.
    /// </summary>
    [Serializable]
    public class LantavoConcurrentLogOnException : LantavoOperationFailedException
    {
        public LantavoConcurrentLogOnException(string message) : base(message) { }
        public LantavoConcurrentLogOnException(string message, Exception innerException) : base(message, innerException) { }
    }
}
