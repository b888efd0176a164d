using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace De.Lantavo.Common
{
    /// <summary>
    /// Trace output device that writes to network over UDP.
    /// </summary>
    [LantavoTracerOutputDevice("Udp")]
    public sealed class LantavoTracerUdpOutputDevice : ILantavoTracerOutputDevice, IDisposable
    {
        /// <summary>
        /// Output network trace host name.
        /// </summary>
        private string? _networkTraceHost;

        /// <summary>
        /// Output network trace port.
        /// </summary>
        private int _networkTracePort;

        /// <summary>
        /// End point.
        /// </summary>
        private IPEndPoint? _endPoint;

        /// <summary>
        /// UDP client.
        /// </summary>
        private UdpClient? _udpClient;

        #region Public Properties

        /// <summary>
        /// Device name.
        /// </summary>
        public string Name
        {
            get
            {
                return "Udp";
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Opens device.
        /// </summary>
        public void Open()
        {
            // The host is resolved once here and the first address returned is used, so DNS
            // changes take effect only after a new Open. A missing Host makes GetHostEntry throw.
            IPHostEntry hostEntry = Dns.GetHostEntry(_networkTraceHost!);
            IPAddress ipAddress = hostEntry.AddressList[0];
            _endPoint = new IPEndPoint(ipAddress, _networkTracePort);

            // No connection is made and nothing confirms delivery; each trace is sent to
            // _endPoint.
            _udpClient = new UdpClient(ipAddress.AddressFamily);
        }

        /// <summary>
        /// Closes device.
        /// </summary>
        public void Close()
        {
            if (_udpClient != null)
            {
                try
                {
                    _udpClient.Close();
                }
                finally
                {
                    _udpClient = null;
                }
            }
            // The endpoint is dropped too, so reopening resolves the host again.
            _endPoint = null;
        }

        /// <summary>
        /// Determines whether device can write.
        /// </summary>
        public bool IsWritable()
        {
            // Writable right after Open, whether or not anything listens at the endpoint.
            return _udpClient != null;
        }

        /// <summary>
        /// Formats trace information according to device requirements.
        /// </summary>
        /// <param name="trace">Trace information.</param>
        public void WriteTrace(string trace)
        {
            try
            {
                // One trace becomes one UTF-8 datagram without a line terminator; a receiver must
                // treat each datagram as one line.
                byte[] dataBytes = Encoding.UTF8.GetBytes(trace);
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'UdpClient.Send(byte[], int, IPEndPoint)' is unsupported on: 'maccatalyst', 'ios', 'tvos'
                // Sent immediately, which is why Flush has nothing to do.
                _udpClient!.Send(dataBytes, dataBytes.Length, _endPoint);
#pragma warning restore CA1416 // This call site is reachable on all platforms. 'UdpClient.Send(byte[], int, IPEndPoint)' is unsupported on: 'maccatalyst', 'ios', 'tvos'
            }
            catch (SocketException)
            {
                // The connection to a remote tracer might break.
                // This is irrelevant and should be handled silently.
                Close();
            }
        }

        /// <summary>
        /// Makes device to update its internal state.
        /// </summary>
        public void Update()
        {
        }

        /// <summary>
        /// Flushes content.
        /// </summary>
        public void Flush()
        {
        }

        /// <summary>
        /// Gets list of available parameters.
        /// </summary>
        /// <returns>Available parameters list.</returns>
        public String[] GetAvailableParameters()
        {
            return new String[] { "Host", "Port" };
        }

        /// <summary>
        /// Sets specified parameter.
        /// </summary>
        /// <param name="name">Parameter name.</param>
        /// <param name="value">Parameter value.</param>
        public void SetParameter(string name, object? value)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            switch (name.ToUpperInvariant())
            {
                case "HOST":
                    _networkTraceHost = Convert.ToString(value, CultureInfo.InvariantCulture);
                    break;
                case "PORT":
                    _networkTracePort = Convert.ToInt32(value, CultureInfo.InvariantCulture);
                    break;
                default:
                    return;
            }
        }

        #endregion

        #region IDispose Members

        /// <summary>
        /// Determines whether instance has been disposed.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Releases resources.
        /// </summary>
        /// <param name="disposing">Flag of clearing all resources.</param>
        private void Dispose(bool disposing)
        {
            // The class is sealed, so this is private and only called with true.
            if (!_disposed)
            {
                if (disposing)
                {
                    Close();
                }

                _disposed = true;
            }
        }

        /// <summary>
        /// Releases all resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
