using System;
using System.Linq;
using System.ServiceModel;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
    #region widthscope comment
    /// <summary>
    /// This manages a set of <see cref="LantavoScanQualityPreset"/> objects provided by a <see cref="LantavoConcreteServerConnection"/>, but also serves as the template provider whenever some code needs
    /// a <see cref="LantavoScanQualityPreset"/> object.
    /// </summary>
    /// <remarks>
    /// Besides the preperties from the base class <see cref="LantavoController{TController, TModelService, TModelCallback}"/> you may find, this Controller has several properties for
    /// you, you may be interested in:
    /// <list type="bullet">
    ///   <item>
    ///     <term><see cref="Entries"/></term>
    ///     <description>The <see cref="ReadOnlyDictionary{TKey, TValue}"/> of <see cref="LantavoScanQualityPreset"/> objects, indexed by their <see cref="LantavoScanQualityPreset.Id"/>.
    ///       This <c>private</c> dictionary contains all <see cref="LantavoScanQualityPreset"/>, that are on the <see cref="LantavoServer"/>.</description>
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
    public class LantavoScanQualityPresetController : LantavoListEntryController<LantavoScanQualityPreset>, ILantavoScanQualityPresetProvider
    {
        /// <summary>
        /// Wires the base controller to load and save scan quality presets on the server and to
        /// react to scan quality preset change notifications.
        /// </summary>
        public LantavoScanQualityPresetController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController, ILantavoProviders providers)
            : base(communicationContext, changesManager, connectionController, context => context.Execute(service => service.ServiceGetScanQualityPresetsAsync(), "service.ServiceGetScanQualityPresetsAsync()"), (context, entries) => context.Execute(service => service.ServiceAddUpdateScanQualityPresetsAsync(entries), "service.ServiceAddUpdateScanQualityPresetsAsync(entries)"), LantavoChanges.ScanQualityPreset)
        {
            // Checked before registering, so a missing providers object fails here instead of
            // leaving the controller half built.
            if (providers == null)
                throw new ArgumentNullException(nameof(providers));
            // Registered before FinalizeConstructor so handlers for the first load already reach
            // this provider.
            providers.ScanQualityPresetProvider = this;
            // Must stay last, as it starts the base initialization and download.
            FinalizeConstructor(null, null);
        }

        #region Implementation of ILantavoScanQualityPresetProvider
        /// <summary>
        /// Find the <see cref="LantavoScanQualityPreset"/> which fits the provided <see cref="LantavoScanSetting"/>.
        /// </summary>
        /// <param name="setting">
        /// <para>The <see cref="LantavoScanSetting"/> that identifies the <see cref="LantavoScanQualityPreset"/> object.</para>
        /// <para>May be <c>null</c>, in this case <c>null</c> will be returned.</para>
        /// </param>
        /// <returns>
        /// <para>
        /// The <see cref="LantavoScanQualityPreset"/> object that identifies the <see cref="LantavoScanSetting"/>.
        /// </para>
        /// <para>
        /// If it cannot be found, <c>null</c> will be returned.
        /// </para>
        /// </returns>
        public LantavoScanQualityPreset FindActiveListEntryBySetting(LantavoScanSetting setting)
        {
            if (setting == null)
                return null;
            lock (Synchronization)
            {
                // Matching is left to the preset's IsFitting. More than one fit is traced as an
                // inconsistency and one of the fits is still returned.
                return ActiveListEntries.SingleOrFirstOrDefault(x => x.IsFitting(setting),
                    p =>
                    {
                        LantavoTracer.TraceThisCannotHappen("More than one preset fits the setting");
                    }
                    );
            }
        }

        /// <summary>
        /// When several presets fit, the one whose UserSid equals userSid ordinally is preferred,
        /// otherwise the first fit. A single fit is returned whatever its owner.
        /// </summary>
        public LantavoScanQualityPreset FindActiveListEntryByUserSidAndSetting(string userSid, LantavoScanSetting setting)
        {
            if (setting == null)
                return null;
            lock (Synchronization)
            {
                // Deferred query, enumerated several times below; the lock keeps the passes
                // consistent.
                var xList = ActiveListEntries.Where(x => x.IsFitting(setting));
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
