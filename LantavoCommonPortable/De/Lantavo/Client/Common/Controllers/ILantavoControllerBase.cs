/*
 * Root of the controller contracts: every controller is a download acceptor, notifies property
 * changes and exposes an awaitable setup task.
 */
using System.ComponentModel;
using System.Threading.Tasks;

namespace De.Lantavo.Client.Common.Controllers
{
    public interface ILantavoControllerBase : ILantavoDownloadAcceptor, INotifyPropertyChanged
    {
        Task ConstructorFinalizationTask { get; }

        bool IsInitialized { get; }
    }
}
