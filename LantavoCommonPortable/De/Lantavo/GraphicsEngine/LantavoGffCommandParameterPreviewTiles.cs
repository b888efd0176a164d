using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.GraphicsEngine
{
    /// <summary>Command parameter of preview command.</summary>
    public class LantavoGffCommandParameterPreviewTiles : LantavoGffCommandParameterExtended
    {
        /// <summary>Tiles.</summary>
        private readonly List<LantavoGffPreviewTile> _tiles;

        /// <summary>Gets the preview width.</summary>
        public long PreviewWidth { get; }
        
        /// <summary>Gets the preview height.</summary>
        public long PreviewHeight { get; }

        /// <summary>Gets the tiles.</summary>
        public ReadOnlyCollection<LantavoGffPreviewTile> Tiles { get => new ReadOnlyCollection<LantavoGffPreviewTile>(_tiles); }

        /// <summary>Gets the output resolution.</summary>
        public LantavoResolution OutputResolution { get; }

        #region Construction
        /// <summary>Initializes a new instance of the <see cref="LantavoGffCommandParameterPreviewTiles"/> class.</summary>
        /// <param name="commandPriority">Command priority.</param>
        /// <param name="inputFile">Input file.</param>
        /// <param name="fileType">Type of the file.</param>
        /// <param name="colorSpace">Color space of the image.</param>
        /// <param name="imageDataFormat">The format of the image data.</param>
        /// <param name="pageIndex">Index of the page.</param>
        /// <param name="rectangle">The rectangle, given in millimeters.</param>
        /// <param name="tag">The tag.</param>
        /// <param name="previewWidth">Width of the preview.</param>
        /// <param name="previewHeight">Height of the preview.</param>
        /// <param name="tiles">Tiles.</param>
        /// <param name="resolution">The resolution.</param>
        /// <param name="progressEventHandler">The progress event handler.</param>
        /// <param name="outputResolution">Preview resolution.</param>
        /// <param name="hpglSetting">HPGL setting.</param>
        /// <param name="psSetting">PS settings.</param>
        /// <param name="fileFormatSetting">File format setting.</param>
        /// <param name="stampSetting">The stamp setting.</param>
        /// <param name="stampExtraOffset">The extra offset for the stamp.</param>
        /// <param name="colorMode">The color mode.</param>
        /// <param name="scanPassCache">File for temp results.</param>
        /// <param name="iccContainer">The ICC Parameters.</param>
        /// <param name="scanQualitySetting">The scan quality setting.</param>
        /// <param name="printQualitySetting">The print quality setting.</param>
        /// <param name="outputSizeToCurrentSizeRatio">The ratio between output size and current size.</param>
        /// <param name="scaling">The scaling.</param>
        public LantavoGffCommandParameterPreviewTiles(LantavoGffCommandPriority commandPriority, string inputFile, LantavoFileType fileType, LantavoColorManagementColorSpace colorSpace, LantavoImageDataFormat imageDataFormat, int pageIndex, LantavoMillimeterRectangle rectangle, object tag, long previewWidth, long previewHeight, IEnumerable<LantavoGffPreviewTile> tiles, LantavoResolution resolution, EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler, LantavoResolution outputResolution, LantavoHpglSetting hpglSetting, LantavoPsSetting psSetting, LantavoFileFormatSetting fileFormatSetting, LantavoStampSetting stampSetting, LantavoMillimeterSize stampExtraOffset, LantavoColorMode colorMode, string scanPassCache, LantavoIccContainer iccContainer, LantavoScanQualitySetting scanQualitySetting, LantavoPrintQualitySetting printQualitySetting, double outputSizeToCurrentSizeRatio, double scaling)
            : base(
                LantavoGffCommandType.PreviewGenerationTile,
                commandPriority,
                inputFile,
                fileType,
                colorSpace,
                imageDataFormat,
                pageIndex,
                rectangle,
                resolution,
                tag, 
                progressEventHandler)
        {
            // The preview size is stored as given, with no range check.
            PreviewWidth = previewWidth;
            PreviewHeight = previewHeight;
            // The tiles are copied into a private list, so later changes to the caller's sequence
            // do not affect this command. A null sequence throws here.
            _tiles = tiles.ToList();
            // The Tiles getter wraps this list in a new read-only view on each call, so callers
            // cannot change it.
            OutputResolution = outputResolution;
            HpglSetting = hpglSetting;
            PsSetting = psSetting;
            FileFormatSetting = fileFormatSetting;
            StampSetting = stampSetting;
            StampExtraOffset = stampExtraOffset;
            // The caller's colour mode replaces the Auto default set by the base class.
            ColorMode = colorMode;
            // This replaces the empty cache path set by the base class; null is passed through
            // unchanged.
            ScanPassCache = scanPassCache;
            IccContainer = iccContainer;
            ScanQualitySetting = scanQualitySetting;
            PrintQualitySetting = printQualitySetting;
            OutputSizeToCurrentSizeRatio = outputSizeToCurrentSizeRatio;
            // Both size factors are stored as given, with no validation.
            Scaling = scaling;
        }
        #endregion
    }
}
