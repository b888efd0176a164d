/*
 * Builds a binding of the concrete Binding subtype T from a connection setting.
 */
using System.ServiceModel.Channels;

namespace De.Lantavo.Client.Common
{
    public interface ILantavoBindingConfigurator<T> where T : Binding
    {
        T CreateAndConfigureBinding(ILantavoClientConnectionSettingReadOnly setting);
    }
}
