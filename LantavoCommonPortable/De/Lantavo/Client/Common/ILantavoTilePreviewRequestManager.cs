using System;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.GraphicsEngine;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Requests tile previews per custom id and tells when the requests of an id are busy.
    /// </summary>
    public interface ILantavoTilePreviewRequestManager
    {
        bool? IsBusy(Guid customId);

        bool InitializeManagerFor(Guid customId, LantavoTilePreviewFilterContainer filterContainer);

        bool RequestTilePreview(LantavoFileDetail fileDetail, int pageIndex, Guid customId, LantavoGffPreviewTileWithCallback tileWithCallback, LantavoPixelSizeWithScaling previewSizeWithScaling);

        void InvalidatePreviewsFor(Guid customId);

        event EventHandler<LantavoIsBusyChangedEventArgs> IsBusyChanged;
    }
}
