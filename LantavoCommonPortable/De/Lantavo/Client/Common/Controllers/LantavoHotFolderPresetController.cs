/*
 * Keeps hot folder presets for the client by giving the base list-entry controller a fetch call
 * and an add/update call to the service, tagged with the HotFolderPreset change kind. Unlike its
 * sibling controllers it takes no providers argument, so the constructor only finalizes
 * construction.
 */
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
    public class LantavoHotFolderPresetController : LantavoListEntryController<LantavoHotFolderPreset>, ILantavoHotFolderPresetProvider
    {
		public LantavoHotFolderPresetController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController) : base(communicationContext, changesManager, connectionController, context => context.Execute(service => service.ServiceGetHotFolderPresetsAsync(), "service.ServiceGetHotFolderPresetsAsync()"), (context, entries) => context.Execute(service => service.ServiceAddUpdateHotFolderPresetsAsync(entries), "service.ServiceAddUpdateHotFolderPresetsAsync(entries)"), LantavoChanges.HotFolderPreset)
		{
			FinalizeConstructor(null, null);
		}
    }
}
