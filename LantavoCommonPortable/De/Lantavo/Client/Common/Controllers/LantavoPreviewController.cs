/*
 * Client-side preview controller that sends preview requests to the service and routes the
 * resulting preview downloads to a LantavoClientPreviewManager. The constructor builds the manager
 * through LantavoPreviewManagerFactory and passes itself in as the manager's preview proxy. It
 * then registers itself with the file transfer controller for the Preview category and publishes
 * the manager as the providers' PreviewProvider. Request methods go straight to the service
 * through CommunicationContext, while the download callbacks that arrive later are forwarded to
 * the manager, which Dispose releases.
 */
using System;
using System.Collections.Generic;
using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;
using De.Lantavo.Common.Model;
using De.Lantavo.GraphicsEngine;

namespace De.Lantavo.Client.Common.Controllers
{
    public class LantavoPreviewController : LantavoController, ILantavoPreviewController
    {
        /// <summary>
        /// Owns the manager created in the constructor; it answers the Preview download callbacks
        /// and is disposed together with this controller.
        /// </summary>
        private readonly LantavoClientPreviewManager _previewManager;
        private bool _disposed;

        public LantavoPreviewController(ILantavoCommunicationContext communicationContext, string applicationDataPath, ILantavoCheckOrCreateDirectory checkOrCreateDirectory,
            ILantavoGraphicsEngineController graphicsEngineController, ILantavoFileTransferController fileTransferController, ILantavoJobItemsController jobItemsController,
            ILantavoProviders providers)
            : base(communicationContext)
        {
            if (providers == null)
            {
                throw new ArgumentNullException(nameof(providers));
            }

            if (fileTransferController == null)
            {
                throw new ArgumentNullException(nameof(fileTransferController));
            }

            if (jobItemsController == null)
            {
                throw new ArgumentNullException(nameof(jobItemsController));
            }

            if (checkOrCreateDirectory == null)
            {
                throw new ArgumentNullException(nameof(checkOrCreateDirectory));
            }

            // The manager is created before registering as download acceptor, so a Preview
            // download callback arriving through the file transfer controller finds
            // _previewManager already set. applicationDataPath is not checked here; the factory
            // falls back to a temp path when it is null.
            _previewManager = LantavoPreviewManagerFactory.CreateInstance(this, applicationDataPath, checkOrCreateDirectory, graphicsEngineController,
                jobItemsController);

            fileTransferController.RegisterDownloadAcceptor(LantavoInteractionCategory.Preview, this);

            // From here on, code reading PreviewProvider from providers works with the same
            // manager this controller forwards downloads to.
            providers.PreviewProvider = _previewManager;

            FinalizeConstructor(null, null);
        }

        /// <summary>
        /// Returns the boolean reported by CommunicationContext.Execute for the service call; the
        /// standard size is sent as an enum value, and customId is passed through unchanged.
        /// </summary>
        public bool RequestPreviewTransfer(string fileFingerprint, int pageIndex, LantavoStandardPreviewSize standardPreviewSize, Guid? customId)
            => CommunicationContext.Execute(service => service.ServiceRequestStandardPreviewTransfer(customId, fileFingerprint, pageIndex, standardPreviewSize), "service.ServiceRequestStandardPreviewTransfer(customId, fileFingerprint, pageIndex, standardPreviewSize)");

        /// <summary>
        /// Same as the overload above, but with an explicit pixel size, sent to the custom-preview
        /// service call.
        /// </summary>
        public bool RequestPreviewTransfer(string fileFingerprint, int pageIndex, LantavoPixelSize previewSize, Guid? customId)
            => CommunicationContext.Execute(service => service.ServiceRequestCustomPreviewTransfer(customId, fileFingerprint, pageIndex, previewSize), "service.ServiceRequestCustomPreviewTransfer(customId, fileFingerprint, pageIndex, previewSize)");

        /// <summary>
        /// Sends the whole set of request ids in one service call and returns nothing to the
        /// caller.
        /// </summary>
        public void CancelPreviewCreation(IEnumerable<Guid> requestIds)
            => CommunicationContext.Execute(service => service.ServiceCancelPreviewCreation(requestIds), "service.ServiceCancelPreviewCreation(requestIds)");

        public bool RequestTilePreviewTransfer(string fileFingerprint, int pageIndex, IEnumerable<LantavoGffPreviewTile> tiles, LantavoPixelSizeWithScaling previewSizeWithScaling, Guid? customId, LantavoTilePreviewFilterContainer filterContainer)
            => CommunicationContext.Execute(service => service.ServiceRequestTilePreviewTransfer(customId, fileFingerprint, pageIndex, tiles, previewSizeWithScaling, filterContainer),
                "service.ServiceRequestStandardPreviewTransfer(customId, fileFingerprint, pageIndex, tiles, filterContainer)");

        #region Implementation of ILantavoDownloadAcceptor

        /// <summary>
        /// Only the Preview category is handled; any other category goes to
        /// GetDownloadPathUnhandled and never reaches the manager.
        /// </summary>
        public override Tuple<string, bool> GetDownloadPath(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, ILantavoFileInfoBasic fileInfoBasic)
            => interactionCategory != LantavoInteractionCategory.Preview
                ? this.GetDownloadPathUnhandled(interactionCategory)
                : _previewManager.GetDownloadPath(interactionId, customId, interactionCategory, fileInfoBasic);

        /// <summary>
        /// Mirrors GetDownloadPath: Preview completions, canceled or not, are handed to the manager
        /// with the final file path, while other categories take the unhandled path.
        /// </summary>
        public override bool InformDownloadFinished(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, bool canceled, string finalFilePath)
            => interactionCategory != LantavoInteractionCategory.Preview
                ? this.InformDownloadFinishedUnhandled(interactionCategory)
                : _previewManager.InformDownloadFinished(interactionId, customId, interactionCategory, canceled, finalFilePath);
        #endregion

        #region IDisposable Members

        /// <summary>
        /// The _disposed flag makes repeated calls a no-op; the manager is released only on the
        /// disposing path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _previewManager?.Dispose();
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
