// <summary>This is interface for LantavoScanService</summary>
namespace De.Lantavo.ScanService
{
    using System;
    using System.IO;
    using System.ServiceModel;
    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Scanner;

    /// <summary>
    /// Service contract of the lantavoScanService.
    /// </summary>
    [ServiceContract]
    public interface ILantavoScanService
    {
        /// <summary>
        /// Retrieves the preview stream.
        /// </summary>
        /// <returns>bytestream as preview</returns>
        [OperationContract]
        Stream RetrievePreviewStream();

        /// <summary>
        /// Retrieves the preview.
        /// </summary>
        /// <returns>preview</returns>
        [OperationContract]
        LantavoPreviewInfoResponse RetrievePreviewInfo();

        /// <summary>
        /// Closes the scan.
        /// </summary>
        [OperationContract]
        bool CloseScan();

        /// <summary>
        /// Retrieves the state.
        /// </summary>
        /// <returns>LantavoScanState</returns>
        [OperationContract]
        LantavoScanState RetrieveState();

        /// <summary>
        /// Retrieves the exception of the state.
        /// </summary>
        /// <returns>Exception</returns>
        [OperationContract]
        Exception RetrieveStateException();

        /// <summary>
        /// Sets the scan request
        /// </summary>
        [OperationContract]
        bool SetScanRequest(LantavoScanRequest scanRequest);

        /// <summary>
        /// Retrieves the scan result.
        /// </summary>
        [OperationContract]
        LantavoScanResult RetrieveScanResult();

        /// <summary>
        /// Sets the scanner settings.
        /// </summary>
        /// <param name="scannerSetting">settingDto</param>
        [OperationContract]
        bool SetScannerSetting(LantavoScannerSetting scannerSetting);

        /// <summary>
        /// Sets the active scanner.
        /// </summary>
        /// <param name="scanner">Scanner</param>
        [OperationContract]
        bool SetActiveScanner(LantavoScannerInfo scanner);

        /// <summary>
        /// Gets the scanner information.
        /// </summary>
        /// <returns>ScannerInformationDto</returns>
        [OperationContract]
        LantavoScannerInformation RetrieveScannerInformation();

        /// <summary>
        /// Gets the scanner status.
        /// </summary>
        /// <returns>ScannerStatus</returns>
        [OperationContract]
        LantavoScannerStatus RetrieveScannerStatus();

        /// <summary>
        /// Resets the scanner.
        /// </summary>
        /// <returns>Success.</returns>
        [OperationContract]
        bool ResetScanner();

        /// <summary>
        /// triggers a light normalization
        /// </summary>
        [OperationContract]
        bool LightNormalization();

        /// <summary>
        /// Sets the cut mode to be used during scanning.
        /// </summary>
        /// <param name="cutMode">the cut mode</param>
        /// <returns>true on success</returns>
        [OperationContract]
        bool SetWidthDetection(LantavoCutMode cutMode);
    }
}
