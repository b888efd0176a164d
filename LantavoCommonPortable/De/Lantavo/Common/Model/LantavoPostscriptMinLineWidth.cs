namespace De.Lantavo.Common.Model
{
  /// <summary>
  /// Minimum width of PostScript lines. The graphics engine names the widths by pixels, the
  /// PostScript preset view by "power"; both names stand for the same width.
  /// </summary>
  public enum LantavoPostscriptMinLineWidth
  {
    None = 0,
    Line1Pixel = 1,
    Line2Pixel = 2,
    Line3Pixel = 3,
    Line4Pixel = 4,
    Power1 = Line1Pixel,
    Power2 = Line2Pixel,
    Power3 = Line3Pixel,
    Power4 = Line4Pixel
  }
}
