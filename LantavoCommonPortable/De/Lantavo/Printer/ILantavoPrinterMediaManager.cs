using System;
using System.Collections.Generic;
using System.IO;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Printer
{
    /// <summary>
    /// Represents an <see cref="ILantavoPrinterMediaManager"/>.
    /// </summary>
    public interface ILantavoPrinterMediaManager
    {
        /// <summary>
        /// Retrieves the known types.
        /// </summary>
        /// <returns>An enumeration of known types.</returns>
        IEnumerable<Type> RetrieveKnownTypes();

        /// <summary>
        /// Serializes the media info.
        /// </summary>
        /// <param name="mediaInfo">Information describing the media.</param>
        /// <returns>A <see cref="string"/> holding the serialized media info.</returns>
        string SerializeMediaInfo(LantavoMediaInfo mediaInfo);

        /// <summary>
        /// Deserializes the media info.
        /// </summary>
        /// <param name="stream">The file stream containing the media info/>.</param>
        /// <returns>The deserialized media info.</returns>
        LantavoMediaInfo DeserializeMediaInfo(Stream stream);

        /// <summary>
        /// Parses the media.
        /// </summary>
        /// <param name="mediaInfoPath">information describing the media</param>
        /// <param name="resourcePath">The resource path.</param>
        /// <returns>The printer parameters of the selected print mode version.</returns>
        string ParseMedia(LantavoMediaPrintModeVersionPath mediaInfoPath, string resourcePath);

        /// <summary>
        /// Creates the media print mode version path.
        /// </summary>
        /// <param name="media">The media.</param>
        /// <param name="printModeId">The print mode identifier.</param>
        /// <param name="printModeVersionId">The print mode version identifier.</param>
        /// <returns>The media print mode version path.</returns>
        LantavoMediaPrintModeVersionPath CreateMediaPrintModeVersionPath(LantavoMediaInfo media, int printModeId, int printModeVersionId);
    }
}
