/*
 * Looks up active Ps presets by setting, comparing full settings with ValueEquals and unitary
 * settings with HasSameContent. The constructor registers the instance as
 * providers.PsPresetProvider after the base class has taken the controller and the authentication
 * provider. Each lookup returns null for a null setting before it takes the Synchronization lock.
 * The user SID variants resolve several fits by owner.
 */
using System;
using System.Linq;

using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers.ListEntriesAdministration {
  public class LantavoPsPresetProvider
    : LantavoListEntryProvider<LantavoPsPreset>, ILantavoPsPresetProvider {
    
    public LantavoPsPresetProvider( ILantavoListEntryController<LantavoPsPreset> controller, ILantavoAuthenticationProvider authenticationProvider, ILantavoProviders providers )
      : base(controller, authenticationProvider) {
      // Validate and apply parameters.
      if (providers is null)
        throw new ArgumentNullException(nameof(providers));
      
      providers.PsPresetProvider = this;
    }
    
    #region ILantavoPsPresetProvider implementation
    
    /// <summary>
    /// Compares each preset's Setting with the argument using ValueEquals, passing true as the
    /// second argument; the cannot-happen trace is attached for the case of several fits.
    /// </summary>
    public LantavoPsPreset FindActiveListEntryBySetting( LantavoPsSetting setting ) {
      if (setting is null)
        return null;
      lock ( Synchronization ) {
        return
          ActiveListEntries.
            SingleOrFirstOrDefault(
              x => x.Setting.ValueEquals(setting, true),
              p => LantavoTracer.TraceThisCannotHappen("More than one preset fits the setting")
            );
      }
    }
    
    /// <summary>
    /// Here the comparison runs the other way: the unitary argument's HasSameContent checks each
    /// preset's full Setting.
    /// </summary>
    public LantavoPsPreset FindActiveListEntryBySetting( LantavoUnitaryPsSetting setting ) {
      if (setting is null)
        return null;
      lock ( Synchronization ) {
        return
          ActiveListEntries
            .SingleOrFirstOrDefault(
              x => setting.HasSameContent(x.Setting),
              p => LantavoTracer.TraceThisCannotHappen("More than one preset fits the setting")
            );
      }
    }
    
    /// <summary>
    /// No fit gives null and one fit returns that preset. With several fits, the first preset whose
    /// UserSid ordinally equals userSid is returned, and otherwise the first fit.
    /// </summary>
    public LantavoPsPreset FindActiveListEntryByUserSidAndSetting( string userSid, LantavoPsSetting setting ) {
      if (setting is null)
        return null;
      lock ( Synchronization ) {
        var list = ActiveListEntries.Where(x => x.Setting.ValueEquals(setting, true));
        var count = list.Count();
        return (count == 0) ? null : (count == 1) ? list.First() : list.FirstOrDefault(x => string.Equals(userSid, x.UserSid, StringComparison.Ordinal)) ?? list.FirstOrDefault();
      }
    }
    
    public LantavoPsPreset FindActiveListEntryByUserSidAndSetting( string userSid, LantavoUnitaryPsSetting setting ) {
      if (setting is null)
        return null;
      lock ( Synchronization ) {
        var list = ActiveListEntries.Where(x => setting.HasSameContent(x.Setting));
        var count = list.Count();
        return (count == 0) ? null : (count == 1) ? list.First() : list.FirstOrDefault(x => string.Equals(userSid, x.UserSid, StringComparison.Ordinal)) ?? list.FirstOrDefault();
      }
    }
    
    #endregion
    
  }
  
}
