/*
 * Declares the data contract enumerations shared by the model, along with the small classes that
 * hold a page's colour space share and a placeholder page's status. Enums marked [Flags] are bit
 * sets whose members are combined with |. The other enums hold one value at a time. Names written
 * after the [EnumMember] values are aliases that reuse an existing number and have no [EnumMember]
 * of their own, so only the primary names belong to the data contract.
 * LantavoJobPagePlaceholderSetting keeps its state, error and message in backing fields. SetStatus
 * changes them together, and each change raises PropertyChanged.
 */
using System;
using System.Runtime.Serialization;

namespace De.Lantavo.Common.Model
{
    /// <summary>Processing statuses of job objects, combined as flags across a job.</summary>
    [Flags]
    [DataContract]
    public enum LantavoProcessingStatuses : long
    {
        /// <summary>
        /// Each status below takes one bit, so a job can hold several at once; for example Waiting
        /// | Paused is 4 | 8 = 12, and testing a bit with &amp; finds it regardless of the others.
        /// </summary>
        [EnumMember] Zero = 0,
        [EnumMember] Initial = 1L << 0,
        [EnumMember] Opened = 1L << 1,
        [EnumMember] Waiting = 1L << 2,
        [EnumMember] Paused = 1L << 3,
        [EnumMember] PauseAfterPageSet = 1L << 4,
        [EnumMember] DoNotPrint = 1L << 5,
        [EnumMember] Intermediate = 1L << 6,
        [EnumMember] WasIntermediate = 1L << 7,
        [EnumMember] Error = 1L << 8,
        [EnumMember] ReadingError = 1L << 9,
        [EnumMember] Deleted = 1L << 10,
        [EnumMember] Removed = 1L << 11,
        [EnumMember] Ready = 1L << 12,
        [EnumMember] SelectedImpressions = 1L << 13,
        [EnumMember] ResetInfoAvail = 1L << 14,
        [EnumMember] ObjectAborted = 1L << 15,
        [EnumMember] PendingVectorCalculation = 1L << 16,
        [EnumMember] PendingPreviewRenderAvailabilityDefault = 1L << 17,
        [EnumMember] PrintComplete = 1L << 18,
        [EnumMember] PrintCancelled = 1L << 19,
        [EnumMember] Print = 1L << 20,
        [EnumMember] CreateFailed = 1L << 21,
        [EnumMember] FinishedOk = 1L << 22,
        [EnumMember] FinishedWithErrors = 1L << 23,
        [EnumMember] FinishedShortened = 1L << 24,
        [EnumMember] FinishedAbortedByDaemon = 1L << 25,
        [EnumMember] FinishedCancelledByUser = 1L << 26,
        [EnumMember] FinishedEncrypted = 1L << 27,
        [EnumMember] FinishedErrorOpeningFile = 1L << 28,
        [EnumMember] NotYetStarted = 1L << 29,
        [EnumMember] Processing = 1L << 30,
        /// <summary>
        /// StartProcessing is bit 31. The long base type and the 1L shift are what make this and
        /// the bits after it fit: as an int, 1 &lt;&lt; 31 is negative and bits 32 and up do not
        /// exist.
        /// </summary>
        [EnumMember] StartProcessing = 1L << 31,
        /// <summary>
        /// From here on the bits only exist because the enum is a long, so any code that casts
        /// these statuses to int loses them.
        /// </summary>
        [EnumMember] WaitingForProcessing = 1L << 32,
        [EnumMember] TransferringFile = 1L << 33,
        [EnumMember] FileUploadFinished = 1L << 34,
        [EnumMember] ConversionSuccessNoUpload = 1L << 35,
        [EnumMember] ScanCancelled = 1L << 36,
        [EnumMember] JobWaiting = 1L << 37,
        [EnumMember] JobBad = 1L << 38,
        [EnumMember] RejectedByJobTicket = 1L << 39,
        [EnumMember] Treated = 1L << 40,
        /// <summary>
        /// Unfinished is the highest bit used, 1L &lt;&lt; 41. A new status needs a bit that is
        /// still free, no higher than 62 so that it stays positive.
        /// </summary>
        [EnumMember] Unfinished = 1L << 41,

