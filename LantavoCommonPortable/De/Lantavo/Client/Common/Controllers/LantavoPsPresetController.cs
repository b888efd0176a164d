/*
 * Keeps the list of PS presets exchanged with the Engine service and finds the preset whose
 * setting matches a given PS setting. The constructor gives the base controller a fetch delegate
 * for ServiceGetPsPresetsAsync, an add/update delegate and the PsPresets change kind, then
 * registers itself as the PS preset provider on the providers object. A LantavoPsSetting is
 * compared with ValueEquals(setting, true) and a LantavoUnitaryPsSetting with HasSameContent.
 * Every lookup reads ActiveListEntries under Synchronization, and the user SID variants prefer the
 * caller's preset when several match.
 */
namespace De.Lantavo.Client.Common.Controllers {
    using System;
    using System.Linq;
    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;

    /// <summary>
    /// This class contains the PS presets synchronized to and by the app.
    /// </summary>
    public class LantavoPsPresetController : LantavoListEntryController<LantavoPsPreset>, ILantavoPsPresetProvider {
        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        /// <param name="communicationContext">The communinication context to the Engine.</param>
        /// <param name="changesManager">The changes manager to handle changes to controllers.</param>
        /// <param name="connectionController">Specifies the connectio controller.</param>
        /// <param name="providers">Specifies providers.</param>
        public LantavoPsPresetController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController , 
                                               ILantavoProviders providers) : base(communicationContext, 
                                                                                changesManager, connectionController, 
                                                                                c => c.Execute((service) => service.ServiceGetPsPresetsAsync(), 
                                                                                "service.ServiceGetPsPresetsAsync()"), 
                                                                                (c, entries)=>c.Execute((service) => service.ServiceAddUpdatePsPresetsAsync(entries), "service.ServiceAddUpdatePsPresetsAsync(entries)"), LantavoChanges.PsPresets) {
            
            // The base constructor has already received the delegates by this point, since a base
            // call runs first; a null providers still ends construction here.
            if (providers is null) throw new ArgumentNullException(nameof(providers));

            // Registering this instance lets any code holding the providers object reach the
            // lookups below.
            providers.PsPresetProvider = this;
            
            // Finalize construction
            FinalizeConstructor(null, null);
        }
        #region ILantavoPsPresetProvider

        /// <summary>
        /// A null setting returns null without taking the lock; otherwise each active preset's
        /// Setting is compared with ValueEquals(setting, true).
        /// </summary>
        public LantavoPsPreset FindActiveListEntryBySetting(LantavoPsSetting setting) {
            if (setting is null) return null;

            lock(Synchronization) {
                return ActiveListEntries.SingleOrFirstOrDefault(
                                                        x => x.Setting.ValueEquals(setting, true),
                                                        p => { LantavoTracer.TraceThisCannotHappen("More than one preset fits the setting"); }
                                                       );
            }
        }
        /// <summary>
        /// The comparison is called on the argument, setting.HasSameContent(x.Setting), which is
        /// why setting must be checked for null first.
        /// </summary>
        public LantavoPsPreset FindActiveListEntryBySetting(LantavoUnitaryPsSetting setting) {
            if (setting is null) return null;
            
            lock(Synchronization) {
                return ActiveListEntries.SingleOrFirstOrDefault(
                                                         x => setting.HasSameContent(x.Setting),
                                                         p => { LantavoTracer.TraceThisCannotHappen("More than one preset fits the setting"); }
                                                        );
            }
        }
        /// <summary>
        /// With two matching presets, of which only the second has UserSid "A", userSid "A" returns
        /// the second and any other userSid returns the first; a single match is returned
        /// regardless of its UserSid.
        /// </summary>
        public LantavoPsPreset FindActiveListEntryByUserSidAndSetting(string userSid, LantavoPsSetting setting) {
            if (setting is null) return null;
            
            lock(Synchronization) {
                // The Where query is deferred and is enumerated again by Count, First and
                // FirstOrDefault, all inside the lock.
                var filteredPresets = ActiveListEntries.Where(
                                                          x => x.Setting.ValueEquals(setting, true)
                                                          );
                var cnt = filteredPresets.Count();
                if (cnt == 0) return null;
                if(cnt == 1) return filteredPresets.First();
                return  
                       filteredPresets.FirstOrDefault(x => string.Equals(userSid, x.UserSid, StringComparison.Ordinal))
                    ?? filteredPresets.FirstOrDefault(); ;
            }
        }
        /// <summary>
        /// Same preference rule as above, with matches found by setting.HasSameContent on each
        /// preset's Setting.
        /// </summary>
        public LantavoPsPreset FindActiveListEntryByUserSidAndSetting(string userSid, LantavoUnitaryPsSetting setting) {
            if (setting is null) return null;
            
            lock(Synchronization) {
                var filteredPresets = ActiveListEntries.Where(
                                                          x => setting.HasSameContent(x.Setting)
                                                          );
                var cnt = filteredPresets.Count();
                if (cnt == 0) return null;
                if (cnt == 1) return filteredPresets.First();
                return
                       filteredPresets.FirstOrDefault(x => string.Equals(userSid, x.UserSid, StringComparison.Ordinal))
                    ?? filteredPresets.FirstOrDefault(); ;
            }
        }

        #endregion
    }
}
