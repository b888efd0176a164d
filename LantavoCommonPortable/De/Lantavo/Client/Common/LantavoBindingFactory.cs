/*
 * Creates a WCF binding for a connection setting by asking a configurator locator for the
 * configurator registered under NetTcpBinding. Offline mode and the net.tcp connection type both
 * take that same path. Either the caller supplies the locator, or the parameterless constructor
 * builds one with the net.tcp configurator already registered.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using De.Lantavo.Common;

namespace De.Lantavo.Client.Common
{
    public class LantavoBindingFactory : ILantavoBindingFactory
    {
        private ILantavoBindingConfiguratorLocator BindingConfiguratorLocator { get; set; }

        /// <summary>
        /// CreateBindingFor looks up the NetTcpBinding configurator in this locator, so it must be
        /// registered there before a binding is requested.
        /// </summary>
        public LantavoBindingFactory(ILantavoBindingConfiguratorLocator bindingConfiguratorLocator)
        {
            Console.WriteLine($"Creating LantavoBindingFactory with bindingConfiguratorLocator {bindingConfiguratorLocator}");
            this.BindingConfiguratorLocator = bindingConfiguratorLocator;
        }

        public LantavoBindingFactory() {
            this.BindingConfiguratorLocator = new LantavoDefaultBindingConfiguratorLocator();
            this.BindingConfiguratorLocator.Register<NetTcpBinding, LantavoNetTcpConfigurator>();
            Console.WriteLine($"Creating LantavoBindingFactory with default bindingConfiguratorLocator {this.BindingConfiguratorLocator}");
        }

        public Binding CreateBindingFor(ILantavoClientConnectionSettingReadOnly setting)
        {
            Binding result = null;
            if (null != setting)
            {
                if (setting.WorkingOffline)
                {
                    result = this.BindingConfiguratorLocator.GetConfiguratorFor<NetTcpBinding>().CreateAndConfigureBinding(setting);
                }
                else if (LantavoClientConnectionType.LantavoNetTcp == setting.ClientConnectionType)
                {
                    result = this.BindingConfiguratorLocator.GetConfiguratorFor<NetTcpBinding>().CreateAndConfigureBinding(setting);
                }

                // Null here means neither branch ran, so the setting's type and offline flag are
                // traced and null is returned; a null setting also returns null.
                if (null == result)
                {
                    LantavoTracer.TraceError("The client connection type {0} could not be handled (WorkingOffline={1}).", setting.ClientConnectionType, setting.WorkingOffline);
                }
            }

            return result;
        }
    }
}
