/*
 * Supplies image entries by giving the generic list-entry controller the image preset service
 * calls for retrieval and add/update, refreshed whenever LantavoChanges.ImagePresets fires.
 */
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
  public class LantavoImagePresetController : LantavoListEntryController<LantavoImageEntry>
  {

    #region Constructor

    public LantavoImagePresetController(ILantavoCommunicationContext communicationContext
                                  , ILantavoChangesManager changesManager
                                  , ILantavoConnectionController connectionController)
      : base(communicationContext
           , changesManager
           , connectionController
           , null
           , context => context.Execute(
               service => service.ServiceGetImagePresetsAsync(), "service.ServiceGetImagePresetsAsync()")
           , (context, entries)=> context.Execute(
               service => service.ServiceAddUpdateImagePresetsAsync(entries), "service.ServiceAddUpdateImagePresetsAsync(entries)")
           , LantavoChanges.ImagePresets)
    {
      FinalizeConstructor(null, null);
    }

    #endregion //Constructor
  }
}
