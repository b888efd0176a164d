namespace De.Lantavo.Common.Model
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Runtime.Serialization;

  /// <summary>
  /// Histogram of an image area as computed by the graphics engine; one channel per color
  /// component (see <see cref="LantavoHistogramRgb"/> and <see cref="LantavoHistogramLab"/>).
  /// </summary>
  [DataContract]
  public abstract class LantavoHistogram
  {
    /// <summary>
    /// Share of the pixels that may lie beyond an adaptive black or white point (0.5 % each side).
    /// </summary>
    protected const double ClippedShare = 0.005;
  }

  /// <summary>
  /// Counts per value (0..255) of one color component.
  /// </summary>
  [DataContract]
  public class LantavoHistogramChannel
  {
    [DataMember]
    private Dictionary<byte, int> _histogramData = new Dictionary<byte, int>();

    /// <summary>
    /// Pixel count per value; values that do not occur are missing.
    /// </summary>
    public Dictionary<byte, int> HistogramData
    {
      get { return _histogramData; }
    }

    /// <summary>
    /// Number of pixels counted.
    /// </summary>
    public long Total
    {
      get { return _histogramData.Values.Sum(x => (long)x); }
    }

    /// <summary>
    /// Replaces the counts; null leaves the channel empty.
    /// </summary>
    public void SetHistogramData(Dictionary<byte, int> histogramData)
    {
      _histogramData = histogramData == null ? new Dictionary<byte, int>() : new Dictionary<byte, int>(histogramData);
    }

    /// <summary>
    /// Counts one more pixel of the given value.
    /// </summary>
    public void Add(byte value)
    {
      _histogramData.TryGetValue(value, out int count);
      _histogramData[value] = count + 1;
    }

    /// <summary>
    /// The smallest value at or below which the given share (0..1) of the pixels lies; 0 for an
    /// empty channel.
    /// </summary>
    public byte Percentile(double share)
    {
      long total = Total;
      if (total == 0)
      {
        return 0;
      }

      double limit = share * total;
      long sum = 0;
      foreach (KeyValuePair<byte, int> entry in _histogramData.OrderBy(x => x.Key))
      {
        sum += entry.Value;
        if (sum >= limit && sum > 0)
        {
          return entry.Key;
        }
      }

      return _histogramData.Keys.Max();
    }

    /// <summary>
    /// Median value of the channel.
    /// </summary>
    public byte Median()
    {
      return Percentile(0.5);
    }
  }

  /// <summary>
  /// Black and white point found in a histogram.
  /// </summary>
  public class LantavoHistogramBlackWhitePoints
  {
    public LantavoRgbColorValue BlackPoint { get; private set; }

    public LantavoRgbColorValue WhitePoint { get; private set; }

    public LantavoHistogramBlackWhitePoints(LantavoRgbColorValue blackPoint, LantavoRgbColorValue whitePoint)
    {
      BlackPoint = blackPoint;
      WhitePoint = whitePoint;
    }
  }

  /// <summary>
  /// Histogram of an RGB image.
  /// </summary>
  [DataContract]
  public class LantavoHistogramRgb : LantavoHistogram
  {
    [DataMember]
    public LantavoHistogramChannel RedChannel { get; private set; } = new LantavoHistogramChannel();

    [DataMember]
    public LantavoHistogramChannel GreenChannel { get; private set; } = new LantavoHistogramChannel();

    [DataMember]
    public LantavoHistogramChannel BlueChannel { get; private set; } = new LantavoHistogramChannel();

    /// <summary>
    /// Per channel median of the area.
    /// </summary>
    public LantavoRgbColorValue CalculateMedianColor()
    {
      return new LantavoRgbColorValue(RedChannel.Median(), GreenChannel.Median(), BlueChannel.Median());
    }

    /// <summary>
    /// For a color picked by the user both points are the color of the picked area (its median).
    /// </summary>
    public LantavoHistogramBlackWhitePoints CalculateBlackWhitePointsForPicker()
    {
      return new LantavoHistogramBlackWhitePoints(CalculateMedianColor(), CalculateMedianColor());
    }

    /// <summary>
    /// Adaptive black and white point: the values below and above which only 0.5 % of the pixels
    /// lie, per channel for a colorized point, else the same gray (mean of the channel values) in
    /// all channels.
    /// </summary>
    public LantavoHistogramBlackWhitePoints CalculateBlackWhitePoints(bool blackIsColorized, bool whiteIsColorized)
    {
      LantavoRgbColorValue black = new LantavoRgbColorValue(RedChannel.Percentile(ClippedShare), GreenChannel.Percentile(ClippedShare), BlueChannel.Percentile(ClippedShare));
      LantavoRgbColorValue white = new LantavoRgbColorValue(RedChannel.Percentile(1 - ClippedShare), GreenChannel.Percentile(1 - ClippedShare), BlueChannel.Percentile(1 - ClippedShare));
      return new LantavoHistogramBlackWhitePoints(blackIsColorized ? black : ToGray(black), whiteIsColorized ? white : ToGray(white));
    }

    private static LantavoRgbColorValue ToGray(LantavoRgbColorValue color)
    {
      short gray = (short)Math.Round((color.ValueR + color.ValueG + color.ValueB) / 3.0);
      return new LantavoRgbColorValue(gray, gray, gray);
    }
  }

  /// <summary>
  /// A Lab color: L in 0..100, a and b in -128..127.
  /// </summary>
  public class LantavoLabColorValue
  {
    public double ValueL { get; set; }

    public double ValueA { get; set; }

    public double ValueB { get; set; }

    public LantavoLabColorValue(double valueL, double valueA, double valueB)
    {
      ValueL = valueL;
      ValueA = valueA;
      ValueB = valueB;
    }
  }

  /// <summary>
  /// Histogram of an image in Lab. The L channel counts L (0..100); the a and b channels count
  /// a + 128 and b + 128.
  /// </summary>
  [DataContract]
  public class LantavoHistogramLab : LantavoHistogram
  {
    /// <summary>
    /// Offset of a and b in their channels.
    /// </summary>
    public const int AbOffset = 128;

    [DataMember]
    public LantavoHistogramChannel LChannel { get; private set; } = new LantavoHistogramChannel();

    [DataMember]
    public LantavoHistogramChannel AChannel { get; private set; } = new LantavoHistogramChannel();

    [DataMember]
    public LantavoHistogramChannel BChannel { get; private set; } = new LantavoHistogramChannel();

    /// <summary>
    /// Per channel median of the area.
    /// </summary>
    public LantavoLabColorValue CalculateMedianColor()
    {
      return new LantavoLabColorValue(LChannel.Median(), AChannel.Median() - AbOffset, BChannel.Median() - AbOffset);
    }

    /// <summary>
    /// Radius in the a/b plane around the median that holds the colors of the area: the distance
    /// to the corner of the 5 %..95 % range of a and b.
    /// </summary>
    public double CalculateRadius()
    {
      double a = (AChannel.Percentile(0.95) - AChannel.Percentile(0.05)) / 2.0;
      double b = (BChannel.Percentile(0.95) - BChannel.Percentile(0.05)) / 2.0;
      return Math.Sqrt((a * a) + (b * b));
    }
  }
}
