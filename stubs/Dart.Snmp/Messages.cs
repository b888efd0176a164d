// Stand-in for Dart.Snmp (commercial SNMP library, not served): the request and response messages,
// and the SNMP v1 PDU they travel in.
using System;
using System.Collections.Generic;
using Dart.Snmp.SimpleType;

namespace Dart.Snmp
{
    public class GetMessage
    {
        /// <summary>
        /// Only SNMP v1 can be sent, since SnmpVersion has no other member, whereas the real
        /// library also speaks SNMP v2c and v3.
        /// </summary>
        public SnmpVersion Version { get; set; } = SnmpVersion.Ver1;

        public string Community { get; set; } = "public";

        public List<Variable> Variables { get; } = new List<Variable>();
    }

    public class ResponseMessage
    {
        internal ResponseMessage(SnmpPdu pdu, System.Net.IPEndPoint origin)
        {
            Variables = pdu.Variables;
            ErrorStatus = pdu.ErrorStatus;
            Origin = origin;
        }

        public List<Variable> Variables { get; }

        public System.Net.IPEndPoint Origin { get; }

        internal int ErrorStatus { get; }
    }

    /// <summary>
    /// Message ::= SEQUENCE { version INTEGER, community OCTET STRING, pdu }
    /// pdu ::= [tag] SEQUENCE { request-id, error-status, error-index, SEQUENCE OF { oid, value } }
    /// </summary>
    internal sealed class SnmpPdu
    {
        public const byte GetRequest = 0xA0;
        public const byte GetNextRequest = 0xA1;
        public const byte GetResponse = 0xA2;
        public const int NoSuchName = 2;

        public int Version { get; set; }

        public string Community { get; set; }

        public byte PduType { get; set; }

        public int RequestId { get; set; }

        public int ErrorStatus { get; set; }

        public int ErrorIndex { get; set; }

        public List<Variable> Variables { get; set; } = new List<Variable>();

        public byte[] Encode()
        {
            var bindings = new List<byte[]>();
            foreach (var variable in Variables)
            {
                bindings.Add(Ber.Tlv(Ber.TagSequence,
                    Ber.Tlv(Ber.TagOid, Ber.EncodeOid(variable.Id)),
                    Ber.Tlv(variable.Value.Tag, variable.Value.ToArray())));
            }

            return Ber.Tlv(Ber.TagSequence,
                Ber.Tlv(Ber.TagInteger, Ber.EncodeIntegerContent(Version)),
                Ber.Tlv(Ber.TagOctetString, System.Text.Encoding.UTF8.GetBytes(Community ?? string.Empty)),
                Ber.Tlv(PduType,
                    Ber.Tlv(Ber.TagInteger, Ber.EncodeIntegerContent(RequestId)),
                    Ber.Tlv(Ber.TagInteger, Ber.EncodeIntegerContent(ErrorStatus)),
                    Ber.Tlv(Ber.TagInteger, Ber.EncodeIntegerContent(ErrorIndex)),
                    Ber.Tlv(Ber.TagSequence, bindings.ToArray())));
        }

        public static SnmpPdu Decode(byte[] data, int length)
        {
            var reader = new Ber.Reader(data, 0, length);
            var message = reader.Enter(Ber.TagSequence);
            var pdu = new SnmpPdu
            {
                Version = (int)message.ReadInteger(),
                Community = System.Text.Encoding.UTF8.GetString(message.Read(Ber.TagOctetString))
            };
            pdu.PduType = message.PeekTag();
            var body = message.Enter(pdu.PduType);
            pdu.RequestId = (int)body.ReadInteger();
            pdu.ErrorStatus = (int)body.ReadInteger();
            pdu.ErrorIndex = (int)body.ReadInteger();
            var list = body.Enter(Ber.TagSequence);
            while (!list.AtEnd)
            {
                var binding = list.Enter(Ber.TagSequence);
                var oid = Ber.DecodeOid(binding.Read(Ber.TagOid));
                var tag = binding.PeekTag();
                var content = binding.Read(tag);
                SimpleTypeBase value;
                switch (tag)
                {
                    case Ber.TagInteger:
                        value = new Integer(Ber.DecodeIntegerContent(content));
                        break;
                    case Ber.TagOctetString:
                        value = new OctetString(content);
                        break;
                    case Ber.TagNull:
                        value = new Null();
                        break;
                    // Any other value type in a response, such as an OBJECT IDENTIFIER, IpAddress,
                    // Counter or TimeTicks, throws here, whereas the real library decodes those
                    // types as values.
                    default:
                        throw new DecodingException("Unsupported value type 0x" + tag.ToString("X2") + " for " + oid);
                }
                pdu.Variables.Add(new Variable(oid, value));
            }
            return pdu;
        }
    }
}