        /// <summary>
        /// None is the empty set, the same as Zero. Canceled is the same bit as PrintCancelled, so
        /// a test for either name tests one bit.
        /// </summary>
        None = Zero, Canceled = PrintCancelled,
    }

    /// <summary>
    /// A plain (non-flag) choice; a value holds exactly one mode.
    /// </summary>
    [DataContract]
    public enum LantavoNestMode
    {
        [EnumMember] None = 0,
        [EnumMember] Single = 1,
        [EnumMember] SimpleBox = 2,
        [EnumMember] Nest = 3,
        [EnumMember] ShapeNestWithRotatedItems = 4,
        [EnumMember] NestNextToEachOther = 5,
        [EnumMember] Dense = 6,
        [EnumMember] Rip = 7,
        [EnumMember] UsePrintObjectSetting = 8,
        [EnumMember] NotSpecific = 9,

        /// <summary>
        /// Off and NestingOff equal None (0), and On and Nested equal Nest (3), so a stored 3 reads
        /// the same under all three names.
        /// </summary>
        Off = None, NestingOff = None,
        On = Nest, Nested = Nest,
    }

    [DataContract]
    public enum LantavoColorMode
    {
        /// <summary>
        /// None (0) is the value of an unset field; Auto (1) is an explicit choice.
        /// </summary>
        [EnumMember] None = 0,
        [EnumMember] Auto = 1,
        [EnumMember] Color = 2,
        [EnumMember] Grayscale = 3,
        [EnumMember] Black = 4,
        [EnumMember] FullColor = 5,
        [EnumMember] SameAsInput = 6,
        [EnumMember] AutoMonochrome = 7,
        [EnumMember] FourColor = 8,
        [EnumMember] CsaMonochrome = 9,
        [EnumMember] MonoLine = 10,
        [EnumMember] UserDefined = 11,
        [EnumMember] Unused = 12,

        /// <summary>
        /// Several spellings fall onto one value: Grey, Gray and GrayScale all equal Grayscale (3),
        /// and GrayScale differs from Grayscale only in case.
        /// </summary>
        Grey = Grayscale, Gray = Grayscale, GrayScale = Grayscale,
        Bilevel = Black, BlackWhite = Black, Monochrome = Black,
        Colored = Color, Rgb = Color, ProcessColor = FourColor,
        /// <summary>
        /// Unknown equals None (0), so an unknown mode and an unset one cannot be told apart.
        /// </summary>
        Automatic = Auto, Unknown = None,
    }

    [Flags]
    [DataContract]
    public enum LantavoColorDepths
    {
        [EnumMember] None = 0,
        [EnumMember] Bilevel = 1,
        [EnumMember] Grayscale = 2,
        [EnumMember] Color = 4,
        [EnumMember] Color16Bit = 8,
        /// <summary>
        /// All is 1 | 2 | 4 = 7. Color16Bit (8) is outside it, so testing All does not include
        /// 16-bit colour.
        /// </summary>
        [EnumMember] All = Bilevel | Grayscale | Color,

        /// <summary>
        /// Aliases for the bits above: Mono and Bw1Bit are 1, Gray and Color8Bit are 2, Color24Bit
        /// is 4.
        /// </summary>
        Mono = Bilevel, Bw1Bit = Bilevel,
        Gray = Grayscale, Color8Bit = Grayscale,
        Color24Bit = Color,
    }

    [Flags]
    [DataContract]
    public enum LantavoWaitingReasons
    {
        /// <summary>
        /// Flags, so a job can wait for several reasons at once; Confirmation | UserInput is 3.
        /// </summary>
        [EnumMember] None = 0,
        [EnumMember] Confirmation = 1,
        [EnumMember] UserInput = 2,
        [EnumMember] EngineFeatureManualDuplexActive = 4,
        [EnumMember] WastageJobMediaBad = 8,
        [EnumMember] WastageMediaTypeBad = 16,
        [EnumMember] WastageMediaSizeUnknown = 32,
    }

    /// <summary>State of a process; True/False/NonUnitary where a selection is aggregated.</summary>
    [DataContract]
    public enum LantavoProcessState
    {
        [EnumMember] None = 0,
        [EnumMember] Active = 1,
        [EnumMember] Stop = 2,
        [EnumMember] Mixed = 3,
        [EnumMember] Processable = 4,

