using System;
using System.Linq;
using System.ServiceModel;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.Common.Controllers
{
    #region widthscope comment
    /// <summary>
    /// This manages a set of <see cref="LantavoStampPreset"/> objects provided by a <see cref="LantavoConcreteServerConnection"/>, but also serves as the <see cref="LantavoStampPreset"/> provider
    /// whenever some code needs a <see cref="LantavoStampPreset"/>.
    /// </summary>
    /// <remarks>
    /// Besides the preperties from the base class <see cref="LantavoController{TController, TModelService, TModelCallback}"/> you may find, this Controller has several properties for
    /// you, you may be interested in:
    /// <list type="bullet">
    ///   <item>
    ///     <term><see cref="Entries"/></term>
    ///     <description>The <see cref="ReadOnlyDictionary{TKey, TValue}"/> of <see cref="LantavoStampPreset"/> objects, indexed by their <see cref="LantavoStampPreset.Id"/>.
    ///       This <c>private</c> dictionary contains all <see cref="LantavoStampPreset"/>, that are on the <see cref="LantavoServer"/>.</description>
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
    public class LantavoStampPresetController : LantavoListEntryController<LantavoStampPreset>, ILantavoStampPresetController
    {
        /// <summary>
        /// Wires the base controller to load and save stamp presets and to react to stamp preset
        /// change notifications.
        /// </summary>
        public LantavoStampPresetController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController, ILantavoProviders providers)
            : base(communicationContext, changesManager, connectionController, context => context.Execute(service => service.ServiceGetStampPresetsAsync(), "service.ServiceGetStampPresetsAsync()"), (context, entries) => context.Execute(service => service.ServiceAddUpdateStampPresetsAsync(entries), "service.ServiceAddUpdateStampPresetsAsync(entries)"), LantavoChanges.StampPreset)
        {
            // Checked before registering, so a missing providers object fails here instead of
            // leaving the controller half built.
            if (providers == null)
                throw new ArgumentNullException(nameof(providers));
            // Registered before FinalizeConstructor so handlers for the first load already find
            // this provider.
            providers.StampPresetProvider = this;
            // Must stay last, as it starts the base initialization and download.
            FinalizeConstructor(null, null);
        }

        /// <summary>
        /// Returns the name unchanged. It is virtual so that a derived controller can map a stored
        /// image subpath to a real location; callers should always go through this method.
        /// </summary>
        public virtual string ResolveImagePath(string imageSubpathName) => imageSubpathName;
    }
}
