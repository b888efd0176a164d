// Stand-in for Dart.Snmp (commercial SNMP library, not served): one variable binding, an OID and
// its value.
using System;
using System.Linq;
using Dart.Snmp.SimpleType;

namespace Dart.Snmp
{
    public class Variable
    {
        public Variable(string oid)
            : this(oid, new Null())
        {
        }

        internal Variable(string oid, SimpleTypeBase value)
        {
            Ber.EncodeOid(oid); // rejects a malformed OID at once
            Id = oid;
            Value = value;
        }

        internal string Id { get; }

        public SimpleTypeBase Value { get; }

        /// <summary>
        /// Set from the manager's MIB when the variable is received.
        /// </summary>
        internal MibNode Definition { get; set; }

        /// <summary>
        /// The value as text: numbers in decimal, octet strings as text when the MIB names them a
        /// DisplayString or they are printable, otherwise as hex octets.
        /// </summary>
        public string FormatValue()
        {
            if (Value is OctetString octets)
            {
                var syntax = Definition?.Syntax;
                if (syntax == "DisplayString" || (syntax == null && octets.IsPrintable))
                {
                    return octets.ToString();
                }

                var separator = syntax == "PhysAddress" ? ":" : " ";
                return string.Join(separator, octets.ToArray().Select(b => b.ToString("X2")));
            }

            return Value.ToString();
        }

        public override string ToString() => Id + " = " + FormatValue();
    }
}
