// Stand-in for Dart.Snmp (commercial SNMP library, not served): the SNMP v1 value types a
// variable carries (INTEGER, OCTET STRING, NULL).
using System;
using System.Linq;
using System.Text;

namespace Dart.Snmp.SimpleType
{
    public abstract class SimpleTypeBase
    {
        internal abstract byte Tag { get; }

        /// <summary>
        /// The content octets of the value as sent on the wire.
        /// </summary>
        public abstract byte[] ToArray();
    }

    public class Integer : SimpleTypeBase
    {
        public Integer(long value)
        {
            Value = value;
        }

        public long Value { get; }

        internal override byte Tag => Ber.TagInteger;

        public override byte[] ToArray() => Ber.EncodeIntegerContent(Value);

        public override string ToString() => Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    public class OctetString : SimpleTypeBase
    {
        private readonly byte[] _data;

        public OctetString(byte[] data)
        {
            _data = data ?? Array.Empty<byte>();
        }

        public OctetString(string text)
            : this(Encoding.UTF8.GetBytes(text ?? string.Empty))
        {
        }

        internal override byte Tag => Ber.TagOctetString;

        public override byte[] ToArray() => (byte[])_data.Clone();

        public override string ToString() => Encoding.UTF8.GetString(_data);

        internal bool IsPrintable => _data.All(b => b >= 0x20 && b < 0x7F || b == '\r' || b == '\n' || b == '\t');
    }

    public class Null : SimpleTypeBase
    {
        internal override byte Tag => Ber.TagNull;

        public override byte[] ToArray() => Array.Empty<byte>();

        public override string ToString() => string.Empty;
    }
}
