using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Common.Model;
using Ninject;

namespace De.Lantavo.Client.RichClient
{
    /// <summary>
    /// Print quality of the job: 018's base (print quality preset of the selected areas).
    /// </summary>
    public sealed class LantavoPrintQualitySettingViewModel : LantavoPrintQualitySettingViewModelBase
    {
        [Inject]
        public LantavoPrintQualitySettingViewModel(
            ILantavoProviders providers)
            : base(providers)
        {
        }
    }
}
