using System.IO;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Printer
{
    /// <summary>
    /// Represents an <see cref="ILantavoPrinterInfoManager"/>.
    /// </summary>
    public interface ILantavoPrinterInfoManager
    {
        /// <summary>
        /// Deserializes the printer info.
        /// </summary>
        /// <param name="fileStream">The file stream containing the printer info/>.</param>
        /// <returns>The deserialized printer info.</returns>
        LantavoPrinterInfo DeserializeMediaInfo(Stream fileStream);
    }
}
