using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using System;

namespace De.Lantavo.GraphicsEngine {
    /// <summary>Abstract factory to create instances supporting the <see cref="ILantavoGraphicsEngineCore" /> interface.</summary>
    public interface ILantavoGraphicsEngineAbstractFactory {
        #region Methods

        /// <summary>Creates an graphics engine core instance.</summary>
        /// <returns>ILantavoGraphicsEngineResult.</returns>
        ILantavoGraphicsEngineCore CreateGraphicsEngineCoreInstance();

        #endregion
    }

    /// <summary>State machine for the graphics engine.</summary>
    public interface ILantavoGraphicsEngineCore {
        #region Methods

        /// <summary>Calls the graphics engine in order to determine the size of an image file.</summary>
        /// <param name="commandParameterSizeDetect">The command containing the needed parameters like file paths, rotation, etc.</param>
        /// <param name="sizeDetectInitEventHandler">The size detection initialize event handler.</param>
        /// <param name="sizeDetectFinishedEventHandler">The size detection finished event handler.</param>
        /// <param name="sizeDetectPageFinishedEventHandler">The page finished event handler.</param>
        LantavoFileDetail GetFileDetail(LantavoGffCommandParameterSizeDetect commandParameterSizeDetect, EventHandler<LantavoFileDetailDetectEventArgs> sizeDetectInitEventHandler, EventHandler<LantavoFileDetailDetectEventArgs> sizeDetectFinishedEventHandler, EventHandler<LantavoPageDetailDetectEventArgs> sizeDetectPageFinishedEventHandler);

        /// <summary>Creates a histogram of an image file.</summary>
        /// <param name="commandParameterHistogram">The graphics engine parameter for histogram generation.</param>
        /// <param name="progressEventHandler">The <see cref="EventHandler{LantavoExecutingCommandProgressEventArgs}" /> to process update informations provided by the graphics engine.</param>
        /// <returns>The Histogram</returns>
        LantavoHistogram CreateHistogram(LantavoGffCommandParameterHistogram commandParameterHistogram, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler);

        /// <summary>Creates a preview image of an image file.</summary>
        /// <param name="commandParameterPreview">The graphics engine parameter for the preview generation.</param>
        /// <param name="progressEventHandler">The <see cref="EventHandler{LantavoExecutingCommandProgressEventArgs}" /> to process update informations provided by the graphics engine.</param>
        void CreatePreviewByFile(LantavoGffCommandParameterPreview commandParameterPreview, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler);

        /// <summary>Creates a preview image of an image file.</summary>
        /// <param name="commandParameterPreview">The graphics engine parameter for the preview generation.</param>
        /// <param name="progressEventHandler">The <see cref="EventHandler{LantavoExecutingCommandProgressEventArgs}" /> to process update informations provided by the graphics engine.</param>
        void CreatePreviewByFile(LantavoGffCommandParameterPreviewTiles commandParameterPreview, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler);

        /// <summary>Runs a call to the graphics engine binary.</summary>
        /// <param name="engineCallin">The file path of the input xml file.</param>
        /// <param name="engineCallout">The file path of the output xml file.</param>
        /// <param name="commandParameter">The graphics engine parameter for the preview generation.</param>
        /// <param name="progressEventHandler">The <see cref="EventHandler{LantavoExecutingCommandProgressEventArgs}" /> to process update informations provided by the graphics engine.</param>
        void RunGraphicsEngineCall(string engineCallin, string engineCallout, LantavoGffCommandParameter commandParameter, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler);

        /// <summary>Runs a call to the graphics engine binary.</summary>
        /// <param name="printObject">The <see cref="LantavoPrintObject" />.</param>
        /// <param name="iccContainer">The <see cref="LantavoIccContainer" />.</param>
        /// <param name="commandParameter">The command parameter.</param>
        /// <param name="progressEventHandler">The <see cref="EventHandler{LantavoExecutingCommandProgressEventArgs}" /> to process update informations provided by the graphics engine.</param>
        /// <param name="multipagePsEventHandler">The <see cref="EventHandler{LantavoMultipagePsEventArgs}" /> to process page generation information provided by the graphics engine.</param>
        void RunGraphicsEngineCallMultipagePs(LantavoPrintObject printObject, LantavoIccContainer iccContainer,
            LantavoGffCommandParameterMultipagePsSeparation commandParameter, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler,
            EventHandler<LantavoMultipagePsEventArgs> multipagePsEventHandler);

