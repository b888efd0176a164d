/*
 * Looks up active print quality presets that fit a setting, in four overload pairs that differ
 * only in setting type (full or unitary) and in how the print mode is given (subset or tag). The
 * constructor passes controller and authentication provider to the base class and then registers
 * the instance in the providers registry. Every lookup reads ActiveListEntries under the base
 * class's Synchronization lock. The plain lookups expect at most one fit, while the user SID
 * lookups settle ties by preferring a preset owned by the caller.
 */
using System;
using System.Linq;

using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers.ListEntriesAdministration {
  public class LantavoPrintQualityPresetProvider
    : LantavoListEntryProvider<LantavoPrintQualityPreset>, ILantavoPrintQualityPresetProvider {
    
    /// <summary>
    /// The base constructor has already run when a null providers argument throws, so a failed
    /// construction never reaches the registration.
    /// </summary>
    public LantavoPrintQualityPresetProvider( ILantavoListEntryController<LantavoPrintQualityPreset> controller, ILantavoAuthenticationProvider authenticationProvider, ILantavoProviders providers )
      : base(controller, authenticationProvider) {
      // Validate and apply parameters.
      if (providers is null)
        throw new ArgumentNullException(nameof(providers));
      
      // After this assignment, other code reaches this instance through
      // providers.PrintQualityPresetProvider.
      providers.PrintQualityPresetProvider = this;
    }
    
    #region ILantavoPrintQualityPresetProvider implementation
    
    public LantavoPrintQualityPreset FindActiveListEntryBySetting( LantavoPrintQualitySetting setting, LantavoPrintModeSubset printModeSubset ) {
      lock ( Synchronization ) {
        // The fit test is each preset's own IsFitting; the second delegate only traces a
        // cannot-happen message, which is meant for the case where several active presets fit.
        return
          ActiveListEntries
            .SingleOrFirstOrDefault(
              x => x.IsFitting(setting, printModeSubset),
              p => LantavoTracer.TraceThisCannotHappen("More than one preset fits the setting")
            );
      }
    }
    
    /// <summary>
    /// Picks among the fitting presets. No fit gives null and one fit returns that preset. With
    /// several fits, the first one whose UserSid equals userSid by ordinal comparison wins, and
    /// otherwise the first fit. Example: with three fits where only the second belongs to userSid,
    /// the second is returned; with no owner match, the first. A null userSid matches presets whose
    /// UserSid is null, because string.Equals treats two nulls as equal.
    /// </summary>
    public LantavoPrintQualityPreset FindActiveListEntryByUserSidAndSetting( string userSid, LantavoPrintQualitySetting setting, LantavoPrintModeSubset printModeSubset ) {
      lock ( Synchronization ) {
        if (setting is null)
          return null;
        lock ( Synchronization ) {
          // The query is deferred, so Count and the First calls each enumerate ActiveListEntries
          // again; keeping all of them inside the lock keeps the count and the pick consistent.
          var list = ActiveListEntries.Where(x => x.IsFitting(setting, printModeSubset));
          var count = list.Count();
          return (count == 0) ? null : (count == 1) ? list.First() : list.FirstOrDefault(x => string.Equals(userSid, x.UserSid, StringComparison.Ordinal)) ?? list.FirstOrDefault();
        }
      }
    }
    
    public LantavoPrintQualityPreset FindActiveListEntryBySetting( LantavoPrintQualitySetting setting, int printModeTag ) {
      lock ( Synchronization ) {
        return
          ActiveListEntries
            .SingleOrFirstOrDefault(
              x => x.IsFitting(setting, printModeTag),
              p => LantavoTracer.TraceThisCannotHappen("More than one preset fits the setting")
            );
      }
    }
    
    /// <summary>
    /// Same tie rule as the subset overload, with the print mode given as a tag.
    /// </summary>
    public LantavoPrintQualityPreset FindActiveListEntryByUserSidAndSetting( string userSid, LantavoPrintQualitySetting setting, int printModeTag ) {
      lock ( Synchronization ) {
        if (setting is null)
          return null;
        lock ( Synchronization ) {
          var list = ActiveListEntries.Where(x => x.IsFitting(setting, printModeTag));
          var count = list.Count();
          return (count == 0) ? null : (count == 1) ? list.First() : list.FirstOrDefault(x => string.Equals(userSid, x.UserSid, StringComparison.Ordinal)) ?? list.FirstOrDefault();
        }
      }
    }
    
    public LantavoPrintQualityPreset FindActiveListEntryBySetting( LantavoUnitaryPrintQualitySetting setting, LantavoPrintModeSubset printModeSubset ) {
      lock ( Synchronization ) {
        return
          ActiveListEntries
            .SingleOrFirstOrDefault(
              x => x.IsFitting(setting, printModeSubset),
              p => LantavoTracer.TraceThisCannotHappen("More than one preset fits the setting")
            );
      }
    }
    
    public LantavoPrintQualityPreset FindActiveListEntryByUserSidAndSetting( string userSid, LantavoUnitaryPrintQualitySetting setting, LantavoPrintModeSubset printModeSubset ) {
      lock ( Synchronization ) {
        if (setting is null)
          return null;
        lock ( Synchronization ) {
          var list = ActiveListEntries.Where(x => x.IsFitting(setting, printModeSubset));
          var count = list.Count();
          return (count == 0) ? null : (count == 1) ? list.First() : list.FirstOrDefault(x => string.Equals(userSid, x.UserSid, StringComparison.Ordinal)) ?? list.FirstOrDefault();
        }
      }
    }
    
    public LantavoPrintQualityPreset FindActiveListEntryBySetting( LantavoUnitaryPrintQualitySetting setting, int printModeTag ) {
      lock ( Synchronization ) {
        return
          ActiveListEntries
            .SingleOrFirstOrDefault(
              x => x.IsFitting(setting, printModeTag),
              p => LantavoTracer.TraceThisCannotHappen("More than one preset fits the setting")
            );
      }
    }
    
    public LantavoPrintQualityPreset FindActiveListEntryByUserSidAndSetting( string userSid, LantavoUnitaryPrintQualitySetting setting, int printModeTag ) {
      lock ( Synchronization ) {
        if (setting is null)
          return null;
        lock ( Synchronization ) {
          var list = ActiveListEntries.Where(x => x.IsFitting(setting, printModeTag));
          var count = list.Count();
          return (count == 0) ? null : (count == 1) ? list.First() : list.FirstOrDefault(x => string.Equals(userSid, x.UserSid, StringComparison.Ordinal)) ?? list.FirstOrDefault();
        }
      }
    }
    
    #endregion
    
  }
  
}
