/*
 * Implements ILantavoFileReceiverProxy by forwarding each call, with its arguments unchanged, to
 * one of five delegates given at construction, so the owner of the delegates decides what each
 * receiver call does. Every call carries the receiver id, the interaction id and an optional
 * custom id. The members mirror one file interaction: initiate, begin, send packages, then end or
 * cancel, but this class enforces no order and keeps no state beyond the delegates. Any exception
 * a delegate throws reaches the caller directly.
 */
using System;

namespace De.Lantavo.Common
{
    public class LantavoFileReceiverProxy: ILantavoFileReceiverProxy
    {
        private readonly Action<Guid, Guid, Guid?, LantavoInteractionCategory, FileSystem.ILantavoFileInfoBasic,
                                LantavoFileDetectionOption> _callInitiateFileInteraction;
        private readonly Action<Guid, Guid, Guid?> _callBeginSaveFile;
        private readonly Action<Guid, Guid, Guid?> _callEndSaveFile;
        private readonly Action<Guid, Guid, Guid?> _callCancelSaveFile;
        private readonly Action<Guid, Guid, Guid?, byte[]> _callSaveFilePackage;

        public LantavoFileReceiverProxy(
            Action<Guid, Guid, Guid?, LantavoInteractionCategory, FileSystem.ILantavoFileInfoBasic, LantavoFileDetectionOption> callInitiateFileInteraction,
            Action<Guid, Guid, Guid?> callBeginSaveFile,
            Action<Guid, Guid, Guid?> callEndSaveFile,
            Action<Guid, Guid, Guid?> callCancelSaveFile,
            Action<Guid, Guid, Guid?, byte[]> callSaveFilePackage)
        {
            // Each delegate is checked once here, so the Call methods invoke them without null
            // checks; a missing delegate fails construction with ArgumentNullException instead of
            // failing later on first use.
            _callInitiateFileInteraction = callInitiateFileInteraction ?? throw new ArgumentNullException(nameof(callInitiateFileInteraction));
            _callBeginSaveFile = callBeginSaveFile ?? throw new ArgumentNullException(nameof(callBeginSaveFile));
            _callEndSaveFile = callEndSaveFile ?? throw new ArgumentNullException(nameof(callEndSaveFile));
            _callCancelSaveFile = callCancelSaveFile ?? throw new ArgumentNullException(nameof(callCancelSaveFile));
            _callSaveFilePackage = callSaveFilePackage ?? throw new ArgumentNullException(nameof(callSaveFilePackage));
        }

        public void CallInitiateFileInteraction(Guid receiverId, Guid interactionId, Guid? customId,
                                                LantavoInteractionCategory interactionCategory, FileSystem.ILantavoFileInfoBasic fileInfoBasic,
                                                LantavoFileDetectionOption fileDetectionOption)
        {
            _callInitiateFileInteraction(receiverId, interactionId, customId, interactionCategory, fileInfoBasic, fileDetectionOption);
        }

        public void CallBeginSaveFile(Guid receiverId, Guid interactionId, Guid? customId)
        {
            _callBeginSaveFile(receiverId, interactionId, customId);
        }

        public void CallEndSaveFile(Guid receiverId, Guid interactionId, Guid? customId)
        {
            _callEndSaveFile(receiverId, interactionId, customId);
        }

        public void CallCancelSaveFile(Guid receiverId, Guid interactionId, Guid? customId)
        {
            _callCancelSaveFile(receiverId, interactionId, customId);
        }

        public void CallSaveFilePackage(Guid receiverId, Guid interactionId, Guid? customId,
                                        byte[] package)
        {
            // The package array is handed on as the same reference, with no copy and no length
            // check here.
            _callSaveFilePackage(receiverId, interactionId, customId, package);
        }
    }
}