        /// <summary>
        /// The aliases let the enum be read as a tri-state: True = Active (1), False = Stop (2),
        /// NonUnitary = Mixed (3). Processable (4) has no alias.
        /// </summary>
        Undefined = None, Run = Active, True = Active, False = Stop, NonUnitary = Mixed,
    }

    [DataContract]
    public enum LantavoFileType
    {
        [EnumMember] Independent = 0,
        [EnumMember] Pdf = 1,
        [EnumMember] Ps = 2,
        [EnumMember] Pcl = 3,
        [EnumMember] Raster = 4,
        [EnumMember] Vector = 5,
        [EnumMember] Tiff = 6,
        [EnumMember] Jpeg = 7,
        [EnumMember] Bitmap = 8,
        [EnumMember] Xps = 9,
        [EnumMember] Pwg = 10,
        [EnumMember] Flash = 11,
        [EnumMember] Aai = 12,
        [EnumMember] Placeholder = 13,
        [EnumMember] TiffTagEditorOutput = 14,
        /// <summary>
        /// TIFF_WRONGHEADER (15) is its own value, separate from Tiff (6).
        /// </summary>
        [EnumMember] TIFF_WRONGHEADER = 15,

        /// <summary>
        /// TIFF is the same value as Tiff (6), not a separate type.
        /// </summary>
        TIFF = Tiff,
    }

    [DataContract]
    public enum LantavoImageDataFormat
    {
        /// <summary>
        /// Undefined (0) is what an unset field holds.
        /// </summary>
        [EnumMember] Undefined = 0,
        [EnumMember] Raster = 1,
        [EnumMember] Vector = 2,
        [EnumMember] Mixed = 3,
    }



    /// <summary>Deflate levels; a value without a member is written as its number.</summary>
    [DataContract]
    public enum LantavoFileCompressionMethodDeflate
    {
        /// <summary>
        /// Deflate levels run from 1 (fastest) to 9 (smallest output); only 1, 6 and 9 have names
        /// here.
        /// </summary>
        [EnumMember] Fastest = 1,
        [EnumMember] Normal = 6,
        [EnumMember] Best = 9,
    }

    [DataContract]
    public enum LantavoEmailSendServerType
    {
        [EnumMember] None = 0,
        [EnumMember] POP3 = 1,
        [EnumMember] IMAP4 = 2,
    }

    [DataContract]
    /// <summary>Security of the mail connection; the zero value stands for "not set" and is invalid.</summary>
    public enum LantavoEmailSendConnectionSecurityType
    {
        /// <summary>
        /// Undefined (0) is what an unset field holds, while None (1) is the explicit choice of an
        /// unsecured connection, so the two must not be treated alike.
        /// </summary>
        [EnumMember] Undefined = 0,
        [EnumMember] None = 1,
        [EnumMember] SSL_TLS = 2,
        [EnumMember] TLS_if_available = 3,
    }

    [Flags]
    [DataContract]
    public enum LantavoColorantTypes
    {
        /// <summary>
        /// Flags, so a device can report several colorant kinds; Black | Cmyk is 3.
        /// </summary>
        [EnumMember] None = 0,
        [EnumMember] Black = 1,
        [EnumMember] Cmyk = 2,
        [EnumMember] LightInks = 4,
        [EnumMember] Spot = 8,
    }

    [DataContract]
    public enum LantavoColorantColor
    {
        /// <summary>
        /// Black is 0, so a default or unset colorant value reads as Black rather than as "none".
        /// </summary>
        [EnumMember] Black = 0,
        [EnumMember] Cyan = 1,
        [EnumMember] Magenta = 2,
        [EnumMember] Yellow = 3,
        [EnumMember] LightBlack = 4,
        [EnumMember] ExtraLightBlack = 5,
        [EnumMember] Red = 6,
        [EnumMember] Green = 7,
        [EnumMember] Blue = 8,
    }

    [DataContract]
    public enum LantavoColorManagementColorSpace
    {
        [EnumMember] Input = 0,
        [EnumMember] Rgb = 1,
        [EnumMember] Cmyk = 2,
        [EnumMember] CmykExtended = 3,
        [EnumMember] Lab = 4,
        [EnumMember] Grey = 5,
        [EnumMember] Color = 6,
        [EnumMember] ColorAdjusted = 7,
        [EnumMember] Iso_12647_7 = 8,
        [EnumMember] Manual = 9,
    }

