namespace De.Lantavo.Client.Common
{
    using De.Lantavo.Common;
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Exception for a failed connection. It is serializable, and its serialization constructor
    /// must be kept so that it can be rebuilt.
    /// </summary>
    [Serializable]
    public class ConnectionFailedException : Exception
    {
        /// <summary>
        /// The lead text here reads the same as the sign-in failure text, so the message alone
        /// cannot tell the two exceptions apart. Use the type to tell them apart.
        /// </summary>
        private const string _connectionFailedMessage = "The log on is failed.";

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionFailedException"/> class.
        /// </summary>
        public ConnectionFailedException(Exception innerException, string currentSource)
            : this(innerException, currentSource, "")
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionFailedException"/> class.
        /// </summary>
        public ConnectionFailedException(Exception innerException, string currentSource, string auxiliaryMessage)
            : base(LantavoNewToolsPortable.InvariantFormat("{0} - {1}", _connectionFailedMessage, auxiliaryMessage), innerException)
        {
            // Adds the caller's source to the default Source. An empty currentSource leaves the
            // default Source as it was.
            Source += currentSource;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionFailedException"/> class.
        /// </summary>
        public ConnectionFailedException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionFailedException"/> class.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        protected ConnectionFailedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionFailedException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public ConnectionFailedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionFailedException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public ConnectionFailedException(string message)
            : base(message)
        {
        }
    }
}
