using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Common.Model;
using Ninject;

namespace De.Lantavo.Client.RichClient
{
    /// <summary>
    /// Job settings group of the job ribbon tab: 018's base (title, sets, collation, separators and
    /// secure printing of the active job).
    /// </summary>
    public sealed class LantavoRibbonGroupJobSettingsViewModel : LantavoRibbonGroupJobSettingsViewModelBase
    {
        [Inject]
        public LantavoRibbonGroupJobSettingsViewModel(
            ILantavoJobItemsController jobItemsController,
            ILantavoUserAccountingController userAccountingController,
            ILantavoClientSettingController<LantavoWpfClientSettingBase> clientSettingController,
            ILantavoFeatureManager featureManager)
            : base(jobItemsController, userAccountingController, clientSettingController, featureManager)
        {
        }
    }
}
