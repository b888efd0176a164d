using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools;
using De.Lantavo.Client.XamlTools.ViewModels;
using Ninject;

namespace De.Lantavo.Client.RichClient
{
    /// <summary>
    /// View model of LantavoMainWindow: 018's main-window base with the program's setting type.
    /// Closing the main window logs off (base DoWorkWhenClosing).
    /// </summary>
    public sealed class LantavoAppMainViewModel : LantavoAppMainViewModelBase
    {
        [Inject]
        public LantavoAppMainViewModel(
            ILantavoClientSettingController<LantavoWpfClientSettingBase> clientSettingController,
            ILantavoConnectionController connectionController,
            ILantavoJobQueuesController jobQueuesController,
            ILantavoSettingController settingController,
            ILantavoFeatureManager featureManager)
            : base(true, clientSettingController, connectionController, jobQueuesController, settingController, featureManager)
        {
        }
    }
}
