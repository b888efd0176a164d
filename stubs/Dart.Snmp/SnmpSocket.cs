// Stand-in for Dart.Snmp (commercial SNMP library, not served): a UDP socket of a manager that
// sends SNMP v1 requests and collects responses (one agent, all agents of a broadcast, or a table
// walked by GetNext).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Dart.Snmp
{
    public class SnmpSocket : IDisposable
    {
        private static int _requestId = Environment.TickCount & 0x3FFFFFFF;

        private readonly Manager _manager;
        private readonly Socket _socket;

        public SnmpSocket(Manager manager, IPEndPoint localEndPoint)
            : this(manager, localEndPoint, false)
        {
        }

        public SnmpSocket(Manager manager, IPEndPoint localEndPoint, bool dualMode)
        {
            _manager = manager ?? throw new ArgumentNullException(nameof(manager));
            if (localEndPoint == null)
            {
                throw new ArgumentNullException(nameof(localEndPoint));
            }
            _manager.ThrowIfDisposed();

            var local = localEndPoint.Resolve(localEndPoint.AddressFamily);
            _socket = new Socket(local.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
            try
            {
                if (local.AddressFamily == AddressFamily.InterNetworkV6)
                {
                    _socket.DualMode = dualMode;
                }
                else
                {
                    _socket.EnableBroadcast = true;
                }
                _socket.Bind(local);
            }
            catch
            {
                _socket.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Milliseconds to wait for responses.
        /// </summary>
        public int ReceiveTimeout { get; set; } = 5000;

        public AddressFamily AddressFamily => _socket.AddressFamily;

        /// <summary>
        /// Sends the request to the agent on port 161 and returns its response; throws a
        /// SocketException (TimedOut) when none comes within ReceiveTimeout.
        /// </summary>
        public ResponseMessage GetResponse(GetMessage request, string agentAddress)
        {
            return GetResponse(request, new IPEndPoint(agentAddress, 161));
        }

        public ResponseMessage GetResponse(GetMessage request, IPEndPoint agent)
        {
            return Exchange(request, SnmpPdu.GetRequest, agent, false).FirstOrDefault()
                   ?? throw new SocketException((int)SocketError.TimedOut);
        }

        /// <summary>
        /// Sends the request (typically to a broadcast address) and returns every response that
        /// arrives within ReceiveTimeout.
        /// </summary>
        public IEnumerable<ResponseMessage> GetResponses(GetMessage request, IPEndPoint agents)
        {
            return Exchange(request, SnmpPdu.GetRequest, agents, true);
        }

        /// <summary>
        /// Walks the table below the given entry OID with GetNext (community "public", as the
        /// callers pass none). Columns are the arc after the OID, rows the remaining index arcs;
        /// the result is [row, column] in OID order.
        /// </summary>
        public Variable[,] GetTable(string tableOid, string agentAddress)
        {
            var agent = new IPEndPoint(agentAddress, 161);
            var prefix = tableOid + ".";
            var cells = new Dictionary<(string row, int column), Variable>();
            var rows = new List<string>();
            var columns = new List<int>();

            var current = tableOid;
            while (true)
            {
                var request = new GetMessage { Version = SnmpVersion.Ver1, Community = "public" };
                request.Variables.Add(new Variable(current));
                var response = Exchange(request, SnmpPdu.GetNextRequest, agent, false).FirstOrDefault()
                               ?? throw new SocketException((int)SocketError.TimedOut);
                if (response.ErrorStatus != 0 || response.Variables.Count == 0)
                {
                    break; // noSuchName: end of the agent's MIB
                }

                var variable = response.Variables[0];
                if (!variable.Id.StartsWith(prefix, StringComparison.Ordinal) || Ber.CompareOids(variable.Id, current) <= 0)
                {
                    break;
                }

                var suffix = variable.Id.Substring(prefix.Length);
                var dot = suffix.IndexOf('.');
                if (dot < 0)
                {
                    throw new DecodingException("Table cell without index: " + variable.Id);
                }
                var column = int.Parse(suffix.Substring(0, dot), System.Globalization.CultureInfo.InvariantCulture);
                var row = suffix.Substring(dot + 1);
                if (!columns.Contains(column))
                {
                    columns.Add(column);
                }
                if (!rows.Contains(row))
                {
                    rows.Add(row);
                }
                cells[(row, column)] = variable;
                current = variable.Id;
            }

            columns.Sort();
            rows.Sort(Ber.CompareOids);
            var table = new Variable[rows.Count, columns.Count];
            for (var r = 0; r < rows.Count; r++)
            {
                for (var c = 0; c < columns.Count; c++)
                {
                    table[r, c] = cells.TryGetValue((rows[r], columns[c]), out var cell)
                        ? cell
                        : new Variable(prefix + columns[c] + "." + rows[r]);
                }
            }
            return table;
        }

        private List<ResponseMessage> Exchange(GetMessage request, byte pduType, IPEndPoint agent, bool collectAll)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }
            if (agent == null)
            {
                throw new ArgumentNullException(nameof(agent));
            }
            _manager.ThrowIfDisposed();

            var pdu = new SnmpPdu
            {
                Version = (int)request.Version,
                Community = request.Community,
                PduType = pduType,
                RequestId = Interlocked.Increment(ref _requestId),
                Variables = request.Variables.ToList()
            };
            _socket.SendTo(pdu.Encode(), agent.Resolve(_socket.AddressFamily));

            var responses = new List<ResponseMessage>();
            var buffer = new byte[65535];
            var watch = Stopwatch.StartNew();
            while (true)
            {
                var remaining = ReceiveTimeout - (int)watch.ElapsedMilliseconds;
                if (remaining <= 0)
                {
                    break;
                }
                _socket.ReceiveTimeout = remaining;

                EndPoint from = new System.Net.IPEndPoint(_socket.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any, 0);
                int length;
                try
                {
                    length = _socket.ReceiveFrom(buffer, ref from);
                }
                catch (SocketException se) when (se.SocketErrorCode == SocketError.TimedOut || se.SocketErrorCode == SocketError.WouldBlock)
                {
                    break;
                }

                SnmpPdu reply;
                try
                {
                    reply = SnmpPdu.Decode(buffer, length);
                }
                catch (DecodingException)
                {
                    if (!collectAll)
                    {
                        throw;
                    }
                    continue; // something else answered the broadcast
                }
                if (reply.PduType != SnmpPdu.GetResponse || reply.RequestId != pdu.RequestId)
                {
                    continue;
                }

                foreach (var variable in reply.Variables)
                {
                    variable.Definition = _manager.Mib.Find(variable.Id);
                }

                var origin = (System.Net.IPEndPoint)from;
                if (origin.Address.IsIPv4MappedToIPv6)
                {
                    origin = new System.Net.IPEndPoint(origin.Address.MapToIPv4(), origin.Port);
                }
                responses.Add(new ResponseMessage(reply, origin));
                if (!collectAll)
                {
                    break;
                }
            }
            return responses;
        }

        public void Dispose()
        {
            _socket.Dispose();
        }
    }
}
