using System;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.GraphicsEngine
{
    /// <summary>Command parameter of preview command.</summary>
    public class LantavoGffCommandParameterPreview : LantavoGffCommandParameterExtended
    {
        /// <summary>Gets or sets the width of the graphics data.</summary>
        public uint GraphicsDataWidth { get; set; }


        /// <summary>Gets the preview width.</summary>
        public long PreviewWidth { get; private set; }

        /// <summary>Gets the preview height.</summary>
        public long PreviewHeight { get; private set; }

         /// <summary>Gets the output file.</summary>
        public string OutputFile { get; private set; }

        #region Construction

        /// <summary>Initializes a new instance of the <see cref="LantavoGffCommandParameterPreview"/> class.</summary>
        /// <param name="commandPriority">Command priority.</param>
        /// <param name="inputFile">Input file.</param>
        /// <param name="fileType">Type of the file.</param>
        /// <param name="imageDataFormat">The format of the image data.</param>
        /// <param name="pageIndex">Index of the page.</param>
        /// <param name="rectangle">The rectangle, given in millimeters.</param>
        /// <param name="tag">The tag.</param>
        /// <param name="previewWidth">Width of the preview.</param>
        /// <param name="previewHeight">Height of the preview.</param>
        /// <param name="outputFile">Name of the output file (Windows Bitmap (*.bmp)).</param>
        /// <param name="resolution">The resolution.</param>
        /// <param name="progressEventHandler">The progress event handler.</param>
        public LantavoGffCommandParameterPreview(LantavoGffCommandPriority commandPriority, string inputFile, LantavoFileType fileType, LantavoImageDataFormat imageDataFormat, int pageIndex, LantavoMillimeterRectangle rectangle, object tag, long previewWidth, long previewHeight, string outputFile, LantavoResolution resolution, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler)
            : base(
                LantavoGffCommandType.PreviewGeneration, 
                commandPriority,
                inputFile, 
                fileType, 
                LantavoColorManagementColorSpace.Input, 
                imageDataFormat, 
                pageIndex, 
                rectangle,
                resolution,
                tag, 
                progressEventHandler
                )
        {
            // Width and height are stored as given, with no range check.
            this.PreviewWidth = previewWidth;
            this.PreviewHeight = previewHeight;
            // Per the parameter documentation, the output is a Windows bitmap.
            this.OutputFile = outputFile;
        }
        #endregion
    }
}
