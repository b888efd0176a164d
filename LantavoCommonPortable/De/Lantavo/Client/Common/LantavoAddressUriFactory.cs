/*
 * Builds the service endpoint URI for a connection setting and ends every path with the constant
 * service version. Offline mode targets a fixed localhost path, and net.tcp mode fills host and
 * port into a template. Null comes back for a null setting, an unhandled connection type, or a
 * string the Uri constructor rejects; the last two are traced.
 */
using System;
using De.Lantavo.Common;

namespace De.Lantavo.Client.Common
{
    internal sealed class LantavoAddressUriFactory : ILantavoAddressUriFactory
    {
        private const String ServiceVersion = "1.0.0.0";

        public Uri CreateAddressFor(ILantavoClientConnectionSettingReadOnly setting)
        {
            Uri result = null;
            if (null != setting)
            {
                String uriFormat = null;
                if (setting.WorkingOffline)
                {
                    // Only {0} appears in this template, so host and port are ignored offline.
                    uriFormat = @"net.tcp://localhost/LantavoServiceOffline/{0}";
                }
                else if (LantavoClientConnectionType.LantavoNetTcp == setting.ClientConnectionType)
                {
                    if (setting.ServerHost.Contains(":"))
                    {
                        uriFormat = @"net.tcp://[{1}]:{2}/LantavoServiceTcp/{0}";
                    }
                    else
                    {
                        uriFormat = @"net.tcp://{1}:{2}/LantavoServiceTcp/{0}";
                    }
                }

                if (null == uriFormat)
                {
                    LantavoTracer.TraceError("The client connection type {0} could not be handled (WorkingOffline={1}).", setting.ClientConnectionType, setting.WorkingOffline);
                }
                else
                {
                    String uriString = LantavoNewToolsPortable.InvariantGuardedFormat(uriFormat, ServiceVersion, setting.ServerHost, setting.ServerPort);
                    try
                    {
                        result = new Uri(uriString);
                    }
                    catch (Exception ex)
                    {
                        LantavoTracer.TraceExceptionMessageAndType(ex, "URI-string: {0}", uriString);
                    }
                }
            }

            return result;
        }
    }
}
