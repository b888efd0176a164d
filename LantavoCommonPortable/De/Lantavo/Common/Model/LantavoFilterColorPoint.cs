namespace De.Lantavo.Common.Model
{
  using System.Runtime.Serialization;

  /// <summary>
  /// The black or the white point of a black/white filter: the color taken as black (or white),
  /// and the percentage (Fraction, 0..100) by which it is moved toward the other point.
  /// </summary>
  [DataContract]
  public class LantavoFilterColorPoint
  {
    [DataMember]
    public LantavoColorQuad Value { get; set; } = new LantavoColorQuad(-1, -1, -1, -1);

    [DataMember]
    public double Fraction { get; set; }

    /// <summary>
    /// True when the point is taken from the histogram of the image instead of Value.
    /// </summary>
    [DataMember]
    public bool IsAdaptive { get; set; }

    /// <summary>
    /// False when the point is a gray (all channels alike).
    /// </summary>
    [DataMember]
    public bool IsColorized { get; set; }
  }
}
