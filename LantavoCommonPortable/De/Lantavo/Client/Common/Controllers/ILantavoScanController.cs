/*
 * Declares the client's view of a scan service. It offers an asynchronous scan start, calls to
 * reset the scanner, normalize light and update width detection, and stop and start calls for the
 * scan service. It also exposes read-only properties for scan progress, the service connection and
 * the scanner's information and states.
 */
using System.Threading.Tasks;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.Scanner;

namespace De.Lantavo.Client.Common.Controllers
{
    public interface ILantavoScanController : ILantavoControllerBase
    {
        /// <summary>
        /// Preview mode, document format, speed and resolution factor are passed with each call
        /// next to the scan setting, and the returned task yields a LantavoScanResult.
        /// </summary>
        Task<LantavoScanResult> StartScanAsync(LantavoScanSetting scanSetting, bool isPreviewScan, LantavoDocumentFormatType documentFormatType, LantavoScanSpeed scanSpeed, double resolutionFactor);

        void ResetScanner();

        void LightNormalization();

        void UpdateWidthDetection(LantavoCutMode scanMode);
        
        bool ScanInProgress { get; }

        /// <summary>
        ///		This is know about the scan server... not knowing about the scanner inside!
        /// </summary>
        ConnectionState ScanServiceConnectionStatus { get; }

        LantavoScannerInformation ScannerInformation { get; }

        LantavoScannerHardwareState ScannerHardwareStatus { get; }

        LantavoScannerDocumentState ScannerDocumentStatus { get; }

        LantavoScannerButtonState ScannerButtonStatus { get; }

        LantavoScannerStateInfo ScannerStateInfo { get; }

        void StopScanService();

        void StartScanService();
    }
}
