/*
 * Looks up active scaling and placement presets, either by a combined setting or by a pair of
 * unitary scaling and placement settings. The constructor registers the instance as
 * providers.ScalingPlacementPresetProvider. Every lookup returns null when any setting argument is
 * null, and otherwise searches ActiveListEntries under the Synchronization lock. The user SID
 * variants break ties in favor of the caller's presets.
 */
using System;
using System.Linq;

using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers.ListEntriesAdministration {
  public class LantavoScalingPlacementPresetProvider
    : LantavoListEntryProvider<LantavoScalingPlacementPreset>, ILantavoScalingPlacementPresetProvider {
    
    public LantavoScalingPlacementPresetProvider( ILantavoListEntryController<LantavoScalingPlacementPreset> controller, ILantavoAuthenticationProvider authenticationProvider, ILantavoProviders providers )
      : base(controller, authenticationProvider) {
      // Validate and apply parameters.
      if (providers is null)
        throw new ArgumentNullException(nameof(providers));
      
      providers.ScalingPlacementPresetProvider = this;
    }
    
    #region ILantavoScalingPlacementPresetProvider implementation
    
    /// <summary>
    /// Compares each preset's combined Setting using ValueEquals with skipName set to true; several
    /// fits are reported through the cannot-happen trace.
    /// </summary>
    public LantavoScalingPlacementPreset FindActiveListEntryBySetting( LantavoScalingPlacementSetting setting ) {
      if (setting is null)
        return null;
      lock ( Synchronization ) {
        return
          ActiveListEntries
            .SingleOrFirstOrDefault(
              x => x.Setting.ValueEquals(setting, skipName: true),
              p => LantavoTracer.TraceThisCannotHappen("More than one preset fits the setting")
            );
      }
    }
    
    public LantavoScalingPlacementPreset FindActiveListEntryByUserSidAndSetting( string userSid, LantavoScalingPlacementSetting setting ) {
      if (setting is null)
        return null;
      lock ( Synchronization ) {
        var list = ActiveListEntries.Where(x => x.Setting.ValueEquals(setting, skipName: true));
        var count = list.Count();
        return (count == 0) ? null : (count == 1) ? list.First() : list.FirstOrDefault(x => string.Equals(userSid, x.UserSid, StringComparison.Ordinal)) ?? list.FirstOrDefault();
      }
    }
    
    /// <summary>
    /// A preset fits only when both parts match: settingA against its ScalingSetting and settingB
    /// against its PlacementSetting. A null in either argument returns null before locking.
    /// </summary>
    public LantavoScalingPlacementPreset FindActiveListEntryBySetting( LantavoUnitaryScalingSetting settingA, LantavoUnitaryPlacementSetting settingB ) {
      if (settingA is null || settingB is null)
        return null;
      lock ( Synchronization ) {
        return
          ActiveListEntries
            .SingleOrFirstOrDefault(
              x => settingA.HasSameContent(x.Setting.ScalingSetting) && settingB.HasSameContent(x.Setting.PlacementSetting),
              p => LantavoTracer.TraceThisCannotHappen("More than one preset fits the setting")
            );
      }
    }
    
    /// <summary>
    /// No fit gives null and one fit returns that preset. With several fits, the first whose
    /// UserSid ordinally equals userSid is returned, and otherwise the first fit. Example: fits A
    /// (another user) and B (owned by userSid) return B.
    /// </summary>
    public LantavoScalingPlacementPreset FindActiveListEntryByUserSidAndSetting( string userSid, LantavoUnitaryScalingSetting settingA, LantavoUnitaryPlacementSetting settingB ) {
      if (settingA is null || settingB is null)
        return null;
      lock ( Synchronization ) {
        var list = ActiveListEntries.Where(x => settingA.HasSameContent(x.Setting.ScalingSetting) && settingB.HasSameContent(x.Setting.PlacementSetting));
        var count = list.Count();
        return (count == 0) ? null : (count == 1) ? list.First() : list.FirstOrDefault(x => string.Equals(userSid, x.UserSid, StringComparison.Ordinal)) ?? list.FirstOrDefault();
      }
    }
    
    #endregion
    
  }
  
}
