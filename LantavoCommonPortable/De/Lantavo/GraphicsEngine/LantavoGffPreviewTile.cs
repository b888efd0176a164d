using System.Globalization;
using System.Runtime.Serialization;
using De.Lantavo.Common.Model;
using Newtonsoft.Json;

namespace De.Lantavo.GraphicsEngine
{
    /// <summary>
    /// One tile of a tile preview: a pixel rectangle of the preview at the given scaling, written
    /// to its own image file.
    /// </summary>
    [DataContract]
    public class LantavoGffPreviewTile
    {
        /// <summary>Gets the rectangle of the tile in pixels of the preview.</summary>
        [DataMember]
        public LantavoPixelRectangle Rectangle { get; private set; }

        /// <summary>Gets the scaling of the preview the rectangle refers to.</summary>
        [DataMember]
        public double Scaling { get; private set; }

        /// <summary>Gets the image file the tile is written to (with its extension).</summary>
        [DataMember]
        public string OutputFileName { get; private set; }

        /// <summary>Gets the image file extension, such as "tiff" or "jpg".</summary>
        [DataMember]
        public string Extension { get; private set; }

        /// <summary>
        /// Parameterless constructor used by Json.NET when deserializing: the output file name
        /// arrives with its extension already appended.
        /// </summary>
        [JsonConstructor]
        private LantavoGffPreviewTile()
        {
        }

        /// <summary>Initializes a new instance of the <see cref="LantavoGffPreviewTile" /> class.</summary>
        public LantavoGffPreviewTile(LantavoPixelRectangle rectangle, double scaling, string outputFileName, string extension)
        {
            Rectangle = rectangle;
            Scaling = scaling;
            Extension = extension;
            OutputFileName = string.IsNullOrEmpty(extension) ? outputFileName : outputFileName + "." + extension;
        }

        /// <summary>Replaces the output file name (for example by its full path).</summary>
        public void UpdateOutputFileName(string outputFileName)
        {
            OutputFileName = outputFileName;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Tile {0} x{1} -> {2}", Rectangle, Scaling, OutputFileName);
        }
    }
}
