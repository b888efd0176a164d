using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Common.Model;
using Ninject;

namespace De.Lantavo.Client.RichClient
{
    /// <summary>
    /// Print setting of the job: 018's base (nesting of the selected areas).
    /// </summary>
    public sealed class LantavoPrintSettingViewModel : LantavoPrintSettingViewModelBase
    {
        [Inject]
        public LantavoPrintSettingViewModel(
            ILantavoProviders providers)
            : base(providers)
        {
        }
    }
}
