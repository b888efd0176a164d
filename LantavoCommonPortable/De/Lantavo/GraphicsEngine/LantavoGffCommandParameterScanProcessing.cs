using System;
using De.Lantavo.Common.Model;

namespace De.Lantavo.GraphicsEngine
{
    /// <summary>
    /// Class is necessary to be able to use generic methodes in grapihics controller 
    /// </summary>
    public class LantavoGffCommandParameterScanProcessing : LantavoGffCommandParameter
    {
        #region Properties

        /// <summary>Gets the input file.</summary>
        public string InputFile { get; protected set; }

        /// <summary>Gets the name of the output file.</summary>
        public string OutputFile { get; protected set; }

        /// <summary>
        /// The file name of the externally provided ICC profile file which was collected during the current scan.
        /// </summary>
        public string ExtractedIccProfileFileName { get; protected set; }

        /// <summary>Gets the job file.</summary>
        public LantavoJobFile JobFile { get; private set; }

        /// <summary>Gets the stamping settings.</summary>
        public LantavoStampSetting StampSetting { get; private set; }

        /// <summary>The if demo stamp file is active.</summary>
        public bool DoDemoStamp { get; private set; }

        /// <summary>Gets the append flag.</summary>
        public bool DoAppend { get; private set; }

        /// <summary>Gets the additional border that will be added to the SEP area when cropping the scan.</summary>
        public LantavoMillimeterBorder AdditionalBorder { get; private set; }
        #endregion

        #region Construction
        /// <summary>Initializes a new instance of the <see cref="LantavoGffCommandParameterScanProcessing"/> class.</summary>
        /// <param name="commandPriority">Command priority.</param>
        /// <param name="inputFile">The input path.</param>
        /// <param name="jobFile">The job file.</param>
        /// <param name="outputFileName">The output path.</param>
        /// <param name="extractedIccProfileFileName">The path of an extracted ICC profile.</param>
        /// <param name="stampSetting">The stamp setting.</param>
        /// <param name="doDemoStamp">The IncreementFactorDemoStamp.</param>
        /// <param name="additionalBorder">Additional border that will be added to the SEP area when cropping the scan.</param>
        /// <param name="doAppend">The append file.</param>
        /// <param name="tag">Tag.</param>
        /// <param name="progressEventHandler">The progress event handler.</param>
        public LantavoGffCommandParameterScanProcessing(LantavoGffCommandPriority commandPriority, string inputFile, LantavoJobFile jobFile, string outputFileName, string extractedIccProfileFileName, LantavoStampSetting stampSetting, bool doDemoStamp, LantavoMillimeterBorder additionalBorder, bool doAppend, object tag, System.EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler)
            : base(
                LantavoGffCommandType.ScanProcessing,
                commandPriority,
                tag, 
                progressEventHandler)
        {
            // The input and output paths are not checked; only the job file is required.
            InputFile = inputFile;
            // The job file is the only argument rejected when null.
            JobFile = jobFile ?? throw new ArgumentNullException("jobFile");
            OutputFile = outputFileName;
            ExtractedIccProfileFileName = extractedIccProfileFileName;
            StampSetting = stampSetting;
            DoDemoStamp = doDemoStamp;
            DoAppend = doAppend;
            // A null border is accepted and stored as given.
            AdditionalBorder = additionalBorder;
        }
        #endregion
    }
}
