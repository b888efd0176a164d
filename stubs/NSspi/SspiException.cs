// Stand-in for NSspi (Windows SSPI wrapper, not served): the exception a context throws when a
// message does not decrypt under its session key.
using System;

namespace NSspi
{
    public class SspiException : Exception
    {
        public SspiException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
