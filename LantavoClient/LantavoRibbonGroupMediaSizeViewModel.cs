using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Common.Model;
using Ninject;

namespace De.Lantavo.Client.RichClient
{
    /// <summary>
    /// Media size group of the job ribbon tab: 018's base (feeder and roll or sheet size of the
    /// selected pages).
    /// </summary>
    public sealed class LantavoRibbonGroupMediaSizeViewModel : LantavoRibbonGroupMediaSizeViewModelBase
    {
        [Inject]
        public LantavoRibbonGroupMediaSizeViewModel(
            ILantavoTargetController targetController,
            ILantavoProviders providers)
            : base(targetController, providers)
        {
        }
    }
}
