using System.Runtime.Serialization;

namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// One grey correction of an RGB filter chain: the picked colour that is to become neutral grey.
    /// </summary>
    [DataContract]
    public class LantavoGreyCorrection
    {
        [DataMember]
        public LantavoColorQuad Value { get; set; } = new LantavoColorQuad(-1, -1, -1, -1);
    }

    /// <summary>
    /// One colour exchange of a Lab filter chain: colours within the radius around the source colour are moved to the target colour.
    /// </summary>
    [DataContract]
    public class LantavoColorExchange
    {
        [DataMember]
        public LantavoLabColorValue SourceColor { get; set; } = new LantavoLabColorValue(0, 0, 0);

        [DataMember]
        public LantavoLabColorValue TargetColor { get; set; } = new LantavoLabColorValue(0, 0, 0);

        [DataMember]
        public short ExchangeRadius { get; set; }
    }
}

namespace De.Lantavo.Common.Model
{
    public static class LantavoLabColorValueExtensions
    {
        /// <summary>
        /// Takes over the L, a and b values of <paramref name="source"/> (a colour exchange starts with target = source).
        /// </summary>
        public static void CopyContent(this LantavoLabColorValue target, LantavoLabColorValue source)
        {
            target.ValueL = source.ValueL;
            target.ValueA = source.ValueA;
            target.ValueB = source.ValueB;
        }
    }
}
