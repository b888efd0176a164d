using System.Runtime.Serialization;
using De.Lantavo.Common.Model;

namespace De.Lantavo.GraphicsEngine {
    /// <summary>
    /// Defines the format of a graphics data package.
    /// </summary>
    [DataContract]
    public class LantavoGraphicsDataFormat {
        /// <summary>
        /// Gets the dimensions (width in Pixel and height in Pixel) of the graphics data package.
        /// </summary>
        [DataMember]
        public LantavoPixelSize Size { get; private set; }

        /// <summary>
        /// Gets the resolution (resolution in DPI horizontal and vertical) of the graphics data package.
        /// </summary>
        [DataMember]
        public LantavoResolution Resolution { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether the height of the graphics data package is uncertain.
        /// </summary>
        [DataMember]
        public bool HeightUncertain { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the graphics data package is a color or a gray scale image.
        /// </summary>
        [DataMember]
        public bool IsColor { get; set; }

        /// <summary>
        /// Gets or sets the number of bytes that makes up a line (when interprete the graphics data package as an image).
        /// </summary>
        [DataMember]
        public uint BytesPerLine { get; set; }

        /// <summary>Initializes a new instance of the <see cref="LantavoGraphicsDataFormat" /> class.</summary>
        public LantavoGraphicsDataFormat() {
            // Size and Resolution have private setters, so they are created here and must never be
            // null after construction; callers change their members in place instead of replacing
            // them.
            Size = new LantavoPixelSize();
            Resolution = new LantavoResolution();
        }
    }
}
