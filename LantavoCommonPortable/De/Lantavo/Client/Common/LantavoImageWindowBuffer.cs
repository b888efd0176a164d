using De.Lantavo.Common;
using System;

namespace De.Lantavo.Client.Common
{
    public class LantavoImageWindowBuffer
    {
        #region properties

        /// <summary>
        /// Complete rows written since creation; never wraps. Example with 30 bytes per row: 4500
        /// bytes give 150.
        /// </summary>
        public int CurrentAbsoluteHeight => _currentAbsoluteOffsetInBytes/_bytesPerRow;

        /// <summary>
        /// Rows readable from the window, capped at one less than the window height. Example:
        /// height 100 and 30-byte rows give 3000 bytes. An offset of 1520 gives 50, and anything
        /// from 3000 up gives 99.
        /// </summary>
        public int CurrentRelativeHeight{
            get
            {
                if (_currentRelativeOffsetInBytes > _dataSizeInBytes)
                    return _heightInPixelMinusOne;
                return Math.Min(_currentRelativeOffsetInBytes/_bytesPerRow, _heightInPixelMinusOne);
            }
        }

        #endregion
        #region private fields

        private readonly int _heightInPixel;
        private readonly int _widthInPixel;
        private readonly int _pixelInBytes;
        private readonly int _bytesPerRow;
        private readonly int _heightInPixelMinusOne;
        private readonly int _dataSizeInBytes;
        private readonly int _dataTotalSizeInBytes;
        private readonly byte[] _data;
        private readonly byte[] _resultData;

        private int _currentAbsoluteOffsetInBytes;
        /// <summary>
        /// Once it passes one window size, it stays above one and at most two window sizes.
        /// </summary>
        private int _currentRelativeOffsetInBytes;

        #endregion
        #region constructor(s) and destructor(s)

        /// <summary>
        /// Creates a window buffer for an image of the given size.
        /// </summary>
        /// <param name="heightInPixel">Height of the window.</param>
        /// <param name="widthInPixel">Width of the window.</param>
        /// <param name="pixelInBytes">Pixel depth in bytes.</param>
        public LantavoImageWindowBuffer(int heightInPixel, int widthInPixel, int pixelInBytes)
        {
            // The height must be at least 2, since at most height minus one rows are ever
            // reported. 2 × height × width × pixelInBytes must fit in an int.
            if (heightInPixel <= 1)
                throw new ArgumentException("Value must be larger then 1", "heightInPixel");
            if (widthInPixel < 1)
                throw new ArgumentException("Value must be larger then 0", "widthInPixel");
            if (pixelInBytes < 1)
                throw new ArgumentException("Value must be larger then 0", "pixelInBytes");

            _heightInPixel = heightInPixel;
            _widthInPixel = widthInPixel;
            _pixelInBytes = pixelInBytes;
            _heightInPixelMinusOne = _heightInPixel - 1;
            _bytesPerRow = _widthInPixel*_pixelInBytes;
            _dataSizeInBytes = _heightInPixel*_bytesPerRow;
            // Twice the window size. The first half mirrors the second, so the latest rows can be
            // read with one copy.
            _dataTotalSizeInBytes = 2*_dataSizeInBytes;
            _data = new byte[_dataTotalSizeInBytes];
            _resultData = new byte[_dataSizeInBytes];

            LantavoTracer.TraceInfo(ToString());
        }

        #endregion
        #region methods

        public byte[] GetImageArray()
        {
            var resultSize = CurrentRelativeHeight*_bytesPerRow;
            // Ends at the last complete row, so a partial row is left out. Example: offset 1520
            // with 30-byte rows gives 50 rows read from 0 to 1499.
            var startOffset = (_currentRelativeOffsetInBytes/_bytesPerRow*_bytesPerRow) - resultSize;

            Array.Copy(_data, startOffset, _resultData, 0, resultSize);

            // The same array is reused on every call. Only the first CurrentRelativeHeight ×
            // bytesPerRow bytes come from this call.
            return _resultData;
        }

        /// <summary>
        /// Writes data to the buffer.
        /// </summary>
        /// <param name="buffer">Data to write.</param>
        /// <param name="size">Number of bytes of the data to write.</param>
        public void Write(byte[] buffer, int size)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }
            if (buffer.Length < size)
            {
                throw new ArgumentException("Value must be smaller or equal length of buffer", "size");
            }
            // A single write holds at most one window. A size of zero or less changes nothing.
            if (size > _dataSizeInBytes)
            {
                throw new InvalidOperationException("Value of size too high");
            }

            if (size > 0)
            {
                var posNext = _currentRelativeOffsetInBytes + size;

                if (posNext <= _dataSizeInBytes) //whole buffer fits in (first or second) window
                {
                    Array.Copy(buffer, 0, _data, _currentRelativeOffsetInBytes, size);
                    _currentRelativeOffsetInBytes = posNext;
                }
                else if (posNext <= _dataTotalSizeInBytes) //whole buffer fits in (first and second) window
                {
                    //write data to first window
                    Array.Copy(buffer, 0, _data, _currentRelativeOffsetInBytes, size);
                    //write data beyond the window size to the first window
                    if (_currentRelativeOffsetInBytes < _dataSizeInBytes)
                    {
                        // Only the part past the first window is mirrored to the start. Example
                        // with window 3000: offset 2900 and size 300 put bytes 100..299 at 0..199.
                        var count = posNext - _dataSizeInBytes;
                        var index = size - count;
                        Array.Copy(buffer, index, _data, 0, count);
                    }
                    else
                    {
                        // Already in the second window, so the whole block is mirrored one window
                        // size lower.
                        var destinationIndex = _currentRelativeOffsetInBytes - _dataSizeInBytes;
                        Array.Copy(buffer, 0, _data, destinationIndex, size);
                    }
                    //update status
                    _currentRelativeOffsetInBytes = posNext;
                }
                else //some data don't fit in window (first and second) and needs to be shifted in to buffer in the beginning
                {
                    //write data in first window
                    var countFirstPart = _dataTotalSizeInBytes - _currentRelativeOffsetInBytes;
                    // Example with window 3000: offset 5900 and size 300 leave 100 bytes before
                    // the end. The last 200 go to 0..199, the whole block to 2900..3199, and the
                    // offset becomes 3200.
                    var countSecondPart = size - countFirstPart;
                    var indexSecondPart = countFirstPart;
                    Array.Copy(buffer, indexSecondPart, _data, 0, countSecondPart);
                    //write data for the second window
                    Array.Copy(buffer, 0, _data, _currentRelativeOffsetInBytes - _dataSizeInBytes, size);
                    //update status
                    _currentRelativeOffsetInBytes = posNext - _dataSizeInBytes;
                }

                // Counts every byte ever written and is never reduced.
                _currentAbsoluteOffsetInBytes += size;
            }
        }

        public override string ToString()
        {
            return base.ToString() + LantavoTracer.Format(": height={0} px, width={1} px, size={2} bytes", _heightInPixel, _widthInPixel, _pixelInBytes);
        }

        #endregion
    }
}
