namespace De.Lantavo.Common.Model
{
  using System.Globalization;
  using System.Runtime.Serialization;

  /// <summary>
  /// Four color values of a filter setting; for RGB Value0..Value2 are red, green and blue and
  /// Value3 is alpha, for gray only Value0 is used. -1 stands for "not set".
  /// </summary>
  [DataContract]
  public class LantavoColorQuad
  {
    [DataMember]
    public short Value0 { get; set; }

    [DataMember]
    public short Value1 { get; set; }

    [DataMember]
    public short Value2 { get; set; }

    [DataMember]
    public short Value3 { get; set; }

    public LantavoColorQuad()
    {
    }

    public LantavoColorQuad(short value0, short value1, short value2, short value3)
    {
      Value0 = value0;
      Value1 = value1;
      Value2 = value2;
      Value3 = value3;
    }

    public override string ToString()
    {
      return string.Format(CultureInfo.InvariantCulture, "({0},{1},{2},{3})", Value0, Value1, Value2, Value3);
    }
  }
}
