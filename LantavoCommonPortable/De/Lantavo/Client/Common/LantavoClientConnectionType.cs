namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// How a connection setting reaches its server. Only <see cref="LantavoNetTcp"/> gets an
    /// address and a binding; the standalone kinds work offline.
    /// </summary>
    public enum LantavoClientConnectionType
    {
        None,
        Local,
        LantavoNetTcp,
        Standalone,
        StandaloneSim,
        ServerDaemon
    }
}
