namespace De.Lantavo.Common.Model
{
  using System.Globalization;
  using System.Runtime.Serialization;

  /// <summary>
  /// An RGB color with one 0..255 value per channel.
  /// </summary>
  [DataContract]
  public class LantavoRgbColorValue
  {
    [DataMember]
    public short ValueR { get; set; }

    [DataMember]
    public short ValueG { get; set; }

    [DataMember]
    public short ValueB { get; set; }

    public LantavoRgbColorValue()
    {
    }

    public LantavoRgbColorValue(short valueR, short valueG, short valueB)
    {
      ValueR = valueR;
      ValueG = valueG;
      ValueB = valueB;
    }

    /// <summary>
    /// True when every channel lies within 0..255.
    /// </summary>
    public bool IsValid()
    {
      return IsValidChannel(ValueR) && IsValidChannel(ValueG) && IsValidChannel(ValueB);
    }

    /// <summary>
    /// Compares the channel values; with <paramref name="orBothInvalid"/> two invalid colors count
    /// as equal too.
    /// </summary>
    public bool ValueEquals(LantavoRgbColorValue other, bool orBothInvalid)
    {
      if (other == null)
      {
        return false;
      }

      if (orBothInvalid && !IsValid() && !other.IsValid())
      {
        return true;
      }

      return ValueR == other.ValueR && ValueG == other.ValueG && ValueB == other.ValueB;
    }

    private static bool IsValidChannel(short value)
    {
      return value >= 0 && value <= 255;
    }

    public override string ToString()
    {
      return string.Format(CultureInfo.InvariantCulture, "RGB({0},{1},{2})", ValueR, ValueG, ValueB);
    }
  }
}
