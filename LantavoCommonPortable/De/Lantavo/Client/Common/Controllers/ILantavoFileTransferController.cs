/*
 * File transfer contract that joins a controller with the server's file transfer callbacks.
 * Uploads and downloads have separate event sources. Download acceptors are registered per
 * LantavoInteractionCategory, the same category type that GetDownloadPath takes.
 */
using System;
using System.Collections.Generic;
using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;

namespace De.Lantavo.Client.Common.Controllers
{
    public interface ILantavoFileTransferController : ILantavoController, ILantavoServiceCallbackFileTransfer
    {
        ILantavoFileTransferEvents FileUploadSenderEvents { get; }
        ILantavoFileTransferEvents FileDownloadReceiverEvents { get; }

        event EventHandler<LantavoFileInteractionReplyProcessedEventArgs> FileInteractionReplyProcessed;

        IEnumerable<string> RequestFileUpload(Guid? customId, LantavoInteractionCategory uploadCategory, IEnumerable<string> fileFingerprints, bool checkFiles, bool transferOnlyIfNoUnavailable);

        /// <summary>
        /// Returns the interaction id and also takes a callback whose Guid? and Guid parameters
        /// match the customId passed in and the Guid returned.
        /// </summary>
        Guid InitiateFileInteraction(Guid? customId, LantavoInteractionCategory interactionCategory, ILantavoFileInfoBasic fileInfoBasic, LantavoFileDetectionOption fileDetectionOption, Action<Guid?, Guid> handleInteractionId);

        void RegisterDownloadAcceptor(LantavoInteractionCategory category, ILantavoDownloadAcceptor acceptor);

        event EventHandler<LantavoUpdateVerifyEventArgs> NotifyUpdatePackageStatus;

        void ConfirmUpdateInstall(Guid updateId, bool doInstall);
    }
}
