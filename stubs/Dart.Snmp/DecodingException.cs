// Stand-in for Dart.Snmp (commercial SNMP library, not served): thrown when a received datagram
// is not a well-formed SNMP message.
using System;

namespace Dart.Snmp
{
    public class DecodingException : Exception
    {
        public DecodingException(string message)
            : base(message)
        {
        }
    }
}