    [DataContract]
    public enum LantavoPostscriptDitherModeEx
    {
        /// <summary>
        /// Default (0) and NONE (1) are different values, so a default setting is not the same as
        /// dithering switched off.
        /// </summary>
        [EnumMember] Default = 0,
        [EnumMember] NONE = 1,
        [EnumMember] BAYER = 2,
        [EnumMember] IBS = 3,
        [EnumMember] DITHER_4X4 = 4,
        [EnumMember] DITHER_8X8 = 5,
        [EnumMember] DITHER_16X16 = 6,
        [EnumMember] DITHER_32X32 = 7,
        [EnumMember] ORDERED_DITHER_FOR_HALFTONE = 8,
    }

    [DataContract]
    public enum LantavoRenderingIntent
    {
        /// <summary>
        /// Besides None (0), the four ICC rendering intents.
        /// </summary>
        [EnumMember] None = 0,
        [EnumMember] Perceptual = 1,
        [EnumMember] Relative = 2,
        [EnumMember] Saturation = 3,
        [EnumMember] Absolute = 4,
    }

    [DataContract]
    public enum LantavoMediaSizeGroup
    {
        [EnumMember] None = 0,
        [EnumMember] Standard = 1,
    }

    [DataContract]
    public enum LantavoPaperOrder
    {
        /// <summary>
        /// NotSelected (0) is the default of an unset field.
        /// </summary>
        [EnumMember] NotSelected = 0,
        [EnumMember] SelectedForEachFileAlwaysOnTop = 1,
        [EnumMember] SelectedForNextFileThanStacked = 2,
    }

    [DataContract]
    public enum LantavoSeparatorSheetHeightMode
    {
        /// <summary>
        /// Fixed (0) is the default.
        /// </summary>
        [EnumMember] Fixed = 0,
        [EnumMember] SnapWithLine = 1,
    }

    [DataContract]
    public enum LantavoStampScaleMode
    {
        [EnumMember] None = 0,
        [EnumMember] ScaleStamps = 1,
        [EnumMember] KeepStampSize = 2,
    }

    /// <summary>Horizontal anchor of an output on a roll.</summary>
    [DataContract]
    public enum LantavoAnchorRoll
    {
        /// <summary>
        /// Undefined (0) is the default; the aliases None and Unknown share that value.
        /// </summary>
        [EnumMember] Undefined = 0,
        [EnumMember] Left = 1,
        [EnumMember] Center = 2,
        [EnumMember] Right = 3,
        /// <summary>
        /// NorthEast (4) and SouthEast (5) are numbered within this enum and do not match
        /// LantavoAnchorPage, where NorthEast is 3 and SouthEast is 9.
        /// </summary>
        [EnumMember] NorthEast = 4,
        [EnumMember] SouthEast = 5,

        None = Undefined, Unknown = Undefined, Middle = Center,
    }

    [DataContract]
    public enum LantavoFeederType
    {
        [EnumMember] Unknown = 0,
        [EnumMember] Auto = 1,
        [EnumMember] Roll = 2,
        [EnumMember] CutSheet = 3,
        [EnumMember] Manual = 4,
        [EnumMember] Mixed = 5,
        [EnumMember] Folding = 6,
        [EnumMember] EdgeMarker = 7,
        [EnumMember] FeederSlot1 = 8,

        /// <summary>
        /// Automatic, FeederAutoSelect and DeviceDefault are all Auto (1), so these three names
        /// cannot be told apart once stored.
        /// </summary>
        Automatic = Auto, FeederAutoSelect = Auto, DeviceDefault = Auto,
        /// <summary>
        /// PrimaryRoll and MediaFeeder equal Roll (2); SheetFeeder equals CutSheet (3);
        /// ManualFeeder equals Manual (4).
        /// </summary>
        PrimaryRoll = Roll, MediaFeeder = Roll,
        SheetFeeder = CutSheet,
        ManualFeeder = Manual,
    }

