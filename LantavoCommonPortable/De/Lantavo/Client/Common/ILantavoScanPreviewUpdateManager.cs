using System.IO;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common
{
    public interface ILantavoScanPreviewUpdateManager
    {
        /// <summary>
        /// Returns the image size in millimetres.
        /// </summary>
        LantavoMillimeterSizePlain ConvertStreamToImage(Stream imageStream, LantavoPreviewInfoResponse previewInfoResponse);
        /// <summary>
        /// Clears state kept between updates; call it before a new scan.
        /// </summary>
        void Reset();
        /// <summary>
        /// Shows a scanned page; the pages of a scan are counted from 1.
        /// </summary>
        void SetPreviewImage(LantavoScanImage image, int pageNumber);
        /// <summary>
        /// All pages of the scan are shown.
        /// </summary>
        void PreviewComplete();
        /// <summary>
        /// Fetching the pages failed; the preview of the scan is given up.
        /// </summary>
        void PreviewCancelled();
    }
}
