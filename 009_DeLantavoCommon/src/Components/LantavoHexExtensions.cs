using System;

namespace De.Lantavo.Common.Components
{
    /// <summary>
    /// Hex text for the secrets and salts in the CSV import and export (<see cref="LantavoImportExportTools"/>).
    /// </summary>
    public static class LantavoHexExtensions
    {
        /// <summary>
        /// Throws <see cref="ArgumentNullException"/> for null; the export traces that and skips the line.
        /// </summary>
        public static string ByteArrayToHex(this byte[] bytes)
        {
            if (bytes == null)
            {
                throw new ArgumentNullException(nameof(bytes));
            }
            return Convert.ToHexString(bytes);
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
