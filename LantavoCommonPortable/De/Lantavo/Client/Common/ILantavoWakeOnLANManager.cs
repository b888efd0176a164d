namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Wakes a sleeping server and learns its MAC address for that.
    /// </summary>
    public interface ILantavoWakeOnLANManager
    {
        void WakeupOverLan(byte[] macAddress);

        /// <summary>
        /// Returns null when the host does not answer with a MAC address.
        /// </summary>
        byte[] RequestMacAddressFromHost(string host);
    }
}
