using System;
using System.Linq;
using System.ServiceModel;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
    #region widthscope comment
    /// <summary>
    /// This manages a set of <see cref="LantavoScalingPlacementPreset"/> objects provided by a <see cref="LantavoConcreteServerConnection"/>, but also serves as the template provider whenever some code needs
    /// a <see cref="LantavoScalingPlacementPreset"/> object.
    /// </summary>
    /// <remarks>
    /// Besides the preperties from the base class <see cref="LantavoController{TController, TModelService, TModelCallback}"/> you may find, this Controller has several properties for
    /// you, you may be interested in:
    /// <list type="bullet">
    ///   <item>
    ///     <term><see cref="Entries"/></term>
    ///     <description>The <see cref="ReadOnlyDictionary{TKey, TValue}"/> of <see cref="LantavoScalingPlacementPreset"/> objects, indexed by their <see cref="LantavoScalingPlacementPreset.Id"/>.
    ///       This <c>private</c> dictionary contains all <see cref="LantavoScalingPlacementPreset"/>, that are on the <see cref="LantavoServer"/>.</description>
    ///   </item>
    /// </list>
    /// The following methods of the base class <see cref="LantavoController{TController, TModelService, TModelCallback}"/> will trigger callbacks here:
    /// <list type="bullet">
    ///   <item><see cref="LantavoController{TController, TModelService, TModelCallback}.FinalizeConstructor"/></item>
    ///   <item><see cref="LantavoController{TController, TModelService, TModelCallback}.Download"/></item>
    /// </list>
    /// The callbacks of the methods listed above will call <see cref="OnLoadComplete"/> once the data has been loaded.
    /// The following callback methods can be provided to these methods of the base class <see cref="LantavoController{TController, TModelService, TModelCallback}"/>:
    /// <list type="bullet">
    ///   <item><see cref="LantavoController{TController, TModelService, TModelCallback}.OnInitializationStatusChanged"/></item>
    ///   <item><see cref="LantavoController{TController, TModelService, TModelCallback}.OnDownloadStarting"/></item>
    ///   <item><see cref="LantavoController{TController, TModelService, TModelCallback}.OnDownloadDone"/></item>
    /// </list>
    /// </remarks>
    #endregion
    public class LantavoScalingPlacementPresetController : LantavoListEntryController<LantavoScalingPlacementPreset>, ILantavoScalingPlacementPresetProvider
    {
        /// <summary>
        /// Wires the base controller to load all scaling and placement presets from the server and
        /// to send added or updated entries back, and ties this controller to the scaling and
        /// placement preset change notifications.
        /// </summary>
        public LantavoScalingPlacementPresetController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController, ILantavoProviders providers)
            : base(communicationContext, changesManager, connectionController, context => context.Execute(service => service.ServiceGetScalingPlacementPresetsAsync(), "service.ServiceGetScalingPlacementPresetsAsync()"), (context, entries) => context.Execute(service => service.ServiceAddUpdateScalingPlacementPresetsAsync(entries), "service.ServiceAddUpdateScalingPlacementPresetsAsync(entries)"), LantavoChanges.ScalingPlacementPreset)
        {
            // Checked before registering, so a missing providers object fails here instead of
            // leaving the controller half built.
            if (providers == null)
                throw new ArgumentNullException(nameof(providers));
            // Registration happens before FinalizeConstructor so that code reacting to the first
            // load already finds this controller as the scaling and placement preset provider.
            providers.ScalingPlacementPresetProvider = this;
            // Must stay the last step: it starts the base class initialization and download, which
            // should only see a fully constructed controller.
            FinalizeConstructor(null, null);
        }

        #region Implementation of ILantavoScalingPlacementPresetProvider
        /// <summary>
        /// Returns null for a null setting or when no active preset matches. Several matches are
        /// treated as an inconsistency: it is traced and one of them is still returned, with no
        /// user preference.
        /// </summary>
        public LantavoScalingPlacementPreset FindActiveListEntryBySetting(LantavoScalingPlacementSetting setting)
        {
            if (setting == null)
                return null;
            // ActiveListEntries can change while a download or update is applied, so the search
            // runs under the same lock as those changes.
            lock (Synchronization)
            {
                return ActiveListEntries.SingleOrFirstOrDefault(x => x.Setting.ValueEquals(setting, true),
                    p =>
                    {
                        LantavoTracer.TraceThisCannotHappen("More than one preset fits the setting");
                    }
                    );
            }
        }

        /// <summary>
        /// Unlike the method above, several matches are expected here: the preset whose UserSid
        /// equals userSid exactly (ordinal, case sensitive) wins, otherwise the first match. A null
        /// userSid only matches presets whose UserSid is null.
        /// </summary>
        public LantavoScalingPlacementPreset FindActiveListEntryByUserSidAndSetting(string userSid, LantavoScalingPlacementSetting setting)
        {
            if (setting == null)
                return null;
            lock (Synchronization)
            {
                // The query is deferred and is enumerated up to three times below; the lock keeps
                // all those passes on the same data.
                var xList = ActiveListEntries.Where(x => x.Setting.ValueEquals(setting, true));
                var count = xList.Count();
                // With exactly one match the user is not checked, so another user's preset is
                // returned when it is the only fit.
                if (count == 0)
                    return null;
                else if (count == 1)
                    return xList.First();
                else
                    return xList.FirstOrDefault(x => string.Equals(userSid, x.UserSid, StringComparison.Ordinal)) ?? xList.FirstOrDefault();
            }
        }

        /// <summary>
        /// Matches on the unitary scaling and placement parts separately instead of on a whole
        /// setting object.
        /// </summary>
        public LantavoScalingPlacementPreset FindActiveListEntryBySetting(LantavoUnitaryScalingSetting settingA, LantavoUnitaryPlacementSetting settingB)
        {
            if (settingA == null || settingB == null)
                return null;
            #region Check for non-Unitary
            // Settings with any non-unitary part never yield a preset: null is returned rather
            // than an approximate match.
            if (settingA.AnythingNonUnitary() || settingB.AnythingNonUnitary())
                return null;
            #endregion
            lock (Synchronization)
            {
                // Both parts must match the same preset; a preset matching only the scaling or
                // only the placement is not a hit.
                return ActiveListEntries.SingleOrFirstOrDefault(x => settingA.HasSameContent(x.Setting.ScalingSetting) && settingB.HasSameContent(x.Setting.PlacementSetting),
                    p =>
                    {
                        LantavoTracer.TraceThisCannotHappen("More than one preset fits the setting");
                    }
                    );
            }
        }
        /// <summary>
        /// Same user preference as the whole-setting overload: exact ordinal UserSid match first,
        /// otherwise the first of several matches.
        /// </summary>
        public LantavoScalingPlacementPreset FindActiveListEntryByUserSidAndSetting(string userSid, LantavoUnitaryScalingSetting settingA, LantavoUnitaryPlacementSetting settingB)
        {
            if (settingA == null || settingB == null)
                return null;
            #region Check for non-Unitary
            // As above, any non-unitary part means no preset is looked up.
            if (settingA.AnythingNonUnitary() || settingB.AnythingNonUnitary())
                return null;
            #endregion
            lock (Synchronization)
            {
                var xList = ActiveListEntries.Where(x => settingA.HasSameContent(x.Setting.ScalingSetting) && settingB.HasSameContent(x.Setting.PlacementSetting));
                var count = xList.Count();
                if (count == 0)
                    return null;
                else if (count == 1)
                    return xList.First();
                else
                    return xList.FirstOrDefault(x => string.Equals(userSid, x.UserSid, StringComparison.Ordinal)) ?? xList.FirstOrDefault();
            }
        }
        #endregion
    }
}
