using De.Lantavo.Common.FileSystem;
using System;
using System.Collections.Concurrent;

namespace De.Lantavo.Common {
    /// <summary>
    /// Supports handling of file transfers (uploads to a receiver and downloads from a sender).
    /// </summary>
    public sealed class LantavoFileTransferAssistant : ILantavoFileTransferAssistant, IDisposable {
        #region nested LantavoFileTransferAssistantInteractionCard class
        private sealed class LantavoFileTransferAssistantInteractionCard {
            public Guid ReceiverId { get; private set; }
            public Guid InteractionId { get; private set; }
            public Guid? CustomId { get; private set; }
            public LantavoInteractionCategory InteractionCategory { get; private set; }
            public ILantavoFileInfoBasic FileInfoBasic { get; private set; }

            public LantavoFileTransferAssistantInteractionCard(
                Guid receiverId,
                Guid? customId,
                LantavoInteractionCategory interactionCategory,
                ILantavoFileInfoBasic fileInfoBasic
                ) {
                this.ReceiverId = receiverId;
                // A new ID per card, so repeated interactions for the same file or custom ID are
                // never merged.
                this.InteractionId = Guid.NewGuid();
                this.CustomId = customId;
                this.InteractionCategory = interactionCategory;
                this.FileInfoBasic = fileInfoBasic;
            }
        }
        #endregion nested LantavoFileTransferAssistantInteractionCard class

        #region fields
        private readonly ILantavoFileReceiverProxy _fileReceiverProxy;
        private readonly LantavoFileSenderWorker _fileSenderWorker;
        private readonly LantavoFileReceiverWorker _fileReceiverWorker;
        /// <summary>
        /// Holds interactions that are waiting for the receiver's reply; entries are removed when
        /// the reply is handled, and unanswered ones stay.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, LantavoFileTransferAssistantInteractionCard> _interactionCardCatalog;
        private bool _disposed;
        #endregion fields

        #region public properties (ILantavoFileTransferAssistant implementation)
        public ILantavoFileTransferEvents FileUploadSenderEvents {
            get { return _fileSenderWorker; }
        }

        public ILantavoFileTransferEvents FileDownloadReceiverEvents {
            get { return _fileReceiverWorker; }
        }
        #endregion public properties (ILantavoFileTransferAssistant implementation)

        #region construction
        /// <summary>
        /// Both workers share the file system factory; only the sender uses the proxy and
        /// packageSize.
        /// </summary>
        public LantavoFileTransferAssistant(ILantavoFileReceiverProxy fileReceiverProxy, ILantavoFileSystemFactory fileSystemFactory, int packageSize) {
            if(fileSystemFactory==null) { throw new ArgumentNullException(nameof(fileSystemFactory)); }
            
            _fileReceiverProxy = fileReceiverProxy ?? throw new ArgumentNullException("fileReceiverProxy");

            _fileSenderWorker = new LantavoFileSenderWorker(fileSystemFactory, _fileReceiverProxy, packageSize);
            _fileReceiverWorker = new LantavoFileReceiverWorker(fileSystemFactory);

            _interactionCardCatalog = new ConcurrentDictionary<Guid, LantavoFileTransferAssistantInteractionCard>();
        }
        #endregion construction

        #region public interface (ILantavoFileTransferAssistant implementation)
        public Guid InitiateFileInteraction(Guid receiverId, Guid? customId, LantavoInteractionCategory interactionCategory, ILantavoFileInfoBasic fileInfoBasic, LantavoFileDetectionOption fileDetectionOption, Action<Guid?,Guid> handleInteractionId) {
            if(_disposed) { throw new ObjectDisposedException(this.GetType().FullName); }
            if(fileInfoBasic==null) { throw new ArgumentNullException(nameof(fileInfoBasic)); }

            LantavoFileTransferAssistantInteractionCard fileTransferAssistantInteractionCard;
            // Both branches build the same card; fileDetectionOption is only passed on to the
            // receiver below.
            if(fileDetectionOption==null) {
                fileTransferAssistantInteractionCard = new LantavoFileTransferAssistantInteractionCard(
                    receiverId, customId, interactionCategory, fileInfoBasic
                    );
            }
            else {
                fileTransferAssistantInteractionCard = new LantavoFileTransferAssistantInteractionCard(
                    receiverId, customId, interactionCategory, fileInfoBasic
                    );
            }
            // The card is stored before the receiver is called, so a reply that arrives quickly
            // already finds its entry.
            if(!_interactionCardCatalog.TryAdd(fileTransferAssistantInteractionCard.InteractionId, fileTransferAssistantInteractionCard)) {
                "Duplicate interaction ID {0}.".TraceThisCannotHappen(fileTransferAssistantInteractionCard.InteractionId);
            }

            // The caller gets the ID before the remote call, so it can link a custom ID to the
            // interaction even if the call below throws.
            handleInteractionId?.Invoke(fileTransferAssistantInteractionCard.CustomId, fileTransferAssistantInteractionCard.InteractionId);

            _fileReceiverProxy.CallInitiateFileInteraction(
                fileTransferAssistantInteractionCard.ReceiverId,
                fileTransferAssistantInteractionCard.InteractionId,
                fileTransferAssistantInteractionCard.CustomId,
                fileTransferAssistantInteractionCard.InteractionCategory,
                fileTransferAssistantInteractionCard.FileInfoBasic,
                fileDetectionOption
                );

            return fileTransferAssistantInteractionCard.InteractionId;
        }

