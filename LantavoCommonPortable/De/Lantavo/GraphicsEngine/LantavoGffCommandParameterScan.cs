using System;
using De.Lantavo.Scanner;
using De.Lantavo.Common.Model;

namespace De.Lantavo.GraphicsEngine
{
    /// <summary>Command parameter of scan command.</summary>
    public class LantavoGffCommandParameterScan : LantavoGffCommandParameter
    {
        #region Properties
        /// <summary>Gets the scan parameter.</summary>
        public LantavoScanRequest ScanParameter { get; private set; }

        /// <summary>Gets the scanner info.</summary>
        public LantavoScannerInfo ScannerInfo { get; private set; }

        /// <summary>Gets the name of the output file.</summary>
        public string OutputFileName { get; private set; }

        /// <summary>Gets if is main scan.</summary>
        public bool IsMainScan { get; private set; }

        /// <summary>Gets if is follow up scan.</summary>
        public bool IsFollowUpScan { get; private set; }

        /// <summary>Gets the data received event handler.</summary>
        public EventHandler<LantavoExecutingCommandGraphicsDataEventArgs> DataReceivedEventHandler { get; private set; }

        /// <summary>Gets the data init event handler.</summary>
        public EventHandler<LantavoExecutingCommandGraphicsDataInitEventArgs> DataInitEventHandler { get; private set; }
        #endregion

        #region Construction
        /// <summary>Initializes a new instance of the <see cref="LantavoGffCommandParameterScan" /> class.</summary>
        /// <param name="commandPriority">Command priority.</param>
        /// <param name="scanParameter">The scan parameter.</param>
        /// <param name="scannerInfo">The scanner info.</param>
        /// <param name="outputFileName">Name of the output file.</param>
        /// <param name="tag">Tag.</param>
        /// <param name="progressEventHandler">Thr progress event handler.</param>
        /// <param name="dataInitEventHandler">The data init handler.</param>
        /// <param name="dataReceivedEventHandler">The data received handler.</param>
        /// <param name="isMainScan">Indicates if it's a main scan.</param>
        /// <param name="isFollowUpScan">Indicates if it's a follow up scan.</param>
        public LantavoGffCommandParameterScan(LantavoGffCommandPriority commandPriority, LantavoScanRequest scanParameter, LantavoScannerInfo scannerInfo, string outputFileName, object tag, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler, EventHandler<LantavoExecutingCommandGraphicsDataInitEventArgs> dataInitEventHandler, EventHandler<LantavoExecutingCommandGraphicsDataEventArgs> dataReceivedEventHandler, bool isMainScan, bool isFollowUpScan)
            : base(
                LantavoGffCommandType.Scan, 
                commandPriority, 
                tag, 
                progressEventHandler)
        {
            // Both data handlers may be null; consumers have to check them before raising.
            this.DataInitEventHandler = dataInitEventHandler;
            this.DataReceivedEventHandler = dataReceivedEventHandler;
            // The scan request and scanner info are stored by reference without null checks.
            this.ScanParameter = scanParameter;
            this.ScannerInfo = scannerInfo;
            this.OutputFileName = outputFileName;
            // Main scan and follow-up scan are two independent flags; nothing here stops both from
            // being set.
            this.IsMainScan = isMainScan;
            this.IsFollowUpScan = isFollowUpScan;
        }

        #endregion
    }
}
