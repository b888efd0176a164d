using System.Collections.ObjectModel;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// Funktionsdefinition zur Interaktion mit serverseitigen allen verfügbaren Druckertreibern.
    /// </summary>
    public interface ILantavoPrinterInfoController : ILantavoController
    {
        /// <summary>
        /// Retrieve all currently available printers.
        /// All printers are identified by their MW8k Id.
        /// For those known to MW8k additional information is available.
        /// </summary>
        ObservableCollection<LantavoPrinterInfo> AvailablePrinterInfos { get; }

        /// <summary>
        /// Sets a new display name in the printer description.
        /// </summary>
        void UpdatePrinterDescriptionDisplayName(string newName);
    }
}
