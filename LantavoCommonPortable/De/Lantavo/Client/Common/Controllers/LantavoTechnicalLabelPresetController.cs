using System;
using System.Linq;
using System.ServiceModel;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
    #region widthscope comment
    /// <summary>
    /// This manages a set of <see cref="LantavoTechnicalLabelPreset"/> objects provided by a <see cref="LantavoConcreteServerConnection"/>, but also serves as the
    /// <see cref="LantavoTechnicalLabelPreset"/> provider whenever some code needs a <see cref="LantavoTechnicalLabelPreset"/>.
    /// </summary>
    /// <remarks>
    /// Besides the preperties from the base class <see cref="LantavoController{TController, TModelService, TModelCallback}"/> you may find, this Controller has several properties for
    /// you, you may be interested in:
    /// <list type="bullet">
    ///   <item>
    ///     <term><see cref="Entries"/></term>
    ///     <description>The <see cref="ReadOnlyDictionary{TKey, TValue}"/> of <see cref="LantavoTechnicalLabelPreset"/> objects, indexed by their <see cref="LantavoTechnicalLabelPreset.Id"/>.
    ///       This <c>private</c> dictionary contains all <see cref="LantavoTechnicalLabelPreset"/>, that are on the <see cref="LantavoServer"/>.</description>
    ///   </item>
    /// </list>
    /// The following methods of the base classes <see cref="LantavoController{TController, TModelService, TModelCallback}"/> and
    /// <see cref="LantavoListEntryController{TListEntry}"/> will trigger callbacks here:
    /// <list type="bullet">
    ///   <item><see cref="LantavoController{TController, TModelService, TModelCallback}.FinalizeConstructor"/></item>
    ///   <item><see cref="LantavoController{TController, TModelService, TModelCallback}.Download"/></item>
    /// </list>
    /// The callbacks of the methods listed above will call <see cref="LantavoListEntryController{TListEntry}.OnLoadComplete"/> once the data has been loaded.
    /// The following callback methods can be provided to these methods of the base class <see cref="LantavoController{TController, TModelService, TModelCallback}"/>:
    /// <list type="bullet">
    ///   <item><see cref="LantavoController{TController, TModelService, TModelCallback}.OnInitializationStatusChanged"/></item>
    ///   <item><see cref="LantavoController{TController, TModelService, TModelCallback}.OnDownloadStarting"/></item>
    ///   <item><see cref="LantavoController{TController, TModelService, TModelCallback}.OnDownloadDone"/></item>
    /// </list>
    /// </remarks>
    #endregion
    public class LantavoTechnicalLabelPresetController : LantavoListEntryController<LantavoTechnicalLabelPreset>, ILantavoListEntryController<LantavoTechnicalLabelPreset>, ILantavoTechnicalLabelPresetProvider
    {
        /// <summary>
        /// Wires the base controller to load and save technical label presets and to react to
        /// technical label preset change notifications.
        /// </summary>
        public LantavoTechnicalLabelPresetController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController, ILantavoProviders providers)
            : base(communicationContext, changesManager, connectionController, context => context.Execute(service => service.ServiceGetTechnicalLabelPresetsAsync(), "service.ServiceGetTechnicalLabelPresetsAsync()"), (context, entries) => context.Execute(service => service.ServiceAddUpdateTechnicalLabelPresetsAsync(entries), "service.ServiceAddUpdateTechnicalLabelPresetsAsync(entries)"), LantavoChanges.TechnicalLabelPreset)
        {
            // Checked before registering, so a missing providers object fails here instead of
            // leaving the controller half built.
            if (providers == null)
                throw new ArgumentNullException(nameof(providers));
            // Registered before FinalizeConstructor so handlers for the first load already find
            // this provider.
            providers.TechnicalLabelPresetProvider = this;
            // Must stay last, as it starts the base initialization and download.
            FinalizeConstructor(null, null);
        }

        #region Implementation of ILantavoTechnicalLabelPresetProvider
        /// <summary>
        /// Matches with ValueEquals on the whole label. More than one match is traced as an
        /// inconsistency and one match is still returned; null comes back for a null label or no
        /// match.
        /// </summary>
        public LantavoTechnicalLabelPreset FindActiveListEntryBySetting(LantavoTechnicalLabel setting)
        {
            if (setting == null)
                return null;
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
        /// The unitary overload compares with HasSameContent against the preset's setting instead
        /// of ValueEquals, with the same handling of several matches.
        /// </summary>
        public LantavoTechnicalLabelPreset FindActiveListEntryBySetting(LantavoUnitaryTechnicalLabel setting)
        {
            if (setting == null)
                return null;
            lock (Synchronization)
            {
                // The lock keeps ActiveListEntries stable against concurrent downloads during the
                // search.
                return ActiveListEntries.SingleOrFirstOrDefault(x => setting.HasSameContent(x.Setting),
                    p =>
                    {
                        LantavoTracer.TraceThisCannotHappen("More than one preset fits the setting");
                    }
                    );
            }
        }

        /// <summary>
        /// When several presets match, the one whose UserSid equals userSid ordinally wins,
        /// otherwise the first match. A null userSid prefers presets with a null UserSid.
        /// </summary>
        public LantavoTechnicalLabelPreset FindActiveListEntryByUserSidAndSetting(string userSid, LantavoTechnicalLabel setting)
        {
            if (setting == null)
                return null;
            lock (Synchronization)
            {
                // Deferred query, enumerated up to three times; all passes run under the lock.
                var xList = ActiveListEntries.Where(x => x.Setting.ValueEquals(setting, true));
                var count = xList.Count();
                if (count == 0)
                    return null;
                else if (count == 1)
                    return xList.First();
                else
                    return xList.FirstOrDefault(x => string.Equals(userSid, x.UserSid, StringComparison.Ordinal)) ?? xList.FirstOrDefault();
            }
        }

        /// <summary>
        /// Same user preference as above, with matching done through HasSameContent. A single match
        /// is returned whoever owns it.
        /// </summary>
        public LantavoTechnicalLabelPreset FindActiveListEntryByUserSidAndSetting(string userSid, LantavoUnitaryTechnicalLabel setting)
        {
            if (setting == null)
                return null;
            lock (Synchronization)
            {
                var xList = ActiveListEntries.Where(x => setting.HasSameContent(x.Setting));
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
