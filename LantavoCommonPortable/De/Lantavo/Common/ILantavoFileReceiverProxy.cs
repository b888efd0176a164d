/*
 * Declares the calls a sender makes on a remote file receiver. Each call is addressed by receiver
 * id and interaction id, with an optional custom id carried alongside.
 */
using De.Lantavo.Common.FileSystem;
using System;
using System.Timers;

namespace De.Lantavo.Common
{
    public interface ILantavoFileReceiverProxy
    {
        void CallInitiateFileInteraction(Guid receiverId, Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, ILantavoFileInfoBasic fileInfoBasic,     LantavoFileDetectionOption fileDetectionOption);
        void CallBeginSaveFile(Guid receiverId, Guid interactionId, Guid? customId);
        void CallEndSaveFile(Guid receiverId, Guid interactionId, Guid? customId);
        void CallCancelSaveFile(Guid receiverId, Guid interactionId, Guid? customId);
        /// <summary>
        /// The file content travels as a raw byte array, one package per call.
        /// </summary>
        void CallSaveFilePackage(Guid receiverId, Guid interactionId, Guid? customId, byte[] package);
    }
}
