/*
 * Serves HPGL presets as a list-entry controller and registers itself as the HPGL preset provider.
 * The base class retrieves presets through ServiceGetHpglPresetsAsync when the HpglPresets change
 * fires. It sends additions and updates through ServiceAddUpdateHpglPresetsAsync. The lookup
 * methods search only the active entries, under the shared Synchronization lock. They match a
 * preset by its setting, and the user variants prefer the preset owned by the given user SID.
 */
using Castle.Core.Internal;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using System;
using System.Linq;

namespace De.Lantavo.Client.Common.Controllers
{
  public class LantavoHpglPresetController : LantavoListEntryController<LantavoHpglPreset>
                                       , ILantavoHpglPresetProvider
  {

    #region Constructor

    public LantavoHpglPresetController(ILantavoCommunicationContext communicationContext
                                 , ILantavoChangesManager changesManager
                                 , ILantavoConnectionController connectionController
                                 , ILantavoProviders providers)
      : base(communicationContext
           , changesManager
           , connectionController
           , context => context.Execute(
               service => service.ServiceGetHpglPresetsAsync(), "service.ServiceGetHpglPresetsAsync()")
           , (context, entries) => context.Execute(
               service => service.ServiceAddUpdateHpglPresetsAsync(entries), "service.ServiceAddUpdateHpglPresetsAsync(entries)")
           , LantavoChanges.HpglPresets)
    {
      if (providers == null)
        throw new ArgumentNullException(nameof(providers));
      // The null check comes first, so a failed construction never leaves a half-built controller
      // registered as provider.
      providers.HpglPresetProvider = this;

      // Passes no extra work and no extra changes, but the base override still maps
      // LantavoChanges.HpglPresets to the collection update.
      FinalizeConstructor(null, null);
    }

    #endregion //Constructor

    #region Methods

    public LantavoHpglPreset FindActiveListEntryBySetting(LantavoHpglSetting setting)
    {
      if (setting == null)
        return null;

      // Compares each stored preset's setting with ValueEquals; the second delegate traces the
      // case its message names, where several presets fit one setting.
      lock (Synchronization)
        return ActiveListEntries.SingleOrFirstOrDefault(x => x.Setting.ValueEquals(setting, true),
             p => LantavoTracer.TraceThisCannotHappen("More than one preset fits the setting"));
    }

    public LantavoHpglPreset FindActiveListEntryBySetting(LantavoUnitaryHpglSetting setting)
    {
      if (setting == null)
        return null;

      lock (Synchronization)
        return ActiveListEntries.SingleOrFirstOrDefault(x => setting.HasSameContent(x.Setting),
             p => LantavoTracer.TraceThisCannotHappen("More than one preset fits the setting"));
    }

    public LantavoHpglPreset FindActiveListEntryByUserSidAndSetting(string userSid, LantavoHpglSetting setting)
    {
      if (setting == null)
        return null;

      lock (Synchronization)
      {
        // The query is deferred and is enumerated up to three times below, so all passes see the
        // same entries only because the lock is held throughout.
        var activePresets = ActiveListEntries.Where(x => x.Setting.ValueEquals(setting, true));
        var count = activePresets.Count();
        if (count == 0)
          return null;

        // A single match is returned even when its UserSid differs from userSid.
        if (count == 1)
          return activePresets.First();

        // With several matches, the first one whose owner equals userSid (compared ordinally)
        // wins, otherwise the first match. Example: presets 3 (user A) and 5 (user B) fit and
        // userSid is B, so 5 is returned; with userSid C, 3 is returned.
        return activePresets.FirstOrDefault(x => string.Equals(userSid, x.UserSid, StringComparison.Ordinal))
            ?? activePresets.FirstOrDefault();
      }
    }

    public LantavoHpglPreset FindActiveListEntryByUserSidAndSetting(string userSid, LantavoUnitaryHpglSetting setting)
    {
      if (setting == null)
        return null;

      lock (Synchronization)
      {
        // Follows the same rule as the HpglSetting overload, with HasSameContent deciding whether
        // a preset's setting fits.
        var activePresets = ActiveListEntries.Where(x => setting.HasSameContent(x.Setting));
        var count = activePresets.Count();
        if (count == 0)
          return null;

        if (count == 1)
          return activePresets.First();

        return activePresets.FirstOrDefault(x => string.Equals(userSid, x.UserSid, StringComparison.Ordinal))
            ?? activePresets.FirstOrDefault();
      }
    }

    #endregion
  }
}
