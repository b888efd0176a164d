// Stand-in for Dart.Snmp (commercial SNMP library, not served): the manager that owns the MIB and
// that every SnmpSocket works through; sockets cannot be created or used once it is disposed.
using System;

namespace Dart.Snmp
{
    public class Manager : IDisposable
    {
        public MibNodes Mib { get; } = new MibNodes();

        internal bool IsDisposed { get; private set; }

        internal void ThrowIfDisposed()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(nameof(Manager));
            }
        }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }
}
