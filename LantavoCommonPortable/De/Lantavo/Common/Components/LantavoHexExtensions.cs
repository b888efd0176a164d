using System;

namespace De.Lantavo.Common.Components
{
    /// <summary>
    /// Hex text for the secrets and salts in the CSV import and export (<see cref="LantavoImportExportTools"/>).
    /// </summary>
    public static class LantavoHexExtensions
    {
        /// <summary>
        /// Gives an empty text for null (a secret or salt not set), which the import reads back as not set.
        /// </summary>
        public static string ByteArrayToHex(this byte[] bytes)
        {
            return bytes == null ? string.Empty : Convert.ToHexString(bytes);
        }

        /// <summary>
        /// Throws <see cref="FormatException"/> for text that is not an even count of hex digits.
        /// </summary>
        public static byte[] HexToByteArray(this string hex)
        {
            return Convert.FromHexString(hex);
        }
    }
}