        /// <summary>Runs a call to the graphics engine binary for printing.</summary>
        /// <param name="commandParameter">The graphics engine parameter for sending a print job.</param>
        /// <param name="costTrackingEventHandler">The <see cref="EventHandler{LantavoCostTrackingEventArgs}" /> to process cost tracking information provided by the graphics engine.</param>
        /// <param name="progressEventHandler">The <see cref="EventHandler{LantavoExecutingCommandProgressEventArgs}" /> to process update informations provided by the graphics engine.</param>
        LantavoPrinterReturnInfo RunGraphicsEnginePrint(LantavoGffCommandParameterPrint commandParameter,
            EventHandler<LantavoCostTrackingEventArgs> costTrackingEventHandler, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler);

        /// <summary>Runs a call to the graphics engine binary for step3 or section 3 processing.</summary>
        /// <param name="commandParameter">The graphics engine parameter for separation sheet sending.</param>
        /// <param name="progressEventHandler">The <see cref="EventHandler{LantavoExecutingCommandProgressEventArgs}" /> to process update informations provided by the graphics engine.</param>
        void RunGraphicsEngineSeparatorSheet(LantavoGffCommandParameterSeparatorSheet commandParameter, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler);

        /// <summary>Do a scanjob post processing step.</summary>
        void DoScanPostProcessing(LantavoGffCommandParameterScanProcessing commandParameter,
            EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler);

        /// <summary>Do a scanjob dithering step.</summary>
        void DoDithering(LantavoGffCommandParameterDither commandParameter, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler);

        /// <summary>Interrupts the current executed operation.</summary>
        void InterruptCurrentAction();

        /// <summary>Do the classic graphic data processing.</summary>
        /// <param name="commandParameterPreview">The generator parameter obtained by the pim.</param>
        /// <param name="progressEventHandler">The progress event handler obtained by the pim.</param>
        /// <param name="dataWidth">Width of the data to be handled.</param>
        /// <param name="dataReceivedEventHandler">The data received event handler.</param>
        /// <param name="dataInitEventHandler">The data initialize event handler.</param>
        void CreatePreviewByFile(LantavoGffCommandParameterPreview commandParameterPreview,
            EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler,
            uint dataWidth,
            EventHandler<LantavoGraphicDataReceivedEventArgs> dataReceivedEventHandler,
            EventHandler<LantavoGraphicDataInitEventArgs> dataInitEventHandler);

        /// <summary>Run GraphicsEngine to execute a Scan Task.</summary>
        /// <param name="commandParameter">The command parameter.</param>
        /// <param name="progressEventHandler">The progress event handler.</param>
        void RunGraphicsEngineScan(LantavoGffCommandParameterScan commandParameter, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler,
            EventHandler<LantavoGraphicDataReceivedEventArgs> dataReceivedEventHandler, EventHandler<LantavoGraphicDataInitEventArgs> dataInitEventHandler);

        /// <summary>Run the initialize commandof the scanner (specialized for Scanner18k).</summary>
        /// <param name="scannerInfo">The scanner information.</param>
        void RunInitScanner(LantavoScannerInfo scannerInfo);

        /// <summary>
        /// Run the update scanner command (specialized for Scanner18k).
        /// Alter the status information of the "server" (the graphics engine core) or of the assigned scanner. Also can log information about the scanner.
        /// Potentially alters:
        /// - the assigned scanner name
        /// - the assigned scanner host name or IP address
        /// - the status of the scanner (if scanner.AllowScanning == false --> the scanner status will be set to ScanError)
        /// - the log information (entirely replacing the log that was received so far)
        /// Will take care of:
        /// - directing and log scanner remarks (printed out by the scan fw to the console) to the <see cref="OperatorRemarkOccurred"/>-event(s)
        /// .
        /// </summary>
        /// <param name="scannerInfo">The scanner information.</param>
        void RunUpdateScanner(LantavoScannerInfo scannerInfo, string additionalJobParameter);

        /// <summary>Run the reset scanner command (specialized for Scanner18k).</summary>
        void RunResetScanner();

        /// <summary>Run the stop scanner command (specialized for Scanner18k).</summary>
        void RunStopScanner();

        /// <summary>Run the manual light normalization command (specialized for Scanner18k).</summary>
        void RunLightNormalization();

        /// <summary>
        /// Occurs when the graphics engine has information about a changed scanner status.
        /// may be caused because of
        /// - some method call (active)
        /// - automatically (passive)
        /// </summary>
        event EventHandler<LantavoScannerStatusEventArgs> ScannerStatusReceived;
        #endregion
    }
}
