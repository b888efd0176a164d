using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

using De.Lantavo.Common;


namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// This class holds all the parameters that are required
    /// to organize the printing process of an 
    /// printing software tool instance PDF or a single PS playout page.
    /// </summary>
    [DataContract(IsReference = true), KnownType(typeof(LantavoPrintTask)), KnownType(typeof(LantavoPrintObjectCoreDetail))]
    public class LantavoPrintObject : INotifyPropertyChanged, ILantavoChecksForSameDitheredFile
    {
        #region Constructors

        /// <summary>
        /// DataContract deserialization runs neither this constructor nor the field initializers.
        /// These defaults and the non-null settings objects therefore hold only for instances built
        /// in code.
        /// </summary>
        public LantavoPrintObject()
        {
            // Both setters are private, so callers fill these instances rather than replace them.
            AuxiliaryFileFingerprints = new List<string>();
            AccountingFields = new Dictionary<string, string>();
            // These defaults differ from the type defaults: MediaSizeId starts at -1, and both
            // scale factors start at 1 instead of 0.
            MediaSizeId = -1;
            AdditionalScaleFactorX = 1;
            AdditionalScaleFactorY = 1;

            // Field initializers run before the constructor body, so _printQualitySetting already
            // holds its fresh instance here.
            PrintQualitySetting.CreateFilters();
        }

        #endregion Constructors

        #region Persistant Properties
        /// <summary>Identifies this object in the database.
        /// </summary>
        /// <remarks>This is part of the persistable data model.</remarks> 
        [DataMember]
        public virtual long Id { get; set; }

        /// <summary>
        /// The ID of the print ticket (printer template) to be used for this print object.
        /// </summary>
        /// <remarks>This is part of the persistable data model.</remarks> 
        [DataMember]
        public virtual long PrinterTemplateId { get; set; }
        /// <summary>Identifies the file containing the printable content of this object.  
        /// </summary>
        /// <remarks>This is part of the persistable data model.</remarks>
        [DataMember]
        public virtual string PrintFileFingerprint { get; set; }

        /// <summary>
        /// The name of the PDF file the Print_Object refers to.
        /// </summary>
        /// <remarks>This is part of the persistable data model.</remarks>
        [DataMember]
        public virtual string OriginalFileName { get; set; }

        /// <summary>
        /// How to mirror the printing a job.
        /// </summary>
        /// <remarks>This is part of the persistable data model.</remarks>
        [DataMember]
        public LantavoMirroring Mirroring
        {
            // The enum is stored as a plain int and the casts do no validation. Any integer
            // round-trips, including values with no named member.
            get { return (LantavoMirroring)Mirroring_LantavoMirroring; }
            set { Mirroring_LantavoMirroring = (int)value; }
        }
        /// <summary>
        /// This is private and has no DataMember, so only the enum-typed property takes part in
        /// serialization.
        /// </summary>
        private int Mirroring_LantavoMirroring { set; get; }

        /// <summary>
        /// A string that represents the job title that is indicated on the user interface.
        /// </summary>
        /// <remarks>This is part of the persistable data model.</remarks>
        [DataMember]
        public virtual string JobTitle { get; set; }

        /// <summary>
        /// String that represents the owner of the PDF i.e. the person that printed it in the
        /// first place.
        /// </summary>
        /// <remarks>This is part of the persistable data model.</remarks>
        [DataMember]
        public virtual string JobOwner { get; set; }

        /// <summary>
        /// How much a printing process scales a certain print object.
        /// </summary>
        /// <remarks>This is part of the printable data model.</remarks>
        [DataMember]
        public virtual double Scaling { get; set; }

        #region Properties from MIS
        /// <summary>
        /// The type of the image data format.
        /// </summary>
        /// <remarks>This is part of the persistable data model.</remarks>
        [DataMember]
        public LantavoImageDataFormat ImageDataFormat
        {
            get { return (LantavoImageDataFormat)ImageDataFormat_LantavoImageDataFormat; }
            set { ImageDataFormat_LantavoImageDataFormat = (int)value; }
        }
        private int ImageDataFormat_LantavoImageDataFormat { set; get; }

        /// <summary>
        /// What File Type this object is.
        /// </summary>
        /// <remarks>This is part of the persistable data model.</remarks>
        [DataMember]
        public LantavoFileType FileType
        {
            get { return (LantavoFileType)FileType_LantavoFileType; }
            set { FileType_LantavoFileType = (int)value; }
        }
        private int FileType_LantavoFileType { get; set; }
        #endregion

        #region Properties for Printing and Scanning

        /// <summary>
        /// The rotation of the print panel.
        /// Do not use for GUI editing, use AddRotation instead.
        /// </summary>
        /// <remarks>This is part of the persistable data model.</remarks>
        [DataMember]
        public LantavoRotation EffectiveRotation
        {
            // The setter takes any value as it is. AddRotation is what reduces a combined angle to
            // one of the four quarter turns.
            get { return (LantavoRotation)EffectiveRotation_LantavoRotation; }
            set { EffectiveRotation_LantavoRotation = (int)value; }
        }
        private int EffectiveRotation_LantavoRotation { get; set; }

        /// <summary>
        /// The set number of this printing obect. PDFs with n sets are to be printed n times,
        /// after the n copies of each PDF have been printed consecutively.
        /// </summary>
        /// <remarks>This is part of the persistable data model.</remarks>
        [DataMember]
        public virtual int SetNumber { get; set; }

        /// <summary>
        /// The copy number of this print object. PDF is to be printed n times consecutively.
        /// </summary>
        /// <remarks>This is part of the persistable data model.</remarks>
        [DataMember]
        public virtual int CopyNumber { get; set; }

        /// <summary>
        /// The roll anchor type of the file. Chosen during the preparation. Center means, that
        /// the page will be centered on the roll.
        /// </summary>
        /// <remarks>This is part of the persistable data model.</remarks>
        [DataMember]
        public LantavoAnchorRoll AnchorRoll
        {
            get { return (LantavoAnchorRoll)AnchorRoll_LantavoAnchorRoll; }
            set { AnchorRoll_LantavoAnchorRoll = (int)value; }
        }
        private int AnchorRoll_LantavoAnchorRoll { get; set; }

        /// <summary>
        /// Value of <see cref="ExitTray"/> if no explicit tray has been requested.
        /// </summary>
        public const int UndefinedExitTray = -1;

        /// <summary>
        /// The index of the exit tray to be used.
        /// UndefinedExitTray if no explicit tray has been requested.
        /// </summary>
        /// <remarks>This is part of the persistable data model.</remarks>
        [DataMember]
        public virtual int ExitTray { get; set; }

        /// <summary>
        /// Value of <see cref="FoldingProgram"/> if none has been determined.
        /// </summary>
        public const int UndefinedFoldingProgram = -1;

        /// <summary>
        /// Set by workflow.exe: Which folding program has actually been determined. 0..511, or UndefinedFoldingProgram.
        /// </summary>
        [DataMember]
        public virtual int FoldingProgram { get; set; }

        /// <summary>
        /// Value of <see cref="DelayForNextPage"/> if no delay has been determined.
        /// </summary>
        public const int UndefinedDelayForNextPage = -1;

        /// <summary>
        /// Set by workflow.exe: Keep delay time after printing this page
        /// because the sheet has to be finished elsewhere first (duplex stamping).
        /// In milliseconds.
        /// </summary>
        [DataMember]
        public virtual int DelayForNextPage { get; set; }

        /// <summary>
        /// Value of <see cref="ImageEnhancement"/> if no preset has been determined.
        /// </summary>
        public const int UndefinedImageEnhancement = -1;

        /// <summary>
        /// Set by workflow.exe: Contrast and brightness and sharpness printer presets to be used.
        /// </summary>
        [DataMember]
        public virtual int ImageEnhancement { get; set; }

        /// <summary>
        /// Rectangle containing printable content, relative to
        /// top left corner of a print panel.
        /// </summary>
        /// <remarks>This is part of the persistable data model.</remarks>
        private LantavoMillimeterRectangle _areaRectangle = new LantavoMillimeterRectangle();
        /// <summary>
        /// The setter accepts null. SizeForNesting and similar readers then throw
        /// NullReferenceException.
        /// </summary>
        [DataMember]
        public virtual LantavoMillimeterRectangle AreaRectangle
        {
            get { return _areaRectangle; }
            set { _areaRectangle = value; }
        }

        /// <summary>
        /// Rectangle enclosing (the PDF or playout page as-is),
        /// plus its invisible bounding box (if any).
        /// </summary>
        private LantavoMillimeterRectangle _panelRectangle = new LantavoMillimeterRectangle();
        [DataMember]
        public virtual LantavoMillimeterRectangle PanelRectangle
        {
            get { return _panelRectangle; }
            set { _panelRectangle = value; }
        }
        #endregion

        #region Properties for special printing effects

        /// <summary>
        /// Settings for HPGL print files specifying how to handle grayscale, dithered and thin lined objects.
        /// </summary>
        private LantavoHpglSetting _hpglSetting = new LantavoHpglSetting();
        /// <remarks>This is part of the persistable data model.</remarks>
        [DataMember]
        public virtual LantavoHpglSetting HpglSetting
        {
            get { return _hpglSetting; }
            set { _hpglSetting = value; }
        }

        /// <remarks>This is part of the persistable data model.</remarks>
        private LantavoStampSetting _stamp = new LantavoStampSetting();

        [DataMember]
        public virtual LantavoStampSetting Stamp
        {
            get { return _stamp; }
            set { _stamp = value; }
        }

        /// <remarks>This is part of the persistable data model.</remarks>
        private LantavoMillimeterPosition _printPosition = new LantavoMillimeterPosition();
        [DataMember]
        public virtual LantavoMillimeterPosition PrintPosition
        {
            get { return _printPosition; }
            set { _printPosition = value; }
        }


        #endregion

        #region Change (General) Printing Data


        /// <remarks>This is part of the persistable data model.</remarks>
        private LantavoMediaPrintModeVersionPath _mediaPrintModeVersionPath = new LantavoMediaPrintModeVersionPath();
        [DataMember]
        public virtual LantavoMediaPrintModeVersionPath MediaPrintModeVersionPath
        {
            get { return _mediaPrintModeVersionPath; }
            set { _mediaPrintModeVersionPath = value; }
        }

        /// <remarks>This is part of the persistable data model.</remarks>
        private LantavoMillimeterBorder _whiteBorder = new LantavoMillimeterBorder();
        [DataMember]
        public virtual LantavoMillimeterBorder WhiteBorder
        {
            get { return _whiteBorder; }
            set { _whiteBorder = value; }
        }


        /// <remarks>This is part of the persistable data model.</remarks>
        private LantavoPrintQualitySetting _printQualitySetting = new LantavoPrintQualitySetting();
        /// <summary>
        /// The color mode, resolution, linearization selection and colorant name
        /// 
        /// </summary>
        [DataMember]
        public virtual LantavoPrintQualitySetting PrintQualitySetting
        {
            get { return _printQualitySetting; }
            set { _printQualitySetting = value; }
        }

        /// <summary>
        /// Specifies grayscale and dithering effects.
        /// </summary>
        /// <remarks>This is part of the persistable data model.</remarks>
        private LantavoPsSetting _psSetting = new LantavoPsSetting();
        [DataMember]
        public virtual LantavoPsSetting PsSetting
        {
            get { return _psSetting; }
            set { _psSetting = value; }
        }

        // PDF-specific but no point in deriving a subclass for this.
        public bool IsMonochrome
        {
            // Any mode other than Color counts as monochrome, including any color mode added
            // later. This throws NullReferenceException if PrintQualitySetting was set to null.
            get { return PrintQualitySetting.ColorMode != LantavoColorMode.Color; }
        }

        // place holder for PDF-specific but no point in deriving a subclass for this.
        [DataMember]
        public bool UseSpecialDemoStamp { get; set; }

        #endregion 
        #endregion
        #region Properties for Printer Management System

        #region Change Status
        /// <summary>
        /// The current status of a print object.
        /// </summary>
        private LantavoProcessingStatuses _status;
        /// <summary>
        /// The event is raised only on an actual change, and only after the field holds the new
        /// value, so handlers read the new value back.
        /// </summary>
        [DataMember]
        public LantavoProcessingStatuses Status
        {
            get { return _status; }
            set
            {
                if (_status != value)
                {
                    _status = value;
                    // Handlers match on this constant, so a rename of the property must update
                    // StatusPropertyName too.
                    OnPropertyChanged(StatusPropertyName);
                }
            }
        }
        /// <summary>
        /// The name of the <see cref="Status"/>.
        /// 
        /// A property notification argument for the
        /// <see cref="Status"/>.
        /// </summary>
        public const string StatusPropertyName = "Status";
        /// <summary>
        /// The timestamp of the print object reaching any finished state. If not yet reached, null.
        /// </summary>
        private DateTime? _finishedAt;
        [DataMember]
        public DateTime? FinishedAt
        {
            get { return _finishedAt; }
            set
            {
                // This is a lifted comparison. Null against null is equal and raises nothing,
                // while null against a timestamp counts as a change.
                if (_finishedAt != value)
                {
                    _finishedAt = value;
                    OnPropertyChanged(FinishedAtPropertyName);
                }
            }
        }
        /// <summary>
        /// The name of the <see cref="FinishedAt"/>.
        /// 
        /// A property notification argument for the
        /// <see cref="FinishedAt"/>.
        /// </summary>
        public const string FinishedAtPropertyName = "FinishedAt";
        /// <summary>
        /// How much of the print object has been processed. 0..1.
        /// </summary>
        private double _progress = 0.0;
        /// <remarks>Not persisted to the database.</remarks>
        public double Progress
        {
            // There is no DataMember, so progress is not serialized and a deserialized copy
            // reports 0.
            get { return _progress; }
            set
            {
                // This is an exact double comparison. Assigning NaN raises the event every time,
                // because NaN never equals itself.
                if (_progress != value)
                {
                    _progress = value;
                    OnPropertyChanged(ProgressPropertyName);
                }
            }
        }
        /// <summary>
        /// The name of the <see cref="Progress"/>.
        /// 
        /// A property notification argument for the
        /// <see cref="Progress"/>.
        /// </summary>
        public const string ProgressPropertyName = "Progress";
        private LantavoCostTrackingData _costTrackingData;
        [DataMember]
        public LantavoCostTrackingData CostTrackingData
        {
            get { return _costTrackingData; }
            set
            {
                // The values are compared by reference, so a distinct but equal instance still
                // counts as a change and raises the event.
                if (!ReferenceEquals(_costTrackingData, value))
                {
                    _costTrackingData = value;
                    OnPropertyChanged(CostTrackingDataPropertyName);
                }
            }
        }
        public const string CostTrackingDataPropertyName = "CostTrackingData";
        #endregion Change Status



        /// <summary>
        /// A measure to order print objects in a job.
        /// </summary>
        public double JobRank { get; set; }

        /// <summary>
        /// The ID of the print job this object is a part of. Part of the persistable
        /// data model.
        /// Print jobs is a collection of print objects, and normally printed together.
        /// </summary>
        /// <remarks>This is part of the persistable data model.</remarks>
        [DataMember]
        public long JobId { get; set; }

        /// <summary>
        /// Well-known constant value for <code>JobId</code>
        /// (LantavoPrintObject or alike) to represent an absent value.
        /// Part of the persistable data model.
        /// </summary>
        /// <remarks>Ditto.</remarks>
        public const long NonUnitaryJobId = -1;

        [DataMember]
        public LantavoFilterChain ScanToFileFilterChain { get; set; }

        /// <summary>
        /// If the printed file should be an inked area.
        /// </summary>
        [DataMember]
        public bool IsInkedArea { get; set; }

        /// <summary>
        /// Settings for printing process; grayscale vs. color, media type, resolution ...
        /// </summary>
        [DataMember]
        public LantavoPrintSetting PrintSetting { get; set; }

        /// <summary>
        /// The JobPanelId (1-based) of the next panel to be printed, according to the MIS.
        /// Shall match the actual output order, barring printer pushing/outbowing (but see <acronym>LANTAVO-3751</acronym>).
        /// In the case of duplex, the page order of the second sides of each sheet will again match this sequence,
        /// so that a finisher will see a correct order.
        /// This is used to match filed-out result PDFs to Cut Marks OP's panel ID (these include N_P_L_S).
        /// </summary>
        [DataMember]
        public int PrintRelatedPageIndex { get; set; }
        /// <summary>
        /// If <c>True</c>, the printer will crop the media output.
        /// </summary>
        [DataMember]
        public bool DoCropOnPrinterMargins { get; set; }

        /// <summary>
        /// White border added to the print media output, in mm.
        /// These add up on top of physical printer margins.
        /// </summary>
        [DataMember]
        public LantavoMillimeterBorderPlain PrinterBorder { get; set; }

        #endregion

        #region Hints to Internal Background Processes

        /// <summary>
        /// The printer, as expected by the scheduler. Updated on job assignment.
        /// </summary>
        [DataMember]
        public string PrinterHint { get; set; }
        /// <summary>
        /// The scanner, as expected by the Auto-QC mechanism.
        /// </summary>
        [DataMember]
        public string ScannerHint { get; set; }
        /// <summary>
        /// The color management setting, as expected by the printing managers/operators.
        /// </summary>
        [DataMember]
        public string ColorManagementHint { get; set; }
        /// <summary>
        /// Ditto: As swallowed by the Auto-QC mechanism.
        /// </summary>
        [DataMember]
        public string ProgramNameHint { get; set; }
        /// <summary>
        /// Ditto: As swallowed by the Auto-QC mechanism.
        /// </summary>
        [DataMember]
        public string ProgramVersionHint { get; set; }
        /// <summary>
        /// As swallowed by the Auto-QC mechanism.
        /// Typically the <code>UserUnit</code> of the print object.
        /// </summary>
        [DataMember]
        public string SourceDpiHint { get; set; }
        /// <summary>
        /// Ditto: As swallowed by the Auto-QC mechanism.
        /// Typically about 600 dpi.
        /// </summary>
        [DataMember]
        public string OutputDpiHint { get; set; }
        /// <summary>
        /// Ditto: As swallowed by the Auto-QC mechanism.
        /// Passthrough <code>/\{YES|NO\}/</code>.
        /// </summary>
        [DataMember]
        public string FilterHint { get; set; }
        /// <summary>
        /// Ditto: A key indicating the respective printer driver's file-specific print preset.
        /// </summary>
        [DataMember]
        public string FileSpecificPresetHint { get; set; }
        /// <summary>
        /// Ditto: As swallowed by the Auto-QC mechanism.
        /// Scale factor recorded in the PDF, default <code>1</code>.
        /// </summary>
        [DataMember]
        public string ScaleHint { get; set; }
        /// <summary>
        /// The workstation, as expected by the Printing software and the WIP barcode (tray routing at job end).
        /// Also, determines the application color management site for ProRes panels.
        /// </summary>
        [DataMember]
        public string WorkstationHint { get; set; }
        /// <summary>
        /// The batch number, as expected by the WIP barcode (tray routing at job end).
        /// </summary>
        [DataMember]
        public string JobNumberHint { get; set; }
        /// <summary>
        /// The creator, as expected by the WIP barcode (tray routing at job end).
        /// </summary>
        [DataMember]
        public string JobOwnerHint { get; set; }
        /// <summary>
        /// The reference, as expected by the WIP barcode and the Auto-QC mechanism.
        /// </summary>
        [DataMember]
        public string AccountingHint { get; set; }
        /// <summary>
        /// The PageSet copy number, as expected by the WIP barcode (tray routing at job end).
        /// Not the PDF/job copy number.
        /// </summary>
        [DataMember]
        public string PageSetCopyNumberHint { get; set; }
        /// <summary>
        /// Ditto: As swallowed by the Auto-QC mechanism.
        /// </summary>
        [DataMember] // needed for Xml Batch Serialization
        public string JobTitleHint { get; set; }
        /// <summary>
        /// The file's own name, as expected by the Auto-QC mechanism.
        /// </summary>
        [DataMember] // needed for Xml Batch Serialization
        public string FileNameHint { get; set; }
        /// <summary>
        /// Set by workflow.exe: The actual <code>.icm</code> file that we extracted from the PDF.
        /// This is only used by the tree tracker, to ease auditing applications.
        /// </summary>
        public string ExtractedIccProfileFileName { get; set; }
        /// <summary>
        /// Set by PPS: Determines the application color management site for ProRes panels.
        /// </summary>
        [DataMember]
        public LantavoPrintQualitySetting EffectivePrintQualitySetting { get; set; }
        /// <summary>
        /// Set by workflow.exe: PDF page print order (<code>default, odd-even, even-odd</code>)
        /// in terms of odd/even numbered target roll positions.
        /// It is the one PPS would use to output finished pages in order.
        /// </summary>
        public LantavoPaperOrder ExitPaperOrder { get; set; }

        #endregion

        /// <summary>
        /// Convenience method to add a new rotation to an existing
        /// one. Copes with rotation modulo 2×PI, internally.
        /// </summary>
        /// <param name="rotation">The angle to add to the existing one.</param>
        public void AddRotation(LantavoRotation rotation)
        {
            // This adds both rotations in degrees. Any enum value outside the three listed cases,
            // such as NoRotation, contributes 0.
            int angleModuloPI = 0;
            switch (rotation)
            {
                case LantavoRotation.Rotation90:
                    angleModuloPI += 90;
                    break;

                case LantavoRotation.Rotation180:
                    angleModuloPI += 180;
                    break;

                case LantavoRotation.Rotation270:
                    angleModuloPI += 270;
                    break;
            }

            switch (EffectiveRotation)
            {
                case LantavoRotation.Rotation90:
                    angleModuloPI += 90;
                    break;

                case LantavoRotation.Rotation180:
                    angleModuloPI += 180;
                    break;

                case LantavoRotation.Rotation270:
                    angleModuloPI += 270;
                    break;
            }

            // The sum is at most 540 and is reduced modulo 360. Example: a current Rotation270
            // plus an added Rotation180 gives 450, which becomes 90 and yields Rotation90.
            angleModuloPI %= 2 * 180;

            // After the modulo the value is always 0, 90, 180 or 270, so exactly one case matches.
            switch (angleModuloPI)
            {
                case 0:
                    EffectiveRotation = LantavoRotation.NoRotation;
                    break;

                case 90:
                    EffectiveRotation = LantavoRotation.Rotation90;
                    break;

                case 180:
                    EffectiveRotation = LantavoRotation.Rotation180;
                    break;

                case 270:
                    EffectiveRotation = LantavoRotation.Rotation270;
                    break;
            }
        }


        /// <summary>
        /// Convenience method to get the current print resolution.
        /// </summary>
        public LantavoResolution PrintResolution
        {
            get
            {
                // This builds a new value on every read. It throws NullReferenceException if
                // MediaPrintModeVersionPath or its PrintModeVersion is null.
                return new LantavoResolution(MediaPrintModeVersionPath.PrintModeVersion.ResolutionX, MediaPrintModeVersionPath.PrintModeVersion.ResolutionY);
            }
        }


        /// <summary>
        /// This is the footprint of the panel plus its white border, in the orientation it takes
        /// after EffectiveRotation.
        /// </summary>
        public LantavoMillimeterSize SizeForNesting
        {
            get
            {
                double printTaskWidth, printTaskHeight;

                // A quarter turn swaps panel width and height, while the borders are added in the
                // rotated frame. Example: a 210 x 297 panel at Rotation90 with left and right
                // borders of 5 and top and bottom borders of 10 gives 307 x 230.
                if (EffectiveRotation == LantavoRotation.Rotation90 || EffectiveRotation == LantavoRotation.Rotation270)
                {
                    printTaskWidth = PanelRectangle.Size.Height + WhiteBorder.Left + WhiteBorder.Right;
                    printTaskHeight = PanelRectangle.Size.Width + WhiteBorder.Top + WhiteBorder.Bottom;
                }
                else
                {
                    printTaskWidth = PanelRectangle.Size.Width + WhiteBorder.Left + WhiteBorder.Right;
                    printTaskHeight = PanelRectangle.Size.Height + WhiteBorder.Top + WhiteBorder.Bottom;
                }

                return new LantavoMillimeterSize(printTaskWidth, printTaskHeight);
            }
        }
        /// <summary>
        /// A property notification event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// This has no DataMember, like JobRank, so its value does not survive serialization.
        /// </summary>
        public long JobPanelId { get; set; } 

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="e">
        /// A
        /// <see cref="PropertyChangedEventArgs"/>
        /// instance that provides the arguments for the event.
        /// </param>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            LantavoNewToolsPortable.Raise(PropertyChanged, this, e);
        }


        protected virtual void OnPropertyChanged(string propertyName)
        {
            LantavoNewToolsPortable.Raise(PropertyChanged, this, new PropertyChangedEventArgs(propertyName));
        }

        #region Idiomatic Accessors

        // PDF-specific but no point in deriving a subclass for this.
        public double RollWidth { get; set; }

        /// <summary>
        /// The constructor does not set PageDetail. Until it is assigned, this getter and ToString
        /// throw NullReferenceException.
        /// </summary>
        public int PageIndex { get { return PageDetail.PageIndex; } }
        /// <summary>
        /// These accessors read through MediaPrintModeVersionPath and its nested parts, and throw
        /// NullReferenceException if any of them is null.
        /// </summary>
        public long MediaId { get { return MediaPrintModeVersionPath.MediaId; } }
        public int MediaInfoVersionId { get { return MediaPrintModeVersionPath.MediaInfoVersion.Id; } }
        public LantavoColorantTypes ColorantType { get { return MediaPrintModeVersionPath.MediaColorantCompatibility.ColorantTypes; } }
        public int PrintModeId { get { return MediaPrintModeVersionPath.PrintMode.Id; } }
        public int PrintModeVersionId { get { return MediaPrintModeVersionPath.PrintModeVersion.Id; } }
        /// <summary>
        /// This is an exact equality test, so only a ratio of precisely 1 counts as isotropic.
        /// LantavoPrintObjectSubset computes the same test and must stay in step with it.
        /// </summary>
        public bool PrintModeIsotropic { get { return PrintResolution.AspectRatio == 1; } }

        /// <summary>
        /// A terse representation, just for debugging and tracing.
        /// </summary>
        /// <returns>A <c>string</c> representation of this <c>LantavoPrintObject</c>.</returns>
        public override string ToString()
        {
            // The invariant culture keeps the number format of JobRank the same whatever the
            // machine's locale.
            return string.Format(CultureInfo.InvariantCulture, "{0} ({1} / PageIndex {2}, JobRank {3}, Status {4}.)",
                JobTitle, OriginalFileName, PageIndex, JobRank, Status
            );
        }


        #endregion Idiomatic Accessors

        [DataMember]
        public LantavoStampScaleMode AddStampsWhileScaling { get; set; }

        [DataMember]
        public int HpglLogicalPageIndex { get; set; }

        [DataMember]
        public double AdditionalScaleFactorX { get; set; }
        [DataMember]
        public double AdditionalScaleFactorY { get; set; }


        [DataMember]
        public LantavoPageDetail PageDetail { get; set; }

        [DataMember]
        public LantavoOpenApiPrintDensitySetting PrintDensity { get; set; }

        public const string PrintTaskPropertyName = "PrintTask";

        /// <summary>
        /// This keeps the task's PrintObjects list in step with this reference. It acts only when
        /// the reference changes, and it keeps the old task so that the fixup can detach from it.
        /// </summary>
        [DataMember]
        public virtual LantavoPrintTask PrintTask
        {
            get
            {
                return _printTask;
            }
            set
            {
                if (!ReferenceEquals(_printTask, value))
                {
                    LantavoPrintTask previousValue = _printTask;
                    _printTask = value;
                    FixupPrintTask(previousValue);
                }
            }
        }
        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public int MediaSizeId { get; set; }

        [DataMember]
        public LantavoFeederType RequestedFeederType { get; set; }

        [DataMember]
        public LantavoTechnicalLabel TechnicalLabel { get; set; }

        [DataMember]
        public uint UsedFeederIndex { get; set; }

        [DataMember]
        public LantavoColorantColor MonochromeColorant { get; set; }

        [DataMember]
        public LantavoPostscriptDitherModeEx PostscriptMonochromeDitherMode { get; set; }

        [DataMember]
        public double PostscriptMinimumFeatureSize { get; set; }

        [DataMember]
        public double PostscriptMinimumLineWidth { get; set; }

        [DataMember]
        public double HpglMinimumLineWidth { get; set; }

        [DataMember]
        public double HpglMinimumGrayscale { get; set; }

        [DataMember]
        public double HpglMinimumDitheredLineWidth { get; set; }

        [DataMember]
        public int DwfMinimumLineWeight { get; set; }


        private LantavoPrintTask _printTask;

        [DataMember]
        public virtual LantavoPrintObjectCoreDetail CoreDetail { get; set; }


        [DataMember]
        public Dictionary<string, string> AccountingFields { get; private set; }
        /// <summary>
        /// This is declared as IEnumerable, but the constructor fills it with a List.
        /// </summary>
        [DataMember]
        public IEnumerable<string> AuxiliaryFileFingerprints { get; private set; }

        #region ChangeNotificationSupport

        /// <summary>
        /// This detaches from the old task before attaching to the new one. The Contains checks
        /// keep this object in a task's list at most once, so a repeated call adds nothing.
        /// </summary>
        private void FixupPrintTask(LantavoPrintTask previousValue)
        {
            if ((previousValue != null))
            {
                if (previousValue.PrintObjects.Contains(this))
                {
                    previousValue.PrintObjects.Remove(this);
                }
            }
            // The property already returns the new task here, because the setter assigns the field
            // before calling this method.
            if ((PrintTask != null))
            {
                if (!PrintTask.PrintObjects.Contains(this))
                {
                    PrintTask.PrintObjects.Add(this);
                }
            }
        }

        #endregion
    }
}
