using System.Linq;
using De.Lantavo.Common;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// Funktionsdefinition zur Interaktion mit serverseitigen Power-Management.
    /// </summary>
    public interface ILantavoPowerManagementController : ILantavoController, ILantavoServiceCallbackPowerManagement
    {
        /// <summary>
        /// Gets the current power state of printer.
        /// </summary>
        LantavoPrinterPowerState PrinterPowerState { get; }

        /// <summary>
        /// Resets the timer when the software is used by user from host
        /// </summary>
        void PowerSaveTimerReset();
    }
}
