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
    }
}
