/*
 * Keeps the list of print quality presets exchanged with the Engine service and finds the preset
 * that fits a given print quality setting and print mode. The constructor gives the base list
 * controller two delegates, one that fetches presets through ServiceGetPrintQualityPresetsAsync
 * and attaches the shared providers to each, and one that sends added or updated entries, plus the
 * PrintQualityPresets change kind. It then registers itself as the print quality preset provider
 * on that providers object. Every lookup reads ActiveListEntries while holding Synchronization.
 * The lookups cover two setting types, each paired with either a print mode subset or an integer
 * print mode tag, and each has a plain fit version and one narrowed by user SID.
 */
namespace De.Lantavo.Client.Common.Controllers {
    using System;
    using System.Linq;
    using De.Lantavo.Common;
    using De.Lantavo.Common.Model;
    
    /// <summary>
    /// This class contains the print quality presets synchronized to and by the app.
    /// </summary>
    public class LantavoPrintQualityPresetController : LantavoListEntryController<LantavoPrintQualityPreset>, ILantavoPrintQualityPresetProvider {
        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        /// <param name="communicationContext">The communinication context to the Engine.</param>
        /// <param name="changesManager">The changes manager to handle changes to controllers.</param>
        /// <param name="connectionController">Specifies the connectio controller.</param>
        /// <param name="providers">Specifies providers.</param>
        public LantavoPrintQualityPresetController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController , 
                                                                                                      ILantavoProviders providers) : base(communicationContext, 
                                                                                                                                                                        changesManager, connectionController, 
                                                                                                                                                                        c => c.Execute(async (service) => {
                                                                                                                                                                            // This delegate is not run in the constructor; the
                                                                                                                                                                            // base controller invokes it through c.Execute, and
                                                                                                                                                                            // the string passed with it is the label for that
                                                                                                                                                                            // call.
                                                                                                                                                                            var retVal = await service.ServiceGetPrintQualityPresetsAsync().ConfigureAwait(false);
                                                                                                                                                                            // Set providers
                                                                                                                                                                            if (providers is not null) {
                                                                                                                                                                                // Every preset returned by the service gets the
                                                                                                                                                                                // providers object captured by this constructor
                                                                                                                                                                                // before the collection is handed back.
                                                                                                                                                                                foreach (var entry in retVal) {
                                                                                                                                                                                    entry.Providers = providers;
                                                                                                                                                                                }
                                                                                                                                                                            } else LantavoTracer.TraceWarning("Providers are not set!");
                                                                                                                                                                            // The same collection is returned, with its entries
                                                                                                                                                                            // changed in place by the loop above.
                                                                                                                                                                            return retVal;
                                                                                                                                                                        }, "service.ServiceGetPrintQualityPresetsAsync()"), 
                                                                                                                                                                        (c, entries)=>c.Execute((service) => service.ServiceAddUpdatePrintQualityPresetsAsync(entries), "service.ServiceAddUpdatePrintQualityPresetsAsync(entries)"), LantavoChanges.PrintQualityPresets) {
            // The base constructor has already run with the delegates when this check executes,
            // because a base call always runs before the body, so a null providers still ends
            // construction here with an exception.
            if (providers is null) throw new ArgumentNullException(nameof(providers));

            // Registering this instance lets any code holding the providers object reach the
            // lookups below.
            providers.PrintQualityPresetProvider = this;

            // Finalize construction
            FinalizeConstructor(null, null);
        }
        #region ILantavoPrintQualityPresetProvider

