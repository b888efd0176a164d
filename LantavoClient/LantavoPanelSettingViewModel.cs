using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Common.Model;
using Ninject;

namespace De.Lantavo.Client.RichClient
{
    /// <summary>
    /// Panel setting of the job: 018's base (paneling of the selected areas).
    /// </summary>
    public sealed class LantavoPanelSettingViewModel : LantavoPanelSettingViewModelBase
    {
        [Inject]
        public LantavoPanelSettingViewModel(
            ILantavoProviders providers)
            : base(providers)
        {
        }
    }
}
