/*
 * Maps each binding type to one configurator instance that Register creates; a later Register for
 * the same binding type replaces the earlier entry.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel.Channels;

namespace De.Lantavo.Client.Common
{
    public class LantavoDefaultBindingConfiguratorLocator : ILantavoBindingConfiguratorLocator
    {
        private IDictionary<Type, Object> RegisteredConfigurators { get; } = new Dictionary<Type, Object>();

        public void Register<TB, TC>()
            where TB : Binding
            where TC : ILantavoBindingConfigurator<TB>
        {
            var key = typeof(TB);
            // Activator.CreateInstance<TC> needs a public parameterless constructor on TC.
            var value = Activator.CreateInstance<TC>();
            this.RegisteredConfigurators[key] = value;
        }

        public ILantavoBindingConfigurator<TB> GetConfiguratorFor<TB>()
            where TB : Binding
        {
            // The dictionary indexer throws KeyNotFoundException when nothing was registered for
            // TB.
            return (ILantavoBindingConfigurator<TB>)this.RegisteredConfigurators[typeof (TB)];
        }
    }
}