        /// <summary>
        /// Returns the active preset for which IsFitting(setting, printModeSubset) is true, as
        /// chosen by SingleOrFirstOrDefault; the second delegate only writes a trace that more than
        /// one preset fits and does not pick the result.
        /// </summary>
        public LantavoPrintQualityPreset FindActiveListEntryBySetting(LantavoPrintQualitySetting setting, LantavoPrintModeSubset printModeSubset) {
            lock(Synchronization) {
                return ActiveListEntries.SingleOrFirstOrDefault(
                                                        x=> x.IsFitting(setting, printModeSubset),
                                                        p=> { LantavoTracer.TraceThisCannotHappen("More than one preset fits the setting"); }
                                                       );
            }
        }
        /// <summary>
        /// Among presets that fit setting and printModeSubset, prefers the one whose UserSid equals
        /// userSid, and otherwise falls back to the first fitting preset.
        /// </summary>
        public LantavoPrintQualityPreset FindActiveListEntryByUserSidAndSetting(string userSid, LantavoPrintQualitySetting setting, LantavoPrintModeSubset printModeSubset) {
            lock(Synchronization) {
                // A null setting yields null before any preset is tested.
                if (setting is null) return null;

                lock (Synchronization) {
                    // Where builds a deferred query, so Count, First and FirstOrDefault below each
                    // enumerate ActiveListEntries again, all while Synchronization is held.
                    var preFilteredPresets = ActiveListEntries.Where(
                                                           x => x.IsFitting(setting, printModeSubset)
                                                           );
                    var cnt = preFilteredPresets.Count();
                    if (cnt == 0)  return null;
                    // A single fitting preset is returned even when its UserSid differs from
                    // userSid.
                    if (cnt == 1) return preFilteredPresets.First();
                    // With three fitting presets, of which only the second has UserSid "A",
                    // userSid "A" returns the second and userSid "B" returns the first. The
                    // comparison is ordinal, and a null userSid matches a preset whose UserSid is
                    // null.
                    return
                           preFilteredPresets.FirstOrDefault(x => string.Equals(userSid, x.UserSid, StringComparison.Ordinal))
                        ?? preFilteredPresets.FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Same selection as the subset overload above, with the print mode given as an integer tag
        /// and passed to IsFitting.
        /// </summary>
        public LantavoPrintQualityPreset FindActiveListEntryBySetting(LantavoPrintQualitySetting setting, int printModeTag) {
            lock(Synchronization) {
                return ActiveListEntries.SingleOrFirstOrDefault(
                                                        x => x.IsFitting(setting, printModeTag),
                                                        p => { LantavoTracer.TraceThisCannotHappen("More than one preset fits the setting"); }
                                                       );
            }
        }

        /// <summary>
        /// Same user SID preference as the subset overload above, with fitting decided by
        /// IsFitting(setting, printModeTag).
        /// </summary>
        public LantavoPrintQualityPreset FindActiveListEntryByUserSidAndSetting(string userSid, LantavoPrintQualitySetting setting, int printModeTag) {
            lock (Synchronization) {
                // Null setting returns null before filtering.
                if (setting is null) return null;

                lock (Synchronization) {
                    var preFilteredPresets = ActiveListEntries.Where(
                                                           x => x.IsFitting(setting, printModeTag)
                                                           );
                    var cnt = preFilteredPresets.Count();
                    if (cnt == 0) return null;
                    if (cnt == 1) return preFilteredPresets.First();
                    return
                           preFilteredPresets.FirstOrDefault(x => string.Equals(userSid, x.UserSid, StringComparison.Ordinal))
                        ?? preFilteredPresets.FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Same selection as above for a LantavoUnitaryPrintQualitySetting, fitted against
        /// printModeSubset.
        /// </summary>
        public LantavoPrintQualityPreset FindActiveListEntryBySetting(LantavoUnitaryPrintQualitySetting setting, LantavoPrintModeSubset printModeSubset) {
            lock(Synchronization) {
                return ActiveListEntries.SingleOrFirstOrDefault(
                                                        x=> x.IsFitting(setting, printModeSubset),
                                                        p=> { LantavoTracer.TraceThisCannotHappen("More than one preset fits the setting"); }
                                                       );
            }
        }
        /// <summary>
        /// User SID preference for a unitary setting: zero fits give null, one fit is returned as
        /// is, and several prefer a matching UserSid before the first fit.
        /// </summary>
        public LantavoPrintQualityPreset FindActiveListEntryByUserSidAndSetting(string userSid, LantavoUnitaryPrintQualitySetting setting, LantavoPrintModeSubset printModeSubset) {
            lock(Synchronization) {
                if (setting is null) return null;

                lock (Synchronization) {
                    var preFilteredPresets = ActiveListEntries.Where(
                                                           x => x.IsFitting(setting, printModeSubset)
                                                           );
                    var cnt = preFilteredPresets.Count();
                    if (cnt == 0)  return null;
                    if (cnt == 1) return preFilteredPresets.First();
                    return
                           preFilteredPresets.FirstOrDefault(x => string.Equals(userSid, x.UserSid, StringComparison.Ordinal))
                        ?? preFilteredPresets.FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Unitary setting fitted against an integer print mode tag; the trace delegate fires only
        /// through SingleOrFirstOrDefault.
        /// </summary>
        public LantavoPrintQualityPreset FindActiveListEntryBySetting(LantavoUnitaryPrintQualitySetting setting, int printModeTag) {
            lock(Synchronization) {
                return ActiveListEntries.SingleOrFirstOrDefault(
                                                        x=> x.IsFitting(setting, printModeTag),
                                                        p=> { LantavoTracer.TraceThisCannotHappen("More than one preset fits the setting"); }
                                                       );
            }
        }

        /// <summary>
        /// User SID preference for a unitary setting with an integer print mode tag, following the
        /// same zero, one or many rule.
        /// </summary>
        public LantavoPrintQualityPreset FindActiveListEntryByUserSidAndSetting(string userSid, LantavoUnitaryPrintQualitySetting setting, int printModeTag) {
            lock (Synchronization) {
                if (setting is null) return null;

                lock (Synchronization) {
                    var preFilteredPresets = ActiveListEntries.Where(
                                                           x => x.IsFitting(setting, printModeTag)
                                                           );
                    var cnt = preFilteredPresets.Count();
                    if (cnt == 0) return null;
                    if (cnt == 1) return preFilteredPresets.First();
                    return
                           preFilteredPresets.FirstOrDefault(x => string.Equals(userSid, x.UserSid, StringComparison.Ordinal))
                        ?? preFilteredPresets.FirstOrDefault();
                }
            }
        }

        #endregion
    }
}
