/*
 * Exposes a settable restart-required flag and a local storage directory, plus a call that stops
 * the controller.
 */
using De.Lantavo.Common;

namespace De.Lantavo.Client.Common.Controllers
{
    public interface ILantavoSoftwareUpdateController : ILantavoController, ILantavoServiceCallbackSoftwareUpdate
    {
        bool RestartRequired { get; set; }

        string LocalFileStorageDirectory { get; set; }

        void StopController();
    }
}
