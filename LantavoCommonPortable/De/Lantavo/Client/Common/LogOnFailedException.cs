namespace De.Lantavo.Client.Common
{
    using De.Lantavo.Common;
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Exception for a failed sign-in. It is marked serializable and keeps the protected
    /// serialization constructor so that it can cross serialization boundaries.
    /// </summary>
    [Serializable]
    public class LogOnFailedException : Exception
    {
        /// <summary>
        /// Fixed lead text. The two-argument constructors always put this in front of the caller's
        /// auxiliary message.
        /// </summary>
        private const string _logOnFailedMessage = "The log on is failed.";

        /// <summary>
        /// Initializes a new instance of the <see cref="LogOnFailedException"/> class.
        /// </summary>
        public LogOnFailedException(Exception innerException, string currentSource)
            : this(innerException, currentSource, "")
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LogOnFailedException"/> class.
        /// </summary>
        public LogOnFailedException(Exception innerException, string currentSource, string auxiliaryMessage)
            : base(LantavoNewToolsPortable.InvariantFormat("{0} - {1}", _logOnFailedMessage, auxiliaryMessage), innerException)
        {
            // Appends to the Source the base class supplies rather than replacing it. With an
            // empty currentSource, Source is left unchanged.
            Source += currentSource;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LogOnFailedException"/> class.
        /// </summary>
        public LogOnFailedException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LogOnFailedException"/> class.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        protected LogOnFailedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LogOnFailedException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public LogOnFailedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LogOnFailedException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public LogOnFailedException(string message)
            : base(message)
        {
        }
    }
}
