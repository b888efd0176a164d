/*
 * Binds the generic list entry controller to print mode tags: one delegate loads all print mode
 * tags through the service, the other sends added or changed ones, and
 * LantavoChanges.PrintModeTags is its change key; construction is finalized with no extra steps.
 */
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
   internal sealed class LantavoPrintModeTagSubController : LantavoListEntryController<LantavoPrintModeTag>
   {
      public LantavoPrintModeTagSubController(ILantavoCommunicationContext communicationContext,
         ILantavoChangesManager changesManager, ILantavoConnectionController connectionController)
         : base(communicationContext, changesManager, connectionController,
         context => context.Execute(service => service.ServiceGetPrintModeTagsAsync(), "service.ServiceGetPrintModeTagsAsync()"),
         (context, entries) => context.Execute(service => service.ServiceAddUpdatePrintModeTagsAsync(entries), "service.ServiceAddUpdatePrintModeTagsAsync(entries)"),
         LantavoChanges.PrintModeTags)
      {
         FinalizeConstructor(null, null);
      }
   }
}
