using De.Lantavo.Common.Model;
using System;

namespace De.Lantavo.GraphicsEngine {
    /// <summary>Enumeration of all possible commands.</summary>
    public enum LantavoGffCommandType {
        /// <summary>The command type is unknown or cannot be mapped into the following defined command types.</summary>
        Unknown = -1,

        /// <summary>Determined the size of the graphics data.</summary>
        FileSizeDetection,

        /// <summary>Creates a preview image.</summary>
        PreviewGeneration,
        /// <summary>Creates a preview image as tiles.</summary>
        PreviewGenerationTile,

        /// <summary>Creates a histogram.</summary>
        HistogramGeneration,

        /// <summary>General engine call.</summary>
        [Obsolete("Should be no longer used as it doesn't fit for new GFF design")]
        GeneralEngineCall,

        /// <summary>Scans a file.</summary>
        Scan,

        /// <summary>Prints a file.</summary>
        Print,

        /// <summary>Outputs a file that contains multiple surfaces as multiple pages in a PostScript file.</summary>
        MultipagePsSeparation,

        /// <summary>Passes an command to the scanner.</summary>
        ScannerCommand,

        /// <summary>Handels the printflow task ScanProcessing.</summary>
        ScanProcessing,

        /// <summary>Handels the printflow task SeparatorSheet.</summary>
        SeparatorSheet,

        /// <summary>Handels the printflow task Dither.</summary>
        Dither,

        /// <summary>Processes a file in the engine (rendering with gamut check).</summary>
        Process,

        /// <summary>Processes a PostScript file in the engine.</summary>
        ProcessPs,

        /// <summary>Processes scanner PostScript in the engine.</summary>
        ProcessScanPs,

        // The same kinds under the names used by the core and the components.
        GetFileDetails = FileSizeDetection,
        CreatePreview = PreviewGeneration,
        CreatePreviewTile = PreviewGenerationTile,
        CreateHistogram = HistogramGeneration,
        Histogram = HistogramGeneration,
        CdCalculate = HistogramGeneration,
        ScanDither = Dither,
        ProcessScan = Scan
    }

    /// <summary>Defines priority of the graphics engine command.</summary>
    public enum LantavoGffCommandPriority {
        /// <summary>The priority is unknown.</summary>
        Unknown = -1,

        /// <summary>The command has a low priority.</summary>
        Low = 0,

        /// <summary>The command has a normal priority.</summary>
        Medium = 1,

        /// <summary>The has a high priority.</summary>
        High = 2,

        /// <summary>A user waits for the result.</summary>
        Interactive = 3,

        /// <summary>A user clicked for a gamut check and waits for it.</summary>
        OnClickCheckGamut = 4
    }

    /// <summary>Enumerating scanner commands to pass to the scanner system.</summary>
    public enum LantavoScannerCommand {
        /// <summary>Initializes the scanner (Init).</summary>
        InitScanner,

        /// <summary>Stops the scanner (Stop).</summary>
        StopScanner,

        /// <summary>Resets the scanner (Reset).</summary>
        ResetScanner,

        /// <summary>Updates/Sets the scanner information (Update).</summary>
        UpdateScanner,

        /// <summary>Manually perform a light normalization.</summary>
        LightNormalization,

        /// <summary>Requests the current status of the scanner.</summary>
        RequestStatus,

        /// <summary>Requests a low resolution image of the scanner.</summary>
        LowResRequest,

        /// <summary>The status request under the name the core uses.</summary>
        Status = RequestStatus
    }
}
