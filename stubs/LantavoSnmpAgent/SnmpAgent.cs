// Stand-in for the SNMP agent of a print/scan server (a device): an SNMP v1 agent that answers
// Get and GetNext for the values it is given, over UDP. Requests of another version or community
// are dropped, as a v1 agent does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Dart.Snmp;
using Dart.Snmp.SimpleType;

namespace LantavoSnmpAgent
{
    public sealed class SnmpAgent : IDisposable
    {
        private readonly SortedList<string, SimpleTypeBase> _values = new SortedList<string, SimpleTypeBase>(Comparer<string>.Create(Ber.CompareOids));
        private readonly string _community;
        private readonly Socket _socket;
        private Thread _thread;

        public SnmpAgent(System.Net.IPEndPoint bindTo, string community)
        {
            _community = community;
            _socket = new Socket(bindTo.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
            _socket.Bind(bindTo);
        }

        public System.Net.IPEndPoint LocalEndPoint => (System.Net.IPEndPoint)_socket.LocalEndPoint;

        /// <summary>Sets a value; set all values before Start.</summary>
        public void Set(string oid, string text) => _values[oid] = new OctetString(text);

        public void Set(string oid, byte[] octets) => _values[oid] = new OctetString(octets);

        public void Set(string oid, long number) => _values[oid] = new Integer(number);

        public void Start()
        {
            _thread = new Thread(Serve) { IsBackground = true, Name = "SNMP agent" };
            _thread.Start();
        }

        private void Serve()
        {
            var buffer = new byte[65535];
            while (true)
            {
                EndPoint from = new System.Net.IPEndPoint(IPAddress.Any, 0);
                int length;
                try
                {
                    length = _socket.ReceiveFrom(buffer, ref from);
                }
                catch (SocketException)
                {
                    continue;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }

                try
                {
                    var reply = Answer(SnmpPdu.Decode(buffer, length));
                    if (reply != null)
                    {
                        _socket.SendTo(reply.Encode(), from);
                    }
                }
                catch (DecodingException ex)
                {
                    Console.Error.WriteLine("Dropped undecodable request from " + from + ": " + ex.Message);
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
            }
        }

        internal SnmpPdu Answer(SnmpPdu request)
        {
            // Request types other than Get and GetNext, a SetRequest among them, are dropped here
            // with no reply, whereas an RFC 1157 agent answers a SetRequest with a GetResponse,
            // carrying an error status when the value cannot be set.
            if (request.Version != (int)SnmpVersion.Ver1 || request.Community != _community ||
                (request.PduType != SnmpPdu.GetRequest && request.PduType != SnmpPdu.GetNextRequest))
            {
                return null;
            }

            var reply = new SnmpPdu
            {
                Version = request.Version,
                Community = request.Community,
                PduType = SnmpPdu.GetResponse,
                RequestId = request.RequestId
            };

            for (var i = 0; i < request.Variables.Count; i++)
            {
                var oid = request.Variables[i].Id;
                string found;
                if (request.PduType == SnmpPdu.GetRequest)
                {
                    found = _values.ContainsKey(oid) ? oid : null;
                }
                else
                {
                    found = _values.Keys.FirstOrDefault(k => Ber.CompareOids(k, oid) > 0);
                }

                if (found == null)
                {
                    // v1: the whole request fails, the bindings come back as asked
                    reply.ErrorStatus = SnmpPdu.NoSuchName;
                    reply.ErrorIndex = i + 1;
                    reply.Variables = request.Variables;
                    return reply;
                }
                reply.Variables.Add(new Variable(found, _values[found]));
            }
            return reply;
        }

        public void Dispose()
        {
            _socket.Dispose();
            _thread?.Join(1000);
        }
    }
}
