/*
 * Returns a finished histogram over IPC as three plain byte-to-count dictionaries plus a color
 * space tag, not as the histogram object. The constructor spreads an RGB or Lab histogram over
 * slots One, Two and Three. Histogram() rebuilds the matching type from those slots, so both sides
 * must keep the same slot order.
 */
namespace De.Lantavo.Ipc
{
  using System;
  using System.Collections.Generic;
  using System.Runtime.Serialization;

  using Lantavo.Common;
  using Lantavo.Common.Model;

  /// <summary>
  /// Description of LantavoIpcReplyHistogramFinished.
  /// </summary>
  [DataContract]
  public class LantavoIpcReplyHistogramFinished : LantavoIpcReplyCommandFinished
  {
    #region Properties

    [DataMember]
    public Dictionary<byte, int> HistogramDataOne { get; private set; }

    [DataMember]
    public Dictionary<byte, int> HistogramDataTwo { get; private set; }

    [DataMember]
    public Dictionary<byte, int> HistogramDataThree { get; private set; }

    [DataMember]
    public LantavoColorManagementColorSpace ColorSpace { get; private set; }

    #endregion

    public LantavoHistogram Histogram()
    {
      switch (ColorSpace)
      {
        case LantavoColorManagementColorSpace.Lab:
          var histogramLab = new LantavoHistogramLab();
          // The slot order mirrors the constructor: Three holds L, One holds a, and Two holds b.
          // Swapping any of these lines would mix channels after the round trip.
          histogramLab.LChannel.SetHistogramData(HistogramDataThree);
          histogramLab.AChannel.SetHistogramData(HistogramDataOne);
          histogramLab.BChannel.SetHistogramData(HistogramDataTwo);
          return histogramLab;
        case LantavoColorManagementColorSpace.Rgb:
          var histogramRgb = new LantavoHistogramRgb();
          // RGB uses the same scheme: Three is blue, One red, Two green. For example, red counts
          // stored in One by the constructor come back into RedChannel.
          histogramRgb.BlueChannel.SetHistogramData(HistogramDataThree);
          histogramRgb.RedChannel.SetHistogramData(HistogramDataOne);
          histogramRgb.GreenChannel.SetHistogramData(HistogramDataTwo);
          return histogramRgb;
      }

      // Any color space other than Lab or Rgb is traced and yields null, so callers must handle a
      // null histogram.
      LantavoTracer.TraceError("Unsupported color space {0}", ColorSpace);
      return null;
    }

    public LantavoIpcReplyHistogramFinished(LantavoHistogram histogram, bool success, string logFile, Guid info)
      : base(success, logFile, info)
    {
      if (histogram == null)
      {
        throw new ArgumentNullException(nameof(histogram));
      }

      // A histogram that is neither RGB nor Lab matches no case. All three dictionaries then stay
      // null and ColorSpace keeps its default value.
      switch (histogram)
      {
        case LantavoHistogramRgb rgbHistogram:
          HistogramDataThree = rgbHistogram.BlueChannel.HistogramData;
          HistogramDataOne = rgbHistogram.RedChannel.HistogramData;
          HistogramDataTwo = rgbHistogram.GreenChannel.HistogramData;
          ColorSpace = LantavoColorManagementColorSpace.Rgb;
          break;
        case LantavoHistogramLab labHistogram:
          HistogramDataThree = labHistogram.LChannel.HistogramData;
          HistogramDataOne = labHistogram.AChannel.HistogramData;
          HistogramDataTwo = labHistogram.BChannel.HistogramData;
          ColorSpace = LantavoColorManagementColorSpace.Lab;
          break;
      }
    }

    public override string ToString()
    {
      return base.ToString() + LantavoNewToolsPortable.InvariantGuardedFormat(", ColorSpace={3}, HistogramDataOne={0}, HistogramDataTwo={1}, HistogramDataThree={2}", HistogramDataThree, HistogramDataOne, HistogramDataTwo, ColorSpace);
    }
  }
}
