// Stand-in worker: the small RGB raster the stand-in renderer works on, read from and written to
// plain image files (PPM/PGM, 24-bit BMP, uncompressed TIFF, PBM). Replaces the real engine's
// image pipeline.
namespace De.Lantavo.GraphicsEngine.StandIn
{
  using System;
  using System.Globalization;
  using System.IO;
  using System.Text;

  internal sealed class LantavoStandInImage
  {
    private const double MillimetersPerInch = 25.4;

    public int Width { get; }

    public int Height { get; }

    /// <summary>Resolution in dots per inch.</summary>
    public double Dpi { get; }

    /// <summary>Three bytes (R, G, B) per pixel, line by line.</summary>
    public byte[] Rgb { get; }

    public LantavoStandInImage(int width, int height, double dpi)
      : this(width, height, dpi, new byte[width * height * 3])
    {
    }

    private LantavoStandInImage(int width, int height, double dpi, byte[] rgb)
    {
      Width = width;
      Height = height;
      Dpi = dpi;
      Rgb = rgb;
    }

    public double WidthMm => Width / Dpi * MillimetersPerInch;

    public double HeightMm => Height / Dpi * MillimetersPerInch;

    public bool IsColor
    {
      get
      {
        for (int i = 0; i < Rgb.Length; i += 3)
        {
          if (Rgb[i] != Rgb[i + 1] || Rgb[i] != Rgb[i + 2])
          {
            return true;
          }
        }

        return false;
      }
    }

    public static int MillimeterToPixel(double millimeter, double dpi) => (int)Math.Round(millimeter / MillimetersPerInch * dpi);

    public byte Gray(int x, int y)
    {
      int i = ((y * Width) + x) * 3;
      return (byte)Math.Round((0.299 * Rgb[i]) + (0.587 * Rgb[i + 1]) + (0.114 * Rgb[i + 2]));
    }

    public void Fill(byte r, byte g, byte b)
    {
      for (int i = 0; i < Rgb.Length; i += 3)
      {
        Rgb[i] = r;
        Rgb[i + 1] = g;
        Rgb[i + 2] = b;
      }
    }

    /// <summary>The part of the image within the given rectangle (clipped to the image).</summary>
    public LantavoStandInImage Crop(int left, int top, int width, int height)
    {
      left = Math.Clamp(left, 0, Width);
      top = Math.Clamp(top, 0, Height);
      width = Math.Clamp(width, 0, Width - left);
      height = Math.Clamp(height, 0, Height - top);
      LantavoStandInImage result = new LantavoStandInImage(width, height, Dpi);
      for (int y = 0; y < height; y++)
      {
        Buffer.BlockCopy(Rgb, (((top + y) * Width) + left) * 3, result.Rgb, y * width * 3, width * 3);
      }

      return result;
    }

    /// <summary>The image resampled (nearest pixel) to the given size.</summary>
    public LantavoStandInImage Scale(int width, int height)
    {
      width = Math.Max(1, width);
      height = Math.Max(1, height);
      double dpi = Width == 0 ? Dpi : Dpi * width / Width;
      LantavoStandInImage result = new LantavoStandInImage(width, height, dpi);
      if (Width == 0 || Height == 0)
      {
        result.Fill(255, 255, 255);
        return result;
      }

      for (int y = 0; y < height; y++)
      {
        int sourceY = Math.Min(Height - 1, (int)((long)y * Height / height));
        for (int x = 0; x < width; x++)
        {
          int sourceX = Math.Min(Width - 1, (int)((long)x * Width / width));
          Buffer.BlockCopy(Rgb, ((sourceY * Width) + sourceX) * 3, result.Rgb, ((y * width) + x) * 3, 3);
        }
      }

      return result;
    }

    /// <summary>Reads a PPM (P6) or PGM (P5) file with an optional "# dpi=N" comment, or a 24-bit BMP.</summary>
    public static LantavoStandInImage Load(string path)
    {
      byte[] data = File.ReadAllBytes(path);
      if (data.Length > 2 && data[0] == 'B' && data[1] == 'M')
      {
        return LoadBmp(data);
      }

      if (data.Length > 2 && data[0] == 'P' && (data[1] == '6' || data[1] == '5'))
      {
        return LoadPnm(data);
      }

      throw new InvalidDataException("Unsupported image file " + Path.GetFileName(path));
    }

