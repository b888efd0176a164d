using System.Linq;
using System.Net.NetworkInformation;
using Xunit;

namespace Lantavo.Tests.Net
{
    /// <summary>
    /// A test that sends broadcasts: it runs only where the loopback interface is the only one
    /// (the network namespace of the test run), so nothing leaves this machine.
    /// </summary>
    public sealed class LoopbackOnlyFactAttribute : FactAttribute
    {
        public LoopbackOnlyFactAttribute()
        {
            var interfaces = NetworkInterface.GetAllNetworkInterfaces();
            if (interfaces.Length == 0 || interfaces.Any(i => i.NetworkInterfaceType != NetworkInterfaceType.Loopback))
            {
                Skip = "Sends broadcasts: runs only in a loopback-only network namespace (unshare -n).";
            }
        }
    }
}
