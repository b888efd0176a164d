/*
 * Graphics engine controller: it requests the engine's download, reads the server's engine
 * version, starts the provider and exposes it.
 */
namespace De.Lantavo.Client.Common.Controllers
{
    public interface ILantavoGraphicsEngineController : ILantavoController
    {
        void RequestGraphicsEngineDownload();
        string GetServerGraphicsEngineVersion();
        bool StartGraphicsEngineProvider();
        ILantavoGraphicsEngineProvider GraphicsEngineProvider { get; }
    }
}
