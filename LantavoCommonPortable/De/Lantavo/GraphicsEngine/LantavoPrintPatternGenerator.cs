using System;

namespace De.Lantavo.GraphicsEngine {
    /// <summary>
    /// Creates a print pattern for the print mode version design pattern which is an 8x8 pixels grid with a resolution of 600 dpi.
    /// </summary>
    public class LantavoPrintPatternGenerator {
        #region Fields

        /// <summary>
        /// 8x8 ordered dither thresholds holding every value 0..63 once, so each step in the
        /// comparison value changes exactly one pixel.
        /// </summary>
        private readonly byte[][] _thresholdArray = new byte[][] {
            new byte[] {0, 48, 12, 60, 3, 51, 15, 63},
            new byte[] {32, 16, 44, 28, 35, 19, 47, 31},
            new byte[] {8, 56, 4, 52, 11, 59, 7, 55},
            new byte[] {40, 24, 36, 20, 43, 27, 39, 23},
            new byte[] {2, 50, 14, 62, 1, 49, 13, 61},
            new byte[] {34, 18, 46, 30, 33, 17, 45, 29},
            new byte[] {10, 58, 6, 54, 9, 57, 5, 53},
            new byte[] {42, 26, 38, 22, 41, 25, 37, 21}
        };

        #endregion

        #region Methods

        private byte[] GetPrintBWPattern(byte valueToCompare) {
            // 64 pixels at one bit each give 8 bytes, one byte per row.
            var bytes = new byte[_thresholdArray.Length * _thresholdArray[0].Length / 8];
            for (var j = 0; j < _thresholdArray.Length; j++) {
                for (var i = 0; i < _thresholdArray[0].Length; i++) {
                    // A pixel becomes 1 (white) when the comparison value does not exceed its
                    // threshold, so value 0 sets all 64 bits and 64 sets none.
                    var actValue = (byte)(valueToCompare <= _thresholdArray[j][i] ? 0x01 : 0x00);
                    var pixelNumber = (j * _thresholdArray[0].Length) + i;
                    // Pixels are packed most significant bit first, so pixel 0 of a row is bit 7
                    // of its byte.
                    bytes[pixelNumber / 8] = (byte)(bytes[pixelNumber / 8] | (actValue << (7 - pixelNumber % 8)));
                }
            }
            return bytes;
        }

        /// <summary>
        /// Generates a print pattern dependent on the desired <paramref name="lightnessFactor"/>.
        /// </summary>
        /// <param name="lightnessFactor">A value >= 0 and <= 1 determining the lightness of the print pattern (0 = black, 1 = white).</param>
        /// <returns>The generated print pattern as byte array.</returns>
        public byte[] GetPrintBWPattern(double lightnessFactor) {
            if (lightnessFactor < 0) {
                throw new ArgumentException("Value must be greater or equal 0!", nameof(lightnessFactor));
            }
            if (lightnessFactor > 1) {
                throw new ArgumentException("Value must be less or equal 1!", nameof(lightnessFactor));
            }

            // Scales to 0..64: lightness 0.5 gives 32, and 1.0 gives 64, which is above every
            // threshold and leaves every bit clear.
            var valueToCompare = (byte)Math.Round(lightnessFactor * (this._thresholdArray.Length * this._thresholdArray[0].Length));
            return GetPrintBWPattern(valueToCompare);
        }

        /// <summary>
        /// Generates a print pattern dependent on the desired <paramref name="lightnessFactor"/>.
        /// This method is used for example by the separator printer language generator.
        /// </summary>
        /// <param name="lightnessFactor">A value >= 0 and <= 1 determining the lightness of the print pattern (0 = black, 1 = white).</param>
        /// <returns>The generated print pattern.</returns>
        public string GetPrintBWPatternAsString(double lightnessFactor) {
            var printPatternString = BitConverter.ToString(GetPrintBWPattern(lightnessFactor));
            // BitConverter gives hex pairs joined by '-', e.g. "FF-00"; the separators are swapped
            // for '_' here, giving "FF_00".
            return printPatternString.Replace("-", "_");
        }

        #endregion
    }
}