        /// <summary>
        /// Processes the received reply by enqueuing a file upload (or not) for the file defined by the given file interaction
        /// and cleaning up after the file transfer or handling the negative transfer request reply.
        /// </summary>
        /// <param name="interactionId">Identifies the file interaction.</param>
        /// <param name="transferNeeded">Reports whether the receiver wants the file transfer.</param>
        public bool HandleProcessFileInteractionReply(Guid interactionId, bool transferNeeded) {
            if(_disposed) { throw new ObjectDisposedException(this.GetType().FullName); }

            LantavoFileTransferAssistantInteractionCard interactionCard;
            // TryRemove makes each interaction answerable once; a second or unknown reply is
            // traced and returns false.
            if(_interactionCardCatalog.TryRemove(interactionId, out interactionCard)) {
                if(transferNeeded) {
                    _fileSenderWorker.AppendFile(
                        interactionCard.ReceiverId,
                        interactionCard.InteractionId,
                        interactionCard.CustomId,
                        interactionCard.FileInfoBasic
                        );
                    // Enqueue and start are separate calls; StartUploading does nothing when a run
                    // is already active, and the new card waits its turn.
                    _fileSenderWorker.StartUploading();
                }
                else {
                    // A declined transfer still raises FileTransferEnded on the sender events,
                    // with not cancelled and no exception, so listeners see every interaction end.
                    _fileSenderWorker.OnFileTransferEnded(new LantavoFileTransferEndedEventArgs(
                        interactionCard.InteractionId,
                        interactionCard.CustomId,
                        false,
                        null));
                }
                return true;
            }
            else {
                "no InteractionCard for InteractionId {0}".TraceError(interactionId);
                return false;
            }
        }

        /// <summary>
        /// Creates a local file via the file receiver with the given file name
        /// and invokes the given call back action to complete the initiation of the transfer.
        /// </summary>
        /// <param name="interactionId">Provides the ID used to relate fstRequest to dstRequest.</param>
        /// <param name="customId">An optional custom ID given by the user to relate this upload to something which is out of the scope of this assistant.</param>
        /// <param name="targetFilePath">The full file name of the local file to save the file in.</param>
        /// <param name="sourceFileSize">The expected number of bytes to store into the local file.</param>
        /// <param name="callbackFinishSaveFile">Completes the initiation of the file transfer</param>
        public void HandleInitiateSaveFile(Guid interactionId, Guid? customId, string targetFilePath, long sourceFileSize, Action<bool> callbackFinishSaveFile) {
            // The receiving side methods below do not check _disposed here and forward to the
            // receiver worker unchanged.
            _fileReceiverWorker.HandleInitiateSaveFile(interactionId, customId, targetFilePath, sourceFileSize, callbackFinishSaveFile);
        }

        /// <summary>
        /// Forwards the BeginSaveFile to the file receiver.
        /// </summary>
        /// <param name="interactionId">Identifies the currently processed file transfer.</param>
        public void HandleBeginSaveFile(Guid interactionId) {
            _fileReceiverWorker.HandleBeginSaveFile(interactionId);
        }

        /// <summary>
        /// Forwards the EndSaveFile message to the file receiver.
        /// </summary>
        /// <param name="interactionId">Identifies the currently processed file transfer.</param>
        public void HandleEndSaveFile(Guid interactionId) {
            _fileReceiverWorker.HandleEndSaveFile(interactionId);
        }

        /// <summary>
        /// Forwards the CancelSaveFile message to the file receiver.
        /// </summary>
        /// <param name="interactionId">Identifies the currently processed file transfer.</param>
        public void HandleCancelSaveFile(Guid interactionId) {
            _fileReceiverWorker.HandleCancelSaveFile(interactionId);
        }

        /// <summary>
        /// Forwards the package to the file receiver, which writes it to the local file of the given transfer.
        /// </summary>
        /// <param name="interactionId">Identifies the currently processed file transfer.</param>
        /// <param name="package">The transfer package that will be written into the currently processed file.</param>
        public void HandleSaveFilePackage(Guid interactionId, byte[] package) {
            _fileReceiverWorker.HandleSaveFilePackage(interactionId, package);
        }
        #endregion public interface (ILantavoFileTransferAssistant implementation)

        #region IDisposable implementation
        /// <summary>
        /// Releases all resources used by this instance.
        /// </summary>
        /// <param name="disposing">Whether the method is invoked explicitly or due to the resolution of an object reference.</param>
        private void Dispose(bool disposing) {
            // Disposing is idempotent; only the explicit path disposes the workers.
            if(!_disposed) {
                if(disposing) {
                    _fileSenderWorker?.Dispose();
                    _fileReceiverWorker?.Dispose();
                }
                _disposed = true;
            }
        }

        /// <summary>
        /// Releases all resources held by this instance.
        /// </summary>
        public void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion IDisposable implementation
    }
}
