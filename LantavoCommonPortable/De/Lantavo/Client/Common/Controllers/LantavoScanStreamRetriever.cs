using System;
using System.IO;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.ScanService;

namespace De.Lantavo.Client.Common.Controllers
{
  /// <summary>
  /// Fetches a scanned page from the scan service: reads the page's image stream, keeps it as
  /// image file in the scan folder when asked to, and hands it out as image. A flipped page is
  /// turned a quarter clockwise, so its width and height swap.
  /// </summary>
  public sealed class LantavoScanStreamRetriever
  {
    private const double MillimeterPerInch = 25.4;

    private readonly ILantavoScanService _scanService;
    private readonly string _imageFolder;
    private readonly string _imageFileExtension;
    private readonly bool _saveImageFile;
    private Stream _imageStream;

    public LantavoScanStreamRetriever(ILantavoScanService scanService, string imageFolder)
      : this(scanService, imageFolder, null, false)
    {
    }

    public LantavoScanStreamRetriever(ILantavoScanService scanService, string imageFolder, string imageFileExtension, bool saveImageFile)
    {
      _scanService = scanService ?? throw new ArgumentNullException(nameof(scanService));
      _imageFolder = imageFolder;
      _imageFileExtension = imageFileExtension;
      _saveImageFile = saveImageFile;
    }

    /// <summary>
    /// The image file the last page was saved to; null when no file is written.
    /// </summary>
    public string LastImagePath { get; private set; }

    /// <summary>
    /// The size of the page the service's preview info tells, in millimetres or in pixels; null
    /// without preview info, empty while the service knows no size yet.
    /// </summary>
    public static LantavoMillimeterSizePlain GetScanImageSize(LantavoPreviewInfoResponse previewInfo, bool inMillimeter, bool flipImage)
    {
      if (previewInfo == null)
      {
        return null;
      }
      double width = previewInfo.WidthPixel;
      double height = previewInfo.HeightPixel;
      if (inMillimeter)
      {
        width = previewInfo.ResolutionDpi > 0 ? width * MillimeterPerInch / previewInfo.ResolutionDpi : 0;
        height = previewInfo.ResolutionDpi > 0 ? height * MillimeterPerInch / previewInfo.ResolutionDpi : 0;
      }
      return flipImage ? new LantavoMillimeterSizePlain(height, width) : new LantavoMillimeterSizePlain(width, height);
    }

    /// <summary>
    /// Reads the page of the given size (millimetres or pixels, as it is shown, i.e. after a
    /// flip) at the given resolution from the service's image stream. Null when the size or the
    /// stream is empty; a stream that holds no whole number of pixels of that size is an error.
    /// </summary>
    public LantavoScanImage GetScanImage(double width, double height, double resolution, bool inMillimeter, bool showHardBorder, bool flipImage)
    {
      var widthPixel = (int)Math.Round(inMillimeter ? width / MillimeterPerInch * resolution : width);
      var heightPixel = (int)Math.Round(inMillimeter ? height / MillimeterPerInch * resolution : height);
      if (widthPixel <= 0 || heightPixel <= 0)
      {
        return null;
      }
      // The service sends the page as scanned; a flipped page is turned after reading.
      var streamWidth = flipImage ? heightPixel : widthPixel;
      var streamHeight = flipImage ? widthPixel : heightPixel;

      _imageStream = _scanService.RetrievePreviewStream();
      byte[] data;
      using (var buffer = new MemoryStream())
      {
        _imageStream.CopyTo(buffer);
        data = buffer.ToArray();
      }
      if (data.Length == 0)
      {
        return null;
      }
      var pixelCount = (long)streamWidth * streamHeight;
      if (data.Length % pixelCount != 0)
      {
        throw new InvalidDataException(LantavoTracer.Format("The page stream holds {0} bytes, no whole number of pixels of {1}x{2}.", data.Length, streamWidth, streamHeight));
      }
      var bytesPerPixel = (int)(data.Length / pixelCount);
      var pixels = flipImage ? TurnQuarterClockwise(data, streamWidth, streamHeight, bytesPerPixel) : data;

      LastImagePath = null;
      if (_saveImageFile && !string.IsNullOrEmpty(_imageFolder))
      {
        LastImagePath = Path.Combine(_imageFolder, Guid.NewGuid().ToString("N") + _imageFileExtension);
        File.WriteAllBytes(LastImagePath, pixels);
      }
      return new LantavoScanImage(widthPixel, heightPixel, bytesPerPixel, resolution, showHardBorder, pixels);
    }

    /// <summary>
    /// Ends the page: the service's image stream is closed.
    /// </summary>
    public void EndingScanImage()
    {
      _imageStream?.Dispose();
      _imageStream = null;
    }

    private static byte[] TurnQuarterClockwise(byte[] data, int width, int height, int bytesPerPixel)
    {
      // Pixel (x, y) of the stream goes to (height - 1 - y, x) of the turned page, whose rows are
      // height pixels long.
      var turned = new byte[data.Length];
      for (var y = 0; y < height; y++)
      {
        for (var x = 0; x < width; x++)
        {
          Array.Copy(data, ((long)y * width + x) * bytesPerPixel, turned, ((long)x * height + (height - 1 - y)) * bytesPerPixel, bytesPerPixel);
        }
      }
      return turned;
    }
  }
}
