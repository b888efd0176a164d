/*
 * Builds a NetTcpBinding for a connection setting in three steps: timeouts from the base class,
 * message size and reader quota limits, and a security mode chosen from the setting's flags. Each
 * step writes its own group of binding properties, so their order does not change the result.
 */
using System.ServiceModel;

namespace De.Lantavo.Client.Common
{
    public class LantavoNetTcpConfigurator : LantavoConfiguratorBase, ILantavoBindingConfigurator<NetTcpBinding>
    {
        /// <summary>
        /// Each call returns a fresh binding; timeouts and MaxBufferSize come from
        /// LantavoConfiguratorBase.
        /// </summary>
        public NetTcpBinding CreateAndConfigureBinding(ILantavoClientConnectionSettingReadOnly setting)
        {
            var result =
                new NetTcpBinding();

            ConfigureSessionManagement(result);
            ConfigureGeneralSettings(result);
            ConfigureSecuritySettings(result, setting);

            return result;
        }

        /// <summary>
        /// The setting is dereferenced without a null check, so callers must pass a non-null one.
        /// </summary>
        private static void ConfigureSecuritySettings(NetTcpBinding result, ILantavoClientConnectionSettingReadOnly setting)
        {
            if (setting.UseSecuredConnection)
            {
                result.Security.Mode = SecurityMode.Transport;
                // Windows credentials apply only with the secured transport.
                result.Security.Transport.ClientCredentialType = setting.UseClientCredentialTypeWindows
                    ? TcpClientCredentialType.Windows
                    : TcpClientCredentialType.None;
            }
            else
            {
                result.Security.Mode = SecurityMode.None;
                result.Security.Transport.ClientCredentialType = TcpClientCredentialType.None;
            }
        }

        private void ConfigureGeneralSettings(NetTcpBinding result)
        {
            // All three size limits share one value, because with buffered transfer WCF requires
            // MaxBufferSize to equal MaxReceivedMessageSize.
            result.MaxReceivedMessageSize = MaxBufferSize;
            result.MaxBufferSize = MaxBufferSize;
            result.MaxBufferPoolSize = MaxBufferSize;
            // Nesting depth is capped at 256 and each read at 4096 bytes, while the array, string
            // and name table limits are raised to int.MaxValue.
            result.ReaderQuotas.MaxDepth = 256;
            result.ReaderQuotas.MaxArrayLength = int.MaxValue;
            result.ReaderQuotas.MaxBytesPerRead = 4096;
            result.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            result.ReaderQuotas.MaxNameTableCharCount = int.MaxValue;
        }

        private void ConfigureSessionManagement(NetTcpBinding result)
        {
            result.ReceiveTimeout = ReceiveTimeout;
            result.SendTimeout = SendTimeout;
        }
    }
}
