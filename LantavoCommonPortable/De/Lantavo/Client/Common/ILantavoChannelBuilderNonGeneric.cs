using De.Lantavo.Common;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// The channel builder of the client service contract, as the communication contexts and the
    /// module name it.
    /// </summary>
    public interface ILantavoChannelBuilder : ILantavoChannelBuilder<ILantavoService, ILantavoServiceCallback>
    {
    }
}
