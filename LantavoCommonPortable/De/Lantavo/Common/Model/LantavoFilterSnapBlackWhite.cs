namespace De.Lantavo.Common.Model
{
  using System.Runtime.Serialization;

  /// <summary>
  /// Filter that snaps colors near the black and white points to pure black and white.
  /// </summary>
  [DataContract]
  public class LantavoFilterSnapBlackWhite
  {
    [DataMember]
    public LantavoFilterColorPoint BlackPoint { get; set; } = new LantavoFilterColorPoint();

    [DataMember]
    public LantavoFilterColorPoint WhitePoint { get; set; } = new LantavoFilterColorPoint();
  }
}
