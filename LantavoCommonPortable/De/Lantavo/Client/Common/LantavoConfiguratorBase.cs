/*
 * Supplies derived configurators with fixed transport limits: an int.MaxValue buffer size, an
 * unlimited receive timeout and a four-minute send timeout.
 */
using System;

namespace De.Lantavo.Client.Common
{
    public abstract class LantavoConfiguratorBase
    {
        protected int MaxBufferSize { get; } = int.MaxValue;
        protected TimeSpan ReceiveTimeout { get; } = TimeSpan.MaxValue;
        protected TimeSpan SendTimeout { get; } = TimeSpan.FromMinutes(4);
    }
}
