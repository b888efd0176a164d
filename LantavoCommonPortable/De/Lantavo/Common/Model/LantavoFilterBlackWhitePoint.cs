namespace De.Lantavo.Common.Model
{
  using System.Runtime.Serialization;

  /// <summary>
  /// Filter that maps the given black and white points to pure black and white.
  /// </summary>
  [DataContract]
  public class LantavoFilterBlackWhitePoint
  {
    [DataMember]
    public LantavoFilterColorPoint BlackPoint { get; set; } = new LantavoFilterColorPoint();

    [DataMember]
    public LantavoFilterColorPoint WhitePoint { get; set; } = new LantavoFilterColorPoint();

    /// <summary>
    /// Sets black to 0 and white to the full value of the color space, with no fraction.
    /// </summary>
    public void SetDefaultBlackWhitePointValues(LantavoColorManagementColorSpace colorSpace)
    {
      // Lab keeps its lightness in 0..100, every other space in 0..255.
      short white = colorSpace == LantavoColorManagementColorSpace.Lab ? (short)100 : (short)255;
      BlackPoint.Value = new LantavoColorQuad(0, 0, 0, 255);
      WhitePoint.Value = new LantavoColorQuad(white, white, white, 255);
      BlackPoint.Fraction = 0;
      WhitePoint.Fraction = 0;
    }
  }
}