    private static LantavoStandInImage LoadPnm(byte[] data)
    {
      bool color = data[1] == '6';
      int position = 2;
      double dpi = 72;
      int[] values = new int[3];
      for (int i = 0; i < 3; i++)
      {
        while (true)
        {
          while (char.IsWhiteSpace((char)data[position]))
          {
            position++;
          }

          if (data[position] != '#')
          {
            break;
          }

          int end = Array.IndexOf(data, (byte)'\n', position);
          string comment = Encoding.ASCII.GetString(data, position + 1, end - position - 1).Trim();
          if (comment.StartsWith("dpi=", StringComparison.OrdinalIgnoreCase))
          {
            dpi = double.Parse(comment.Substring(4), CultureInfo.InvariantCulture);
          }

          position = end + 1;
        }

        int start = position;
        while (char.IsDigit((char)data[position]))
        {
          position++;
        }

        values[i] = int.Parse(Encoding.ASCII.GetString(data, start, position - start), CultureInfo.InvariantCulture);
      }

      position++;
      LantavoStandInImage image = new LantavoStandInImage(values[0], values[1], dpi);
      int pixels = values[0] * values[1];
      for (int p = 0; p < pixels; p++)
      {
        if (color)
        {
          image.Rgb[p * 3] = data[position + (p * 3)];
          image.Rgb[(p * 3) + 1] = data[position + (p * 3) + 1];
          image.Rgb[(p * 3) + 2] = data[position + (p * 3) + 2];
        }
        else
        {
          image.Rgb[p * 3] = image.Rgb[(p * 3) + 1] = image.Rgb[(p * 3) + 2] = data[position + p];
        }
      }

      return image;
    }

    private static LantavoStandInImage LoadBmp(byte[] data)
    {
      int offset = BitConverter.ToInt32(data, 10);
      int width = BitConverter.ToInt32(data, 18);
      int height = BitConverter.ToInt32(data, 22);
      int pixelsPerMeter = BitConverter.ToInt32(data, 38);
      double dpi = pixelsPerMeter > 0 ? pixelsPerMeter * 0.0254 : 72;
      int stride = ((width * 3) + 3) & ~3;
      LantavoStandInImage image = new LantavoStandInImage(width, Math.Abs(height), dpi);
      for (int y = 0; y < image.Height; y++)
      {
        int row = height > 0 ? image.Height - 1 - y : y;
        for (int x = 0; x < width; x++)
        {
          int source = offset + (row * stride) + (x * 3);
          int target = ((y * width) + x) * 3;
          image.Rgb[target] = data[source + 2];
          image.Rgb[target + 1] = data[source + 1];
          image.Rgb[target + 2] = data[source];
        }
      }

      return image;
    }

    public void SavePpm(string path)
    {
      byte[] header = Encoding.ASCII.GetBytes(string.Format(CultureInfo.InvariantCulture, "P6\n# dpi={0}\n{1} {2}\n255\n", Dpi, Width, Height));
      using (FileStream stream = File.Create(path))
      {
        stream.Write(header, 0, header.Length);
        stream.Write(Rgb, 0, Rgb.Length);
      }
    }

    public void SaveBmp(string path)
    {
      int stride = ((Width * 3) + 3) & ~3;
      int size = 54 + (stride * Height);
      byte[] data = new byte[size];
      data[0] = (byte)'B';
      data[1] = (byte)'M';
      BitConverter.GetBytes(size).CopyTo(data, 2);
      BitConverter.GetBytes(54).CopyTo(data, 10);
      BitConverter.GetBytes(40).CopyTo(data, 14);
      BitConverter.GetBytes(Width).CopyTo(data, 18);
      BitConverter.GetBytes(Height).CopyTo(data, 22);
      BitConverter.GetBytes((short)1).CopyTo(data, 26);
      BitConverter.GetBytes((short)24).CopyTo(data, 28);
      BitConverter.GetBytes(stride * Height).CopyTo(data, 34);
      int pixelsPerMeter = (int)Math.Round(Dpi / 0.0254);
      BitConverter.GetBytes(pixelsPerMeter).CopyTo(data, 38);
      BitConverter.GetBytes(pixelsPerMeter).CopyTo(data, 42);
      for (int y = 0; y < Height; y++)
      {
        int row = 54 + ((Height - 1 - y) * stride);
        for (int x = 0; x < Width; x++)
        {
          int source = ((y * Width) + x) * 3;
          data[row + (x * 3)] = Rgb[source + 2];
          data[row + (x * 3) + 1] = Rgb[source + 1];
          data[row + (x * 3) + 2] = Rgb[source];
        }
      }

      File.WriteAllBytes(path, data);
    }

