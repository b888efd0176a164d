namespace De.Lantavo.Common {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using De.Lantavo.Common.FileSystem;
    
    /// <summary>
    /// This type is only provided to be used where communication with the receiver is not needed (for example in a unit test).
    /// In general LantavoFileTransferAssistant should be used for uploading and downloading.
    /// </summary>
    public sealed class LantavoFileSenderWorker
    : ILantavoFileTransferEvents, IDisposable
    {
        #region fields
        /// <summary>
        /// The size of one package of file content given to the receiver. Default = 2^22 - 64 (4194240) bytes.
        /// </summary>
        private const int _packageSizeFallback = 4194304 - 64; //4MB-64Byte
        /// <summary>
        /// Only the presence of this text in the first MAX_READ_DATA units of the file decides
        /// whether a job header is skipped; without it the upload starts at position 0.
        /// </summary>
        private const string JOB_START_MARKER = "<?xml";
        /// <summary>
        /// Lines are read until one contains this text or the buffer reports no more data, and the
        /// upload resumes at the stream position after that line.
        /// </summary>
        private const string JOB_END_MARKER = "</PrintJob>";
        /// <summary>
        /// Read limit for the header probe and for each header line; a start marker beyond this
        /// limit is not found, so the whole file is sent.
        /// </summary>
        private const int MAX_READ_DATA = 128;

        private readonly ILantavoFileSystemFactory _fileSystemFactory;
        private readonly ILantavoFileReceiverProxy _fileReceiverProxy;
        /// <summary>
        /// Always positive after construction, because non-positive values are replaced by
        /// _packageSizeFallback; it sets the length of the read buffer in UploadFile.
        /// </summary>
        private readonly int _packageSize;
        private readonly LantavoBackgroundWorkerVoid<LantavoFileSenderWorkerUploadCard> _backgroundWorker;
        /// <summary>
        /// Null means nothing is queued; AppendFile creates the queue lazily, and RemoveAllUploads
        /// and the end of the list set it back to null.
        /// </summary>
        private Queue<LantavoFileSenderWorkerUploadCard> _pendingUploadCards;
        /// <summary>
        /// Set when a card is dequeued and cleared when its effect is handled, so RemoveUpload and
        /// StopAllUploads can tell which upload is running.
        /// </summary>
        private LantavoFileSenderWorkerUploadCard _currentUploadCard;
        /// <summary>
        /// True from StartUploading until the queue runs empty or a stop or pause;
        /// StartUploadNextFile does not dequeue while it is false.
        /// </summary>
        private bool _isProcessingUploads;
        private bool _disposed;
        /// <summary>
        /// Guards the queue, the current card and the processing flag; the worker's completion
        /// callback takes it too, so it must not be held while waiting for the worker.
        /// </summary>
        private readonly object _accessLock = new object();
        #endregion fields

        #region events
        /// <summary>
        /// Occurs when the transfer has finished.
        /// </summary>
        public event EventHandler<LantavoTransferFinishedEventArgs> TransferFinished;
        /// <summary>
        /// Occurs when a certain set of file parts is initiated for transfer.
        /// </summary>
        public event EventHandler<LantavoFileTransferInitiatedEventArgs> FileTransferInitiated;
        /// <summary>
        /// Occurs when a file transfer (upload or download) is begun.
        /// </summary>
        public event EventHandler<LantavoFileTransferBegunEventArgs> FileTransferBegun;
        /// <summary>
        /// Occurs when the transfer of a file was completed.
        /// </summary>
        public event EventHandler<LantavoFileTransferEndedEventArgs> FileTransferEnded;
        /// <summary>
        /// Occurs when the upload progress of a file has changed.
        /// </summary>
        public event EventHandler<LantavoFileTransferProgressChangedEventArgs> FileTransferProgressChanged;
        #endregion events

        #region event helpers
        private void OnTransferFinished(LantavoTransferFinishedEventArgs e) {
            this.TransferFinished.Raise(this, e);
        }
        private void OnFileTransferBegun(LantavoFileTransferBegunEventArgs e) {
            this.FileTransferBegun.Raise(this, e);
        }
        private void OnFileTransferInitiated(LantavoFileTransferInitiatedEventArgs e) {
            this.FileTransferInitiated.Raise(this, e);
        }
        public void OnFileTransferEnded(LantavoFileTransferEndedEventArgs e) {
            this.FileTransferEnded.Raise(this, e);
        }
        private void OnFileTransferProgressChanged(LantavoFileTransferProgressChangedEventArgs e) {
            this.FileTransferProgressChanged.Raise(this, e);
        }
        private void OnFileTransferProgressChanged(int progressPercentage, Guid uploadId, Guid? customId) {
            this.OnFileTransferProgressChanged(new LantavoFileTransferProgressChangedEventArgs(
                uploadId,
                customId,
                progressPercentage
                ));
        }
        #endregion event helpers

        #region constructor
        /// <summary>
        /// A packageSize of zero or less falls back to 4194240 bytes (4194304 - 64) instead of
        /// failing.
        /// </summary>
        public LantavoFileSenderWorker(ILantavoFileSystemFactory fileSystemFactory, ILantavoFileReceiverProxy fileReceiverProxy, int packageSize) {
            _fileSystemFactory = fileSystemFactory ?? throw new ArgumentNullException("fileSystemFactory");
            _fileReceiverProxy = fileReceiverProxy ?? throw new ArgumentNullException("fileReceiverProxy");

            _pendingUploadCards = null;
            _currentUploadCard = null;
            _isProcessingUploads = false;
            _backgroundWorker = new LantavoBackgroundWorkerVoid<LantavoFileSenderWorkerUploadCard>(
                this.BackgroundWorkerDoWorkVoid,
                this.BackgroundWorkerHandleEffectVoid
                );

            _packageSize = packageSize;
            if(_packageSize > 0) {
                LantavoTracer.TraceInfo("Using given package size {0}.", _packageSize);
            }
            else {
                LantavoTracer.TraceWarning("Package size {0} not positive. Using default package size {1}.", packageSize, _packageSizeFallback);
                _packageSize = _packageSizeFallback;
            }
        }
        #endregion constructor

        #region public methods
        /// <summary>
        /// Appends transfer of the given file to the end of the list of file parts to transfer
        /// </summary>
        /// <param name="fileInfoBasic">The (information about the) local file to transfer to the receiver.</param>
        public void AppendFile(Guid receiverId, Guid uploadId, Guid? customId, ILantavoFileInfoBasic fileInfoBasic) {
            // The disposed check sits outside the lock, so a Dispose from another thread can still
            // race with an enqueue.
            if(_disposed) { throw new ObjectDisposedException(this.GetType().FullName); }

            lock(_accessLock) {
                if(_pendingUploadCards == null) {
                    _pendingUploadCards = new Queue<LantavoFileSenderWorkerUploadCard>();
                }

                var uploadCard = new LantavoFileSenderWorkerUploadCard(
                    receiverId,
                    uploadId,
                    customId,
                    fileInfoBasic
                    );

                _pendingUploadCards.Enqueue(uploadCard);
            }
        }

        /// <summary>
        /// Starts the upload list, if not already uploading.
        /// </summary>
        public void StartUploading() {
            if(_disposed) { throw new ObjectDisposedException(this.GetType().FullName); }

            lock(_accessLock) {
                // A second call while uploads are running does nothing; files appended meanwhile
                // are picked up when the current file completes.
                if(!_isProcessingUploads) {//otherwise applies already
                    _isProcessingUploads = true;
                    this.StartUploadNextFile();
                }
            }
        }

        /// <summary>
        /// Cancels the current upload at the next byte upload.
        /// The receiver is informed and cleans up and leaves. The standard <see cref="TransferFinished"/> event is fired.
        /// </summary>
        public void CancelCurrentUpload() {
            if(_disposed) { throw new ObjectDisposedException(this.GetType().FullName); }

            // Only sets a request flag; UploadFile sees it before reading the next package, so the
            // package being sent still completes.
            _backgroundWorker.RequestCancellation();
        }

        /// <summary>
        /// Removes the current upload if it is running. Instantly switches to the next one. 
        /// </summary>
        /// <param name="uploadId">Identifies the current upload to remove. If this file is not being uploaded the method does nothing.</param>
        public void RemoveUpload(Guid uploadId) {
            this.RemoveUpload(uploadId, true);
        }

        /// <summary>
        /// Removes the current upload. Instantly switches to the next one if cancelCurrentUpload is true. 
        /// </summary>
        /// <param name="uploadId">Identifies the current upload to remove. If this file is not being uploaded the method does nothing.</param>
        /// <param name="cancelCurrentUpload">Cancels upload of current file.</param>
        public void RemoveUpload(Guid uploadId, bool cancelCurrentUpload) {
            if(_disposed) { throw new ObjectDisposedException(GetType().FullName); }

            lock(_accessLock) {
                // The card is compared here as well as removed from the queue, because a running
                // upload is no longer in the queue.
                if(cancelCurrentUpload && _currentUploadCard != null && _currentUploadCard.UploadId == uploadId) {
                    this.CancelCurrentUpload();
                }

                // The queue is rebuilt without the matching cards, keeping order; a duplicate
                // upload ID drops every card with that ID. A missing queue becomes an empty one.
                var oldQueue = _pendingUploadCards;
                _pendingUploadCards = new Queue<LantavoFileSenderWorkerUploadCard>();
                if(oldQueue != null) {
                    foreach(var w in oldQueue) {
                        if(w.UploadId != uploadId) {
                            _pendingUploadCards.Enqueue(w);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stops the upload list and removes all pending uploads.
        /// Removes current near-instantly if an upload is running.
        /// </summary>
        public void RemoveAllUploads() {
            this.RemoveAllUploads(true);
        }
        /// <summary>
        /// Stops the upload list and removes all pending uploads.
        /// Controllably removes the current upload.
        /// </summary>
        /// <param name="cancelCurrentUpload">Whether the upload of the current file is cancelled.</param>
        public void RemoveAllUploads(bool cancelCurrentUpload) {
            if(_disposed) { throw new ObjectDisposedException(this.GetType().FullName); }

            this.StopAllUploads(true, cancelCurrentUpload);
        }

        /// <summary>
        /// Stops the upload list but keeps the pending uploads.
        /// Cancels the current upload near-instantly if an upload is running.
        /// </summary>
        public void PauseAllUploads() {
            this.PauseAllUploads(true);
        }
        /// <summary>
        /// Stops the upload list but keeps the pending uploads.
        /// Controllably cancels the current upload.
        /// </summary>
        /// <param name="cancelCurrentUpload">Whether the upload of the current file is cancelled.</param>
        public void PauseAllUploads(bool cancelCurrentUpload) {
            if(_disposed) { throw new ObjectDisposedException(this.GetType().FullName); }

            this.StopAllUploads(false, cancelCurrentUpload);
        }

        private void StopAllUploads(bool cancelPendingUploads, bool cancelCurrentUpload) {
            lock(_accessLock) {
                _isProcessingUploads = false;
                if(cancelCurrentUpload) {
                    // The card is captured before cancelling, so a pause can still put it back
                    // even if the completion callback clears _currentUploadCard.
                    LantavoFileSenderWorkerUploadCard currentUploadCard = _currentUploadCard;
                    this.CancelCurrentUpload();
                    // On pause the cancelled file is placed at the head of the queue so it
                    // restarts from the beginning on the next StartUploading. If oldQueue is null,
                    // the foreach throws.
                    if(!cancelPendingUploads && currentUploadCard != null) {
                        var oldQueue = _pendingUploadCards;
                        _pendingUploadCards = new Queue<LantavoFileSenderWorkerUploadCard>();
                        _pendingUploadCards.Enqueue(currentUploadCard);
                        foreach(var i in oldQueue) {
                            _pendingUploadCards.Enqueue(i);
                        }
                    }
                }
                //wird nur bei remove gesetzt. 
                if(cancelPendingUploads) {
                    _pendingUploadCards = null;
                }
            }
        }
        #endregion public methods

        #region private methods
        /// <summary>
        /// Starts to upload the currently first file in the list <see cref="_pendingUploadCards"/>.
        /// A file upload is not performed, if the uploads are no longer processed (<see cref="_isProcessingUploads"/>) or there is no further file in the list.
        /// </summary>
        private void StartUploadNextFile() {
            lock(_accessLock) {
                // Re-checked under the lock because the completion callback calls this after a
                // stop may have cleared the flag.
                if(_isProcessingUploads) {// don't upload next file if canceled ...
                    bool noMoreUploads = false;
                    
                    if(_pendingUploadCards != null) {
                        bool shouldUploadNext = true;
                        try {
                            // An InvalidOperationException here leaves shouldUploadNext true, so
                            // Dequeue is still tried.
                            shouldUploadNext = _pendingUploadCards.Any();
                        }
                        catch(InvalidOperationException) {
                        }
                        
                        if(shouldUploadNext) {
                            _currentUploadCard = _pendingUploadCards.Dequeue();
                            _backgroundWorker.StartOperation(_currentUploadCard);
                            // Despite its name, true here means an upload was started, which skips
                            // the finish branch below.
                            noMoreUploads = true;
                        }
                    }
                    
                    // TransferFinished is raised once per run, when the queue is empty or null,
                    // and the state is reset so StartUploading can begin a new run.
                    if(!noMoreUploads) {//there are no further files to download
                        _currentUploadCard = null;
                        _pendingUploadCards = null;
                        _isProcessingUploads = false;
                        this.OnTransferFinished(new LantavoTransferFinishedEventArgs());
                    }
                }
            }
        }

        /// <summary>
        /// Copies the given local file to given position in the chache on the server.
        /// </summary>
        /// <param name="isCanceled">A method to determin multiple levels above that this operation should be canceled. 
        /// For example DoWork can be canceled by the BackgroundWorker.RequestCancellation but the work iteslef dows not depend on the isCanceled of the BackgroundWorker.</param>
        /// <param name="reportFraction">A method for reporting the progress fraction of this work</param>
        /// <exception cref="System.IO.FileNotFoundException"></exception>
        private void UploadFile(LantavoFileSenderWorkerUploadCard uploadCard, Func<bool> isCanceled, Action<double> reportFraction) {
            var fileInfo = _fileSystemFactory.CreateFileInfo(uploadCard.FileInfoBasic.FullPath);
            if(!fileInfo.Exists) {//only returns false for the RootDirectory (C:\) in .NET 35, but always true in .NET 45 as the DriveInfo would be true
                // The receiver has already sized its target file, so it is told to discard it.
                _fileReceiverProxy.CallCancelSaveFile(uploadCard.ReceiverId, uploadCard.UploadId, uploadCard.CustomId);
                throw new FileNotFoundException(LantavoNewToolsPortable.ExceptionFormat("The file does not exist or is a directory."), fileInfo.FullPath);
            }
            
            // Report zero, because we know that the transfer has not been canceled so far.
            reportFraction(0.0);
            bool isUploadCanceled = false;
            // An empty file counts as uploaded at once: no data is read, but Begin and End are
            // still sent to the receiver.
            bool fileUploaded = fileInfo.Size == 0;

            // The receiver is always told about the start before any package, so every path below
            // ends with either CallEndSaveFile or CallCancelSaveFile.
            _fileReceiverProxy.CallBeginSaveFile(uploadCard.ReceiverId, uploadCard.UploadId, uploadCard.CustomId);

            if(!fileUploaded && !isUploadCanceled) {
                // Read away remaining job data (globaldata and pagedata) to skip it because the receiver sets it up from the traffic.
                long positionStart = 0;
                try {
                    // Header probing is best effort: any failure falls back to sending the whole
                    // file from position 0.
                    LantavoBuffer buffer = new LantavoBuffer("utf-8", false);
                    using(var fileToUploadStream = fileInfo.Open(
                        LantavoFileMode.Open, //Open the file if it exists. Otherwise an exception is thrown
                        LantavoFileAccess.Read, //Use read access for the file.
                        LantavoFileShare.Read //Allow reading by others but not writing
                        )) {
                        fileToUploadStream.ReadNextPart(buffer, MAX_READ_DATA);
                        string str = buffer.BufferAsEncodedString;//previous ReadNextPart() sets this but does not return value.
                        if(str.Contains(JOB_START_MARKER)) {
                            // If the end marker never appears, reading stops when data runs out and
                            // the file is no print job: positionStart stays 0 and all of it is sent.
                            do {
                                str = fileToUploadStream.ReadEncodedLine(buffer, MAX_READ_DATA);
                            }
                            while(!str.Contains(JOB_END_MARKER) && buffer.DataAvailable);
                            // The Position of the stream after the end marker line becomes the
                            // upload start; the file is reopened below so the probe's buffering
                            // cannot affect the payload read.
                            if(str.Contains(JOB_END_MARKER)) {
                                positionStart = fileToUploadStream.Position;
                            }
                        }
                    }
                }
                catch(Exception e) {
                    e.TraceException();
                    positionStart = 0;
                }

                try {
                    "Uploading file '{1}'. [ID '{0}']".TraceInfo(uploadCard.UploadId, fileInfo.FullPath);
                    using(var fileToUploadStream = fileInfo.Open(
                        LantavoFileMode.Open, //Open the file if it exists. Otherwise an exception is thrown
                        LantavoFileAccess.Read, //Use read access for the file.
                        LantavoFileShare.Read //Allow reading by others but not writing
                        )) {
                        byte[] buffer = new byte[_packageSize];
                        byte[] data;
                        int bytesRead;
                        long accumulatedByteNumber = 0;
                        // report 0%
                        reportFraction((double)accumulatedByteNumber / (double)fileInfo.Size);//implemented as user callback
                        // Bytes before positionStart are not sent because the receiver rebuilds
                        // the job data from the traffic.
                        fileToUploadStream.Position = positionStart;//this transfers only the payload, not the job data from the file.
                        while(!fileUploaded && !isUploadCanceled) {
                            // Cancellation is checked once per package, so a cancel takes effect
                            // after at most one more package of _packageSize bytes.
                            isUploadCanceled = isCanceled();
                            if(!isUploadCanceled) {
                                try {
                                    bytesRead = fileToUploadStream.Read(buffer, 0, buffer.Length);
                                }
                                catch(IOException) {
                                    //retry once immediately
                                    bytesRead = fileToUploadStream.Read(buffer, 0, buffer.Length);
                                }
                                fileUploaded = (bytesRead == 0);//read EOF, file transfer completed
                                if(!fileUploaded) {
                                    // The last short read is copied into an exactly sized array so
                                    // the receiver never gets stale bytes from the previous
                                    // package.
                                    if(bytesRead < buffer.Length) {
                                        data = new byte[bytesRead];
                                        Array.Copy(buffer, data, data.Length);
                                    }
                                    else {
                                        // A full read sends the shared buffer itself, which is
                                        // refilled by the next Read; this relies on
                                        // CallSaveFilePackage having finished with it before
                                        // returning.
                                        data = buffer;
                                    }

                                    _fileReceiverProxy.CallSaveFilePackage(uploadCard.ReceiverId, uploadCard.UploadId, uploadCard.CustomId, data);
                                    accumulatedByteNumber += bytesRead;

                                    reportFraction((double)accumulatedByteNumber / (double)fileInfo.Size);//implemented as user callback
                                }
                            }
                        }
                    }
                }
                catch(Exception e) {
                    e.TraceExceptionMessageAndType();
                    "Upload canceled for file '{1}' because of exception. [ID '{0}']".TraceWarning(uploadCard.UploadId, fileInfo.FullPath);
                    // On a read or send failure the receiver discards the partial file before the
                    // exception is rethrown to the background worker.
                    _fileReceiverProxy.CallCancelSaveFile(uploadCard.ReceiverId, uploadCard.UploadId, uploadCard.CustomId);

                    // Rethrowing lets the effect handler see the exception and pass it in
                    // FileTransferEnded.
                    throw;
                }
            }

            if(fileUploaded) {
                "Upload completed for file '{1}'. [ID '{0}']".TraceInfo(uploadCard.UploadId, fileInfo.FullPath);
            }
            if(isUploadCanceled) {
                "Upload canceled for file '{1}'. [ID '{0}']".TraceInfo(uploadCard.UploadId, fileInfo.FullPath);
            }

            // Send a signal that the transfer of this file has ended. So the receiver knows, whether he should finish up or discard what he has up to now.
            if(isUploadCanceled) {
                _fileReceiverProxy.CallCancelSaveFile(uploadCard.ReceiverId, uploadCard.UploadId, uploadCard.CustomId);
            }
            else {
                // Sets the progress fraction to 100 %.
                reportFraction(1.0);//implemented as user callback
                _fileReceiverProxy.CallEndSaveFile(uploadCard.ReceiverId, uploadCard.UploadId, uploadCard.CustomId);
            }
        }
        #endregion private methods

        #region background worker methods/voids/callbacks (uses also some standard gui methods)
        /// <summary>
        /// Method run in new thread in background. It stores the file in portions until all is read.
        /// Each part is send away after pull request of the client. It can be canceled between the file parts.
        /// </summary>
        private void BackgroundWorkerDoWorkVoid(LantavoBackgroundWorkerParameterVoid<LantavoFileSenderWorkerUploadCard> parameter) {
            // This runs on the worker thread, so events raised from here and from UploadFile reach
            // subscribers off the caller's thread.
            if(parameter == null) {
                LantavoTracer.TraceThisCannotHappen("The BackgroundWorkerParameter was null.");
                return;
            }

            var uploadCard = parameter.Argument;
            if(uploadCard != null) {
                // The order is Initiated, then progress 0, then Begun, and all of them come before
                // the receiver is called.
                this.OnFileTransferInitiated(new LantavoFileTransferInitiatedEventArgs(uploadCard.UploadId, uploadCard.CustomId));
                this.OnFileTransferProgressChanged(0, uploadCard.UploadId, uploadCard.CustomId);
                this.OnFileTransferBegun(new LantavoFileTransferBegunEventArgs(uploadCard.UploadId, uploadCard.CustomId));

                this.UploadFile(uploadCard,
                    () => {
                        bool isCanceled = parameter.IsCancellationRequested();
                        if(isCanceled) {
                            // The request is acknowledged once it is seen, which lets the effect
                            // report IsCancellationProcessed.
                            parameter.CancellationProcessed();
                        }
                        return isCanceled;
                    },
                    (fraction) => {
                        // The value is truncated, so for example 0.999 reports 99; only the final
                        // 1.0 reports 100.
                        int progressPercentage = (int)(fraction * 100);
                        this.OnFileTransferProgressChanged(progressPercentage, uploadCard.UploadId, uploadCard.CustomId);
                    });
            }
            else {
                LantavoTracer.TraceError("The upload card was null. DoWork skipped.");
            }
        }

        /// <summary>
        /// Method that hop into the main thread after working in the worker thread, so you can handle the result variable.
        /// User Information: Info users about errors/warnings/finish
        /// </summary>
        private void BackgroundWorkerHandleEffectVoid(LantavoBackgroundWorkerEffectVoid<LantavoFileSenderWorkerUploadCard> effect) {
            if(effect == null) {
                LantavoTracer.TraceThisCannotHappen("The BackgroundWorkerEffect was null.");
                return;
            }

            var uploadCard = effect.Argument;

            if(effect.Exception != null) {
                // We cannot give an appropriate error message to the user, because the proper way to do this
                // would require knowlage about the purpose of the transfer.
                // So-called retries have to be implemented elsewhere (e.g. in the upper layer).
                // But we trace the error porperly.
                LantavoTracer.TraceException(effect.Exception, "Thrown by the background operation.");
            }

            if(effect.IsCancellationProcessed) {
                LantavoTracer.TraceDebug("The background worker was canceled.");
            }

            // FileTransferEnded is raised for success, cancellation and failure alike; the flag
            // and the exception tell them apart.
            if(uploadCard != null) {
                this.OnFileTransferEnded(new LantavoFileTransferEndedEventArgs(uploadCard.UploadId, uploadCard.CustomId, effect.IsCancellationProcessed, effect.Exception));
            }
            else {
                LantavoTracer.TraceError("The upload card was null. HandleEffect skipped.");
            }

            // Clearing the card and starting the next file happen under one lock, so a concurrent
            // stop or remove sees either the old state or the new one and never a mix.
            lock(_accessLock) {
                // Ensures next file transfers running.
                _currentUploadCard = null;
                this.StartUploadNextFile();
            }
        }
        #endregion background worker

        #region IDisposable implementation
        /// <summary>
        /// Releases all resources used by this instance.
        /// </summary>
        /// <param name="disposing">Whether the method is invoked explicitly or due to the resolution of an object reference.</param>
        private void Dispose(bool disposing) {
            // This only sets the flag: a running upload and any queued cards are not stopped here.
            if(!_disposed) {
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

        #region nested LantavoFileSenderWorkerUploadCard class
        /// <summary>
        /// Immutable snapshot of one queued upload; UploadId is the interaction ID when used by
        /// LantavoFileTransferAssistant.
        /// </summary>
        private sealed class LantavoFileSenderWorkerUploadCard {
            public Guid ReceiverId { get; private set; }
            public Guid UploadId { get; private set; }
            public Guid? CustomId { get; private set; }
            public ILantavoFileInfoBasic FileInfoBasic { get; private set; }

            public LantavoFileSenderWorkerUploadCard(Guid receiverId, Guid uploadId, Guid? customId, ILantavoFileInfoBasic fileInfoBasic) {
                this.ReceiverId = receiverId;
                this.UploadId = uploadId;
                this.CustomId = customId;
                this.FileInfoBasic = fileInfoBasic;
            }
        }
        #endregion nested LantavoFileSenderWorkerUploadCard class
    }
}
