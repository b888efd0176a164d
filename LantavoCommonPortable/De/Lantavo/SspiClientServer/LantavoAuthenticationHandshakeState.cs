namespace De.Lantavo.SspiClientServer
{
    /// <summary>
    /// Authentication handshake progress state for LantavoSspiBase
    /// </summary>
    public enum LantavoAuthenticationHandshakeState
    {
        /// <summary>
        /// Zero, so a new object reports Idle until a handshake starts.
        /// </summary>
        Idle = 0,
        Initializing = 1,
        Connected = 2,
        /// <summary>
        /// Set apart from Idle so a failed handshake can be told from one never started.
        /// </summary>
        Faulted = 3
    }
}
