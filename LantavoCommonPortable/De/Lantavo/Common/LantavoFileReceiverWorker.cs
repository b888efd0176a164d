/*
 * Receives uploaded files by tracking each transfer under its interaction Guid in a concurrent
 * catalog of upload cards, each card owning the target file and its stream. A transfer runs
 * HandleInitiateSaveFile, which creates the card and opens and presizes the file. An optional
 * HandleBeginSaveFile only announces the start, and HandleSaveFilePackage calls append bytes and
 * report percent progress. Then HandleEndSaveFile or HandleCancelSaveFile closes the file, deletes
 * it on cancel, drops the card, runs the caller's callback and raises the ended event. Failures
 * inside the handlers, other than use after disposal, surface as LantavoFileUploadException;
 * disposing the worker closes open cards without callbacks or events.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

#region Namespace Directives

using De.Lantavo.Common.FileSystem;

#endregion Namespace Directives

namespace De.Lantavo.Common
{
    public sealed class LantavoFileReceiverWorker : ILantavoFileTransferEvents, IDisposable
    {
        /// <summary>
        /// Subscriptions are only traced as a warning and never stored, so this event never fires;
        /// removal does nothing.
        /// </summary>
        public event EventHandler<LantavoTransferFinishedEventArgs> TransferFinished
        {
            add { LantavoTracer.TraceWarning("Class doesn't use this event."); }
            remove {}
        }

        public event EventHandler<LantavoFileTransferInitiatedEventArgs> FileTransferInitiated;

        public event EventHandler<LantavoFileTransferBegunEventArgs> FileTransferBegun;

        public event EventHandler<LantavoFileTransferEndedEventArgs> FileTransferEnded;

        public event EventHandler<LantavoFileTransferProgressChangedEventArgs> FileTransferProgressChanged;

        private readonly ILantavoFileSystemFactory _fileSystemFactory;
        /// <summary>
        /// Keyed by interaction Guid; a card sits here from a successful add in
        /// HandleInitiateSaveFile until FinishSaveFile removes it or Dispose clears the catalog,
        /// and only cards in here can receive packages.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, LantavoFileReceiverWorkerUploadCard> _uploadCatalog;
        /// <summary>
        /// Set once by Dispose; every public handler checks it first and throws
        /// ObjectDisposedException outside the upload-exception wrapping.
        /// </summary>
        private bool _disposed;

        public LantavoFileReceiverWorker(ILantavoFileSystemFactory fileSystemFactory)
        {
            _fileSystemFactory = fileSystemFactory ?? throw new ArgumentNullException(nameof(fileSystemFactory));
            _uploadCatalog = new ConcurrentDictionary<Guid, LantavoFileReceiverWorkerUploadCard>();
        }

        /// <summary>
        /// A sourceFileSize of zero or below means an unknown length: the file starts empty and
        /// progress stays at 0. If interactionId is already in the catalog, only a warning is
        /// traced, the new card is disposed and the running upload continues untouched; no event is
        /// raised and no exception is thrown.
        /// </summary>
        public void HandleInitiateSaveFile(Guid interactionId, Guid? customId, string targetFilePath,
                                           long sourceFileSize, Action<bool> callbackFinishSaveFile)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            // Non-null only while this method still owns the card; the finally disposes whatever
            // it still holds, which covers both a rejected duplicate and a failed open.
            LantavoFileReceiverWorkerUploadCard uploadCard = null;
            try
            {
                var targetFileInfo = _fileSystemFactory.CreateFileInfo(targetFilePath);

                uploadCard = new LantavoFileReceiverWorkerUploadCard(interactionId, customId, targetFileInfo, sourceFileSize, callbackFinishSaveFile);

                // Adding before opening means a duplicate interaction never opens the file of the
                // upload already running under that id.
                if (TryAddUploadCard(uploadCard))
                {
                    LantavoTracer.TraceDebug("Opening file '{1}'. [ID '{0}']", uploadCard.InteractionId, uploadCard.TargetFilePath);
                    uploadCard.OpenFile();

                    OnFileTransferInitiated(new LantavoFileTransferInitiatedEventArgs(uploadCard.InteractionId, uploadCard.CustomId));
                    // Ownership passes to the catalog here; clearing the local keeps the finally
                    // from disposing the card now in use.
                    uploadCard = null;
                }
            }
            catch (Exception ex)
            {
                // All failures, including a failed open after the card was added, surface as an
                // upload exception. In the open-failure case the card is removed from the catalog
                // and disposed.
                if (uploadCard != null && _uploadCatalog.TryGetValue(uploadCard.InteractionId, out var storedCard) && ReferenceEquals(storedCard, uploadCard))
                {
                    RemoveUploadCard(uploadCard);
                }
                // Wrapping gives callers one exception type for every initiation failure,
                // including a failing CreateFileInfo or the card constructor rejecting a null file
                // info.
                throw new LantavoFileUploadException(ex);
            }
            finally
            {
                uploadCard?.Dispose();
            }
        }

        /// <summary>
        /// Only looks up the card, traces and raises FileTransferBegun; no file or card state
        /// changes, so packages can be written without this call. An unknown id ends as a
        /// LantavoFileUploadException wrapping KeyNotFoundException.
        /// </summary>
        public void HandleBeginSaveFile(Guid interactionId)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            try
            {
                var uploadCard = GetUploadCard(interactionId);

                LantavoTracer.TraceDebug("Writing file '{1}'. [ID '{0}']", uploadCard.InteractionId, uploadCard.TargetFilePath);

                OnFileTransferBegun(new LantavoFileTransferBegunEventArgs(uploadCard.InteractionId, uploadCard.CustomId));
            }
            catch (Exception ex)
            {
                throw new LantavoFileUploadException(ex);
            }
        }

        public void HandleEndSaveFile(Guid interactionId)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            // End and cancel share FinishSaveFile; the flag selects whether the closed file is
            // kept or deleted and is passed on to the callback and to the ended event.
            FinishSaveFile(interactionId, false);
        }

        public void HandleCancelSaveFile(Guid interactionId)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            FinishSaveFile(interactionId, true);
        }

        public void HandleSaveFilePackage(Guid interactionId, byte[] package)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            try
            {
                var uploadCard = GetUploadCard(interactionId);

                uploadCard.Write(package);

                var uploadProgress = (double)0;
                // Example: SourceFileSize 1000 with 250 bytes written gives 0.25 and reports 25;
                // with an unknown size of 0 or less the report stays 0 instead of dividing by
                // zero. Nothing caps the ratio, so more bytes than announced report above 100.
                if (uploadCard.SourceFileSize > 0)
                {
                    uploadProgress = (double)uploadCard.WrittenFileSize / uploadCard.SourceFileSize;
                }

                // Math.Round rounds midpoints to even by default, so with SourceFileSize 1000, 125
                // bytes report 12 and 375 bytes report 38.
                OnFileTransferProgressChanged(new LantavoFileTransferProgressChangedEventArgs(uploadCard.InteractionId,
                                                                                          uploadCard.CustomId,
                                                                                          Convert.ToInt32(Math.Round(uploadProgress * 100))));
            }
            catch (Exception ex)
            {
                throw new LantavoFileUploadException(ex);
            }
        }

        /// <summary>
        /// The file is closed first because DeleteFile refuses an open stream; on cancel a failed
        /// delete is only traced, so the upload still completes, the callback runs and the ended
        /// event is raised.
        /// </summary>
        private void FinishSaveFile(Guid interactionId, bool uploadCanceled)
        {
            try
            {
                var uploadCard = GetUploadCard(interactionId);

                LantavoTracer.TraceDebug("Closing file '{1}'. [ID '{0}']", uploadCard.InteractionId, uploadCard.TargetFilePath);
                uploadCard.CloseFile();

                if (uploadCanceled)
                {
                    try
                    {
                        // CloseFile above has already set the stream to null, which this call
                        // requires.
                        uploadCard.DeleteFile();
                        LantavoTracer.TraceDebug("Deleted file '{1}'. [ID '{0}']", uploadCard.InteractionId, uploadCard.TargetFilePath);
                    }
                    catch (Exception exDelete)
                    {
                        LantavoTracer.TraceException(exDelete, "Could not delete the canceled upload file.");
                    }
                }
                else
                {
                    LantavoTracer.TraceDebug("Written file '{1}'. [ID '{0}']", uploadCard.InteractionId, uploadCard.TargetFilePath);
                }

                // With the stream already closed this only marks the card disposed; the Guid
                // properties read afterwards are plain auto-properties and stay readable. The card
                // is gone from the catalog before the callback runs, so later calls for this id
                // fail as unknown.
                uploadCard.Dispose();
                RemoveUploadCard(uploadCard);

                // Execute callback.
                if (uploadCard.CallbackFinishSaveFile != null)
                {
                    try
                    {
                        // Callback exceptions are traced and swallowed, so a failing callback
                        // cannot keep FileTransferEnded from being raised.
                        uploadCard.CallbackFinishSaveFile(uploadCanceled);
                    }
                    catch (Exception ex1)
                    {
                        LantavoTracer.TraceException(ex1, "Thrown by the upload-finished-callback.");
                    }
                }

                // Raised after the callback, so event handlers run once the caller's completion
                // action has returned.
                OnFileTransferEnded(new LantavoFileTransferEndedEventArgs(uploadCard.InteractionId, uploadCard.CustomId, uploadCanceled, null));
            }
            catch (Exception ex)
            {
                // A missing card or a failed close lands here; when the close throws, the card
                // stays in the catalog with its stream field still set.
                throw new LantavoFileUploadException(ex);
            }
        }

        private bool TryAddUploadCard(LantavoFileReceiverWorkerUploadCard uploadCard)
        {
            // TryAdd is atomic, so of two concurrent initiations with the same id exactly one
            // succeeds.
            if (!_uploadCatalog.TryAdd(uploadCard.InteractionId, uploadCard))
            {
                LantavoTracer.TraceWarning("Already upload belonging to file interaction with ID '{0}'.", uploadCard.InteractionId);
                return false;
            }

            return true;
        }

        private void RemoveUploadCard(LantavoFileReceiverWorkerUploadCard uploadCard)
        {
            // Removal is by key, so the reference check below detects a different card stored
            // under the same id; that card has still been removed and the mismatch is only traced.
            if (!_uploadCatalog.TryRemove(uploadCard.InteractionId, out var uploadCardRemoved))
            {
                LantavoTracer.TraceWarning("No upload belonging to file interaction with ID '{0}'.", uploadCard.InteractionId);
                return;
            }

            if (!ReferenceEquals(uploadCardRemoved, uploadCard))
            {
                LantavoTracer.TraceThisCannotHappen("Wrong upload belonging to file interaction with ID '{0}'.", uploadCard.InteractionId);
            }
        }

        /// <summary>
        /// Unknown ids are traced and thrown as KeyNotFoundException; each caller of this method
        /// wraps that into LantavoFileUploadException.
        /// </summary>
        private LantavoFileReceiverWorkerUploadCard GetUploadCard(Guid interactionId)
        {
            if (!_uploadCatalog.TryGetValue(interactionId, out var uploadCard))
            {
                LantavoTracer.TraceError("No upload belonging to file interaction with ID '{0}'.", interactionId);
                throw new KeyNotFoundException(LantavoNewToolsPortable.ExceptionFormat("No upload belonging to file interaction with ID '{0}'.", interactionId));
            }

            return uploadCard;
        }

        private void OnFileTransferBegun(LantavoFileTransferBegunEventArgs e)
        {
            FileTransferBegun.Raise(this, e);
        }

        private void OnFileTransferInitiated(LantavoFileTransferInitiatedEventArgs e)
        {
            FileTransferInitiated.Raise(this, e);
        }

        private void OnFileTransferEnded(LantavoFileTransferEndedEventArgs e)
        {
            FileTransferEnded.Raise(this, e);
        }

        private void OnFileTransferProgressChanged(LantavoFileTransferProgressChangedEventArgs e)
        {
            FileTransferProgressChanged.Raise(this, e);
        }

        /// <summary>
        /// Disposes every card still in the catalog, which closes any open stream, and then clears
        /// it; no callback runs, no FileTransferEnded is raised and partly written files stay on
        /// disk.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_uploadCatalog != null)
                    {
                        foreach (var uploadCard in _uploadCatalog.Values)
                        {
                            uploadCard?.Dispose();
                        }

                        _uploadCatalog.Clear();
                    }
                }

                _disposed = true;
            }
        }

        #region IDisposable Members

        /// <summary>
        ///     Wird von Anwendungscode aufgerufen, um die von dem
        ///     in DIESEM Modul definierten Typ genutzten
        ///     Ressourcen freizugeben.
        ///     Warnung: Methode hat potentielle Seiteneffekte! Neue Instanz nach Aufruf nutzen!
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable Members

        #region Nested type: LantavoFileReceiverWorkerUploadCard

        /// <summary>
        /// Holds one upload: its ids, announced and written sizes, the finish callback and the
        /// target file with its stream. A null stream field means closed, and the methods enforce
        /// OpenFile, then Write, then CloseFile, then optionally DeleteFile by throwing
        /// InvalidOperationException when the stream state does not fit.
        /// </summary>
        private sealed class LantavoFileReceiverWorkerUploadCard: IDisposable
        {
            public Guid InteractionId
            {
                get;
                private set;
            }

            public Guid? CustomId
            {
                get;
                private set;
            }

            public long SourceFileSize
            {
                get;
                private set;
            }

            public long WrittenFileSize
            {
                get;
                private set;
            }

            public Action<bool> CallbackFinishSaveFile
            {
                get;
                private set;
            }

            public string TargetFilePath => _targetFileInfo.FullPath;

            private readonly ILantavoFileInfo _targetFileInfo;
            private ILantavoFileStreamWrapper _targetFileStream;
            private bool _disposed;

            public LantavoFileReceiverWorkerUploadCard(Guid interactionId, Guid? customId, ILantavoFileInfo targetFileInfo, long sourceFileSize,
                                                   Action<bool> callbackFinishSaveFile)
            {
                InteractionId = interactionId;
                // Only the file info is required; callbackFinishSaveFile and customId may be null.
                _targetFileInfo = targetFileInfo ?? throw new ArgumentNullException(nameof(targetFileInfo));
                SourceFileSize = sourceFileSize;
                WrittenFileSize = 0;
                CallbackFinishSaveFile = callbackFinishSaveFile;
                CustomId = customId;
            }

            public void OpenFile()
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(GetType().FullName);
                }

                if (_targetFileStream != null)
                {
                    throw new InvalidOperationException("The target file is already open.");
                }

                // OpenOrCreate reuses a file already at the path rather than failing, which is why
                // its length is reset next.
                _targetFileStream = _targetFileInfo.Open(LantavoFileMode.OpenOrCreate, LantavoFileAccess.ReadWrite, LantavoFileShare.None);
                // Presizing to the announced length (zero when unknown) also truncates a longer
                // existing file; writes then fill it from position 0.
                _targetFileStream.SetLength(Math.Max(SourceFileSize, 0));
            }

            public void CloseFile()
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(GetType().FullName);
                }

                if (_targetFileStream == null)
                {
                    throw new InvalidOperationException("The target file is not open.");
                }

                // Nulling the field marks the card closed, which Write refuses and DeleteFile
                // requires.
                _targetFileStream.Dispose();
                _targetFileStream = null;
            }

            public void DeleteFile()
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(GetType().FullName);
                }

                if (_targetFileStream != null)
                {
                    throw new InvalidOperationException("The target file is still open.");
                }

                _targetFileInfo.Delete();
                // The written count is reset, so a later progress report for this card would start
                // again from 0.
                WrittenFileSize = 0;
            }

            public void Write(byte[] package)
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(GetType().FullName);
                }

                if (_targetFileStream == null)
                {
                    throw new InvalidOperationException("The target file is not open.");
                }

                // A null package is ignored without error and counts no bytes; an empty one writes
                // nothing.
                if (package != null)
                {
                    _targetFileStream.Write(package, 0, package.Length);
                    // Bytes go to the stream's current position, so packages must arrive in file
                    // order; the running total feeds the progress percentage.
                    WrittenFileSize += package.Length;
                }
            }

            /// <summary>
            /// Closes the stream if it is still open and marks the card disposed; after that every
            /// file method throws ObjectDisposedException, while the properties stay readable.
            /// </summary>
            private void Dispose(bool disposing)
            {
                if (!_disposed)
                {
                    if (disposing)
                    {
                        _targetFileStream?.Dispose();

                        _targetFileStream = null;
                    }

                    _disposed = true;
                }
            }

            #region IDisposable Members

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
            #endregion IDisposable Members
        }

        #endregion Nested type: LantavoFileReceiverWorkerUploadCard
    }
}
