/*
 * Declares one object that serves both ends of a file transfer. The sender initiates an
 * interaction and handles the reply, and the receiver is driven by the Handle save calls keyed by
 * interaction id. Each side has its own event set, and implementers must be disposed.
 */
using De.Lantavo.Common.FileSystem;
using De.Lantavo.Common.Model;
using System;

namespace De.Lantavo.Common
{
    public interface ILantavoFileTransferAssistant: IDisposable
    {
        ILantavoFileTransferEvents FileUploadSenderEvents { get; }
        ILantavoFileTransferEvents FileDownloadReceiverEvents { get; }

        /// <summary>
        /// Returns a Guid and also hands ids to the handleInteractionId callback.
        /// </summary>
        Guid InitiateFileInteraction(Guid receiverId, Guid? customId, LantavoInteractionCategory interactionCategory, ILantavoFileInfoBasic fileInfoBasic, LantavoFileDetectionOption fileDetectionOption, Action<Guid?, Guid> handleInteractionId);
        bool HandleProcessFileInteractionReply(Guid interactionId, bool transferNeeded);

        /// <summary>
        /// The bool callback reports the outcome of the save.
        /// </summary>
        void HandleInitiateSaveFile(Guid interactionId, Guid? customId, string targetFilePath, long sourceFileSize, Action<bool> callbackFinishSaveFile);
        void HandleBeginSaveFile(Guid interactionId);
        void HandleEndSaveFile(Guid interactionId);
        void HandleCancelSaveFile(Guid interactionId);
        void HandleSaveFilePackage(Guid interactionId, byte[] package);

    }
}
