using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Common.Model;
using Ninject;

namespace De.Lantavo.Client.RichClient
{
    /// <summary>
    /// Finishing of the job settings: 018's base (folding preset and exit tray of the selected areas).
    /// </summary>
    public sealed class LantavoFinishingViewModel : LantavoFinishingViewModelBase
    {
        [Inject]
        public LantavoFinishingViewModel(
            ILantavoProviders providers)
            : base(providers)
        {
        }
    }
}
