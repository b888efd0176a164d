namespace De.Lantavo.Ipc
{
  using System;
  using System.IO;
  using System.IO.Pipes;

  using Lantavo.Common;

  /// <summary>
  /// Implements internal helper functions for named pipes.
  /// </summary>
  public static class LantavoNamedPipeHelpers
  {
    #region Public Members

    #region Read/Write streams

    /// <summary>
    /// Read next message (or what is believed to be such) from pipe.
    /// </summary>
    /// <param name="pipe">Stream object.</param>
    /// <returns>All data from the pipe.</returns>
    /// <exception cref="ArgumentNullException">pipe is null.</exception>
    public static byte[] ReadAll(this PipeStream pipe)
    {
      // Frame format: a 4-byte length in the machine's byte order, then that many bytes of
      // payload.
      byte[] data;

      if (pipe == null)
      {
        throw new ArgumentNullException(nameof(pipe));
      }

      // first read the whole length of the message to be loaded
      byte[] pipeSizeBytes = new byte[4];
      ReadAllBytes(pipe, pipeSizeBytes);
      // A length of 0 gives an empty array. If the pipe ends early, the missing length bytes stay
      // zero.
      int length = BitConverter.ToInt32(pipeSizeBytes, 0);
      // A negative length can only come from a broken or misaligned stream.
      if (length < 0)
      {
        throw new InvalidDataException("Message length must not be negative.");
      }

      // read the whole message
      if (length <= ReadChunkSize)
      {
        // Small messages are read into one array of the declared size. If the pipe ends early, the
        // tail stays zero.
        data = new byte[length];
        ReadAllBytes(pipe, data);
      }
      else
      {
        // Large messages are read in blocks, so a bogus large length does not reserve that much
        // memory up front; the result may be shorter than the declared length.
        data = ReadInChunks(pipe, length);
      }

      return data;
    }

    /// <summary>
    /// Sends data through pipe.
    /// </summary>
    /// <param name="pipe">Pipe to send the data through.</param>
    /// <param name="data">Data to be sent.</param>
    /// <exception cref="ArgumentNullException">pipe or data is null.</exception>
    public static void WriteAll(this Stream pipe, byte[] data)
    {
      if (pipe == null)
      {
        throw new ArgumentNullException(nameof(pipe));
      }

      if (data == null)
      {
        throw new ArgumentNullException(nameof(data));
      }

      // The prefix uses the same byte order as BitConverter.ToInt32 in ReadAll, so both ends must
      // run with the same endianness.
      byte[] pipeSizeBytes = BitConverter.GetBytes(data.Length);

      pipe.Write(pipeSizeBytes, 0, pipeSizeBytes.Length);

      pipe.Write(data, 0, data.Length);
    }

    #endregion

    #endregion

    #region Private Members

    /// <summary>
    /// Size of the blocks in which larger messages are read, so that memory grows with the data actually received.
    /// </summary>
    private const int ReadChunkSize = 81920;

    /// <summary>
    /// Read a message of the declared length block by block - blocking until everything is in or the pipe ends.
    /// </summary>
    /// <param name="pipe">The pipe.</param>
    /// <param name="length">The declared message length.</param>
    /// <returns>The bytes received.</returns>
    private static byte[] ReadInChunks(PipeStream pipe, int length)
    {
      // The buffer grows with the bytes actually received, not with the declared length.
      using (MemoryStream message = new MemoryStream(ReadChunkSize))
      {
        byte[] chunk = new byte[ReadChunkSize];
        int remaining = length;

        try
        {
          while (remaining > 0)
          {
            // Never asks for more than remains, so the next message's length prefix is not
            // consumed.
            int bytesRead = pipe.Read(chunk, 0, Math.Min(remaining, chunk.Length));
            // A read of 0 means the pipe has ended; the partial data is returned.
            if (bytesRead == 0)
            {
              break;
            }

            message.Write(chunk, 0, bytesRead);
            remaining -= bytesRead;

            if (!pipe.IsConnected)
            {
              break;
            }
          }
        }
        catch (ObjectDisposedException)
        {
          // A disposed pipe ends the read quietly, and the bytes collected so far are returned.
          LantavoTracer.TraceInfo("Pipe has been disposed.");
        }

        return message.ToArray();
      }
    }

    /// <summary>
    /// Read all bytes into buffer - blocking until everything is in or the previously declared size is reached.
    /// </summary>
    /// <param name="pipe">The pipe.</param>
    /// <param name="data">The buffer.</param>
    private static void ReadAllBytes(this PipeStream pipe, byte[] data)
    {
      // Loops because one Read may return fewer bytes than asked.
      int offset = 0;
      int remaining = data.Length;

      try
      {
        int bytesRead;
        do
        {
          // A read of 0 bytes or a disconnected pipe stops the loop, so the buffer may be only
          // partly filled.
          bytesRead = pipe.Read(data, offset, remaining);
          offset += bytesRead;
          remaining -= bytesRead;
        }
        while (remaining > 0 && bytesRead != 0 && pipe.IsConnected);
      }
      catch (ObjectDisposedException)
      {
        LantavoTracer.TraceInfo("Pipe has been disposed.");
      }
    }

    #endregion
  }
}
