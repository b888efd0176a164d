/*
 * Hands out local PNG preview files for document pages and tiles and reports them to callbacks
 * once they are ready. Each request becomes a card on one of two blocking queues, and one
 * long-running consumer per queue passes cards to handlers. Handlers catalogue each card and start
 * its transfer through the service proxy or, for standard sizes and tiles, through the local
 * graphics engine when its provider accepts the file. Completion comes from the engine callback,
 * from InformDownloadFinished or directly from the handler, and FinishPreviewRequest then calls
 * back and drops the cards. Job item events delete cached previews, and Dispose stops both
 * consumers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;
using De.Lantavo.Common.Model;
using De.Lantavo.GraphicsEngine;
using PrivoZo.Properties;
using System.ComponentModel;
using System.Collections.Specialized;
using System.ServiceModel;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Provides previews for documents.
    /// </summary>
    public sealed class LantavoClientPreviewManager: ILantavoPreviewProvider, ILantavoDownloadAcceptor, IDisposable
    {
        /// <summary>
        /// The image's extension.
        /// </summary>
        private const string _imageExtension = ".png";
        /// <summary>
        /// The proxy used to send requests to the service.
        /// </summary>
        private readonly ILantavoPreviewProxy _previewProxy;
        /// <summary>
        /// The path of the directory used for the document previews.
        /// </summary>
        private readonly string _previewDirectoryPath;
        /// <summary>
        /// Pending page preview cards keyed by their RequestId. Several cards can share one
        /// PreviewIdentifier while a single transfer for that identifier is running, and
        /// FinishPreviewRequest serves and removes all of them together.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, LantavoClientPreviewManagerRequestCard> _requestCardCatalog;
        /// <summary>
        /// Pending tile cards keyed by RequestId. Unlike page cards they are never grouped, so each
        /// card starts its own transfer.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, LantavoClientPreviewTileManagerRequestCard> _tileRequestCardCatalog;
        /// <summary>
        /// Maps a PreviewIdentifier to the path that its first finished request reported. That path
        /// may differ from the computed one when a download supplied another final path. This class
        /// only adds entries, so HandlePreviewRequestCard checks File.Exists again before it uses
        /// one.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> _previewFilePathByPreviewIdentifier;
        private readonly ILantavoGraphicsEngineController _graphicsEngineController;
        /// <summary>
        /// Not readonly: it is null when no controller was passed and is replaced when the
        /// controller raises PropertyChanged for GraphicsEngineProvider. Request methods read it
        /// without a lock, so a change takes effect from the next request on.
        /// </summary>
        private ILantavoGraphicsEngineProvider _graphicsEngineProvider;
        private readonly ILantavoJobItemsController _jobItemsController;
        /// <summary>
        /// Page requests wait here until the single consumer started by StartPreviewConsumer takes
        /// them in queue order.
        /// </summary>
        private readonly BlockingCollection<LantavoClientPreviewManagerRequestCard> _previewRequests;
        /// <summary>
        /// Cancelling this ends the page consumer loop; Dispose cancels it, disposes it and then
        /// sets it to null.
        /// </summary>
        private CancellationTokenSource _consumerPreviewCancellationToken;
        private Task _consumerPreviewTask;
        /// <summary>
        /// Tile requests wait here for the separate consumer started by StartTilePreviewConsumer.
        /// </summary>
        private readonly BlockingCollection<LantavoClientPreviewTileManagerRequestCard> _tilePreviewRequests;
        private CancellationTokenSource _consumerTilePreviewCancellationToken;
        private Task _consumerTilePreviewTask;
        /// <summary>
        /// Guards compound steps on _requestCardCatalog that the concurrent dictionary alone would
        /// not make atomic, such as the pending-identifier check followed by TryAdd, and the
        /// enumerate, call back and remove loop in FinishPreviewRequest. Monitor locks are
        /// re-entrant, so CancelPreviewRequest can call FinishPreviewRequest while it already holds
        /// this lock.
        /// </summary>
        private readonly object _requestCardCatalogLock = new object();
        /// <summary>
        /// Plays the same role for _tileRequestCardCatalog and the tile finish path.
        /// </summary>
        private readonly object _tileRequestCardCatalogLock = new object();

        /// <summary>
        /// Generates a new instance of <see cref="LantavoClientPreviewManager"/>.
        /// </summary>
        public LantavoClientPreviewManager(
            ILantavoPreviewProxy previewProxy, string previewDirectoryPath, ILantavoGraphicsEngineController graphicsEngineController, ILantavoJobItemsController jobItemsController)
        {
            // The proxy, the directory and the job items controller are required. The graphics
            // engine controller may be null, and then every request goes through the proxy.
            _previewProxy = previewProxy ?? throw new ArgumentNullException(nameof(previewProxy));
            _previewDirectoryPath = previewDirectoryPath ?? throw new ArgumentNullException(nameof(previewDirectoryPath));
            _requestCardCatalog = new ConcurrentDictionary<Guid, LantavoClientPreviewManagerRequestCard>();
            _tileRequestCardCatalog = new ConcurrentDictionary<Guid, LantavoClientPreviewTileManagerRequestCard>();
            _previewFilePathByPreviewIdentifier = new ConcurrentDictionary<string, string>();
            _jobItemsController = jobItemsController ?? throw new ArgumentNullException(nameof(jobItemsController));
            // Job item events are what trigger deletion of cached preview files when job files or
            // whole job items are removed.
            _jobItemsController.JobItemChanged += JobItemsController_JobItemChanged;
            // Prepares the preview directory through LantavoNewTools.CreateOrClearDirectory before
            // any placeholder image is written into it.
            CleanUpDirectory();
            // Writes the default placeholder for every size except None up front, so
            // GetDefaultPreviewPath usually finds an existing file. A size whose resource cannot
            // be loaded or saved is simply left without a file here.
            foreach (LantavoStandardPreviewSize size in Enum.GetValues(typeof(LantavoStandardPreviewSize)))
            {
                if (size != LantavoStandardPreviewSize.None)
                {
                    CheckOrCreateDefaultPreviewPath(size);
                }
            }
            if (graphicsEngineController != null)
            {
                _graphicsEngineController = graphicsEngineController;
                // Keeps the cached provider in step with the controller; see
                // GraphicsEngineController_PropertyChanged.
                _graphicsEngineController.PropertyChanged += GraphicsEngineController_PropertyChanged;
                _graphicsEngineProvider = _graphicsEngineController.GraphicsEngineProvider;
            }
            // Each queue and its token source must exist before its consumer starts, because
            // StartNew reads the token at once and the consumer body enumerates the queue.
            _previewRequests = new BlockingCollection<LantavoClientPreviewManagerRequestCard>();
            _consumerPreviewCancellationToken = new CancellationTokenSource();
            StartPreviewConsumer();
            _tilePreviewRequests = new BlockingCollection<LantavoClientPreviewTileManagerRequestCard>();
            _consumerTilePreviewCancellationToken = new CancellationTokenSource();
            StartTilePreviewConsumer();
        }

        /// <summary>
        /// Returns the path to render a default document preview for the given page in the given size.
        /// </summary>
        /// <param name="standardPreviewSize">The size of the preview file.</param>
        /// <returns>The path to the image file.</returns>
        public string GetDefaultPreviewPath(LantavoStandardPreviewSize standardPreviewSize)
        {
            // Returns null when the placeholder neither exists nor could be written, which also
            // happens for sizes without a placeholder resource, such as None.
            return CheckOrCreateDefaultPreviewPath(standardPreviewSize);
        }

        /// <summary>
        /// Returns the path to render an error preview for the given page in the given size.
        /// </summary>
        /// <param name="standardPreviewSize">The size of the preview file.</param>
        /// <returns>The path to the image file.</returns>
        public string GetErrorPreviewPath(LantavoStandardPreviewSize standardPreviewSize)
        {
            // Same contract as GetDefaultPreviewPath but with the error placeholders. The
            // constructor does not pre-create these, so the first call for each size writes the
            // file.
            return CheckOrCreateErrorPreviewPath(standardPreviewSize);
        }

        /// <summary>
        /// Requests the generated preview for the given document and incrementally calls the callback method.
        /// </summary>
        /// <param name="fileDetail">The file for which the preview shall be generated, which contains all file properties.</param>
        /// <param name="pageIndex">The page of the file to render.</param>
        /// <param name="standardPreviewSize">The predefined size of the generated document.</param>
        /// <param name="previewCallback">The callback method to be informed when the preview is ready.</param>
        public void RequestPreview(LantavoFileDetail fileDetail, int pageIndex, LantavoStandardPreviewSize standardPreviewSize, Action<string> previewCallback)
        {
            if (previewCallback == null)
            {
                throw new ArgumentNullException(nameof(previewCallback));
            }
            if (fileDetail == null)
            {
                throw new ArgumentNullException(nameof(fileDetail));
            }
            // The target path depends only on fingerprint, page and size name. For fingerprint
            // abc, page 2 and Small it is abc_2_Small.png in the preview directory, and
            // abc_2_Small becomes the card's PreviewIdentifier.
            var previewFilePath = PreviewFilePath(fileDetail.FileFingerprint, pageIndex, standardPreviewSize);
            Func<Guid, bool> requestPreviewTransferCallback;
            // The route is chosen now, but the lambda runs later on a handler task with the card's
            // RequestId. The local engine is used only when a provider is set and it accepts this
            // file.
            if ((_graphicsEngineProvider != null) && _graphicsEngineProvider.CanDoPreviewInClient(fileDetail))
            {
                requestPreviewTransferCallback = (x) => RequestPreviewFromLocalGraphicsEngine(x, fileDetail, pageIndex, standardPreviewSize);
            }
            else
            {
                requestPreviewTransferCallback = (x) => _previewProxy.RequestPreviewTransfer(fileDetail.FileFingerprint, pageIndex, standardPreviewSize, x);
            }
            // Only enqueues the request. The callback is called later from another thread, and
            // only when the preview is ready; a failed or cancelled request never calls it.
            DoRequestPreview(requestPreviewTransferCallback, previewFilePath, previewCallback, fileDetail.FileFingerprint);
        }

        /// <summary>
        /// Requests the generated preview for the given document and incrementally calls the callback method.
        /// </summary>
        /// <param name="fileDetail">The file for which the preview shall be generated, which contains all file properties.</param>
        /// <param name="pageIndex">The page of the file to render.</param>
        /// <param name="previewSize">The predefined size of the generated document.</param>
        /// <param name="previewCallback">The callback method to be informed when the preview is ready.</param>
        public void RequestPreview(LantavoFileDetail fileDetail, int pageIndex, LantavoPixelSize previewSize, Action<string> previewCallback)
        {
            if (previewCallback == null)
            {
                throw new ArgumentNullException(nameof(previewCallback));
            }
            if (fileDetail == null)
            {
                throw new ArgumentNullException(nameof(fileDetail));
            }
            if (previewSize == null)
            {
                throw new ArgumentNullException(nameof(previewSize));
            }
            // For width 300 and height 200 the path ends in abc_2_300x200.png, so pixel-size and
            // standard-size previews of one page use different files.
            var previewFilePath = PreviewFilePath(fileDetail.FileFingerprint, pageIndex, previewSize);
            // Pixel-size previews always go through the proxy; the local engine is not asked on
            // this path.
            DoRequestPreview((x) => _previewProxy.RequestPreviewTransfer(fileDetail.FileFingerprint, pageIndex, previewSize, x), previewFilePath, previewCallback, fileDetail.FileFingerprint);
        }

        /// <summary>
        /// Cancels the generation job that might be running for the given file.
        /// </summary>
        /// <param name="fileIdentifiers">The collection with file fingerprints corresponding to the previews.</param>
        public void CancelPreviewRequest(IEnumerable<string> fileIdentifiers)
        {
            if(fileIdentifiers == null)
            {
                throw new ArgumentNullException(nameof(fileIdentifiers));
            }
            lock (_requestCardCatalogLock)
            {
                // The list is a snapshot, so the later removals from the catalog do not disturb
                // this selection. Matching is by FileIdentifier, the fingerprint given with the
                // request, so all pages and sizes of a file are cancelled together.
                var requestCards = _requestCardCatalog.Where((x) => fileIdentifiers.Contains(x.Value.FileIdentifier)).ToList();
                if (requestCards.Any())
                {
                    var fileIdentifier = requestCards.Select((x) => x.Key);
                    if (fileIdentifier.Any())
                    {
                        // Resolves to the private Guid overload, which asks the engine or the
                        // proxy to stop the jobs for these request ids.
                        CancelPreviewRequest(fileIdentifier);
                    }
                    foreach (var x in requestCards)
                    {
                        // Finishing with false removes this card and every other pending card with
                        // the same PreviewIdentifier without calling their callbacks. Entering the
                        // lock again inside FinishPreviewRequest is allowed because it happens on
                        // the same thread.
                        FinishPreviewRequest(x.Value, false);
                    }
                }
            }
        }

        /// <summary>
        /// Cancels the generation job that might be running for the given file.
        /// </summary>
        /// <param name="fileIdentifiers">The collection with file fingerprints corresponding to the previews.</param>
        public void CancelTilePreviewRequest(IEnumerable<string> fileIdentifiers)
        {
            if(fileIdentifiers == null)
            {
                throw new ArgumentNullException(nameof(fileIdentifiers));
            }
            lock (_tileRequestCardCatalogLock)
            {
                // Makes the same fingerprint-based snapshot selection as for page previews, but
                // over the tile catalog.
                var requestCards = _tileRequestCardCatalog.Where((x) => fileIdentifiers.Contains(x.Value.FileIdentifier)).ToList();
                if (requestCards.Any())
                {
                    var fileIdentifier = requestCards.Select((x) => x.Key);
                    if (fileIdentifier.Any())
                    {
                        // Tile request ids are cancelled through the same engine-or-proxy route as
                        // page requests.
                        CancelPreviewRequest(fileIdentifier);
                    }
                    foreach (var x in requestCards)
                    {
                        // Unlike page cancellation, this calls every tile callback with false, so
                        // tile callers do learn of the cancellation.
                        FinishPreviewRequest(x.Value, false);
                    }
                }
            }
        }

        /// <summary>
        /// Requests the tile preview for the given file detail and tiles and the given preview size with scaling.
        /// </summary>
        /// <param name="fileDetail">The file for which the preview shall be generated, which contains all file properties.</param>
        /// <param name="pageIndex">The page index.</param>
        /// <param name="tilesWithCallbacks">The collection with the tiles and the corresponding callbacks that will be informed after the preview creation.</param>
        /// <param name="previewSizeWithScaling">The object with the size of the preview and the scaling.</param>
        /// <param name="filterContainer">The object with the filter settings container.</param>
        public void RequestTilePreview(LantavoFileDetail fileDetail, int pageIndex, IEnumerable<LantavoGffPreviewTileWithCallback> tilesWithCallbacks, LantavoPixelSizeWithScaling previewSizeWithScaling, LantavoTilePreviewFilterContainer filterContainer)
        {
            if (fileDetail == null)
            {
                throw new ArgumentNullException(nameof(fileDetail));
            }
            if (tilesWithCallbacks == null)
            {
                throw new ArgumentNullException(nameof(tilesWithCallbacks));
            }
            if (previewSizeWithScaling == null)
            {
                throw new ArgumentNullException(nameof(previewSizeWithScaling));
            }
            if (filterContainer == null)
            {
                throw new ArgumentNullException(nameof(filterContainer));
            }
            Func<Guid, bool> requestPreviewTransferCallback;
            // Uses the same routing rule as standard-size page previews. The local path works on
            // the tiles of the catalogued card. The proxy path receives only the tile
            // descriptions, projected from tilesWithCallbacks when the handler runs.
            if ((_graphicsEngineProvider != null) && _graphicsEngineProvider.CanDoPreviewInClient(fileDetail))
            {
                requestPreviewTransferCallback = (x) => RequestPreviewTilesFromLocalGraphicsEngine(x, fileDetail, pageIndex, previewSizeWithScaling, filterContainer);
            }
            else
            {
                requestPreviewTransferCallback = (x) => _previewProxy.RequestTilePreviewTransfer(fileDetail.FileFingerprint, pageIndex, tilesWithCallbacks.Select((y) => y.GffPreviewTile), previewSizeWithScaling, x, filterContainer);
            }
            // Only enqueues the request; each tile callback later receives the tile's output file
            // name and whether the tile is ready.
            DoRequestTilePreview(requestPreviewTransferCallback, fileDetail.FileFingerprint, tilesWithCallbacks);
        }

        /// <summary>
        /// Delete the preview sub directory
        /// </summary>
        /// <param name="subdirectory"></param>
        public bool DeletePreviewSubdirectory(string subdirectory)
        {
            bool deleted = false;
            // A blank preview directory or subdirectory name deletes nothing and returns false.
            if (!string.IsNullOrWhiteSpace(_previewDirectoryPath) && !string.IsNullOrWhiteSpace(subdirectory))
            {
                // Declared outside the try so the trace can show the combined path, or an empty
                // string when Path.Combine itself failed.
                var subdirectoryPath = string.Empty;
                try
                {
                    subdirectoryPath = Path.Combine(_previewDirectoryPath, subdirectory);
                    if (Directory.Exists(subdirectoryPath))
                    {
                        // The delete is recursive. A missing subdirectory returns false without
                        // error, and any exception is traced and also yields false.
                        Directory.Delete(subdirectoryPath, true);
                        deleted = true;
                    }
                }
                catch (Exception exception)
                {
                    LantavoTracer.TraceInfo("Couldn't delete the preview subdirectory {0}, because of the following exception: {1}", subdirectoryPath, exception.MessageAndType());
                }
            }
            return deleted;
        }

        /// <summary>
        /// Deletes the files in the top level of the preview directory that match a search pattern
        /// such as abc*.png, and leaves subdirectories alone. A missing directory deletes nothing.
        /// </summary>
        private void CleanUpDirectory(string filter)
        {
            if (!string.IsNullOrWhiteSpace(_previewDirectoryPath))
            {
                try
                {
                    var dirInfo = new DirectoryInfo(_previewDirectoryPath);
                    if (dirInfo.Exists)
                    {
                        var files = dirInfo.GetFiles(filter, SearchOption.TopDirectoryOnly);
                        foreach (var file in files)
                        {
                            // The per-file catches skip one locked or protected file without
                            // stopping the rest of the loop.
                            try
                            {
                                file.Delete();
                            }
                            catch (IOException) { }
                            catch (System.Security.SecurityException) { }
                        }
                    }
                }
                catch (System.Security.SecurityException) { }
                catch (ArgumentException) { }
                catch (PathTooLongException) { }
            }
        }

        private void CleanUpDirectory()
        {
            LantavoNewTools.CreateOrClearDirectory(_previewDirectoryPath, false);
        }

        /// <summary>
        /// Starts one long-running task that takes page cards in queue order until the token is
        /// cancelled. GetConsumingEnumerable blocks while the queue is empty and throws
        /// OperationCanceledException on cancellation. That exception is caught here, so the task
        /// completes normally and Dispose can Wait on it.
        /// </summary>
        private void StartPreviewConsumer()
        {
            _consumerPreviewTask = Task.Factory.StartNew(() =>
            {
                // The token is read from the field again inside the task. A null field only
                // produces a warning, and the task ends at once.
                if (_consumerPreviewCancellationToken != null)
                {
                    try
                    {
                        // HandlePreviewRequestCard only schedules work and returns, so one slow
                        // transfer does not hold up the cards behind it.
                        foreach (var requestCard in _previewRequests.GetConsumingEnumerable(_consumerPreviewCancellationToken.Token))
                        {
                            HandlePreviewRequestCard(requestCard);
                        }
                    }
                    catch (OperationCanceledException) { }
                }
                else
                {
                    LantavoTracer.TraceWarning("Cannot start consumer because cancellation token already null.");
                }
            },
            _consumerPreviewCancellationToken.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        /// <summary>
        /// Runs the same loop for tile cards with its own queue and token, so page and tile
        /// requests never wait on each other's consumer.
        /// </summary>
        private void StartTilePreviewConsumer()
        {
            _consumerTilePreviewTask = Task.Factory.StartNew(() =>
            {
                if (_consumerTilePreviewCancellationToken != null)
                {
                    try
                    {
                        foreach (var requestCard in _tilePreviewRequests.GetConsumingEnumerable(_consumerTilePreviewCancellationToken.Token))
                        {
                            HandleTilePreviewRequestCard(requestCard);
                        }
                    }
                    catch (OperationCanceledException) { }
                }
                else
                {
                    LantavoTracer.TraceWarning("Cannot start consumer because cancellation token already null.");
                }
            },
            _consumerTilePreviewCancellationToken.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        /// <summary>
        /// Wraps a request into a card with a fresh RequestId and queues it; nothing is catalogued
        /// until the consumer handles the card. After Dispose the queue is disposed, and Add throws
        /// ObjectDisposedException.
        /// </summary>
        private void DoRequestPreview(Func<Guid, bool> requestPreviewTransferCallback, string previewPath, Action<string> previewCallback, string fileIdentifier)
        {
            var requestCard = new LantavoClientPreviewManagerRequestCard(previewPath, previewCallback, fileIdentifier, requestPreviewTransferCallback);
            _previewRequests.Add(requestCard);
        }

        /// <summary>
        /// Runs on a pool task so the consumer is free for the next card. Inside the catalog lock
        /// it chooses one of three outcomes: join a transfer already pending for the same
        /// PreviewIdentifier, finish at once from a file on disk, or start a new transfer.
        /// </summary>
        private void HandlePreviewRequestCard(LantavoClientPreviewManagerRequestCard requestCard)
        {
            Task.Run(() =>
            {
                lock (_requestCardCatalogLock)
                {
                    // Must be evaluated before TryAdd, or the new card would always find itself.
                    // Example: two requests for abc_2_Small arrive. The first sees no match and
                    // starts the transfer, the second sees the first and is only catalogued, and
                    // the first finish calls both callbacks with the same path.
                    var hasKey = _requestCardCatalog.Any((x) => x.Value.PreviewIdentifier == requestCard.PreviewIdentifier);
                    if (_requestCardCatalog.TryAdd(requestCard.RequestId, requestCard))
                    {
                        if (!hasKey)
                        {
                            // A path recorded by an earlier finish wins over the computed one, but
                            // only while that file still exists. Previews deleted through job item
                            // events fall through to the next checks.
                            if (_previewFilePathByPreviewIdentifier.TryGetValue(requestCard.PreviewIdentifier, out string previewPath)
                                    && File.Exists(previewPath))
                            {
                                // Replaces PreviewPath but not PreviewIdentifier, so the card
                                // still groups with other cards computed for the same page and
                                // size.
                                requestCard.PreviewPath = _previewFilePathByPreviewIdentifier[requestCard.PreviewIdentifier];
                                // Finishing runs on another task. It needs the same lock, so it
                                // proceeds only after this block has released it, with the card
                                // already catalogued.
                                Task.Run(() =>
                                {
                                    FinishPreviewRequest(requestCard, true);
                                });
                            }
                            else if (File.Exists(requestCard.PreviewPath))
                            {
                                Task.Run(() =>
                                {
                                    FinishPreviewRequest(requestCard, true);
                                });
                            }
                            else
                            {
                                // The transfer request runs outside the lock. True means the
                                // result arrives later, from the engine's completion callback or
                                // from InformDownloadFinished. False or an exception finishes this
                                // card, and any cards that joined it, as not ready.
                                Task.Run(() =>
                                {
                                    bool transferAvailable;
                                    try
                                    {
                                        transferAvailable = requestCard.RequestPreviewTransferCallback.Invoke(requestCard.RequestId);
                                    }
                                    catch (Exception ex)
                                    {
                                        LantavoTracer.TraceException(ex);
                                        transferAvailable = false;
                                    }
                                    if (!transferAvailable)
                                    {
                                        LantavoTracer.TraceInfo("Preview not available. {0}", requestCard.PreviewPath);
                                        FinishPreviewRequest(requestCard, false);
                                    }
                                });
                            }
                        }
                    }
                    else
                    {
                        // Request ids are fresh Guids. A failed add is only traced, and the card
                        // is dropped without a callback.
                        LantavoTracer.TraceThisCannotHappen("Trying to add a value for existing request ID {0}.", requestCard.RequestId);
                    }
                }
            });
        }

        /// <summary>
        /// Queues a tile card with a fresh RequestId; as with page cards, the card is catalogued
        /// only when the consumer handles it.
        /// </summary>
        private void DoRequestTilePreview(Func<Guid, bool> requestPreviewTransferCallback, string fileIdentifier, IEnumerable<LantavoGffPreviewTileWithCallback> tilesWithCallbacks)
        {
            var requestCard = new LantavoClientPreviewTileManagerRequestCard(fileIdentifier, tilesWithCallbacks, requestPreviewTransferCallback);
            _tilePreviewRequests.Add(requestCard);
        }

        /// <summary>
        /// Tile cards are never merged: each one is catalogued and starts its own transfer. Here
        /// the transfer callback runs while the tile lock is held, so a local engine that completes
        /// synchronously enters the lock again on the same thread in FinishPreviewRequest.
        /// </summary>
        private void HandleTilePreviewRequestCard(LantavoClientPreviewTileManagerRequestCard requestCard)
        {
            Task.Run(() =>
            {
                lock (_tileRequestCardCatalogLock)
                {
                    try
                    {
                        if (_tileRequestCardCatalog.TryAdd(requestCard.RequestId, requestCard))
                        {
                            bool transferAvailable;
                            try
                            {
                                transferAvailable = requestCard.RequestPreviewTransferCallback.Invoke(requestCard.RequestId);
                            }
                            catch (Exception ex)
                            {
                                LantavoTracer.TraceException(ex);
                                transferAvailable = false;
                            }
                            if (!transferAvailable)
                            {
                                LantavoTracer.TraceInfo("Tile Preview not available.");
                                // A failed transfer reports false to every tile callback of the
                                // card and removes the card. This runs on a separate task that
                                // waits until this lock is released.
                                Task.Run(() =>
                                {
                                    FinishPreviewRequest(requestCard, false);
                                });
                            }
                        }
                        else
                        {
                            LantavoTracer.TraceThisCannotHappen("Trying to add a value for existing request ID {0}.", requestCard.RequestId);
                        }
                    }
                    catch(OverflowException ex)
                    {
                        // These exceptions are traced and not rethrown, so the handler task ends
                        // without finishing the card.
                        LantavoTracer.TraceException(ex);
                    }
                    catch(NullReferenceException ex)
                    {
                        LantavoTracer.TraceException(ex);
                    }
                }
            });
        }

        /// <summary>
        /// Completes every pending page card with the finishing card's PreviewIdentifier, even when
        /// the finishing card itself is no longer catalogued. When ready, each waiting callback
        /// gets the finishing card's PreviewPath, so joined requests also receive a final path from
        /// InformDownloadFinished. When not ready, callbacks are skipped and only a trace is
        /// written.
        /// </summary>
        private void FinishPreviewRequest(LantavoClientPreviewManagerRequestCard requestCard, bool isReady)
        {
            if (requestCard == null)
            {
                throw new ArgumentNullException(nameof(requestCard));
            }
            try
            {
                lock (_requestCardCatalogLock)
                {
                    // ConcurrentDictionary allows removal while it is being enumerated, because
                    // its enumerator does not throw on concurrent changes. The lock keeps new
                    // cards for this identifier from joining halfway through.
                    foreach (var kv in _requestCardCatalog.Where((x) => x.Value.PreviewIdentifier == requestCard.PreviewIdentifier))
                    {
                        if (isReady)
                        {
                            if (kv.Value?.PreviewCallback != null)
                            {
                                kv.Value.PreviewCallback(requestCard.PreviewPath);
                            }
                            else
                            {
                                LantavoTracer.TraceWarning("Callback is null. Preview is ready: {0}", requestCard.PreviewPath);
                            }
                        }
                        else
                        {
                            LantavoTracer.TraceDebug("Preview is not ready: {0}", requestCard.PreviewPath);
                        }
                        // Each card is removed by its own RequestId, so after the loop no card
                        // with this identifier remains.
                        _requestCardCatalog.TryRemove(kv.Value.RequestId, out _);
                    }
                    // Recorded even for a not-ready finish. TryAdd keeps the first path stored for
                    // an identifier and ignores later ones, and HandlePreviewRequestCard uses the
                    // stored path only while the file exists.
                    _previewFilePathByPreviewIdentifier.TryAdd(requestCard.PreviewIdentifier, requestCard.PreviewPath);
                }
            }
            catch (ArgumentNullException ex)
            {
                // These two exception types are traced and swallowed; exceptions of other types,
                // including those thrown by a callback, leave the method.
                LantavoTracer.TraceException(ex);
            }
            catch (OverflowException ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Reports the result to every tile of the card, ready or not, and then drops the card.
        /// Each callback gets the tile's OutputFileName, which the local engine path has already
        /// turned into a full path inside the preview directory.
        /// </summary>
        private void FinishPreviewRequest(LantavoClientPreviewTileManagerRequestCard requestCard, bool isReady)
        {
            if (requestCard == null)
            {
                throw new ArgumentNullException(nameof(requestCard));
            }
            lock (_tileRequestCardCatalogLock)
            {
                foreach(var tileWithCallback in requestCard.TilesWithCallbacks)
                {
                    if (tileWithCallback.Callback != null)
                    {
                        tileWithCallback.Callback(tileWithCallback.GffPreviewTile.OutputFileName, isReady);
                    }
                    else
                    {
                        LantavoTracer.TraceWarning("Callback is null. Tile Preview is ready:");
                    }
                }
                _tileRequestCardCatalog.TryRemove(requestCard.RequestId, out _);
            }
        }

        /// <summary>
        /// Looks up a card by the id that the engine or the service passes back. A null or unknown
        /// id yields false and a null card. It reads the concurrent dictionary without taking the
        /// catalog lock.
        /// </summary>
        private bool TryGetRequestCard(Guid? customId, out LantavoClientPreviewManagerRequestCard requestCard)
        {
            if (customId != null)
            {
                if (_requestCardCatalog.TryGetValue(customId.Value, out requestCard) && (requestCard != null))
                {
                    return true;
                }
            }
            requestCard = null;
            return false;
        }

        /// <summary>
        /// Tile counterpart of TryGetRequestCard, with the same rules for null and unknown ids.
        /// </summary>
        private bool TryGetTileRequestCard(Guid? customId, out LantavoClientPreviewTileManagerRequestCard requestCard)
        {
            if (customId != null)
            {
                if (_tileRequestCardCatalog.TryGetValue(customId.Value, out requestCard) && (requestCard != null))
                {
                    return true;
                }
            }
            requestCard = null;
            return false;
        }

        /// <summary>
        /// The placeholder image of the resources; null where GDI+ is missing (System.Drawing runs
        /// on Windows only), so that the existence check decides the result as after a failed
        /// save.
        /// </summary>
        private static System.Drawing.Bitmap Placeholder(Func<System.Drawing.Bitmap> resource)
        {
            try
            {
                return resource();
            }
            catch (TypeInitializationException e)
            {
                // Only the type initialization failure is caught; other exceptions from the
                // resource getter leave the method.
                LantavoTracer.TraceExceptionMessageAndType(e);
                return null;
            }
        }

        /// <summary>
        /// Returns the placeholder file for a size and writes it from the embedded bitmap on first
        /// use. The final existence check alone decides the result: a failed load, a failed save or
        /// an unsupported size ends in null unless the file already exists. For Small the file is
        /// DefaultPreview_Small.png in the preview directory.
        /// </summary>
        private string CheckOrCreateDefaultPreviewPath(LantavoStandardPreviewSize standardPreviewSize)
        {
            string defaultPreviewPath = DefaultPreviewFilePath(standardPreviewSize);
            if (File.Exists(defaultPreviewPath))
            {
                return defaultPreviewPath;
            }
            System.Drawing.Bitmap bmp;
            switch (standardPreviewSize)
            {
                case LantavoStandardPreviewSize.Small:
                    bmp = Placeholder(() => Resources.DefaultPreview_Small);
                    break;
                case LantavoStandardPreviewSize.Middle:
                    bmp = Placeholder(() => Resources.DefaultPreview_Middle);
                    break;
                case LantavoStandardPreviewSize.Large:
                    bmp = Placeholder(() => Resources.DefaultPreview_Large);
                    break;
                default:
                    bmp = null;
                    LantavoTracer.TraceWarning(string.Format(CultureInfo.InvariantCulture, "Unknown {0} value: {1}", nameof(standardPreviewSize), standardPreviewSize));
                    break;
            }
            // A null bitmap covers both an unknown size and a failed resource load, and nothing is
            // written then.
            if (bmp != null)
            {
                try
                {
                    // Only ExternalException, the type GDI+ raises for save failures, is caught;
                    // the existence check below then decides the result.
                    bmp.Save(defaultPreviewPath);
                }
                catch (System.Runtime.InteropServices.ExternalException e)
                {
                    LantavoTracer.TraceException(e);
                }
            }
            if (File.Exists(defaultPreviewPath))
            {
                return defaultPreviewPath;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Follows the same flow as CheckOrCreateDefaultPreviewPath, but writes ErrorPreview_ plus
        /// the size name and .png from the error resources.
        /// </summary>
        private string CheckOrCreateErrorPreviewPath(LantavoStandardPreviewSize standardPreviewSize)
        {
            string errorPreviewPath = ErrorPreviewFilePath(standardPreviewSize);
            if (File.Exists(errorPreviewPath))
            {
                return errorPreviewPath;
            }
            System.Drawing.Bitmap bmp;
            switch (standardPreviewSize)
            {
                case LantavoStandardPreviewSize.Small:
                    bmp = Placeholder(() => Resources.ErrorPreview_Small);
                    break;
                case LantavoStandardPreviewSize.Middle:
                    bmp = Placeholder(() => Resources.ErrorPreview_Middle);
                    break;
                case LantavoStandardPreviewSize.Large:
                    bmp = Placeholder(() => Resources.ErrorPreview_Large);
                    break;
                default:
                    bmp = null;
                    LantavoTracer.TraceWarning(string.Format(CultureInfo.InvariantCulture, "Unknown {0} value: {1}", nameof(standardPreviewSize), standardPreviewSize));
                    break;
            }
            if (bmp != null)
            {
                try
                {
                    bmp.Save(errorPreviewPath);
                }
                catch (System.Runtime.InteropServices.ExternalException e)
                {
                    LantavoTracer.TraceException(e);
                }
            }
            if (File.Exists(errorPreviewPath))
            {
                return errorPreviewPath;
            }
            else
            {
                return null;
            }
        }

        private string PreviewFilePath(string fileFingerprint, int pageIndex, LantavoStandardPreviewSize standardPreviewSize)
        {
            // Uses the enum member name as the size part. Enum.GetName returns null for an
            // undefined value, which concatenates as an empty string and gives a name like
            // abc_2_.png.
            return PreviewFilePathForFile(fileFingerprint, pageIndex, Enum.GetName(typeof(LantavoStandardPreviewSize), standardPreviewSize));
        }

        private string PreviewFilePath(string fileFingerprint, int pageIndex, LantavoPixelSize previewSize)
        {
            // Joins width and height with x, for example 300x200.
            return PreviewFilePathForFile(fileFingerprint, pageIndex, previewSize.Width.ToString() + "x" + previewSize.Height.ToString());
        }

        private string PreviewFilePathForFile(string fileFingerprint, int pageIndex, string sizeString)
        {
            // Joins fingerprint and page index with an underscore, so abc and 2 give abc_2, before
            // the size is appended.
            return PreviewFilePath(fileFingerprint + "_" + pageIndex.ToString(), sizeString);
        }

        private string PreviewFilePath(string imageString, string sizeString)
        {
            // The name is the image part, an underscore, the size part and .png. Combined with the
            // preview directory, this is the path that request cards, placeholders and the cleanup
            // filters all rely on.
            string fileName = imageString + "_" + sizeString + _imageExtension;
            return Path.Combine(_previewDirectoryPath, fileName);
        }

        private string DefaultPreviewFilePath(LantavoStandardPreviewSize standardPreviewSize)
        {
            // Placeholder names use a fixed image part instead of a fingerprint, for example
            // DefaultPreview_Large.png.
            return PreviewFilePath("DefaultPreview", Enum.GetName(typeof(LantavoStandardPreviewSize), standardPreviewSize));
        }

        private string ErrorPreviewFilePath(LantavoStandardPreviewSize standardPreviewSize)
        {
            return PreviewFilePath("ErrorPreview", Enum.GetName(typeof(LantavoStandardPreviewSize), standardPreviewSize));
        }

        /// <summary>
        /// Transfer callback for the local engine. It looks up the card by the id the handler
        /// passes in, asks the engine to render into the card's PreviewPath, and finishes the card
        /// with the engine's success flag. It returns true whether or not the card was found, so on
        /// this path the handler finishes the card only when an exception is thrown.
        /// </summary>
        private bool RequestPreviewFromLocalGraphicsEngine(Guid customId, LantavoFileDetail fileDetail, int pageIndex, LantavoStandardPreviewSize standardPreviewSize)
        {
            if (TryGetRequestCard(customId, out var requestCard))
            {
                _graphicsEngineProvider.CreatePreview(customId, fileDetail, pageIndex, requestCard.PreviewPath, standardPreviewSize, (success) => FinishPreviewRequest(requestCard, success));
            }
            return true;
        }

        /// <summary>
        /// Transfer callback for local tile rendering. First it rewrites each tile's OutputFileName
        /// to a full path inside the preview directory; a tile whose name cannot be combined is
        /// traced and passed on with its old name. The engine then renders all tiles, and its
        /// success flag finishes the card.
        /// </summary>
        private bool RequestPreviewTilesFromLocalGraphicsEngine(Guid customId, LantavoFileDetail fileDetail, int pageIndex, LantavoPixelSizeWithScaling previewSizeWithScaling, LantavoTilePreviewFilterContainer filterContainer)
        {
            try
            {
                if (TryGetTileRequestCard(customId, out var requestCard))
                {
                    foreach (var tileWithCallback in requestCard.TilesWithCallbacks)
                    {
                        try
                        {
                            // This changes the tile objects that the caller passed in, so the name
                            // later handed to the tile callbacks is the full path.
                            tileWithCallback.GffPreviewTile.UpdateOutputFileName(Path.Combine(_previewDirectoryPath, tileWithCallback.GffPreviewTile.OutputFileName));
                        }
                        catch (ArgumentException argumentException)
                        {
                            LantavoTracer.TraceWarning("Can't send request for the tile preview, because the combined path contains invalid characters: First path = {0}; Second path = {1}", _previewDirectoryPath, tileWithCallback.GffPreviewTile.OutputFileName);
                            LantavoTracer.TraceExceptionMessageAndType(argumentException);
                        }
                    }
                    _graphicsEngineProvider.CreateTilePreview(customId, fileDetail, pageIndex, requestCard.TilesWithCallbacks.Select((x) => x.GffPreviewTile), previewSizeWithScaling, filterContainer, (success) => FinishPreviewRequest(requestCard, success));
                }
                return true;
            }
            catch(InvalidOperationException ex)
            {
                // An InvalidOperationException makes this return false, so the handler reports
                // every tile as not ready.
                LantavoTracer.TraceWarning("Could not start preview generation due to: \"{0}\".", ex.MessageAndType());
                return false;
            }
        }

        private void CancelPreviewRequest(IEnumerable<Guid> requestIds)
        {
            // The route depends on whether a provider is currently set: with one, all ids go to
            // the engine, otherwise all go to the proxy.
            if (_graphicsEngineProvider != null)
            {
                _graphicsEngineProvider.CancelPreviewCreation(requestIds);
            }
            else
            {
                _previewProxy.CancelPreviewCreation(requestIds);
            }
        }
        /// <summary>
        /// Delete every preview that is contained in the directory mapping source
        /// </summary>
        /// <param name="fileFingerprints">The identifiers, which describe the preview</param>
        private void DeletePreviews(IEnumerable<string> fileFingerprints)
        {
            foreach (var f in fileFingerprints)
            {
                // Each fingerprint becomes a pattern such as abc*.png, which covers the files for
                // every page and size of that file in the top level of the preview directory.
                string filter = f + "*" + _imageExtension;
                CleanUpDirectory(filter);
            }
        }

        private void UnregisterJobItem(LantavoJobItem jobItem)
        {
            // Detaches from the job item's file collection so that later removals there no longer
            // delete previews; null is ignored.
            if (jobItem != null)
            {
                jobItem.JobFiles.CollectionChanged -= JobFiles_CollectionChanged;
            }
        }

        private void RegisterJobItem(LantavoJobItem jobItem)
        {
            // Attaches the handler that deletes previews of job files removed from this job item.
            // Null is ignored, which covers a Replace without a new item.
            if (jobItem != null)
            {
                jobItem.JobFiles.CollectionChanged += JobFiles_CollectionChanged;
            }
        }

        private void GraphicsEngineController_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Only a change of GraphicsEngineProvider refreshes the cached provider, and other
                // property names are ignored. The new value, possibly null, affects only requests
                // made afterwards.
                if (e.PropertyName == nameof(ILantavoGraphicsEngineController.GraphicsEngineProvider))
                {
                    _graphicsEngineProvider = _graphicsEngineController.GraphicsEngineProvider;
                }
            }
            catch (Exception ex) {
                LantavoTracer.TraceException(ex);
            }
        }

        private void JobItemsController_JobItemChanged(object sender, LantavoJobItemChangedEventArgs e)
        {
            try
            {
                // Add starts watching the new item's files. Remove stops watching and deletes the
                // previews of all its files, and Replace does both. Job files without FileDetail
                // are skipped, and any exception is traced rather than rethrown to the raiser of
                // the event.
                switch (e.Action)
                {
                    case LantavoJobItemChangedAction.Add:
                        if (e.NewJobItem != null)
                        {
                            RegisterJobItem(e.NewJobItem);
                        }
                        break;

                    case LantavoJobItemChangedAction.Remove:
                        if (e.OldJobItem != null)
                        {
                            UnregisterJobItem(e.OldJobItem);
                            DeletePreviews(e.OldJobItem.JobFiles.Where((x) => x.FileDetail != null).Select((x) => x.FileDetail.FileFingerprint));
                        }
                        break;

                    case LantavoJobItemChangedAction.Replace:
                        if (e.OldJobItem != null)
                        {
                            UnregisterJobItem(e.OldJobItem);
                            DeletePreviews(e.OldJobItem.JobFiles.Where((x) => x.FileDetail != null).Select((x) => x.FileDetail.FileFingerprint));
                        }
                        // Called even when NewJobItem is null; RegisterJobItem ignores that case.
                        RegisterJobItem(e.NewJobItem);
                        break;

                    default:
                        // Other actions change nothing and are only traced as errors.
                        LantavoTracer.TraceError(LantavoNewToolsPortable.ExceptionFormat("Unsupported job item change action {0}", e.Action));
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void JobFiles_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // Only Remove deletes files; Reset, Replace and Move leave existing previews on
                // disk. OfType skips entries that are not job files, and entries without
                // FileDetail are dropped before the fingerprint is read.
                if (e.Action == NotifyCollectionChangedAction.Remove)
                {
                    DeletePreviews(e.OldItems.OfType<LantavoJobFile>().Where((x) => x.FileDetail != null).Select((x) => x.FileDetail.FileFingerprint));
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        #region DownloadPreview
        /// <summary>
        /// Collects all information of a preview request
        /// </summary>
        private sealed class LantavoClientPreviewManagerRequestCard
        {
            /// <summary>
            /// The request id of the download
            /// </summary>
            /// <remarks>
            /// Needed because the instance will do the download and finish the request immediatly afterwards
            /// </remarks>
            public Guid RequestId { get; }

            /// <summary>
            /// The local path where the preview will be saved
            /// </summary>
            public string PreviewPath { get; set; }

            /// <summary>
            /// The method to call after the download has been finished
            /// </summary>
            public Action<string> PreviewCallback { get; }

            /// <summary>
            /// The file name of the preview path without its extension
            /// </summary>
            public string PreviewIdentifier { get; }

            /// <summary>
            /// Fingerprint of the requested file. CancelPreviewRequest matches on it to find every
            /// card of a file.
            /// </summary>
            public string FileIdentifier { get; }

            /// <summary>
            /// Starts the transfer for this card when invoked with its RequestId. True means
            /// completion will be reported later, and false means no preview is coming.
            /// </summary>
            public Func<Guid, bool> RequestPreviewTransferCallback { get; }

            /// <summary>
            /// Creates a new instance of <see cref="LantavoClientPreviewManagerRequestCard"/>
            /// </summary>
            /// <param name="previewPath">The local path where the preview will be saved</param>
            /// <param name="previewCallback">The method to call after the download has been finished</param>
            /// <param name="fileIdentifier">an addtional file identifier</param>
            public LantavoClientPreviewManagerRequestCard(string previewPath, Action<string> previewCallback, string fileIdentifier, Func<Guid, bool> requestPreviewTransferCallback)
            {
                // A fresh Guid per card. It is also the id passed to the engine or service and
                // passed back in GetDownloadPath and InformDownloadFinished.
                RequestId = Guid.NewGuid();
                PreviewPath = previewPath ?? throw new ArgumentNullException(nameof(previewPath));
                PreviewCallback = previewCallback;
                // Computed once from the original path, such as abc_2_Small, so it stays the
                // grouping key even after PreviewPath is replaced by a cached or final path.
                PreviewIdentifier = Path.GetFileNameWithoutExtension(previewPath);
                FileIdentifier = fileIdentifier;
                RequestPreviewTransferCallback = requestPreviewTransferCallback;
            }
        }

        /// <summary>
        /// Collects all information of a preview request
        /// </summary>
        private sealed class LantavoClientPreviewTileManagerRequestCard
        {
            /// <summary>
            /// The request id of the download
            /// </summary>
            /// <remarks>
            /// Needed because the instance will do the download and finish the request immediatly afterwards
            /// </remarks>
            public Guid RequestId { get; }

            /// <summary>
            /// Fingerprint of the file, used by CancelTilePreviewRequest to select cards.
            /// </summary>
            public string FileIdentifier { get; }

            /// <summary>
            /// Stored as given without copying, so each use enumerates it again. Its tile objects
            /// are the ones that the local engine path renames.
            /// </summary>
            public IEnumerable<LantavoGffPreviewTileWithCallback> TilesWithCallbacks { get; }

            public Func<Guid, bool> RequestPreviewTransferCallback { get; }

            public LantavoClientPreviewTileManagerRequestCard(string fileIdentifier, IEnumerable<LantavoGffPreviewTileWithCallback> tilesWithCallbacks, Func<Guid, bool> requestPreviewTransferCallback)
            {
                RequestId = Guid.NewGuid();
                FileIdentifier = fileIdentifier;
                // Only the tile collection is required; the file identifier and the transfer
                // callback may be null.
                TilesWithCallbacks = tilesWithCallbacks ?? throw new ArgumentNullException(nameof(tilesWithCallbacks));
                RequestPreviewTransferCallback = requestPreviewTransferCallback;
            }
        }

        /// <summary>
        /// Gets the download path for given file if it isn't already there
        /// </summary>
        /// <param name="interactionId">Unique identifier which indicates the interaction was identified by the service</param>
        /// <param name="customId">An optional custom id which can be used for unambiguous assignment on client side</param>
        /// <param name="fileInfoBasic">File information for the file to be downloaded</param>
        /// <param name="interactionCategory">The type of interaction</param>
        /// <returns>The local path to save the file and a bool which indicates, that the path already exists</returns>
        public Tuple<string, bool> GetDownloadPath(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, ILantavoFileInfoBasic fileInfoBasic)
        {
            // Only preview downloads (the category the preview controller registers for) are
            // handled here. Other categories go to the shared unhandled behaviour.
            if (interactionCategory != LantavoInteractionCategory.Preview)
            {
                return this.GetDownloadPathUnhandled(interactionCategory);
            }
            // request not started from this instance
            if (!TryGetRequestCard(customId, out var requestCard))
            {
                return null;
            }
            // Also returns null when the preview file already exists, so nothing is downloaded
            // over it. Otherwise it returns the card's current PreviewPath with false, because
            // that path does not exist yet.
            return File.Exists(requestCard.PreviewPath) ? null : new Tuple<string, bool>(requestCard.PreviewPath, false);
        }
        /// <summary>
        /// Informs the service whether the download has finished and provides the final file path
        /// </summary>
        /// <param name="interactionId">Unique identifier which indicates the interaction was identified by the service</param>
        /// <param name="customId">An optional custom id which can be used for unambiguous assignment on client side</param>
        /// <param name="interactionCategory">The type of interaction</param>
        /// <param name="canceled">Indicates whether the download was canceled</param>
        /// <param name="finalFilePath">Final file path or null if the final file path should be left unchanged</param>
        /// <returns>A boolean value indicating if the call was successfully passed to an appropriate ILantavoDownloadAcceptor</returns>
        public bool InformDownloadFinished(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, bool canceled, string finalFilePath)
        {
            if (interactionCategory != LantavoInteractionCategory.Preview)
            {
                return this.InformDownloadFinishedUnhandled(interactionCategory);
            }
            // request not started from this instance
            if (!TryGetRequestCard(customId, out var requestCard))
            {
                return false;
            }
            // A final path from the download replaces the card's path. FinishPreviewRequest then
            // hands it to every joined callback and records it for later requests with the same
            // identifier.
            if (finalFilePath != null && requestCard.PreviewPath != finalFilePath)
            {
                requestCard.PreviewPath = finalFilePath;
            }
            // A cancelled download finishes as not ready, which removes the cards without calling
            // their callbacks.
            FinishPreviewRequest(requestCard, !canceled);
            // True only reports that a matching card was found and finished, not that the preview
            // is ready.
            return true;
        }
        #endregion // DownloadPreview

        #region IDisposable Support
        /// <summary>
        /// Guards Dispose so that a second call skips the fields that the first call already
        /// disposed and set to null.
        /// </summary>
        private bool _disposed = false;

        /// <summary>
        /// Stops both consumers in turn: cancel the token, wait until the loop has ended, then
        /// dispose the token, the task and the queue. A queue is disposed only after its consumer
        /// is gone, because the loop enumerates it.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if ((_consumerPreviewCancellationToken != null) && (_consumerPreviewTask != null))
                    {
                        _consumerPreviewCancellationToken.Cancel();
                        _consumerPreviewTask.Wait();
                        _consumerPreviewCancellationToken.Dispose();
                        _consumerPreviewTask.Dispose();
                        _consumerPreviewCancellationToken = null;
                        _consumerPreviewTask = null;
                    }
                    _previewRequests?.Dispose();
                    if ((_consumerTilePreviewCancellationToken != null) && (_consumerTilePreviewTask != null))
                    {
                        _consumerTilePreviewCancellationToken.Cancel();
                        _consumerTilePreviewTask.Wait();
                        _consumerTilePreviewCancellationToken.Dispose();
                        _consumerTilePreviewTask.Dispose();
                        _consumerTilePreviewCancellationToken = null;
                        _consumerTilePreviewTask = null;
                    }
                    _tilePreviewRequests?.Dispose();
                }
                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
