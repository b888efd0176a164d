using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools.ViewModels;
using Ninject;

namespace De.Lantavo.Client.RichClient
{
    /// <summary>
    /// View model of the main window's LantavoServerConnectionControl: 018's server connection
    /// base with the program's setting type. Created after the main window, as the base hooks
    /// the main window's Loaded event.
    /// </summary>
    public sealed class LantavoServerConnectionViewModel : LantavoServerConnectionViewModelBase<LantavoWpfClientSettingBase>
    {
        [Inject]
        public LantavoServerConnectionViewModel(
            ILantavoClientSettingController<LantavoWpfClientSettingBase> clientSettingController,
            ILantavoConnectionController connectionController)
            : base(clientSettingController, connectionController)
        {
        }
    }
}