    /// <summary>Writes an uncompressed baseline RGB TIFF (little endian, one strip).</summary>
    public void SaveTiff(string path)
    {
      const int entries = 11;
      int ifdOffset = 8;
      int ifdSize = 2 + (entries * 12) + 4;
      int bitsOffset = ifdOffset + ifdSize;
      int resolutionOffset = bitsOffset + 6;
      int imageOffset = resolutionOffset + 8;
      using (MemoryStream stream = new MemoryStream())
      using (BinaryWriter writer = new BinaryWriter(stream))
      {
        writer.Write((byte)'I');
        writer.Write((byte)'I');
        writer.Write((short)42);
        writer.Write(ifdOffset);
        writer.Write((short)entries);
        WriteEntry(writer, 256, 4, 1, Width);
        WriteEntry(writer, 257, 4, 1, Height);
        WriteEntry(writer, 258, 3, 3, bitsOffset);
        WriteEntry(writer, 259, 3, 1, 1);
        WriteEntry(writer, 262, 3, 1, 2);
        WriteEntry(writer, 273, 4, 1, imageOffset);
        WriteEntry(writer, 277, 3, 1, 3);
        WriteEntry(writer, 278, 4, 1, Height);
        WriteEntry(writer, 279, 4, 1, Rgb.Length);
        WriteEntry(writer, 282, 5, 1, resolutionOffset);
        WriteEntry(writer, 296, 3, 1, 2);
        writer.Write(0);
        writer.Write((short)8);
        writer.Write((short)8);
        writer.Write((short)8);
        writer.Write((int)Math.Round(Dpi));
        writer.Write(1);
        writer.Write(Rgb);
        writer.Flush();
        File.WriteAllBytes(path, stream.ToArray());
      }
    }

    private static void WriteEntry(BinaryWriter writer, short tag, short type, int count, int value)
    {
      writer.Write(tag);
      writer.Write(type);
      writer.Write(count);
      if (type == 3 && count == 1)
      {
        writer.Write((short)value);
        writer.Write((short)0);
      }
      else
      {
        writer.Write(value);
      }
    }

    /// <summary>Error diffusion (Floyd-Steinberg) of the gray values to one bit per pixel, written as PBM (1 = black).</summary>
    public int SaveDitheredPbm(string path)
    {
      double[] gray = new double[Width * Height];
      for (int y = 0; y < Height; y++)
      {
        for (int x = 0; x < Width; x++)
        {
          gray[(y * Width) + x] = Gray(x, y);
        }
      }

      int stride = (Width + 7) / 8;
      byte[] bits = new byte[stride * Height];
      int blackPixels = 0;
      for (int y = 0; y < Height; y++)
      {
        for (int x = 0; x < Width; x++)
        {
          double old = gray[(y * Width) + x];
          double value = old < 128 ? 0 : 255;
          double error = old - value;
          if (value == 0)
          {
            bits[(y * stride) + (x / 8)] |= (byte)(0x80 >> (x % 8));
            blackPixels++;
          }

          Spread(gray, x + 1, y, error * 7 / 16);
          Spread(gray, x - 1, y + 1, error * 3 / 16);
          Spread(gray, x, y + 1, error * 5 / 16);
          Spread(gray, x + 1, y + 1, error / 16);
        }
      }

      byte[] header = Encoding.ASCII.GetBytes(string.Format(CultureInfo.InvariantCulture, "P4\n# dpi={0}\n{1} {2}\n", Dpi, Width, Height));
      using (FileStream stream = File.Create(path))
      {
        stream.Write(header, 0, header.Length);
        stream.Write(bits, 0, bits.Length);
      }

      return blackPixels;
    }

    private void Spread(double[] gray, int x, int y, double error)
    {
      if (x >= 0 && x < Width && y < Height)
      {
        gray[(y * Width) + x] += error;
      }
    }
  }
}
