namespace De.Lantavo.Client.Common
{
  /// <summary>
  /// A scanned page as the scan service sends it: rows from top to bottom, BytesPerPixel bytes
  /// a pixel (1 gray, 3 colour).
  /// </summary>
  public sealed class LantavoScanImage
  {
    public LantavoScanImage(int widthPixel, int heightPixel, int bytesPerPixel, double resolution, bool showHardBorder, byte[] pixels)
    {
      WidthPixel = widthPixel;
      HeightPixel = heightPixel;
      BytesPerPixel = bytesPerPixel;
      Resolution = resolution;
      ShowHardBorder = showHardBorder;
      Pixels = pixels;
    }

    public int WidthPixel { get; }

    public int HeightPixel { get; }

    public int BytesPerPixel { get; }

    /// <summary>Resolution in dpi.</summary>
    public double Resolution { get; }

    /// <summary>Whether the preview shows the border the scanner cannot scan.</summary>
    public bool ShowHardBorder { get; }

    public byte[] Pixels { get; }
  }
}
