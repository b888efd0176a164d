using System;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.GraphicsEngine
{
    /// <summary>Command parameter of histogram command.</summary>
    public class LantavoGffCommandParameterHistogram : LantavoGffCommandParameterExtended
    {
        /// <summary>Size remove when size of image exceed actual size.</summary>
        private const double _borderForFullSizesHistograms = 10.0;

        /// <summary>
        /// Add border for rectangle in order to calc histogram optically optimal.
        /// </summary>
        public void AddBorderForRectangle()
        {
            // The rectangle is copied first, so shrinking it does not change the rectangle shared
            // with the print object it came from.
            Rectangle = new LantavoMillimeterRectangle(Rectangle);
            // A ten millimetre border is taken off, so the histogram leaves out the image edges.
            Rectangle.SubtractBorder(new LantavoMillimeterBorder(_borderForFullSizesHistograms));
        }

        #region Construction
        /// <summary>Initializes a new instance of the <see cref="LantavoGffCommandParameterHistogram" /> class.</summary>
        /// <param name="commandPriority">Command priority.</param>
        /// <param name="printObject">Print object.</param>
        /// <param name="resolution">The resolution.</param>
        /// <param name="tag">The tag.</param>
        /// <param name="progressEventHandler">The progress event handler.</param>
        public LantavoGffCommandParameterHistogram(LantavoGffCommandPriority commandPriority, LantavoPrintObject printObject, LantavoResolution resolution, object tag, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler)
            : base(LantavoGffCommandType.HistogramGeneration, commandPriority, LantavoColorManagementColorSpace.Input, tag, progressEventHandler)
        {
            // Checked first because every following line reads fields of the print object.
            if (printObject == null)
                throw new ArgumentNullException("printObject");

            // The page index comes from the page detail, so the histogram covers the same page the
            // print object refers to.
            InputFile = printObject.CoreDetail.LocalFileName;
            FileType = printObject.FileType;
            ImageDataFormat = printObject.ImageDataFormat;
            PageIndex = printObject.PageDetail.PageIndex;
            // The rectangle is shared with the print object until AddBorderForRectangle replaces
            // it with a copy.
            Rectangle = printObject.AreaRectangle;
            // Resolution is the only value passed in directly, so it is the only one checked for
            // null here.
            Resolution = resolution ?? throw new ArgumentNullException("resolution");
        }

        /// <summary>Initializes a new instance of the <see cref="LantavoGffCommandParameterHistogram" /> class.</summary>
        /// <param name="commandPriority">Command priority.</param>
        /// <param name="inputFile">Input file.</param>
        /// <param name="fileType">Type of the file.</param>
        /// <param name="imageDataFormat">The format of the image data.</param>
        /// <param name="pageIndex">Index of the page.</param>
        /// <param name="rectangle">The rectangle, given in millimeters.</param>
        /// <param name="tag">The tag.</param>
        /// <param name="resolution">The resolution.</param>
        /// <param name="colorSpace">The color space.</param>
        /// <param name="iccContainer">The ICC container.</param>
        /// <param name="progressEventHandler">The progress event handler.</param>
        public LantavoGffCommandParameterHistogram(LantavoGffCommandPriority commandPriority, string inputFile, LantavoFileType fileType, LantavoImageDataFormat imageDataFormat, int pageIndex, LantavoMillimeterRectangle rectangle, object tag, LantavoResolution resolution, LantavoColorManagementColorSpace colorSpace, LantavoIccContainer iccContainer, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler)
            : base(
                LantavoGffCommandType.HistogramGeneration, 
                commandPriority,
                inputFile, 
                fileType, 
                LantavoColorManagementColorSpace.Input, 
                imageDataFormat, 
                pageIndex, 
                rectangle,
                resolution,
                tag, 
                progressEventHandler)
        {
            // The base constructor is always given Input, so this assignment is what makes the
            // caller's colour space take effect.
            ColorSpace = colorSpace;
            IccContainer = iccContainer;
        }
        #endregion
    }
}
