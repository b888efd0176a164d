using System;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Compares the server's version with the client's; any difference is a mismatch, and tells
    /// which side is newer.
    /// </summary>
    public sealed class LantavoVersionMismatch
    {
        public LantavoVersionMismatch(Version serverVersion, Version clientVersion)
        {
            ServerVersion = serverVersion ?? throw new ArgumentNullException(nameof(serverVersion));
            ClientVersion = clientVersion ?? throw new ArgumentNullException(nameof(clientVersion));
        }

        public Version ServerVersion { get; }

        public Version ClientVersion { get; }

        public bool HasMismatch => ServerVersion != ClientVersion;

        public bool ServerNewer => ServerVersion > ClientVersion;

        public bool ClientNewer => ClientVersion > ServerVersion;
    }
}
