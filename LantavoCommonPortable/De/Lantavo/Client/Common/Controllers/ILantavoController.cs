/*
 * Adds to the base contract the server type and an awaitable connection finalization result that
 * can be true, false or null.
 */
using System.Threading.Tasks;
using De.Lantavo.Common;

namespace De.Lantavo.Client.Common.Controllers
{
    public interface ILantavoController : ILantavoControllerBase
    {
        LantavoServerType ServerType { get; }

        Task<bool?> ConnectionFinalizationTask { get; }
    }
}
