using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools.ViewModels;
using Ninject;

namespace De.Lantavo.Client.RichClient
{
    /// <summary>
    /// View model of the connection setting window's control: 018's connection setting control
    /// base with the program's setting type. LantavoDialogMessageReceiver gives it the setting to
    /// edit (none to add one).
    /// </summary>
    public sealed class LantavoClientConnectionSettingControlViewModel : LantavoClientConnectionSettingControlViewModelBase<LantavoWpfClientSettingBase>
    {
        [Inject]
        public LantavoClientConnectionSettingControlViewModel(
            ILantavoClientSettingController<LantavoWpfClientSettingBase> clientSettingController)
            : base(clientSettingController)
        {
        }
    }
}
