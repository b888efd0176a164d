/*
 * Declares registration of a configurator type TC for a binding type TB, and lookup of the
 * configurator for a given binding type.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace De.Lantavo.Client.Common {
  public interface ILantavoBindingConfiguratorLocator {
    
    void Register<TB, TC> () where TB : Binding where TC : ILantavoBindingConfigurator<TB>;
    
    ILantavoBindingConfigurator<TB> GetConfiguratorFor<TB> () where TB : Binding;
    
  }
  
}
