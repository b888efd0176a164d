using System;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.GraphicsEngine
{
    /// <summary>A base class for all extended parameter (which includes graphics data handler events).</summary>
    public abstract class LantavoGffCommandParameterExtended : LantavoGffCommandParameter
    {
        /// <summary>Gets the input file.</summary>
        public string InputFile { get; protected set; }

        /// <summary>Gets the file type.</summary>
        public LantavoFileType FileType { get; protected set; }

        /// <summary>Gets the image data format.</summary>
        public LantavoImageDataFormat ImageDataFormat { get; protected set; }

        /// <summary>Gets the page index (zero based).</summary>
        public int PageIndex { get; protected set; }

        /// <summary>Gets the rectangle in millimeters.</summary>
        public LantavoMillimeterRectangle Rectangle { get; protected set; }

        /// <summary>Gets the resolution.</summary>
        public LantavoResolution Resolution { get; protected set; }

#pragma warning disable 1591
        /// <summary>
        /// Defaults to Auto in both constructors; only subclasses can change it.
        /// </summary>
        public LantavoColorMode ColorMode { get; protected set; }
#pragma warning restore 1591

        /// <summary>Gets the scan pass cache.</summary>
        public string ScanPassCache { get; protected set; }

        /// <summary>Gets the color space.</summary>
        public LantavoColorManagementColorSpace ColorSpace { get; protected set; }

        /// <summary>Gets or sets the data received event handler.</summary>
        public EventHandler<LantavoExecutingCommandGraphicsDataEventArgs> DataReceivedEventHandler { get; set; }

        /// <summary>Gets or sets the data init event handler.</summary>
        public EventHandler<LantavoExecutingCommandGraphicsDataInitEventArgs> DataInitEventHandler { get; set; }

        /// <summary>Gets or sets the scan quality setting.</summary>
        public LantavoScanQualitySetting ScanQualitySetting { get; set; }

        /// <summary>Gets or sets the print quality setting.</summary>
        public LantavoPrintQualitySetting PrintQualitySetting { get; set; }

        /// <summary>Gets or sets the ratio between output size and current size.</summary>
        public double OutputSizeToCurrentSizeRatio { get; set; }

        /// <summary>Gets or sets the scaling.</summary>
        public double Scaling { get; set; }

#pragma warning disable 1591
        /// <summary>
        /// Left null unless a subclass sets it.
        /// </summary>
        public LantavoHpglSetting HpglSetting { get; protected set; }

        /// <summary>Gets the ps setting.</summary>
        public LantavoPsSetting PsSetting { get; protected set; }
#pragma warning restore 1591

        /// <summary>Gets the file format setting object.</summary>
        public LantavoFileFormatSetting FileFormatSetting { get; protected set; }

        /// <summary>Gets the stamp setting.</summary>
        public LantavoStampSetting StampSetting { get; protected set; }

        /// <summary>Gets the extra offset for the stamp.</summary>
        public LantavoMillimeterSize StampExtraOffset { get; protected set; }

        /// <summary>Gets the ICC container.</summary>
        public LantavoIccContainer IccContainer { get; protected set; }

        #region Construction
        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoGffCommandParameterExtended"/> class.
        /// </summary>
        /// <param name="commandType">Type of the command.</param>
        /// <param name="commandPriority">Command priority.</param>
        /// <param name="inputFile">Input file.</param>
        /// <param name="fileType">Type of the file.</param>
        /// <param name="colorSpace">The color space.</param>
        /// <param name="imageDataFormat">The image data format.</param>
        /// <param name="pageIndex">Index of the page.</param>
        /// <param name="rectangle">The rectangle, given in millimeters.</param>
        /// <param name="resolution">The resolution.</param>
        /// <param name="tag">Tag.</param>
        /// <param name="progressEventHandler">The progress event handler.</param>
        protected LantavoGffCommandParameterExtended(LantavoGffCommandType commandType, LantavoGffCommandPriority commandPriority, string inputFile, LantavoFileType fileType, LantavoColorManagementColorSpace colorSpace, LantavoImageDataFormat imageDataFormat, int pageIndex, LantavoMillimeterRectangle rectangle, LantavoResolution resolution, object tag, System.EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler)
            : base(commandType, commandPriority, tag, progressEventHandler)
        {
            // A null input file is accepted here; only the rectangle and resolution are checked.
            this.InputFile = inputFile;
            this.FileType = fileType;
            this.ImageDataFormat = imageDataFormat;
            this.PageIndex = pageIndex;
            // Rectangle and resolution are required for this overload only; the short overload
            // leaves them null.
            this.Rectangle = rectangle ?? throw new ArgumentNullException("rectangle");
            this.Resolution = resolution ?? throw new ArgumentNullException("resolution");
            // Auto colour mode is the default until a subclass overrides it.
            this.ColorMode = LantavoColorMode.Auto;
            this.ColorSpace = colorSpace;
            // An empty cache path stands for no scan pass cache.
            this.ScanPassCache = string.Empty;
        }

        /// <summary>Initializes a new instance of the <see cref="LantavoGffCommandParameterExtended" /> class.</summary>
        /// <param name="commandType">Type of the command.</param>
        /// <param name="commandPriority">Command priority.</param>
        /// <param name="colorSpace">The color space.</param>
        /// <param name="tag">Tag.</param>
        /// <param name="progressEventHandler">The progress event handler.</param>
        protected LantavoGffCommandParameterExtended(LantavoGffCommandType commandType, LantavoGffCommandPriority commandPriority, LantavoColorManagementColorSpace colorSpace, object tag, System.EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler)
            : base(commandType, commandPriority, tag, progressEventHandler)
        {
            // This overload sets no input, rectangle or resolution; the subclass has to fill them
            // in before the command runs.
            this.ColorMode = LantavoColorMode.Auto;
            this.ColorSpace = colorSpace;
            // An empty cache path stands for no scan pass cache.
            this.ScanPassCache = string.Empty;
        }
        #endregion
    }
}
