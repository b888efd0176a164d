using System;
using System.Text;

namespace De.Lantavo.Common
{
    /// <summary>
    /// Holds the bytes of the last read of a file stream wrapper and their text in the given
    /// encoding. With consumeReadData false, ReadNextPart only peeks: the stream position stays.
    /// </summary>
    public class LantavoBuffer
    {
        private readonly Encoding _encoding;

        public LantavoBuffer(string encodingName, bool consumeReadData)
        {
            _encoding = Encoding.GetEncoding(encodingName);
            ConsumeReadData = consumeReadData;
            Data = new byte[0];
            BufferAsEncodedString = string.Empty;
        }

        public bool ConsumeReadData { get; }

        public byte[] Data { get; private set; }

        public string BufferAsEncodedString { get; private set; }

        /// <summary>
        /// False once a read reached the end of the stream.
        /// </summary>
        public bool DataAvailable { get; private set; }

        public void SetData(byte[] data, int count, bool moreDataAvailable)
        {
            byte[] copy = new byte[count];
            Array.Copy(data, copy, count);
            Data = copy;
            BufferAsEncodedString = _encoding.GetString(copy);
            DataAvailable = moreDataAvailable;
        }
    }
}
