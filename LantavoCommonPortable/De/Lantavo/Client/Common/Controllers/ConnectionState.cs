/*
 * Connection states; None is 0, so it is the value of an unset field.
 */
using System.Diagnostics.CodeAnalysis;

namespace De.Lantavo.Client.Common.Controllers
{
    public enum ConnectionState
    {
        None,
        Disconnected,
        Connected
    }
}
