using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Client.XamlTools.ViewModels;
using Ninject;

namespace De.Lantavo.Client.RichClient
{
    /// <summary>
    /// View model of the main window's ribbon: 018's main ribbon base (applies the stored culture
    /// and units, follows connection, host printer and features).
    /// </summary>
    public sealed class LantavoMainRibbonControlViewModel : LantavoMainRibbonControlViewModelBase
    {
        [Inject]
        public LantavoMainRibbonControlViewModel(
            ILantavoConnectionController connectionController,
            ILantavoClientSettingController<LantavoWpfClientSettingBase> clientSettingController,
            ILantavoTargetController targetController,
            ILantavoSettingController settingController,
            ILantavoFeatureManager featureManager,
            ILantavoImportExportPresetsProvider importExportPresetsProvider)
            : base(connectionController, clientSettingController, targetController, settingController, featureManager, importExportPresetsProvider)
        {
        }
    }
}
