using System.Collections.ObjectModel;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.Printer;
using De.Lantavo.Scanner;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// Funktionsdefinition zur Interaktion mit serverseitigen Zieldruckern und Papierschränken.
    /// </summary>
    public interface ILantavoTargetController : ILantavoController, ILantavoTargetProvider
    {
        /// <summary>
        /// Gibt eine Auflistung aller Drucker bzw. Papierschränke zurück.
        /// </summary>
        ObservableCollection<LantavoPrintServiceInfo> PrintServices { get; }

        /// <summary>
        /// true, wenn mind. ein Papierschrank gefunden wurde.
        /// </summary>
        bool HasFolder { get; }

        /// <summary>
        /// Updates the target that matches the given installed printer.
        /// </summary>
        void UpdateTarget(LantavoInstalledPrinter installedPrinter);

        /// <summary>
        /// Runs a host printer function. The additional parameter is passed along with the
        /// function.
        /// </summary>
        void ExecuteHostPrinterAction(LantavoOpenApiExecuteFunction openApiExecuteFunction, int additionalParameter);

        void ResetHostPrinterCounter(LantavoHostPrinterCounterReset hostPrinterCounterReset);
    }
}