    /// <summary>What CopyContentFrom copies.</summary>
    [DataContract]
    public enum LantavoCopyContentMode
    {
        /// <summary>
        /// All (0) is the default, so an unset mode copies everything.
        /// </summary>
        [EnumMember] All = 0,
        [EnumMember] AllExceptAccounting = 1,
        [EnumMember] Template = 2,
        [EnumMember] DuringJobReconstruction = 3,
        [EnumMember] WithoutJobPages = 4,

        /// <summary>
        /// Full and WithJobPages are the same as All (0), the counterpart of WithoutJobPages (4).
        /// </summary>
        Full = All, WithJobPages = All,
    }

    [DataContract]
    public enum LantavoFoldingPresetIconKey
    {
        [EnumMember] Default = 0,
    }

    [DataContract]
    public enum LantavoOutputFileTypeIconKey
    {
        [EnumMember] Unknown = 0,
        [EnumMember] Tiff = 1,
        [EnumMember] Jpeg = 2,
        [EnumMember] Pdf = 3,
        [EnumMember] Png = 4,
        [EnumMember] Xps = 5,
        [EnumMember] Xml = 6,
    }

    /// <summary>How a value marked "confirm on submission" is compared.</summary>
    [DataContract]
    public enum ConfirmOnSubmissionHandling
    {
        [EnumMember] None = 0,
        [EnumMember] Equality = 1,
    }
}

namespace De.Lantavo.Common.Model
{
    [DataContract]
    public enum LantavoPendingJobPriority
    {
        /// <summary>
        /// Low is 0, so an unset priority is Low, not Normal.
        /// </summary>
        [EnumMember] Low = 0,
        [EnumMember] Normal = 1,
        [EnumMember] High = 2,
    }

    /// <summary>Order in which the objects of a job are printed.</summary>
    [DataContract]
    public enum LantavoJobOrdering
    {
        /// <summary>
        /// FileNameAndPageNumber (0) is the ordering of an unset field.
        /// </summary>
        [EnumMember] FileNameAndPageNumber = 0,
        [EnumMember] FifoTopUp = 1,
        [EnumMember] FifoBottomUp = 2,
        [EnumMember] LifoTopUp = 3,
        [EnumMember] LifoBottomUp = 4,
    }

    [DataContract]
    public enum LantavoAutoRotation
    {
        /// <summary>
        /// None (0) is the default.
        /// </summary>
        [EnumMember] None = 0,
        [EnumMember] FastPrint = 1,
        [EnumMember] SavePaper = 2,
    }
}

namespace De.Lantavo.Common.Model
{
    /// <summary>An anchor point on a page (a 3x3 grid), with the compass names callers also use.</summary>
    [DataContract]
    public enum LantavoAnchorPage
    {
        /// <summary>
        /// The grid is numbered row by row from the top left: row r (top is 0) and column c (left
        /// is 0) give 1 + 3r + c, so BottomMiddle is 1 + 3·2 + 1 = 8.
        /// </summary>
        [EnumMember] Undefined = 0,
        [EnumMember] TopLeft = 1,
        [EnumMember] TopMiddle = 2,
        [EnumMember] TopRight = 3,
        [EnumMember] MiddleLeft = 4,
        [EnumMember] MiddleMiddle = 5,
        [EnumMember] MiddleRight = 6,
        [EnumMember] BottomLeft = 7,
        [EnumMember] BottomMiddle = 8,
        [EnumMember] BottomRight = 9,

        /// <summary>
        /// Undefined (0) is also reachable as None and Unknown.
        /// </summary>
        None = Undefined, Unknown = Undefined,
        TopCenter = TopMiddle, CenterLeft = MiddleLeft, CenterRight = MiddleRight, BottomCenter = BottomMiddle,
        /// <summary>
        /// Compass names put north at the top and west at the left. Single-edge names mean the
        /// middle of that edge, not a corner: Top is TopMiddle (2) and Left is MiddleLeft (4).
        /// Center is the middle cell, 5.
        /// </summary>
        NorthWest = TopLeft, North = TopMiddle, Top = TopMiddle, NorthEast = TopRight,
        West = MiddleLeft, Left = MiddleLeft, Center = MiddleMiddle, East = MiddleRight, Right = MiddleRight,
        SouthWest = BottomLeft, South = BottomMiddle, Bottom = BottomMiddle, SouthEast = BottomRight,
    }
}

