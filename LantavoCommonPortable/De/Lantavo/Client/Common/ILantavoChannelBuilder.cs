/*
 * Builds a channel for a setting and client id, returning the communication object and the service
 * interface as one tuple.
 */
using System;
using De.Lantavo.Common;

namespace De.Lantavo.Client.Common
{
    public interface ILantavoChannelBuilder<TServiceInterface, TServiceCallback>
    {
        (ILantavoCommunicationObject, TServiceInterface) BuildChannelWithSetting(ILantavoClientConnectionSettingReadOnly setting, Guid clientId);
    }
}
