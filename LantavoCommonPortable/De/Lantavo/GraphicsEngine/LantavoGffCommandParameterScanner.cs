using De.Lantavo.Common.Model;

namespace De.Lantavo.GraphicsEngine
{
    /// <summary>
    /// Command parameter of scanner command.
    /// </summary>
    public class LantavoGffCommandParameterScanner : LantavoGffCommandParameter
    {
        #region Properties

        /// <summary>The scanner command to be executed.</summary>
        public LantavoScannerCommand ScannerCommand { get; }

        /// <summary>The scanner information.</summary>
        public LantavoScannerInfo ScannerInfo { get; }

        /// <summary>
        /// Command line parameters configured for the processing.
        /// </summary>
        public string AdditionalJobParameter { get; }

        #endregion


 

        #region Construction

        /// <summary>Initializes a new instance of the <see cref="LantavoGffCommandParameterScanner"/> class.</summary>
        /// <param name="commandPriority">The command priority.</param>
        /// <param name="scannerCommand">The scanner command.</param>
        /// <param name="scannerInfo">The scanner information.</param>
        /// <param name="tag">Tag.</param>
        /// <param name="progressEventHandler">The progress event handler.</param>
        /// <param name="additionalJobParameter">The additional job parameter.</param>
        public LantavoGffCommandParameterScanner(LantavoGffCommandPriority commandPriority, LantavoScannerCommand scannerCommand, LantavoScannerInfo scannerInfo, object tag, System.EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler, string additionalJobParameter)
            : base(LantavoGffCommandType.ScannerCommand, commandPriority, tag, progressEventHandler)
        {
            // Matched by LantavoGffCommand.IsScannerCommand when a queued command is looked up.
            ScannerCommand = scannerCommand;
            ScannerInfo = scannerInfo;
            // The extra parameters are passed through unchanged and may be null.
            AdditionalJobParameter = additionalJobParameter;
        }
        #endregion
    }
}
