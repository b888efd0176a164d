/*
 * Builds a binding for a connection setting, typed only as the WCF Binding base class.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace De.Lantavo.Client.Common
{
    public interface ILantavoBindingFactory
    {
        Binding CreateBindingFor(ILantavoClientConnectionSettingReadOnly setting);
    }
}
