using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Common.Model;
using Ninject;

namespace De.Lantavo.Client.RichClient
{
    /// <summary>
    /// Technical label of the job: 018's base (technical label preset of the selected areas).
    /// </summary>
    public sealed class LantavoTechnicalLabelSettingViewModel : LantavoTechnicalLabelSettingViewModelBase
    {
        [Inject]
        public LantavoTechnicalLabelSettingViewModel(
            ILantavoProviders providers)
            : base(providers)
        {
        }
    }
}
