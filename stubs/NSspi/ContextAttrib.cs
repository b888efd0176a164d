// Stand-in for NSspi (Windows SSPI wrapper, not served): the context attribute flags. The callers
// only name the type.
using System;

namespace NSspi.Contexts
{
    [Flags]
    public enum ContextAttrib
    {
        Zero = 0
    }
}
