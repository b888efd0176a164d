using System;
using System.Runtime.CompilerServices;

namespace De.Lantavo.Common
{
    /// <summary>
    /// Marks a method whose entry and exit are of interest in traces at level EntryExit; the
    /// method itself traces them with a LantavoTraceEntryExit scope.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property, Inherited = false)]
    public sealed class LantavoTraceEntryExitAttribute : Attribute
    {
    }
}

namespace De.Lantavo.Common.Tracing
{
    /// <summary>
    /// Traces "Entry name" when created and "Exit name" when disposed (level EntryExit):
    /// using (new LantavoTraceEntryExit()) { … }.
    /// </summary>
    public sealed class LantavoTraceEntryExit : IDisposable
    {
        private readonly string _name;

        public LantavoTraceEntryExit([CallerMemberName] string name = null)
        {
            _name = name;
            LantavoTracer.TraceEntry(_name);
        }

        public void Dispose()
        {
            LantavoTracer.TraceExit(_name);
        }
    }
}
