using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.Common.ServiceContracts;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// Implements an <see cref="ILantavoEmailPrintPresetProvider"/>.
    /// </summary>
    public class LantavoEmailPrintPresetController : LantavoListEntryController<LantavoEmailPrintPreset>, ILantavoEmailPrintPresetProvider
    {
        /// <summary>
        /// Creates a new instance of <see cref="ILantavoEmailPrintPresetProvider"/>.
        /// </summary>
        /// <param name="communicationContext">
        /// The communication context to use for service communication.
        /// </param>
        /// <param name="changesManager">
        /// The changes manager to handle changes from the server.
        /// </param>
        /// <param name="connectionController">
        /// The connection controller to handle the connection state.
        /// </param>
        public LantavoEmailPrintPresetController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController) :
            base(
                communicationContext, 
                changesManager, 
                connectionController, 
                (context) => context.Execute((service) => service.ServiceGetEmailPrintPresetsAsync(), "service.ServiceGetEmailPrintPresetsAsync()"), 
                (context, entries) => context.Execute((service) => service.ServiceAddUpdateEmailPrintPresetsAsync(entries), "service.ServiceAddUpdateEmailPrintPresetsAsync(entries)"), 
                LantavoChanges.EmailPrintPreset
            )
        {
            // Finalize the constructor and set up further dependencies within this controller.
            FinalizeConstructor(null, null);
        }
    }
}
