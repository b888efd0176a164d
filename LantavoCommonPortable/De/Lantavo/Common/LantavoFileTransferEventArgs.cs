using System;
using System.ComponentModel;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Common {

    /// <summary>
    /// Used for the event after processing an OpenPackInteractionReply.
    /// </summary>
    public class LantavoFileInteractionReplyProcessedEventArgs : EventArgs {
        /// <summary>
        /// Identifies the interaction the reply belongs to; the service passes its interaction id
        /// here.
        /// </summary>
        public Guid UploadId { get; }
        /// <summary>
        /// Caller-chosen correlation id; null when the caller supplied none.
        /// </summary>
        public Guid? CustomId { get; }
        /// <summary>
        /// Tells the handler whether file content still has to be sent after the reply.
        /// </summary>
        public bool TransferNeeded { get; }

        /// <summary>
        /// All values are fixed at construction; the type is immutable.
        /// </summary>
        public LantavoFileInteractionReplyProcessedEventArgs(Guid uploadId, Guid? customId, bool transferNeeded) {
            this.UploadId = uploadId;
            this.CustomId = customId;
            this.TransferNeeded = transferNeeded;
        }
    }

    /// <summary>
    /// Used for the event while transferring a file to the LantavoService.
    /// </summary>
    public class LantavoFileTransferBegunEventArgs : EventArgs {
        public Guid UploadId { get; }
        public Guid? CustomId { get; }

        public LantavoFileTransferBegunEventArgs(Guid uploadId, Guid? customId) {
            this.UploadId = uploadId;
            this.CustomId = customId;
        }
    }

    /// <summary>
    /// Used for the event while transferring a file to the LantavoService.
    /// </summary>
    public class LantavoFileTransferInitiatedEventArgs : EventArgs {
        /// <summary>
        /// Same id as in the begun, progress and ended events, so a handler can match them.
        /// </summary>
        public Guid UploadId { get; }
        public Guid? CustomId { get; }

        public LantavoFileTransferInitiatedEventArgs(Guid uploadId, Guid? customId) {
            this.UploadId = uploadId;
            this.CustomId = customId;
        }
    }

    /// <summary>
    /// Used for the event while transferring a file to the LantavoService.
    /// </summary>
    public class LantavoFileTransferEndedEventArgs : EventArgs {
        public Guid UploadId { get; }
        public Guid? CustomId { get; }
        /// <summary>
        /// Canceled and Exception are independent; a handler should check both to tell success,
        /// cancel and failure apart.
        /// </summary>
        public bool Canceled { get; }
        public Exception Exception { get; }

        public LantavoFileTransferEndedEventArgs(Guid uploadId, Guid? customId, bool canceled, Exception exception) {
            this.UploadId = uploadId;
            this.CustomId = customId;
            this.Canceled = canceled;
            // Null is stored as given; the constructor does not require an exception on failure.
            this.Exception = exception;
        }
    }

    /// <summary>
    /// Used for the event while transferring a file to the LantavoService.
    /// </summary>
    public class LantavoFileTransferProgressChangedEventArgs : ProgressChangedEventArgs {
        public Guid UploadId { get; }
        public Guid? CustomId { get; }

        /// <summary>
        /// The user state passed to the base class is always null; only the percentage and the ids
        /// are carried.
        /// </summary>
        public LantavoFileTransferProgressChangedEventArgs(Guid uploadId, Guid? customId, int progressPercentage) : base(progressPercentage, null) {
            this.UploadId = uploadId;
            this.CustomId = customId;
        }
    }
}
