/*
 * Binds the generic list entry controller to media tags: one delegate loads all tags through the
 * service, the other sends added or changed tags, and LantavoChanges.MediaTags is passed as its
 * change key; the string arguments repeat the call text.
 */
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
   internal sealed class LantavoMediaTagSubController : LantavoListEntryController<LantavoTag>
   {
      public LantavoMediaTagSubController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager,
         ILantavoConnectionController connectionController)
         : base(communicationContext, changesManager, connectionController,
         context => context.Execute(service => service.ServiceGetMediaTagsAsync(), "service.ServiceGetMediaTagsAsync()"),
         (context, entries) => context.Execute(service => service.ServiceAddUpdateMediaTagsAsync(entries), "service.ServiceAddUpdateMediaTagsAsync(entries)"),
         LantavoChanges.MediaTags)
      {
         // Finalizes construction with no extra steps of its own.
         FinalizeConstructor(null, null);
      }
   }
}
