// Stand-in for Dart.Snmp (commercial SNMP library, not served): an endpoint given by address or
// host name, resolved when a socket binds or sends.
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Dart.Snmp
{
    public class IPEndPoint
    {
        private readonly IPAddress _address;
        private readonly string _host;

        public IPEndPoint(IPAddress address, int port)
        {
            _address = address ?? throw new ArgumentNullException(nameof(address));
            AddressFamily = address.AddressFamily;
            Port = port;
        }

        /// <summary>
        /// The any-address of the family, port 0.
        /// </summary>
        public IPEndPoint(AddressFamily addressFamily)
            : this(addressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any, 0)
        {
        }

        public IPEndPoint(string hostNameOrAddress, int port)
            : this(hostNameOrAddress, AddressFamily.Unspecified, port)
        {
        }

        public IPEndPoint(string hostNameOrAddress, AddressFamily addressFamily, int port)
        {
            if (hostNameOrAddress == null)
            {
                throw new ArgumentNullException(nameof(hostNameOrAddress));
            }
            if (IPAddress.TryParse(hostNameOrAddress, out var address))
            {
                _address = address;
                addressFamily = address.AddressFamily;
            }
            _host = hostNameOrAddress;
            AddressFamily = addressFamily;
            Port = port;
        }

        public AddressFamily AddressFamily { get; }

        public int Port { get; }

        /// <summary>
        /// The address to use on a socket of the given family; IPv4 goes IPv4-mapped on an IPv6
        /// (dual-mode) socket.
        /// </summary>
        internal System.Net.IPEndPoint Resolve(AddressFamily socketFamily)
        {
            var address = _address;
            if (address == null)
            {
                var addresses = Dns.GetHostAddresses(_host);
                address = addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork)
                          ?? addresses.FirstOrDefault()
                          ?? throw new SocketException((int)SocketError.HostNotFound);
            }
            if (socketFamily == AddressFamily.InterNetworkV6 && address.AddressFamily == AddressFamily.InterNetwork)
            {
                address = address.MapToIPv6();
            }
            return new System.Net.IPEndPoint(address, Port);
        }

        public override string ToString() => (_address?.ToString() ?? _host) + ":" + Port;
    }
}
