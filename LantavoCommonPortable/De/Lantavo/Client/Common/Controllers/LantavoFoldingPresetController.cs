/*
 * Keeps the client's folding presets. The base list-entry controller gets a service call to fetch
 * them and one to add or update them, tagged with the FoldingPreset change kind. The constructor
 * then registers the instance as the providers object's folding preset provider before it finishes
 * construction.
 */
using System;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
    public class LantavoFoldingPresetController : LantavoListEntryController<LantavoFoldingPreset>
    {
		public LantavoFoldingPresetController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController, ILantavoProviders providers) : base(communicationContext, changesManager, connectionController, context => context.Execute(service => service.ServiceGetFoldingPresetsAsync(), "service.ServiceGetFoldingPresetsAsync()"), (context, entries) => context.Execute(service => service.ServiceAddUpdateFoldingPresetsAsync(entries), "service.ServiceAddUpdateFoldingPresetsAsync(entries)"), LantavoChanges.FoldingPreset)
		{ 
            if (providers == null)
                throw new ArgumentNullException(nameof(providers));

            providers.FoldingPresetProvider = this;

            FinalizeConstructor(null, null);
        }
    }
}
