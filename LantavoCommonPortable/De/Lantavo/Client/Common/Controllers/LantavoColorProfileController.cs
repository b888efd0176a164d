using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.Common.ServiceContracts;

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// Implements an <see cref="ILantavoColorProfileProvider"/>.
    /// </summary>
    public class LantavoColorProfileController : LantavoListEntryController<LantavoColorProfile>, ILantavoColorProfileProvider
    {
        /// <summary>
        /// Creates a new <see cref="ILantavoColorProfileProvider"/>.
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
        public LantavoColorProfileController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController) :
            base(communicationContext, changesManager, connectionController, (context) => context.Execute((service) => service.ServiceGetColorProfilesAsync(), "service.ServiceGetColorProfilesAsync()"), null, LantavoChanges.ColorProfile)
        {
            // Finalize the constructor and set up further dependencies within this controller.
            FinalizeConstructor(null, null);
        }
    }
}
