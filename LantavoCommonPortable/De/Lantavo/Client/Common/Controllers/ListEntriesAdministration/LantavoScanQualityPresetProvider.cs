/*
 * Looks up active scan quality presets that fit a scan setting, using each preset's IsFitting test
 * under the base class's Synchronization lock. Unlike the other preset providers, its constructor
 * takes no providers registry and registers the instance nowhere; it only passes the controller
 * and the authentication provider to the base class.
 */
using System;
using System.Linq;

using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers.ListEntriesAdministration {
  
  public class LantavoScanQualityPresetProvider
    : LantavoListEntryProvider<LantavoScanQualityPreset>, ILantavoScanQualityPresetProvider {
    
    public LantavoScanQualityPresetProvider( ILantavoListEntryController<LantavoScanQualityPreset> controller, ILantavoAuthenticationProvider authenticationProvider )
      : base(controller, authenticationProvider) {
    }
    
    #region ILantavoScanQualityPresetProvider implementation
    
    public LantavoScanQualityPreset FindActiveListEntryBySetting( LantavoScanSetting setting ) {
      if (setting is null)
        return null;
      lock ( Synchronization ) {
        return
          ActiveListEntries
            .SingleOrFirstOrDefault(
              x => x.IsFitting(setting),
              p => LantavoTracer.TraceThisCannotHappen("More than one preset fits the setting")
            );
      }
    }
    
    /// <summary>
    /// A null setting gives null. Among several fits, the first one owned by userSid wins, falling
    /// back to the first fit.
    /// </summary>
    public LantavoScanQualityPreset FindActiveListEntryByUserSidAndSetting( string userSid, LantavoScanSetting setting ) {
      if (setting is null)
        return null;
      lock ( Synchronization ) {
        var list = ActiveListEntries.Where(x => x.IsFitting(setting));
        var count = list.Count();
        return (count == 0) ? null : (count == 1) ? list.First() : list.FirstOrDefault(x => string.Equals(userSid, x.UserSid, StringComparison.Ordinal)) ?? list.FirstOrDefault();
      }
    }
    
    #endregion
    
  }
  
}
