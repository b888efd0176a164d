/*
 * Requests transfer of a file page's preview, addressed by fingerprint and page index. The size is
 * given as a standard size, as exact pixels, or as tiles, and each request carries an optional
 * custom id.
 */
using System;
using System.Collections.Generic;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.GraphicsEngine;

namespace De.Lantavo.Client.Common
{
    public interface ILantavoPreviewProxy
    {
        bool RequestPreviewTransfer(string fileFingerprint, int pageIndex, LantavoStandardPreviewSize standardPreviewSize, Guid? customId);

        bool RequestPreviewTransfer(string fileFingerprint, int pageIndex, LantavoPixelSize previewSize, Guid? customId);

        /// <summary>
        /// Takes a list of ids, so several requests can be cancelled in one call.
        /// </summary>
        void CancelPreviewCreation(IEnumerable<Guid> requestIds);

        bool RequestTilePreviewTransfer(string fileFingerprint, int pageIndex, IEnumerable<LantavoGffPreviewTile> tiles, LantavoPixelSizeWithScaling previewSizeWithScaling, Guid? customId, LantavoTilePreviewFilterContainer filterContainer);
    }
}
