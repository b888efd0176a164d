/*
 * Groups the file-transfer callbacks without WCF attributes: initiating a file interaction,
 * replying whether a transfer is needed, and saving a file through begin, package, end and cancel
 * calls, all keyed by interactionId and an optional customId. It also carries the update-package
 * status notice, which the full contract places under software update.
 */
using System;
using De.Lantavo.Common.FileSystem;

namespace De.Lantavo.Common
{
    public interface ILantavoServiceCallbackFileTransfer
    {
        void ServiceCallbackProcessFileInteractionReply(Guid interactionId, Guid? customId, bool transferNeeded);
        void ServiceCallbackInitiateFileInteraction(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, ILantavoFileInfoBasic fileInfoBasic, LantavoFileDetectionOption fileDetectionOption);
        void ServiceCallbackBeginSaveFile(Guid interactionId, Guid? customId);
        void ServiceCallbackEndSaveFile(Guid interactionId, Guid? customId);
        void ServiceCallbackCancelSaveFile(Guid interactionId, Guid? customId);
        void ServiceCallbackSaveFilePackage(Guid interactionId, Guid? customId, byte[] package);
        void ServiceCallbackNotifyUpdatePackageStatus(Guid updateId, LantavoUpdatePackageStatus status);
    }
}
