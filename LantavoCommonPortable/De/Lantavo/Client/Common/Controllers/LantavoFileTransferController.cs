/*
 * Carries file transfers between this client and the server in both directions. Outgoing calls
 * from the file transfer assistant go through a receiver proxy, and each of its delegates invokes
 * one service method through the communication context. Incoming server callbacks are forwarded
 * package by package to the assistant. Download offers are settled with the download manager and
 * recorded in a concurrent map, keyed by interaction id, until the assistant reports the end and
 * the category's acceptor is told. Dispose runs the base cleanup and then disposes the assistant,
 * once.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// Moves files between this client and the server. Uploads go through the file transfer
    /// assistant in packages; downloads the server starts are offered to the acceptor registered
    /// for their category, which names the target path, and are told to it when they end.
    /// </summary>
    public sealed class LantavoFileTransferController : LantavoController, ILantavoFileTransferController, IDisposable
    {
        /// <summary>Size of one upload package.</summary>
        private const int PackageSize = 64 * 1024;

        /// <summary>
        /// Built in the constructor around the receiver proxy and disposed in Dispose.
        /// </summary>
        private readonly LantavoFileTransferAssistant _fileTransferAssistant;
        private readonly LantavoClientDownloadManager _downloadManager;
        /// <summary>
        /// An entry is added just before a save is set up and removed either when setup fails or in
        /// FinishDownload; TryRemove succeeds only once per id, so the acceptor hears of each
        /// download at most once.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, (Guid? CustomId, LantavoInteractionCategory Category, string FilePath)> _downloads;
        /// <summary>
        /// Makes a second Dispose a no-op.
        /// </summary>
        private bool _disposed;

        public LantavoFileTransferController(ILantavoCommunicationContext communicationContext, ILantavoConnectionController connectionController, ILantavoFileSystemFactory fileSystemFactory)
            : base(communicationContext, connectionController)
        {
            // Checked here because the same factory goes to both the assistant and the download
            // manager below.
            if (fileSystemFactory == null)
            {
                throw new ArgumentNullException(nameof(fileSystemFactory));
            }

            // All but the first delegate ignore receiverId and customId and pass only the
            // interaction id to the service; the text argument of each ExecuteNoCatch describes
            // the call.
            var fileReceiverProxy = new LantavoFileReceiverProxy(
                (receiverId, interactionId, customId, category, fileInfoBasic, option) => CommunicationContext.ExecuteNoCatch(
                    service => service.ServiceInitiateFileInteraction(interactionId, customId, category, ToFileInfoBasic(fileInfoBasic), option),
                    "service.ServiceInitiateFileInteraction(interactionId, customId, category, fileInfoBasic, option)"),
                (receiverId, interactionId, customId) => CommunicationContext.ExecuteNoCatch(service => service.ServiceBeginSaveFile(interactionId), "service.ServiceBeginSaveFile(interactionId)"),
                (receiverId, interactionId, customId) => CommunicationContext.ExecuteNoCatch(service => service.ServiceEndSaveFile(interactionId), "service.ServiceEndSaveFile(interactionId)"),
                (receiverId, interactionId, customId) => CommunicationContext.ExecuteNoCatch(service => service.ServiceCancelSaveFile(interactionId), "service.ServiceCancelSaveFile(interactionId)"),
                (receiverId, interactionId, customId, package) => CommunicationContext.ExecuteNoCatch(service => service.ServiceSaveFilePackage(interactionId, package), "service.ServiceSaveFilePackage(interactionId, package)"));
            // With packages of 65536 bytes, a 204800-byte file is sent as three full packages and
            // one last package of 8192 bytes.
            _fileTransferAssistant = new LantavoFileTransferAssistant(fileReceiverProxy, fileSystemFactory, PackageSize);
            _downloadManager = new LantavoClientDownloadManager(connectionController, fileSystemFactory);
            _downloads = new ConcurrentDictionary<Guid, (Guid?, LantavoInteractionCategory, string)>();

            // Called last, once every field is set.
            FinalizeConstructor(null, null);
        }

        public ILantavoFileTransferEvents FileUploadSenderEvents => _fileTransferAssistant.FileUploadSenderEvents;

        public ILantavoFileTransferEvents FileDownloadReceiverEvents => _fileTransferAssistant.FileDownloadReceiverEvents;

        public event EventHandler<LantavoFileInteractionReplyProcessedEventArgs> FileInteractionReplyProcessed;

        public event EventHandler<LantavoUpdateVerifyEventArgs> NotifyUpdatePackageStatus;

        public IEnumerable<string> RequestFileUpload(Guid? customId, LantavoInteractionCategory uploadCategory, IEnumerable<string> fileFingerprints, bool checkFiles, bool transferOnlyIfNoUnavailable)
        {
            return CommunicationContext.Execute(
                service => service.ServiceRequestFileUpload(customId, uploadCategory, fileFingerprints, checkFiles, transferOnlyIfNoUnavailable),
                "service.ServiceRequestFileUpload(customId, uploadCategory, fileFingerprints, checkFiles, transferOnlyIfNoUnavailable)");
        }

        public Guid InitiateFileInteraction(Guid? customId, LantavoInteractionCategory interactionCategory, ILantavoFileInfoBasic fileInfoBasic, LantavoFileDetectionOption fileDetectionOption, Action<Guid?, Guid> handleInteractionId)
        {
            // Adds this client's id from the connection controller as the receiver id; the other
            // arguments pass through unchanged.
            return _fileTransferAssistant.InitiateFileInteraction(ConnectionController.ClientId, customId, interactionCategory, fileInfoBasic, fileDetectionOption, handleInteractionId);
        }

        public void RegisterDownloadAcceptor(LantavoInteractionCategory category, ILantavoDownloadAcceptor acceptor)
        {
            _downloadManager.RegisterDownloadAcceptor(category, acceptor);
        }

        public void ConfirmUpdateInstall(Guid updateId, bool doInstall)
        {
            CommunicationContext.Execute(service => service.ServiceConfirmUpdateInstall(updateId, doInstall), "service.ServiceConfirmUpdateInstall(updateId, doInstall)");
        }

        #region ILantavoServiceCallbackFileTransfer

        public void ServiceCallbackProcessFileInteractionReply(Guid interactionId, Guid? customId, bool transferNeeded)
        {
            // The assistant handles the reply before subscribers hear of it; the event carries the
            // same values plus the custom id.
            _fileTransferAssistant.HandleProcessFileInteractionReply(interactionId, transferNeeded);
            LantavoNewToolsPortable.Raise(FileInteractionReplyProcessed, this, new LantavoFileInteractionReplyProcessedEventArgs(interactionId, customId, transferNeeded));
        }

        /// <summary>
        /// The server offers a file. The acceptor of the category names where it goes; when the
        /// file is reachable here already, the download manager hands it over and no transfer is
        /// needed.
        /// </summary>
        public void ServiceCallbackInitiateFileInteraction(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, ILantavoFileInfoBasic fileInfoBasic, LantavoFileDetectionOption fileDetectionOption)
        {
            // A null result, or one with a null path, means no acceptor takes the file.
            var downloadPath = _downloadManager.AcceptorGetDownloadPath(interactionId, customId, interactionCategory, fileInfoBasic);
            // The acceptor names the path and whether the file must be copied there even when it
            // is reachable where it is; the download manager then tells whether it must come over.
            var filePath = downloadPath?.Item1;
            // Because of the short-circuit, the download manager is consulted only when there is a
            // target path.
            var transferNeeded = filePath != null
                && _downloadManager.DownloadCommitFileInfo(interactionId, customId, interactionCategory, fileInfoBasic, filePath, downloadPath.Item2);
            if (!transferNeeded)
            {
                // Declines the transfer; nothing is recorded in _downloads for this id.
                ReplyFileInteraction(interactionId, false);
                return;
            }

            // The file is created before the reply asks for it; the receiver calls back with
            // whether it was canceled once the last package is saved or the transfer is canceled.
            _downloads[interactionId] = (customId, interactionCategory, filePath);
            try
            {
                // The completion callback passes the canceled flag to FinishDownload, which closes
                // the entry added above.
                _fileTransferAssistant.HandleInitiateSaveFile(interactionId, customId, filePath, fileInfoBasic.Size, canceled => FinishDownload(interactionId, canceled));
            }
            catch (LantavoFileUploadException ex)
            {
                LantavoTracer.TraceException(ex);
                // Only LantavoFileUploadException is handled; the entry is dropped so the map
                // holds no download that never started.
                _downloads.TryRemove(interactionId, out _);
                ReplyFileInteraction(interactionId, false);
                return;
            }
            // Reached only after the save was set up, so the server sends its packages to a target
            // that already exists.
            ReplyFileInteraction(interactionId, true);
        }

        public void ServiceCallbackBeginSaveFile(Guid interactionId, Guid? customId)
        {
            // This and the following callbacks forward to the assistant by interaction id alone;
            // customId is not used.
            _fileTransferAssistant.HandleBeginSaveFile(interactionId);
        }

        public void ServiceCallbackEndSaveFile(Guid interactionId, Guid? customId)
        {
            _fileTransferAssistant.HandleEndSaveFile(interactionId);
        }

        public void ServiceCallbackCancelSaveFile(Guid interactionId, Guid? customId)
        {
            _fileTransferAssistant.HandleCancelSaveFile(interactionId);
        }

        public void ServiceCallbackSaveFilePackage(Guid interactionId, Guid? customId, byte[] package)
        {
            _fileTransferAssistant.HandleSaveFilePackage(interactionId, package);
        }

        public void ServiceCallbackNotifyUpdatePackageStatus(Guid updateId, LantavoUpdatePackageStatus status)
        {
            // The server's status is passed on unchanged to subscribers as an event.
            LantavoNewToolsPortable.Raise(NotifyUpdatePackageStatus, this, new LantavoUpdateVerifyEventArgs(updateId, status));
        }

        #endregion

        private void ReplyFileInteraction(Guid interactionId, bool transferNeeded)
        {
            // Uses Execute rather than the ExecuteNoCatch of the proxy delegates.
            CommunicationContext.Execute(service => service.ServiceProcessFileInteractionReply(interactionId, transferNeeded), "service.ServiceProcessFileInteractionReply(interactionId, transferNeeded)");
        }

        private void FinishDownload(Guid interactionId, bool canceled)
        {
            // A second call for the same id finds no entry and does nothing.
            if (_downloads.TryRemove(interactionId, out var download))
            {
                _downloadManager.AcceptorInformDownloadFinished(interactionId, download.CustomId, download.Category, canceled, download.FilePath);
            }
        }

        private static LantavoFileInfoBasic ToFileInfoBasic(ILantavoFileInfoBasic fileInfoBasic)
        {
            // Reuses the argument when it already is a LantavoFileInfoBasic; otherwise it copies
            // the five properties, so the service call always receives that concrete type.
            return fileInfoBasic as LantavoFileInfoBasic
                   ?? new LantavoFileInfoBasic(fileInfoBasic.MailboxId, fileInfoBasic.FullPath, fileInfoBasic.Size, fileInfoBasic.Timestamp, fileInfoBasic.DisplayName);
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                // The base cleanup runs before the assistant is disposed.
                Cleanup();
                _fileTransferAssistant.Dispose();
            }
        }
    }
}
