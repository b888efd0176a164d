using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Common.Model;
using Ninject;

namespace De.Lantavo.Client.RichClient
{
    /// <summary>
    /// Submit group of the job ribbon tab: 018's base (submit, submit paused, store the active job;
    /// the enabled job validations). Its holder calls Initialize once it is created.
    /// </summary>
    public sealed class LantavoRibbonGroupSubmitViewModel : LantavoRibbonGroupSubmitViewModelBase
    {
        [Inject]
        public LantavoRibbonGroupSubmitViewModel(
            ILantavoConnectionController connectionController,
            ILantavoJobItemsController jobItemsController,
            ILantavoAuthenticationProvider authenticationProvider,
            ILantavoSettingController settingController,
            ILantavoJobQueuesController jobQueuesController,
            ILantavoClientSettingController<LantavoWpfClientSettingBase> clientSettingController)
            : base(connectionController, jobItemsController, authenticationProvider, settingController, jobQueuesController, clientSettingController)
        {
        }
    }
}
