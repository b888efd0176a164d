/*
 * Starts or stops a service by name within a timeout; each call returns a bool.
 */
using System;

namespace De.Lantavo.Client.Common.Helpers
{
    public interface ILantavoServiceHelper
    {
        bool StartService(string serviceName, TimeSpan timeout);

        bool StopService(string serviceName, TimeSpan timeout);
    }
}
