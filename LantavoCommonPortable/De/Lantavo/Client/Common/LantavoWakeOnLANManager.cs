using System;
using De.Lantavo.BroadcastSearch;
using De.Lantavo.Common;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Sends the magic packet through the broadcast search and asks the server's SNMP agent for
    /// its MAC address.
    /// </summary>
    public sealed class LantavoWakeOnLANManager : ILantavoWakeOnLANManager
    {
        private const string SnmpCommunity = "public";

        public void WakeupOverLan(byte[] macAddress)
        {
            LantavoKipAgent.SendWakeupPacket(macAddress);
        }

        public byte[] RequestMacAddressFromHost(string host)
        {
            if (string.IsNullOrEmpty(host))
            {
                return null;
            }
            var macAddress = LantavoAddressGetter.FindAgent(host, SnmpCommunity)?.MacAddress;
            return macAddress != null && macAddress.Length == 6 ? macAddress : null;
        }
    }
}