namespace De.Lantavo.Common.Model
{
    /// <summary>Where printed output leaves the printer.</summary>
    [Flags]
    [DataContract]
    public enum LantavoExitTrayLocation
    {
        /// <summary>
        /// Flags, so several trays can be named at once; Top | Rear is 1 | 4 = 5.
        /// </summary>
        [EnumMember] None = 0,
        [EnumMember] Top = 1,
        [EnumMember] Front = 2,
        [EnumMember] Rear = 4,
        [EnumMember] Folder = 8,
    }
}

namespace De.Lantavo.Common.Model
{
    /// <summary>How far a file added to a job is prepared (transferred and converted).</summary>
    [Flags]
    [DataContract]
    public enum LantavoPreparationStatuses
    {
        /// <summary>
        /// Flags, so a file can be in more than one step at once, e.g. Downloading | Converting =
        /// 5.
        /// </summary>
        [EnumMember] None = 0,
        [EnumMember] Downloading = 1,
        [EnumMember] Uploading = 2,
        [EnumMember] Converting = 4,
        [EnumMember] Prepared = 8,
        /// <summary>
        /// The error takes bit 32 (1 &lt;&lt; 5), away from the progress bits, so it can be tested
        /// with &amp; while other bits are set.
        /// </summary>
        [EnumMember] Error_FileCorrupt = 32,

        /// <summary>The job items controller marks a prepared file Finished, job handlers wait for Prepared: one state.</summary>
        Finished = Prepared,
    }

    /// <summary>Which component names a placeholder page.</summary>
    [DataContract]
    public enum PagePrefix
    {
        [EnumMember] None = 0,
        [EnumMember] ClientComponent = 1,
        [EnumMember] ServerComponent = 2,
    }

    /// <summary>Colour space of a page.</summary>
    [DataContract]
    public enum LantavoColorSpace
    {
        /// <summary>
        /// Unknown (0) is the value of an unset field.
        /// </summary>
        [EnumMember] Unknown = 0,
        [EnumMember] Monochrome = 1,
        [EnumMember] Gray = 2,
        [EnumMember] Black = 3,
        [EnumMember] RGB = 4,
        [EnumMember] CMY = 5,
        [EnumMember] CMYK = 6,
    }

    /// <summary>A colour space used on a page, with its share of the page.</summary>
    [DataContract]
    public class LantavoColorSpaceInfo
    {
        [DataMember] public LantavoColorSpace ColorSpace { get; set; }
        [DataMember] public double Coverage { get; set; }
    }

    /// <summary>What a placeholder page (a page standing for a file still being prepared) waits for.</summary>
    [DataContract]
    public class LantavoJobPagePlaceholderSetting : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the three properties that raise PropertyChanged. FileIndex and
        /// FilePath are auto-properties and raise nothing.
        /// </summary>
        private LantavoPlaceholderState _state;
        private LantavoPlaceholderError _error;
        private string _message;

        /// <summary>The index of the file the page stands for; -1 while none.</summary>
        [DataMember] public int FileIndex { get; set; } = -1;
        [DataMember] public string FilePath { get; set; }
        /// <summary>
        /// The setters are private, so outside this class the values change through SetStatus;
        /// deserialization also fills them.
        /// </summary>
        [DataMember] public LantavoPlaceholderState State { get => _state; private set { _state = value; OnPropertyChanged(nameof(State)); } }
        [DataMember] public LantavoPlaceholderError Error { get => _error; private set { _error = value; OnPropertyChanged(nameof(Error)); } }
        [DataMember] public string Message { get => _message; private set { _message = value; OnPropertyChanged(nameof(Message)); } }

        /// <summary>
        /// Assigns in the order State, Error, Message. Each setter raises PropertyChanged even when
        /// the value is unchanged, so one call raises three events, and a handler reacting to State
        /// still sees the old Error and Message.
        /// </summary>
        public void SetStatus(LantavoPlaceholderState state, LantavoPlaceholderError error, string message)
        {
            State = state;
            Error = error;
            Message = message;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The null-conditional Invoke does nothing when no handler is subscribed.
        /// </summary>
        private void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }
}
