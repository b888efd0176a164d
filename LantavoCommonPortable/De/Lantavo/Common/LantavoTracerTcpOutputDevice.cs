using System;
using System.Globalization;
using System.IO;
using System.Net.Sockets;

namespace De.Lantavo.Common
{
    /// <summary>
    /// Trace output device that writes to network over TCP.
    /// </summary>
    [LantavoTracerOutputDevice("Tcp")]
    public class LantavoTracerTcpOutputDevice : ILantavoTracerOutputDevice, IDisposable
    {
        /// <summary>
        /// Output network trace host.
        /// </summary>
        private string? _networkTraceHost;

        /// <summary>
        /// Output network trace port.
        /// </summary>
        private int _networkTracePort;

        /// <summary>
        /// Network trace stream.
        /// </summary>
        private NetworkStream? _networkTraceStream;

        /// <summary>
        /// Output stream.
        /// </summary>
        private StreamWriter? _stream;

        #region Public Properties

        /// <summary>
        /// Device name.
        /// </summary>
        public string Name
        {
            get
            {
                return "Tcp";
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Opens the device.
        /// </summary>
        public void Open()
        {
            // IPv4 only; a host resolving only to IPv6 addresses cannot connect. Connect blocks
            // until it succeeds or fails, and a failure reaches the caller after the socket is
            // released.
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                socket.Connect(_networkTraceHost!, _networkTracePort);
            }
            catch
            {
                socket.Dispose();
                throw;
            }
            // ownsSocket is true, so closing the stream also closes the socket.
            _networkTraceStream = new NetworkStream(socket, true);
            _stream = new StreamWriter(_networkTraceStream);
        }

        /// <summary>
        /// Closes the device.
        /// </summary>
        public void Close()
        {
            // The writer goes first, so its buffered text is flushed before the stream closes. Each
            // field is nulled even if its Close throws, so IsWritable reports false afterwards.
            if (_stream != null)
            {
                try
                {
                    _stream.Close();
                }
                finally
                {
                    _stream = null;
                }
            }

            if (_networkTraceStream != null)
            {
                try
                {
                    _networkTraceStream.Close();
                }
                finally
                {
                    _networkTraceStream = null;
                }
            }
        }

        /// <summary>
        /// Determines whether the device can write.
        /// </summary>
        public bool IsWritable()
        {
            // CanWrite turns false once the stream is closed.
            return _networkTraceStream != null && _stream != null && _networkTraceStream.CanWrite;
        }

        /// <summary>
        /// Formats the trace information according to device requirements.
        /// </summary>
        /// <param name="trace">The trace information.</param>
        public void WriteTrace(string trace)
        {
            // Only IOException is handled; the device then stays closed until Open is called
            // again, so callers must check IsWritable before the next write.
            try
            {
                _stream!.WriteLine(trace);
            }
            catch (IOException)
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
        /// Writes content to device.
        /// </summary>
        public void Flush()
        {
            try
            {
                _stream!.Flush();
            }
            catch (IOException)
            {
                // The connection to a remote tracer might break.
                // This is irrelevant and should be handled silently.
                Close();
            }
        }

        /// <summary>
        /// Gets list of available parameters.
        /// </summary>
        /// <returns>Available parameters list.</returns>
        public String[] GetAvailableParameters()
        {
            // Matched case-insensitively in SetParameter; Port stays 0 when not set.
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
                    // A non-numeric port throws FormatException.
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
        protected virtual void Dispose(bool disposing)
        {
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
        /// Release all resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
