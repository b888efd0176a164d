/*
 * Client-side graphics engine contract that creates previews and file details. Previews take an
 * Action<bool> callback and are cancelled by the custom ids they were started with. File detail
 * calculations start with an interaction id, deliver results through the FileDetailsInitialized,
 * FileDetailsDone and PageDetailAvailable events, and are cancelled by those ids.
 */
using System;
using System.Collections.Generic;
using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;
using De.Lantavo.Common.Model;
using De.Lantavo.GraphicsEngine;

namespace De.Lantavo.Client.Common
{
    public interface ILantavoGraphicsEngineProvider
    {
        bool Initialized { get; }

        string GraphicsEngineVersion { get; }

        void Initialize();

        void CreatePreview(Guid customId, LantavoFileDetail fileDetail, int pageIndex, string previewPath, LantavoStandardPreviewSize standardPreviewSize, Action<bool> previewCallback);

        void CreateTilePreview(Guid customId, LantavoFileDetail fileDetail, int pageIndex, IEnumerable<LantavoGffPreviewTile> tiles, LantavoPixelSizeWithScaling previewSizeWithAoiAndScaling, LantavoTilePreviewFilterContainer filterContainer, Action<bool> previewCallback);

        void CancelPreviewCreation(IEnumerable<Guid> customIds);

        void CalculateFileDetails(Guid interactionId, Guid? customId, ILantavoFileInfoBasic fileInfoBasic, bool isExtended, bool detectColor);

        void CancelFileDetailCalculation(IEnumerable<Guid> interactionIds);

        event EventHandler<LantavoGraphicsEngineProviderFileDetailEventArgs> FileDetailsInitialized;

        event EventHandler<LantavoGraphicsEngineProviderFileDetailEventArgs> FileDetailsDone;

        event EventHandler<LantavoGraphicsEngineProviderPageDetailEventArgs> PageDetailAvailable;

        bool EraseGraphicsEngine();

        void EraseGraphicsEngineVersion();

        void StopGraphicsEngine();

        /// <summary>
        /// Detection checks accept either basic file info or a file detail; the preview check takes
        /// only a detail.
        /// </summary>
        bool CanDoDetectionInClient(ILantavoFileInfoBasic fileInfo);

        bool CanDoDetectionInClient(LantavoFileDetail fileDetail);

        bool CanDoPreviewInClient(LantavoFileDetail fileDetail);
    }
}
